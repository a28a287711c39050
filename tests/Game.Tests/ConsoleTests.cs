using System;
using System.IO;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

public class ConsoleTests
{
    [Fact]
    public void OpeningTheConsoleDisablesTheGameInputAndClosingRestoresIt()
    {
        GameHost.NewGame();
        InputActionMap general = Game.Settings.PlayerInput.actions.FindActionMap("General");
        Assert.True(general.enabled);

        Game.SceneReferences.Console.Activate();
        Assert.False(general.enabled);
        Assert.False(Game.Settings.PlayerInput.actions.FindActionMap("StrategyView").enabled);

        Game.SceneReferences.Console.Deactivate();
        Assert.True(general.enabled);
    }

    [Fact]
    public void HideUIHidesTheWholeOverlayAndShowsItAgain()
    {
        GameHost.NewGame();

        GameHost.Run("console HideUI");
        Assert.DoesNotContain("DateLabel", Commands.RenderScreen());

        GameHost.Run("console HideUI false");
        Assert.Contains("DateLabel", Commands.RenderScreen());
    }

    [Fact]
    public void TemperatureOverrideIsShownByTheBiomeDetails()
    {
        GameHost.NewGame();

        GameHost.Run("console SetTemperature Hot", "frames 5");
        Assert.Contains("TemperatureLabel \"Hot\"", Commands.RenderScreen());

        GameHost.Run("console ResetTemperature", "frames 5");
        Assert.False(Game.Data.DebugData.DebugTemperatureSet);
    }

    [Fact]
    public void RegisteredKeyRunsItsCommandOnlyWhenCheatKeysAreAllowed()
    {
        World world = GameHost.NewGame();
        int knowledge = world.Research.KnowledgeAmount;
        GameHost.Run("console RecordingMode false", "console RegisterCommand F5 \"AddKnowledge 10\"");

        GameHost.Run("key F5");
        Assert.Equal(knowledge, world.Research.KnowledgeAmount);

        GameHost.Run("console RecordingMode", "key F5");
        Assert.Equal(knowledge + 10, world.Research.KnowledgeAmount);
    }

    [Fact]
    public void HomeKeyWritesNumberedScreenshots()
    {
        GameHost.NewGame();

        GameHost.Run("console RecordingMode", "key Home", "key Home");

        Assert.True(File.Exists(Path.Combine(GameHost.DataFolder, "Screenshot1.png")));
        Assert.True(File.Exists(Path.Combine(GameHost.DataFolder, "Screenshot2.png")));
    }

    [Fact]
    public void ShowFPSWindowTogglesTheFrameRateWindow()
    {
        GameHost.NewGame();

        GameHost.Run("console ShowFPSWindow", "frames 90");
        Assert.Matches("FpsDebugInfo\\s+Text \"\\d+\\.\\d\\d fps\"", Commands.RenderScreen());

        GameHost.Run("console ShowFPSWindow");
        Assert.DoesNotContain("FpsDebugInfo", Commands.RenderScreen());
    }
}
