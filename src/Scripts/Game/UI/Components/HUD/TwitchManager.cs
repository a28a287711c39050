/*
 * Connects to the streamer's Twitch chat and collects its messages for the HUD and for chat polls.
 * The lazily created singleton subscribes to the chat client's events once, in its constructor.
 * InitiateTwitchAuth starts the connection, and the Authenticated event records the broadcaster.
 * Each received message joins a rolling buffer and, while a poll is open, may count as that
 * viewer's vote. One lock guards the message buffer, the poll options and the votes, so the
 * message handler and the UI queries never interleave on them.
 */
using System.Collections.Generic;
using TwitchChat;
using UnityEngine;

/// <summary>
///     The streamer's Twitch chat: authentication, the last chat messages and the chat polls
///     (a viewer votes once, by the option's number or text).
/// </summary>
public class TwitchManager
{
    public class BroadcasterInfo
    {
        public string display_name;
    }

    private const int MaxChatMessages = 100;

    private static TwitchManager _instance;

    /// <summary>
    /// Created on first access to Instance.
    /// </summary>
    public static TwitchManager Instance => _instance ?? (_instance = new TwitchManager());

    private readonly object _lock = new object();
    private readonly TwitchChatClient _chat = new TwitchChatClient();
    private readonly List<ChatMessage> _chatMessages = new List<ChatMessage>();
    /// <summary>
    /// Maps nickname to zero-based option index, one entry per viewer, so its count is the total
    /// number of votes.
    /// </summary>
    private readonly Dictionary<string, int> _voteByUser = new Dictionary<string, int>();
    /// <summary>
    /// Null while no poll runs, and incoming messages are then not treated as votes.
    /// </summary>
    private List<string> _pollOptions;
    private BroadcasterInfo _broadcaster;

    private TwitchManager()
    {
        _chat.Authenticated += OnAuthenticated;
        _chat.MessageReceived += OnMessageReceived;
    }

    public void InitiateTwitchAuth()
    {
        // A failed Connect only logs a warning. IsAuthenticated stays false until the
        // Authenticated event fires.
        if (!_chat.Connect())
        {
            Debug.LogWarning("Twitch: could not reach the chat server.");
        }
    }

    public bool IsAuthenticated()
    {
        return _broadcaster != null;
    }

    public bool IsConnected()
    {
        return IsAuthenticated() && _chat.IsConnected;
    }

    public BroadcasterInfo GetBroadcasterInfo()
    {
        return _broadcaster;
    }

    /// <summary>
    ///     The last chat messages, newest first.
    /// </summary>
    public List<ChatMessage> GetLastChatMessages(int count)
    {
        lock (_lock)
        {
            // With 100 stored and count 5, start is 95 and items 95 to 99 are returned reversed,
            // newest first. A count above the stored total gives start 0 and returns everything.
            int start = Mathf.Max(0, _chatMessages.Count - count);
            List<ChatMessage> messages = _chatMessages.GetRange(start, _chatMessages.Count - start);
            messages.Reverse();
            return messages;
        }
    }

    public void StartPoll(List<string> options)
    {
        lock (_lock)
        {
            // Copying the list keeps later changes to the caller's list out of the poll. Clearing
            // the votes starts the new poll at zero.
            _pollOptions = new List<string>(options);
            _voteByUser.Clear();
        }
    }

    public void EndPoll()
    {
        lock (_lock)
        {
            _pollOptions = null;
            _voteByUser.Clear();
        }
    }

    public int GetTotalVotes()
    {
        lock (_lock)
        {
            return _voteByUser.Count;
        }
    }

    /// <summary>
    /// Counts votes whose option index maps to text equal to option, using case-sensitive ==.
    /// Returns 0 when no poll runs.
    /// </summary>
    public int GetVotes(string option)
    {
        lock (_lock)
        {
            if (_pollOptions == null)
                return 0;

            int votes = 0;
            foreach (int index in _voteByUser.Values)
            {
                if (_pollOptions[index] == option)
                    votes++;
            }
            return votes;
        }
    }

    private void OnAuthenticated(string userName)
    {
        // The authenticated user name becomes the broadcaster, and IsAuthenticated returns true
        // from then on.
        _broadcaster = new BroadcasterInfo { display_name = userName };
    }

    private void OnMessageReceived(string nickname, string message)
    {
        lock (_lock)
        {
            _chatMessages.Add(new ChatMessage { Nickname = nickname, Message = message });
            // Dropping the oldest message keeps at most MaxChatMessages (100) in the buffer.
            if (_chatMessages.Count > MaxChatMessages)
                _chatMessages.RemoveAt(0);

            // A viewer's first valid vote sticks, and later messages from them are ignored. A
            // message matching no option is not stored, so that viewer can still vote.
            if (_pollOptions == null || _voteByUser.ContainsKey(nickname))
                return;

            int option = FindOption(message.Trim());
            if (option >= 0)
                _voteByUser[nickname] = option;
        }
    }

    private int FindOption(string vote)
    {
        // With three options, "2" gives index 1. "0" or "4" fall through to the text match. Text
        // compares case-insensitively, so "yes" matches "Yes", and no match gives -1.
        if (int.TryParse(vote, out int number) && number >= 1 && number <= _pollOptions.Count)
            return number - 1;

        return _pollOptions.FindIndex(o => string.Equals(o, vote, System.StringComparison.OrdinalIgnoreCase));
    }
}
