/*
 * Covers the start screen and the way into a game. It checks creating a new world, the menu
 * without saves, demo and playtest builds, gamepad navigation, skipping the intro, credits, the
 * community links and quitting. Tests begin at GameHost.StartScreen or a new game and drive
 * presses, keys, stick moves and frame counts through GameHost.Run. They assert on rendered screen
 * text, the event system's selection, the active scene or the current save file. One test restarts
 * the game by resetting EngineLoop, setting ThrowExceptions and calling Commands.Start before
 * running frames, changing the settings asset between the reset and the start.
 */
using System;
using System.IO;
using System.Linq;
using Steamworks;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;

public class StartTests
{
    [Fact]
    public void NewGameFromTheStartScreenRunsAWorldWhoseVillagersWork()
    {
        World world = GameHost.NewGamePastTheIntro("Pioneers");
        Assert.Equal("Pioneers", Game.CurrentSaveFile.Name);
        // Snapshot of each worker's position keyed by the worker, so the later check compares the
        // same workers.
        var before = world.Workers.Values.ToDictionary(w => w, w => w.Position);

        EngineLoop.RunFrames(300);

        // After 300 frames, 5 s at 60 frames a second, at least one worker must have moved.
        Assert.Contains(world.Workers.Values, w => w.Position != before[w]);
        Assert.Contains("Day 0", Commands.RenderScreen());
    }

    [Fact]
    public void StartScreenBootsItsMenuAndHidesResumeAndLoadWithoutSaves()
    {
        GameHost.StartScreen();

        string screen = Commands.RenderScreen();
        Assert.Contains("StartGameButton", screen);
        Assert.Contains("SettingsButton", screen);
        Assert.Contains("Version 0.1.0", screen);
        // With no saves, Resume and Load are hidden, and the NDA button is absent as well.
        Assert.DoesNotContain("ResumeButton", screen);
        Assert.DoesNotContain("LoadGameButton", screen);
        Assert.DoesNotContain("ConfirmNdaButton", screen);
        // The save folder exists after start even though it holds no saves.
        Assert.True(Directory.Exists(SaveSystem.SaveFileFolderPath));
    }

    // A demo build welcomes at the first start; a playtest build (its active settings show the NDA) asks for the NDA.
    [Fact]
    public void ADemoBuildWelcomesAndAPlaytestBuildAsksForTheNda()
    {
        GameHost.StartScreen();
        EngineLoop.Reset();
        // The demo settings are swapped in after the reset and before Start, so the first start
        // behaves as a demo build.
        DataAssets.Get<Settings>("Settings").FullGameSettings = DataAssets.Get<PlaytestSettings>("DemoSettings");
        EngineLoop.ThrowExceptions = true;
        Commands.Start();
        EngineLoop.RunFrames(2);
        Assert.Contains("DemoWelcomeScreen", Commands.RenderScreen());
        GameHost.Run("press DemoWelcomeScreen/OkButton");
        Assert.DoesNotContain("DemoWelcomeScreen", Commands.RenderScreen());

        // Switching to the playtest settings and reloading the start screen shows the NDA prompt
        // instead of the welcome screen.
        Game.Settings.FullGameSettings = Game.Settings.PlayTestSettings;
        SceneManager.LoadScene(Scenes.Startscreen);
        EngineLoop.RunFrames(2);
        Assert.DoesNotContain("DemoWelcomeScreen", Commands.RenderScreen());
        GameHost.Run("press ConfirmNdaButton");
        Assert.True(GameSettings.Instance.NdaConfirmed);
        Assert.DoesNotContain("ConfirmNdaButton", Commands.RenderScreen());
    }

    [Fact]
    public void AGamepadTakesTheMenuFocusAndTheMouseGivesItBack()
    {
        GameHost.StartScreen();
        // Pressing the left stick with a pad attached focuses the first menu button and hides the
        // cursor.
        GameHost.Run("gamepad", "key leftStickPress", "frames 1");
        Assert.Equal("StartGameButton", EventSystem.current.currentSelectedGameObject.name);
        Assert.False(Cursor.visible);

        // The stick walks the menu past hidden buttons, South submits the selected one
        GameHost.Run("stick leftStick 0 -1", "stick leftStick 0 0");
        Assert.Equal("SettingsButton", EventSystem.current.currentSelectedGameObject.name);
        GameHost.Run("key buttonSouth", "frames 1");
        // South on Settings opens the panel with its first control, the scroll sensitivity slider,
        // selected.
        Assert.Equal("ScrollSensitivitySlider", EventSystem.current.currentSelectedGameObject.name);

        // The d-pad changes the selected slider and, the stick moving down, a chooser; the shoulders switch tabs; East is Back
        GameHost.Run("stick dpad 1 0", "stick dpad 0 0", "stick leftStick 0 -1", "stick leftStick 0 0", "stick dpad 1 0", "stick dpad 0 0");
        // The slider shows 0.51 after one step right. The saved value checked later stays 0.5
        // because the change is discarded.
        Assert.Contains("Slider [slider 0.51]", Commands.RenderScreen());
        Assert.Contains("ValueLabel \"Inverted\"", Commands.RenderScreen());
        GameHost.Run("key rightShoulder", "frames 1");
        Assert.Equal("ResolutionChooser", EventSystem.current.currentSelectedGameObject.name);
        // The dialog asking to apply the changes selects Yes; the stick moves to No, South answers
        GameHost.Run("key buttonEast", "frames 1");
        Assert.Equal("YesButton", EventSystem.current.currentSelectedGameObject.name);
        // Right on the stick moves from Yes to No. Answering No closes the panel without keeping
        // the slider change.
        GameHost.Run("stick leftStick 1 0", "stick leftStick 0 0", "key buttonSouth", "frames 1");
        Assert.DoesNotContain("SettingsPanel", Commands.RenderScreen());
        Assert.Equal(0.5f, GameSettings.Instance.ScrollSensitivity);

        GameHost.Run("gamepad off");
        // Turning the pad off clears the selection, and moving the pointer shows the cursor again.
        Assert.Null(EventSystem.current.currentSelectedGameObject);

        GameHost.Run("point 0 0", "frames 1");
        Assert.True(Cursor.visible);

        // With the pad again, East is Back on the new-game panel; below its name the stick finds the modes, below them Start
        GameHost.Run("gamepad", "key leftStickPress", "frames 1", "key buttonSouth", "frames 1", "key buttonEast", "frames 1");
        Assert.Equal("StartGameButton", EventSystem.current.currentSelectedGameObject.name);
        // Down then right picks a mode, and down then right again reaches Start. The 200 frames
        // let the new game begin so its mode can be read.
        GameHost.Run("key buttonSouth", "frames 1", "stick leftStick 0 -1", "stick leftStick 0 0", "stick leftStick 1 0", "stick leftStick 0 0",
            "key buttonSouth", "frames 1", "stick leftStick 0 -1", "stick leftStick 0 0", "stick leftStick 1 0", "stick leftStick 0 0");
        Assert.Equal("StartButton", EventSystem.current.currentSelectedGameObject.name);
        GameHost.Run("key buttonSouth", "frames 200");
        Assert.Equal("StandardMode", Game.CurrentSaveFile.DifficultyMode.name);
    }

    [Fact]
    public void EscapeSkipsTheIntroVideoAndStartsTheGame()
    {
        GameHost.StartScreen();
        // After Start the intro plays in the start screen scene with no save file yet. Escape
        // skips it and starts the game under the typed name.
        GameHost.Run("press StartGameButton", "press NameInputField", "type Skip", "press ModeButtonPrefab(Clone)/Button", "press StartButton", "frames 3");
        Assert.Equal(Scenes.Startscreen, SceneManager.ActiveSceneName);
        Assert.Null(Game.CurrentSaveFile);

        GameHost.Run("key escape", "frames 2");

        Assert.Equal("Skip", Game.CurrentSaveFile.Name);
        Assert.Equal(Scenes.Main, SceneManager.ActiveSceneName);
    }

    [Fact]
    public void CreditsShowTheBackerListsAndBackReturns()
    {
        GameHost.StartScreen();

        GameHost.Run("press CreditsButton", "frames 5");
        string screen = Commands.RenderScreen();
        // The credits include a beta tester section and a known entry, which is gone again after
        // Back.
        Assert.Contains("Credits", screen);
        Assert.Contains("Beta tester", screen);
        Assert.Contains("Eli Tester", screen);

        GameHost.Run("press CreditsPanel/BackButton");
        Assert.DoesNotContain("Eli Tester", Commands.RenderScreen());
    }

    [Fact]
    public void CommunityLinksOpenInTheBrowserAndFollowGoesToTheSteamOverlay()
    {
        GameHost.StartScreen();
        // Clears the recorded overlay requests so only this test's press is compared.
        SteamOverlay.Requests.Clear();
        // Console output is captured because the link buttons are checked by the OpenURL lines
        // they print. The finally block restores the original writer even if a press throws.
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        try
        {
            GameHost.Run("press ForumButton", "press DiscordButton", "press FollowButton");
        }
        finally
        {
            Console.SetOut(console);
        }

        Assert.Contains("OpenURL: https://community.example/forum/", output.ToString());
        Assert.Contains("OpenURL: https://community.example/chat", output.ToString());
        // Follow goes to the overlay rather than the printed output, and it is the overlay's only
        // request.
        Assert.Equal(new[] { "https://store.example/developer/onbu" }, SteamOverlay.Requests);
    }

    [Fact]
    public void QuitButtonQuitsTheApplication()
    {
        GameHost.StartScreen();
        // QuitRequested starts false, so the press is what sets it.
        Assert.False(Application.QuitRequested);

        GameHost.Run("press QuitGameButton");

        Assert.True(Application.QuitRequested);
    }
}
