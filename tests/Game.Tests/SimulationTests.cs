/*
 * Exercises the world simulation inside the running game. It covers time, pause and speed actions,
 * camera views, status effects and game over. It also covers worker animation choice, plant
 * growth, notifications and the Onbu's cause of death. Each test starts a new game past the intro,
 * drives it with actions, console commands and frame counts, then reads World state or the
 * rendered screen. Several tests unlock the time scale and run at maximum speed so long spans of
 * game time fit within RunUntil's limits. Trees, the one helper, collects the IDs of field
 * occupants that use given settings.
 */
using Assets.Scripts.Gameplay.Events;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// In-game world simulation through the running game.
public class SimulationTests
{
    [Fact]
    public void FramesAdvanceTheWorldClockShownOnTheTopBar()
    {
        World world = GameHost.NewGamePastTheIntro();
        double before = world.Time.Time;
        Assert.Contains("Day 0, 06:00", Commands.RenderScreen());

        // Three steps faster (4x): one game hour (SecondsPerDay / 24 = 25 s) is 375 frames of 1/60 s
        GameHost.Run("action General/Faster", "action General/Faster", "action General/Faster", "frames 400");

        // 400 frames at 4x give about 26.7 s of game time (400 / 60 × 4), just past the 25 s hour.
        // The range 25 to 30 leaves some slack, and the clock reads 07:00.
        Assert.InRange(world.Time.Time - before, 25.0, 30.0);
        Assert.Contains("Day 0, 07:00", Commands.RenderScreen());
    }

    [Fact]
    public void PauseActionStopsGameTimeAndPressingItAgainResumes()
    {
        World world = GameHost.NewGamePastTheIntro();

        // The 60 frames after the pause let it take hold before the time is recorded; the next 60
        // must then leave game time unchanged.
        GameHost.Run("action General/Pause", "frames 60");
        double paused = world.Time.Time;
        GameHost.Run("frames 60");
        Assert.True(world.Time.IsPaused);
        Assert.Equal(paused, world.Time.Time);
        // Pausing also sets the engine's timeScale to 0.
        Assert.Equal(0f, Time.timeScale);

        GameHost.Run("action General/Pause", "frames 60");
        Assert.False(world.Time.IsPaused);
        // 60 frames at normal speed are 1 s, so more than 0.9 s must pass once unpaused.
        Assert.True(world.Time.Time > paused + 0.9);
    }

    [Fact]
    public void SpeedActionsSetTheTimeScaleUpToTheMaximum()
    {
        World world = GameHost.NewGamePastTheIntro();
        // Locks the cap first, so MaxSpeed is expected to reach 4 rather than 100.
        GameHost.Run("console UnlockTimeScale false");

        // Faster goes from 1 to 2, MaxSpeed jumps to the cap of 4, and ResetSpeed returns to 1.
        GameHost.Run("action General/Faster");
        Assert.Equal(2, world.Time.SelectedTimeScale);
        GameHost.Run("action General/MaxSpeed");
        Assert.Equal(4, world.Time.SelectedTimeScale);
        GameHost.Run("action General/ResetSpeed");
        Assert.Equal(1, world.Time.SelectedTimeScale);

        // The dev console lifts the cap to 100
        GameHost.Run("console UnlockTimeScale", "action General/MaxSpeed");
        Assert.Equal(100, world.Time.SelectedTimeScale);
    }

    [Fact]
    public void ViewActionsMoveTheCameraIntoTheChosenView()
    {
        World world = GameHost.NewGamePastTheIntro();
        Vector3 strategyPosition = Camera.main.transform.position;
        Assert.Equal(CameraMode.Strategy, world.CameraMovement.CameraMode);
        // a view is chosen between camera transitions (TransitionTo drops a request during one)
        Village.RunUntil(() => !world.CameraMovement.IsInCameraTransition, 300);

        GameHost.Run("action General/AnimalView", "frames 300");

        Assert.Equal(CameraMode.Animal, world.CameraMovement.CameraMode);
        // Only a changed camera position is checked, not where the animal view puts the camera.
        Assert.NotEqual(strategyPosition, Camera.main.transform.position);
    }

    [Fact]
    public void StatusEffectFromTheConsoleRaisesPoisonAndExpiresAfterItsTime()
    {
        World world = GameHost.NewGamePastTheIntro();
        StatusEffectSetting fog = Game.Settings.StatusEffectSettings.Single(s => s.name == "PoisonFog");

        GameHost.Run("console AddStatusEffect PoisonFog", "frames 2");
        StatusEffect effect = world.StatusEffects.GetStatusEffect(fog);
        Assert.NotNull(effect);
        // With the fog active, GetPoisonType raises a base of None to Low.
        Assert.Equal(PoisonType.Low, BiomeSystem.GetPoisonType(world, PoisonType.None));

        // At the unlocked top speed (100 s a second) until it ends; a poison cloud the Onbu walks into on the map starts it anew
        GameHost.Run("console UnlockTimeScale", "action General/MaxSpeed");
        Village.RunUntil(() => world.StatusEffects.GetStatusEffect(fog) == null, 600);

        // The effect must last at least its duration and end at most two frames late. At 100 game
        // seconds per real second, one 1/60 s frame is 100 / 60 s of game time, so the tolerance
        // is 2 × 100 / 60 ≈ 3.3 s.
        Assert.InRange(world.Time.Time - effect.StartTime, fog.Time.Seconds, fog.Time.Seconds + 2 * 100 / 60f);
    }

    [Fact]
    public void WhenEveryVillagerDiesTheGameIsOverAndContinueReturnsToTheStartScreen()
    {
        World world = GameHost.NewGamePastTheIntro();

        // Destroys as many workers as the world holds, leaving none alive.
        GameHost.Run("console DestroyWorkers " + world.Workers.Count, "frames 5");

        Assert.True(world.IsGameOver);
        Assert.True(world.Time.IsPaused);
        Assert.Contains("Workers died", Commands.RenderScreen());
        GameHost.Run("press ContinueButton", "frames 5");
        // SceneReferences is null once the main scene is left, and the start menu renders again.
        Assert.Null(Game.SceneReferences);
        Assert.Contains("StartGameButton", Commands.RenderScreen());
    }

    [Fact]
    public void WorkerAnimationPicksItsFrameVariantByWeight()
    {
        World world = GameHost.NewGamePastTheIntro();
        // Every animation variant gets a second frame variant; the first one weighs nothing
        foreach (WorkerAnimation animations in Game.Settings.WorkerAnimation)
        {
            foreach (AnimationVariant[] variants in animations.Animations.Select(a => a.Variants))
            {
                for (int i = 0; i < variants.Length; i++)
                {
                    FrameVariant only = variants[i].FrameVariants[0];
                    // Both frame variants reuse the original frames, so only their weights differ.
                    // With weights 0 and 1, every worker is expected to end on index 1.
                    variants[i].FrameVariants = new[] { new FrameVariant { Weight = 0, Frames = only.Frames }, new FrameVariant { Weight = 1, Frames = only.Frames } };
                }
            }
        }
        foreach (Worker worker in world.Workers.Values)
        {
            // Each worker is flagged with ReloadAnimationEffects so the changed variants are read
            // during the 30 frames that follow.
            worker.ReloadAnimationEffects = true;
        }

        EngineLoop.RunFrames(30);

        Assert.All(world.Workers.Values, w => Assert.Equal(1, w.FrameVariantIndex));
    }

    [Fact]
    public void VegetationGrowsNewTreesAndThePoisonedOnbuGrowsPoisonPlants()
    {
        World world = GameHost.NewGamePastTheIntro();
        OccupantSettings tree = Game.Settings.OccupantSettings.Single(o => o.name == "Tree");
        // Single requires the settings to list exactly one poison plant.
        OccupantSettings shroom = Game.Settings.AnimalStatSettings.PoisonPlantOccupants.Single();
        // IDs of trees present at the start, so only trees grown later count as new.
        var before = Trees(world, tree);

        // TreeGrowth spawns every 30-60 s, poison plants every 30-90 s; 200 s of game time at the unlocked top speed
        GameHost.Run("console SetAnimalStat Poison 0.5", "console UnlockTimeScale", "action General/MaxSpeed");
        // Waits until there is both a tree ID not seen before and at least one poison plant.
        Village.RunUntil(() => Trees(world, tree).Except(before).Any() && Trees(world, shroom).Any(), 120);

        Assert.NotEmpty(Trees(world, tree).Except(before));
        Assert.NotEmpty(Trees(world, shroom));
    }

    /// <summary>
    /// Walks the occupants by index and keeps the ID values of those whose settings equal the given
    /// object. The helper works for any settings, which is how it also finds the poison plants.
    /// </summary>
    private static HashSet<ushort> Trees(World world, OccupantSettings tree)
    {
        var ids = new HashSet<ushort>();
        for (int i = 0; i < world.FieldOccupants.Count; i++)
        {
            FieldOccupant occupant = world.FieldOccupants.GetByIndex(i);
            if (occupant.Settings == tree)
            {
                ids.Add(occupant.ID.ID);
            }
        }
        return ids;
    }

    [Fact]
    public void NotificationPlaysItsSoundUnderTheSoundEffectParent()
    {
        GameHost.NewGamePastTheIntro();
        Transform parent = Game.SceneReferences.SoundEffectParent;
        AudioClip clip = Game.Settings.AudioSettings.DefaultNotificationNormal.Clip;
        // Counts sources already holding that clip under the parent, so sources from earlier
        // notifications do not disturb the check.
        int before = parent.GetComponentsInChildren<AudioSource>().Count(s => s.clip == clip);

        GameHost.Run("console AddNotification NotificationResearched", "frames 1");

        // One more pooled AudioSource there with the default notification clip (placeholder clips have no length to play)
        Assert.Equal(before + 1, parent.GetComponentsInChildren<AudioSource>().Count(s => s.clip == clip));
    }

    [Fact]
    public void OnbusDeathIsBlamedOnTheLargestDamageStatistic()
    {
        World world = GameHost.NewGamePastTheIntro();

        // Poison above its threshold hurts the Onbu each heartbeat and is counted as poison damage
        GameHost.Run("console SetAnimalStat Poison 1", "frames 120");
        // Some poison damage must be recorded before health is set to zero, so poison is the
        // largest statistic when the Onbu dies.
        Assert.True(world.Statistics.PoisonDamageStat.Sum > 0);
        GameHost.Run("console SetAnimalStat Health 0", "frames 2");

        Assert.True(world.IsGameOver);
        Assert.Equal("Onbu died poison", world.GameOverReason);
    }
}
