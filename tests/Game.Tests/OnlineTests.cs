/*
 * Drives the game's chat and feedback features through the same typed commands a player uses.
 * ChatServer opens a one-connection IRC-style server on loopback and points the game's chat client
 * at it through an environment variable, so it must run before the game connects. Every chat test
 * clears that variable in finally so a later test never dials a closed port. WaitFor polls in real
 * time, not in frames, and asserts nothing itself: each caller checks the outcome afterwards. The
 * feedback test has nowhere to send its report, so the report lands in the test's fresh data
 * folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using AeLa.EasyFeedback;
using TwitchChat;
using UnityEngine;
using Xunit;

public class OnlineTests
{
    // A chat server on this machine: welcomes the streamer, then sends the given chat lines.
    private static TcpListener ChatServer(params string[] chat)
    {
        // Port 0 lets the system pick a free port; the chosen one is read back from LocalEndpoint
        // when the variable is set.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        // The thread accepts only the first client, and as a background thread it cannot keep the
        // test process alive.
        new Thread(() =>
        {
            using TcpClient client = listener.AcceptTcpClient();
            // IRC lines end in CRLF, and AutoFlush sends each line the moment it is written.
            StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" };
            writer.WriteLine(":tmi.local 001 streamer :Welcome");
            foreach (string line in chat)
            {
                writer.WriteLine(line);
            }
            // Holds the socket open after the last line so the client can read everything before
            // the using block closes it.
            Thread.Sleep(3000);
        }) { IsBackground = true }.Start();
        Environment.SetEnvironmentVariable(TwitchChatClient.ServerVariable, "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
        return listener;
    }

    private static void WaitFor(Func<bool> condition)
    {
        // Gives up after 200 × 10 ms, about two seconds, and returns quietly, leaving the timeout
        // to the caller's next assert.
        for (int i = 0; i < 200 && !condition(); i++)
        {
            Thread.Sleep(10);
        }
    }

    [Fact]
    public void ConnectButtonInTheTwitchSettingsConnectsAndShowsTheStreamer()
    {
        GameHost.StartScreen();
        GameHost.Run("press SettingsButton", "press TwitchButton");
        Assert.Contains("ConnectionStatus \"Not connected\"", Commands.RenderScreen());
        TcpListener server = ChatServer();
        try
        {
            GameHost.Run("press ConnectToTwitchButton");
            // The extra frame lets the settings screen refresh its status text before it is
            // rendered.
            WaitFor(() => TwitchManager.Instance.IsAuthenticated());
            GameHost.Run("frames 1");

            Assert.True(TwitchManager.Instance.IsConnected());
            Assert.Contains("ConnectionStatus \"Connected as streamer\"", Commands.RenderScreen());
        }
        finally
        {
            server.Stop();
            Environment.SetEnvironmentVariable(TwitchChatClient.ServerVariable, null);
        }
    }

    [Fact]
    public void ChatPollCountsOneVotePerViewerAndPicksTheWinner()
    {
        World world = GameHost.NewGame();
        // Starts at -1 so a poll that never calls back cannot pass as a win for index 0.
        int winner = -1;
        Game.SceneReferences.UIRoot.TwitchPollPopup.Show(world, "Where", new List<string> { "North", "South" }, 30, (valid, index) => winner = index);
        // Worked case: ann votes 2 and later 1, bob writes "south", cid votes 1. Only ann's first
        // vote counts, so South has ann and bob, North has cid: 3 votes in all, South shows 2 of 3
        // = 67%, and South, index 1, wins.
        TcpListener server = ChatServer(":ann!ann@tmi PRIVMSG #streamer :2", ":bob!bob@tmi PRIVMSG #streamer :south", ":ann!ann@tmi PRIVMSG #streamer :1",
            ":cid!cid@tmi PRIVMSG #streamer :1");
        try
        {
            TwitchManager.Instance.InitiateTwitchAuth();
            WaitFor(() => TwitchManager.Instance.GetTotalVotes() == 3);
            GameHost.Run("frames 2");
            Assert.Contains("PercentageText \"2 votes (67%)\"", Commands.RenderScreen());

            // Runs past the poll's end, after which the callback has fired and the vote count is
            // back to 0.
            GameHost.Run("frames 1800");
            Assert.Equal(1, winner);
            Assert.Equal(0, TwitchManager.Instance.GetTotalVotes());
        }
        finally
        {
            server.Stop();
            Environment.SetEnvironmentVariable(TwitchChatClient.ServerVariable, null);
        }
    }

    [Fact]
    public void NewVillagersAreNamedAfterChatters()
    {
        World world = GameHost.NewGame();
        TcpListener server = ChatServer(":zed!zed@tmi PRIVMSG #streamer :hello onbu");
        try
        {
            // Turned off again in finally, because GameHost's reset of statics does not touch
            // GameSettings.Instance.
            GameSettings.Instance.TwitchViewerNames = true;
            TwitchManager.Instance.InitiateTwitchAuth();
            // Waits until the chatter's nickname is among the recent messages, so it is there to
            // name the next villager.
            WaitFor(() => TwitchManager.Instance.GetLastChatMessages(1).Any(m => m.Nickname == "zed"));

            GameHost.Run("console SpawnWorkers 1", "frames 2");

            Assert.Contains(world.Workers.Values, w => w.Name == "zed");
        }
        finally
        {
            server.Stop();
            Environment.SetEnvironmentVariable(TwitchChatClient.ServerVariable, null);
            GameSettings.Instance.TwitchViewerNames = false;
        }
    }

    [Fact]
    public void FeedbackThatCannotBeSentIsStoredLocally()
    {
        World world = GameHost.NewGamePastTheIntro();
        SaveLoadTests.SettleWorldMap();
        GameHost.Run("action UI/SelectSettings", "press FeedbackButton", "frames 5");
        Assert.Contains("ValueLabel \"Feedback\"", Commands.RenderScreen());
        GameHost.Run("press SummaryInputField", "type Onbu walks backwards", "press DescriptionInputField", "type It turned around after the sneeze.");

        GameHost.Run("press SendButton", "frames 30");

        // Single also proves exactly one report folder exists in this test's fresh data folder.
        string folder = Directory.GetDirectories(GameHost.DataFolder, "feedback-*").Single();
        Assert.Contains("It turned around after the sneeze.", File.ReadAllText(Path.Combine(folder, "report.txt")));
        Assert.StartsWith("Onbu walks backwards\nFeedback (EF)", File.ReadAllText(Path.Combine(folder, "reportMeta.txt")));
        // the attachments: the save, the settings, the key bindings and the log
        Assert.Superset(new HashSet<string> { "Onbuwalksbackwa.onbu", "Settings.ini", "control.json", "log.txt" },
            Directory.GetFiles(folder).Select(Path.GetFileName).ToHashSet());

        // kept here by the settings, the stored report stays when the next game starts, and no sending hangs
        EFConfig config = Game.SceneReferences.UIRoot.UserReportPanel.Config;
        // With local storage on, the report must survive leaving this game; switched back off in
        // finally for the tests that follow.
        config.StoreLocal = true;
        try
        {
            GameHost.Run("press InfoBox/CloseButton", "press ExitToMainMenuButton", "frames 5");
            // NotSame shows that a second world really started after the exit to the main menu.
            Assert.NotSame(world, GameHost.NewGameFromTheStartScreen("Settlers"));
            Assert.True(Directory.Exists(folder));
            Assert.False(Game.SceneReferences.UIRoot.UserReportPanel.IsSubmitting());
        }
        finally
        {
            config.StoreLocal = false;
        }
    }
}
