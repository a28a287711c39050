/*
 * Checks the settings menu and its persistence. Each test opens the start screen and changes
 * values, either directly on GameSettings.Instance or through scripted presses and slides in the
 * settings panel. It then checks the in-memory settings, the engine state they drive and the text
 * of Settings.ini in the game's data folder. Ini re-reads that file on each call, so each
 * assertion sees what was last written. Spaces are removed before matching, so the checks hold
 * whatever spacing the file uses around the equals sign.
 */
using System.IO;
using System.Linq;
using Assets.Scripts.UI.Components.SettingsDisplay;
using UnityEngine.SceneManagement;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

public class SettingsTests
{
    [Fact]
    public void GameSettingsWriteSettingsIniAndReadItBack()
    {
        GameHost.StartScreen();
        string file = Path.Combine(GameHost.DataFolder, "Settings.ini");
        // The file already exists right after the start screen, before this test asks for a save.
        Assert.True(File.Exists(file));

        GameSettings.Instance.MusicVolume = 0.25f;
        GameSettings.Instance.TwitchViewerNames = true;
        GameSettings.Instance.SaveSettings();
        // Overwriting both values in memory before LoadSettings proves the asserted values come
        // from the file.
        GameSettings.Instance.MusicVolume = 1f;
        GameSettings.Instance.TwitchViewerNames = false;
        GameSettings.Instance.LoadSettings();

        Assert.Equal(0.25f, GameSettings.Instance.MusicVolume);
        Assert.True(GameSettings.Instance.TwitchViewerNames);
        // The round trip also leaves FirstTimePlaying false.
        Assert.False(Game.Data.FirstTimePlaying);
    }

    private static string Ini() => File.ReadAllText(Path.Combine(GameHost.DataFolder, "Settings.ini"));

    [Fact]
    public void ApplyingTheGeneralTabWritesTheScrollDirectionAndLanguage()
    {
        GameHost.StartScreen();
        // One press right on each chooser sets the scroll direction to Inverted and the language
        // code to de. Apply writes both to the file and closes the panel.
        GameHost.Run("press SettingsButton", "press ScrollDirectionChooser/RightButton", "slide ScrollSensitivitySlider/Slider 0.25", "press LanguageChooser/RightButton", "press ApplyButton");

        Assert.Equal(EScrollDirection.Inverted, GameSettings.Instance.ScrollDir);
        Assert.Equal(0.25f, GameSettings.Instance.ScrollSensitivity);
        Assert.Contains("ScrollDir=1", Ini().Replace(" ", ""));
        Assert.Contains("LanguageCode=de", Ini().Replace(" ", ""));
        Assert.DoesNotContain("GeneralSettingsPanel", Commands.RenderScreen());
        GameHost.Run("press SettingsButton");
        // Reopening the panel shows its labels in the chosen language, so the change reaches the
        // UI at once.
        Assert.Contains("TypeLabel \"Scrollrichtung\"", Commands.RenderScreen());

        // Switched mouse buttons stay switched when the tab is applied again, and Default switches them back
        InputBinding Click() => Game.Settings.GameActionSettings.LeftClickAction.action.bindings.First(b => b.path == "<Mouse>/leftButton");
        // A second Apply with another change, the slider move, must keep the switch. The binding
        // then resolves to the right button.
        GameHost.Run("press SwitchMouseButtons/LeftButton", "press ApplyButton", "press SettingsButton", "slide ScrollSensitivitySlider/Slider 0.5", "press ApplyButton");
        Assert.True(GameSettings.Instance.SwitchMouseButtons);
        Assert.Equal("<Mouse>/rightButton", Click().effectivePath);
        // Default resets the tab only after Yes in the confirmation dialog, which also restores
        // the left button binding.
        GameHost.Run("press SettingsButton", "press DefaultButton", "press ConfirmationDialog/YesButton");
        Assert.False(GameSettings.Instance.SwitchMouseButtons);
        Assert.Equal("<Mouse>/leftButton", Click().effectivePath);
    }

    [Fact]
    public void AnAudioSliderAppliesItsVolumeAndBackWithoutApplyingReverts()
    {
        GameHost.StartScreen();
        // The applied volume is written in a form that matches MusicVolume=0.3 once spaces are
        // removed.
        GameHost.Run("press SettingsButton", "press AudioButton", "slide MusicVolumeSlider/Slider 0.3", "press ApplyButton");
        Assert.Equal(0.3f, GameSettings.Instance.MusicVolume);
        Assert.Contains("MusicVolume=0.3", Ini().Replace(" ", ""));

        // Back with unapplied changes opens a dialog, and No discards them, so the volume stays at
        // the applied 0.3 rather than 0.8.
        GameHost.Run("press SettingsButton", "press AudioButton", "slide MusicVolumeSlider/Slider 0.8",
            "press SettingsPanel/BackButton", "press SettingsPanel/ConfirmationDialog/NoButton");
        Assert.Equal(0.3f, GameSettings.Instance.MusicVolume);
    }

    [Fact]
    public void ApplyingTheGraphicsTabResizesTheWindowAndWritesItsSettings()
    {
        GameHost.StartScreen();
        // Left on the resolution chooser selects 1600 by 900, the size asserted after Apply.
        GameHost.Run("press SettingsButton", "press GraphicsButton", "press ResolutionChooser/LeftButton",
            "press FullscreenChooser/RightButton", "press ShadowChooser/RightButton");
        Assert.Contains("ValueLabel \"Windowed\"", Commands.RenderScreen());
        // The shadow chooser's value is found by what follows it. Normal must sit directly above
        // the anti-aliasing row at the rendered indentation, so another chooser showing Normal
        // would not satisfy the check.
        Assert.Contains("ValueLabel \"Normal\"\n        TypeLabel \"Anti aliasing\"", Commands.RenderScreen().Replace("\r", ""));
        GameHost.Run("press ApplyButton");

        Assert.Equal(1600, Screen.width);
        Assert.Equal(900, Screen.height);
        Assert.Equal(FullScreenMode.Windowed, Screen.fullScreenMode);
        Assert.Equal(ShadowQuality.Disable, QualitySettings.shadows);
        string ini = Ini().Replace(" ", "");
        Assert.Contains("ScreenWidth=1600", ini);
        Assert.Contains("Shadows=False", ini);
    }

    [Fact]
    public void TheTwitchTabTurnsOffViewerNamesAndCannotConnectOffline()
    {
        GameHost.StartScreen();
        // Connecting offline leaves the tab showing Not connected after two frames. Apply then
        // stores only the viewer-names toggle.
        GameHost.Run("press SettingsButton", "press TwitchButton", "press ViewerNamesEnabled/RightButton", "press ConnectToTwitchButton", "frames 2");
        Assert.Contains("Not connected", Commands.RenderScreen());
        GameHost.Run("press ApplyButton");

        Assert.False(GameSettings.Instance.TwitchViewerNames);
        Assert.False(TwitchManager.Instance.IsAuthenticated());
        Assert.Contains("TwitchViewerNames=False", Ini().Replace(" ", ""));
    }

    [Fact]
    public void ARebindingIsSavedAndLoadedAtTheNextStart()
    {
        GameHost.StartScreen();
        // F1 is the strategy view's key: Overwrite moves it to the Pause action and clears it there
        // A right click on a binding clears it, not once the mouse has moved off it
        GameHost.Run("press SettingsButton", "press ControlsButton", "press OverrideButtonPrimary \"Pause\"", "key f1", "press OverwriteButton",
            "hover OverrideButtonPrimary \"Pause\"", "point 0 0", "key Mouse1",
            "hover OverrideButtonPrimary \"Animal view\"", "key Mouse1", "press ApplyButton");
        // Single requires exactly one keybind to hold F1 after the overwrite, so the strategy view
        // must have lost it.
        Keybind pause = GameSettings.Instance.Keybinds.KeyBinds.Single(k => k.PrimaryBindingPath == "/Keyboard/f1");
        Assert.Contains("Pause", pause.Name);
        // Both the overwritten action and the right-clicked Animal view action are left with no
        // primary path.
        Assert.Equal("", GameSettings.Instance.Keybinds.KeyBinds.First(k => k.Name == "StrategyView").PrimaryBindingPath);
        Assert.Equal("", GameSettings.Instance.Keybinds.KeyBinds.First(k => k.Name == "AnimalView").PrimaryBindingPath);

        // Resetting the engine and starting again acts as a restart, so the bindings read below
        // can only come from what Apply saved.
        EngineLoop.Reset();
        EngineLoop.ThrowExceptions = true;
        Commands.Start();
        EngineLoop.RunFrames(2);

        // The pause action is looked up by the full name captured before the restart, since the
        // earlier match only required the name to contain Pause.
        Assert.Equal("/Keyboard/f1", GameSettings.Instance.Keybinds.KeyBinds.First(k => k.Name == pause.Name).PrimaryBindingPath);
        Assert.Equal("", GameSettings.Instance.Keybinds.KeyBinds.First(k => k.Name == "AnimalView").PrimaryBindingPath);

        // A key that no other action has is bound at once, and the action, held off while the prompt waits, works again
        GameHost.Run("press SettingsButton", "press ControlsButton", "press OverrideButtonPrimary \"Animal view\"", "key f9");
        Assert.Equal("/Keyboard/f9", GameSettings.Instance.Keybinds.KeyBinds.First(k => k.Name == "AnimalView").PrimaryBindingPath);
        // The Animal view action is expected to be enabled again once f9 is bound.
        Assert.True(Game.Settings.GameActionSettings.AnimalViewAction.action.enabled);
    }
}
