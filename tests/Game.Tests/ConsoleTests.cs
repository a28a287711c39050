using System;
using System.IO;
using System.Linq;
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
    public void CheatCommandsAreFoundByAttributeAndGetTheirArgumentsConverted()
    {
        World world = GameHost.NewGame();
        int knowledge = world.Research.KnowledgeAmount;

        GameHost.Run("console AddKnowledge 25", "console FreeBuilding", "console ToggleVillagerUpkeep false");

        Assert.Equal(knowledge + 25, world.Research.KnowledgeAmount);
        Assert.True(Game.Data.DebugData.FreeBuilding);
        Assert.True(Game.Data.DebugData.NoVillagerUpkeep);
    }

    [Fact]
    public void CheatCommandsActOnTheSelectedBuilding()
    {
        World world = GameHost.NewGamePastTheIntro();
        FieldOccupantID kitchen = Village.Build(world, "Kitchen", 40, 40, true);
        Village.Select(kitchen);

        GameHost.Run("console DamageBuilding", "frames 1");
        Assert.Equal(FieldOccupantState.Construction, Village.Get(world, kitchen).State);

        GameHost.Run("console FinishWork", "frames 2");
        Assert.Equal(FieldOccupantState.Complete, Village.Get(world, kitchen).State);
    }

    [Fact]
    public void SpawnWorkersAddsVillagersToTheWorld()
    {
        World world = GameHost.NewGame();
        int before = world.Workers.Count;

        GameHost.Run("console SpawnWorkers 3", "frames 10");

        Assert.Equal(before + 3, world.Workers.Count);
    }

    [Fact]
    public void DestroyWorkersKillsVillagers()
    {
        World world = GameHost.NewGame();
        int alive = world.Workers.Values.Count(w => !w.IsDead);

        GameHost.Run("console DestroyWorkers 2", "frames 10");

        Assert.Equal(alive - 2, world.Workers.Values.Count(w => !w.IsDead));
    }

    [Fact]
    public void TriggerQuakeShakesTheOnbuWithTheGivenIntensity()
    {
        World world = GameHost.NewGame();

        GameHost.Run("console TriggerQuake 3");

        Assert.Equal(AnimalQuakeType.ShakeBiome, world.Animal.NextQuake.Type);
        Assert.Equal(3, world.Animal.NextQuake.Intensity);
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
