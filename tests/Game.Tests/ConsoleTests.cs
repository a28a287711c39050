/*
 * Checks the developer console and its commands. Opening the console turns input maps off. Its
 * cheat, spawn, animation, UI, temperature, key-binding, screenshot and FPS commands go through
 * GameHost.Run, and their effects are read back from the world, the Onbu's animator, the text of
 * Commands.RenderScreen or files in GameHost.DataFolder.
 */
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
        InputActionMap ui = Game.Settings.PlayerInput.actions.FindActionMap("UI");
        Assert.True(ui.enabled);

        // While the console is open, both the UI and General action maps are disabled.
        GameHost.Run("key backquote");
        Assert.True(Game.SceneReferences.Console.IsActive);
        Assert.False(ui.enabled);
        Assert.False(Game.Settings.PlayerInput.actions.FindActionMap("General").enabled);

        GameHost.Run("key backquote");
        Assert.False(Game.SceneReferences.Console.IsActive);
        Assert.True(ui.enabled);
    }

    [Fact]
    public void ToggleBiomeProgressionHoldsTheOnbuAtItsPlaceOnTheMap()
    {
        World world = GameHost.NewGamePastTheIntro();

        GameHost.Run("console ToggleBiomeProgression");
        // the Onbu gets up and walks, but not along the map
        for (int i = 0; i < 600 && world.Animal.Stats[(int)AnimalSystem.Speed] == 0; i++)
        {
            // Bounded at 600 frames, then 5 more so the walk has settled before the checks.
            EngineLoop.RunFrame();
        }
        GameHost.Run("frames 5");

        Assert.True(world.Animal.Stats[(int)AnimalSystem.Speed] > 0);
        // BiomeProgress stays at 0 although the speed is above zero.
        Assert.Equal(0f, world.WorldMap.BiomeProgress);
    }

    [Fact]
    public void CheatCommandsActOnTheSelectedBuilding()
    {
        World world = GameHost.NewGamePastTheIntro();
        FieldOccupantID kitchen = Village.Build(world, "Kitchen", 40, 40, true);
        Village.Select(kitchen);

        // DamageBuilding acts on the selected kitchen and puts it back into Construction.
        // FinishWork then completes it within 2 frames.
        GameHost.Run("console DamageBuilding", "frames 1");
        Assert.Equal(FieldOccupantState.Construction, Village.Get(world, kitchen).State);

        GameHost.Run("console FinishWork", "frames 2");
        Assert.Equal(FieldOccupantState.Complete, Village.Get(world, kitchen).State);
    }

    [Fact]
    public void SpawnWorkersFromBiomeGivesThemTheBiomesSkinColours()
    {
        World world = GameHost.NewGame();
        int before = world.Workers.Count;

        GameHost.Run("console SpawnWorkersFromBiome Desert 1", "frames 10");

        Assert.Equal(before + 1, world.Workers.Count);
        // every skin colour of the desert's range has blue 0.5
        Assert.Equal(0.5, world.Workers.Values.Last().SkinColor.b, 3);
    }

    [Fact]
    public unsafe void SpawnWorkerOnPositionAndPaintGroundActOnTheClickedCell()
    {
        World world = GameHost.NewGamePastTheIntro();
        GridPosition cell = BuildingTests.FreeCell(world, new GridPosition(1, 1));
        int before = world.Workers.Count;

        // The count argument spawns 2 workers at the clicked cell, and the last one must land
        // within 1 unit of it.
        GameHost.Run("console SpawnWorkerOnPosition 2", $"click {cell.X} {cell.Y}", "frames 1");
        Assert.Equal(before + 2, world.Workers.Count);
        Assert.True(Vector2.Distance(cell.ToVector2, world.Workers.Values.Last().Position) < 1);

        // Picks the other of ground types 0 and 1. A cell of type 0 gets 1 and a cell of type 1
        // gets 0, so the paint must change the cell.
        byte other = (byte)(1 - world.Field(cell)->Type);
        GameHost.Run($"console PaintGround {Game.Settings.Fields[other].name} 1", $"click {cell.X} {cell.Y}", "frames 1");
        Assert.Equal(other, world.Field(cell)->Type);
    }

    [Fact]
    public void OnbuCommandsShakeItAndPlayItsAnimations()
    {
        World world = GameHost.NewGamePastTheIntro();
        Animator animator = Game.SceneReferences.AnimalAnimator;

        // All four commands are issued before 10 frames run. Call and Happy show on animator
        // layers 1 and 2.
        GameHost.Run("console Shake", "console AnimalHappy", "console AnimalCall", "console AnimalWalk", "frames 10");

        Assert.True(animator.GetCurrentAnimatorStateInfo(1).IsName("BigAnimal_Call"));
        Assert.True(animator.GetCurrentAnimatorStateInfo(2).IsName("Onbu_Happy"));
        // After 50 more frames the shake has set a low-trust quake and layer 0 plays the sitting
        // shake.
        GameHost.Run("frames 50");
        Assert.Equal(AnimalQuakeType.ShakeLowTrust, world.Animal.NextQuake.Type);
        Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Onbu_ShakeSitting"));
        // The player log in the data folder must not contain "does not exist" after these
        // commands.
        Assert.DoesNotContain("does not exist", File.ReadAllText(Path.Combine(GameHost.DataFolder, "Player.log")));
    }

    [Fact]
    public void HideUIHidesTheWholeOverlayAndShowsItAgain()
    {
        GameHost.NewGame();

        // HideUI with no argument hides the overlay, and with false it shows it again. This is
        // seen in the screen text.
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
        // ResetTemperature clears the debug override flag.
        Assert.False(Game.Data.DebugData.DebugTemperatureSet);
    }

    [Fact]
    public void RegisteredKeyRunsItsCommandOnlyWhenCheatKeysAreAllowed()
    {
        World world = GameHost.NewGame();
        int knowledge = world.Research.KnowledgeAmount;
        // With recording mode off, the F5 binding registered here must not run.
        GameHost.Run("console RecordingMode false", "console RegisterCommand F5 \"AddKnowledge 10\"");

        GameHost.Run("key F5");
        Assert.Equal(knowledge, world.Research.KnowledgeAmount);

        // RecordingMode with no argument turns it on, and then F5 adds the bound 10 knowledge.
        GameHost.Run("console RecordingMode", "key F5");
        Assert.Equal(knowledge + 10, world.Research.KnowledgeAmount);
    }

    [Fact]
    public void HomeKeyWritesNumberedScreenshots()
    {
        GameHost.NewGame();

        // Two Home presses give files numbered 1 and 2 in the data folder.
        GameHost.Run("console RecordingMode", "key Home", "key Home");

        Assert.True(File.Exists(Path.Combine(GameHost.DataFolder, "Screenshot1.png")));
        Assert.True(File.Exists(Path.Combine(GameHost.DataFolder, "Screenshot2.png")));
    }

    [Fact]
    public void ShowFPSWindowTogglesTheFrameRateWindow()
    {
        GameHost.NewGame();

        // After 90 frames the window shows a measured rate formatted like "59.87 fps". The second
        // call hides it.
        GameHost.Run("console ShowFPSWindow", "frames 90");
        Assert.Matches("FpsDebugInfo\\s+Text \"\\d+\\.\\d\\d fps\"", Commands.RenderScreen());

        GameHost.Run("console ShowFPSWindow");
        Assert.DoesNotContain("FpsDebugInfo", Commands.RenderScreen());
    }
}
