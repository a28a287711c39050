/*
 * Runs a timed audience poll in a pop-up. Show stores the callback, works out start, end and close
 * times from the real-time clock, builds one TwitchPollChoiceBar per option and starts the poll on
 * TwitchManager. On each UpdateUi frame, vote counts are read from TwitchManager to redraw the
 * bars and the timer and to track the leading option. When time runs out, a result is picked, sent
 * through the callback and highlighted, and the pop-up stays open for WinnerTime seconds. The
 * callback gets (false, -1) on cancel and (true, index) when the poll is decided, and hiding
 * through Show ends the poll.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Gameplay.Plants;

/// <summary>
///     The twitch poll pop up.
/// </summary>
public class TwitchPollPopup : PopUpComponent
{
    public TextMeshProUGUI TitleLabel;

    public TextMeshProUGUI TimerLabel;

    public TwitchPollChoiceBar PollProgressPrefab;
    public Transform ChoicesParent;

    public Image TimerBar;

    public ExposedButton CancelButton;

    public Transform Timer;

    /// <summary>
    /// Seconds the winning bar stays highlighted after voting ends, before the pop-up closes
    /// itself.
    /// </summary>
    public float WinnerTime = 3f;

    /// <summary>
    ///     The action.
    /// </summary>
    private System.Action<bool, int> _action;

    private float _startTime;
    private float _endTime;
    private float _closeTime;
    private List<string> _options;

    private List<TwitchPollChoiceBar> _choiceProgress;

    private bool _highlight;
    /// <summary>
    /// Running maximum across frames. It stays at -1 and 0 until some option gets a vote, because
    /// the comparison is strictly greater.
    /// </summary>
    private int _heighestIndex;
    private int _heighestVote;

    /// <summary>
    ///     Initializes the panel.
    /// </summary>
    /// <param name="world">The world.</param>
    public override void Init(World world)
    {
        InitPopUp(
            null,
            PopUpWindowOption.Stackable |
            PopUpWindowOption.AutoPause |
            PopUpWindowOption.AutoCloseOther |
            PopUpWindowOption.Unclosable | 
            PopUpWindowOption.LockAllKeys);
        base.Init(world);
        Show(world, false);
    }

    /// <summary>
    ///     Shows the panel.
    /// </summary>
    /// <param name="world">The world.</param>
    /// <param name="title">The title.</param>
    /// <param name="options">The poll options.</param>
    /// <param name="timer">The poll duration in seconds.</param>
    /// <param name="resultAction">The result action.</param>
    public void Show(World world,string title,List<string> options, float timer, System.Action<bool,int> resultAction)
    {
        Show(world, true);

        Timer.gameObject.SetActive(true);

        HelperMethods.SetLocalizedString(TitleLabel, title);

        _action = resultAction;
        // The real-time clock is not affected by time scale, so the countdown runs the same
        // whatever the game's time scale is.
        _startTime = Time.realtimeSinceStartup;
        _endTime = _startTime + timer;
        // Example: a 30 s timer with a WinnerTime of 3, shown at real time 100, gives an end of
        // 130 and a close of 133.
        _closeTime = _endTime + WinnerTime;
        _highlight = false;
        _heighestIndex = -1;
        _heighestVote = 0;
        _options = options;
        TimerLabel.text = timer.ToString("F0");

        CancelButton.gameObject.SetActive(true);

        // The bars are built before the poll starts, so the per-frame loop can index
        // _choiceProgress and _options side by side.
        FillOptions();
        TwitchManager.Instance.StartPoll(options);
    }

    private void FillOptions()
    {
        _choiceProgress = new List<TwitchPollChoiceBar>();

        foreach (Transform child in ChoicesParent)
        {
            Destroy(child.gameObject);
        }

        // One bar per option, in option order; UpdateUi relies on bar i matching _options[i].
        foreach (string s in _options)
        {
            TwitchPollChoiceBar choiceBar = Instantiate(PollProgressPrefab, ChoicesParent);

            _choiceProgress.Add(choiceBar);
        }
    }

    /// <summary>
    ///     Updates the user interface.
    /// </summary>
    public override void UpdateUi(World world)
    {
        if (!IsShown())
            return;

        CancelButton.interactable = true;

        // Cancel.
        if (CancelButton.Pressed())
        {
            _action(false,-1);
            TwitchManager.Instance.EndPoll();
            Show(world, false);
        }

        float current = Time.realtimeSinceStartup - _startTime;
        float end = _endTime - _startTime;
        // Example: in a 30 s poll with 12 s elapsed, factor is 0.4, the bar fill is 0.6 and the
        // label shows 18.
        float factor = (1f / end) * current; //between 0 and 1

        if (factor < 1)
        {
            TimerBar.fillAmount = 1f - factor;
            TimerLabel.text = (end-current).ToString("F0");

            int totalVotes = TwitchManager.Instance.GetTotalVotes();
            // Clamped to 1 because each choice bar divides by this total; with no votes, every bar
            // shows 0.
            totalVotes = Mathf.Max(1, totalVotes);

            for(int i = 0; i < _choiceProgress.Count; i++)
            {
                TwitchPollChoiceBar choice = _choiceProgress[i];
                string title = _options[i];
                int Votes = TwitchManager.Instance.GetVotes(title);
                choice.UpdateUi(title, totalVotes, Votes);

                // Strictly greater, so on equal counts the option that reached that count first
                // stays the leader.
                if(Votes > _heighestVote)
                {
                    _heighestVote = Votes;
                    _heighestIndex = i;
                }
            }
        }

        // Runs once: _highlight is set at the end of this block, and later frames fall through to
        // the close-timer branch.
        if(factor >= 1f && !_highlight)
        {
            int result;
            // Final counts are read again so that votes arriving after the last drawn frame still
            // count.
            int finalTotalVotes = TwitchManager.Instance.GetTotalVotes();
            for(int i = 0; i < _options.Count; i++)
            {
                int finalVotes = TwitchManager.Instance.GetVotes(_options[i]);
                if(finalVotes > _heighestVote)
                {
                    _heighestVote = finalVotes;
                    _heighestIndex = i;
                }
            }
            if(_heighestIndex < 0) finalTotalVotes = 0;
            // Picks at random when nobody voted, or when the leader holds exactly an even share.
            // For example, 3 options with 4 votes each gives 4/12, which equals 1/3.
            if(finalTotalVotes == 0 || System.Math.Abs((float)_heighestVote/ (float)finalTotalVotes - (1f / _options.Count)) < Mathf.Epsilon )
            {
                result = Random.Range(0, _options.Count);
            }
            else
            {
                // Otherwise the recorded leader wins; for example, with two options, 5 of 8 votes
                // for index 0 gives 0.625, not 0.5, so index 0 wins.
                result = _heighestIndex;
            }

            // The result is reported here, while the pop-up stays open to show the winner.
            _action(true, result);
            TwitchManager.Instance.EndPoll();

            _choiceProgress[result].ShowWinner(true);
            _highlight = true;

            CancelButton.gameObject.SetActive(false);
            Timer.gameObject.SetActive(false);
        }
        else if(factor>= 1f && _highlight)
        {
            // Closes on its own WinnerTime seconds after voting ended.
            if (Time.realtimeSinceStartup > _closeTime)
            {
                Show(world, false);
            }
        }
    }

    public override void Show(World world, bool show)
    {
        // Skips calls that change nothing, so EndPoll and base.Show only run when visibility
        // actually changes.
        if (show == IsShown()) return;

        if(!show)
        {
            TwitchManager.Instance.EndPoll();
        }

        base.Show(world, show);
    }

    /// <summary>
    ///     Toggles the panel.
    /// </summary>
    /// <param name="world">The world.</param>
    public void Toggle(World world)
    {
        Show(world, !IsShown());
    }
}
