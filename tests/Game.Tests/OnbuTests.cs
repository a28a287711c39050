/*
 * Checks the Onbu's HUD stats, its warnings and the horn tower's animal view. Also walks it over
 * world-map tiles into a new biome, and plays the remains epilogue through to the monument that
 * ends the game.
 */
using System.Linq;
using UnityEngine;
using Assets.Scripts.Systems;
using Xunit;

public class OnbuTests
{
    [Fact]
    public void TheHudShowsTheOnbusStatsAndAHornTowerOpensTheAnimalView()
    {
        World world = GameHost.NewGamePastTheIntro();
        GameHost.Run("console SetAnimalStat Health 0.2", "frames 2");
        AnimalStatusDisplay display = Game.SceneReferences.UIRoot.AnimalStatusDisplay;
        // The health fill mirrors the stat set to 0.2. Its colour is the one paired with the
        // Values entry 25 in the display's setting.
        Assert.Equal(world.Animal.Stats[AnimalSystem.Health], display.Health.Fill.fillAmount, 3);
        Assert.Equal(display.Health.Setting.Colors[display.Health.Setting.Values.IndexOf(25)], display.Health.Fill.color);
        Assert.True(world.Animal.NotificationDyingSent);
        // A fed, rested Onbu warns of neither hunger nor sleep; a starving one warns of hunger
        string screen = Commands.RenderScreen();
        Assert.DoesNotContain("Onbu is hungry.", screen);
        Assert.DoesNotContain("Onbu is getting sleepy.", screen);
        // Only a hunger of 0.05 brings the hunger warning. The values set before gave neither
        // warning.
        GameHost.Run("console SetAnimalStat Hunger 0.05", "frames 2");
        Assert.Contains("Onbu is hungry.", Commands.RenderScreen());

        Village.Select(Village.Build(world, "HornTower", 30, 38, true));
        GameHost.Run("press ShowAnimalButton/ShowAnimalInteractions", "frames 120");
        Assert.Equal(CameraMode.Animal, world.CameraMovement.CameraMode);
        Assert.Contains("HornWalk", Commands.RenderScreen());
    }

    [Fact]
    public void WalkingOverTheWorldMapTilesBringsTheOnbuIntoANewBiome()
    {
        World world = GameHost.NewGamePastTheIntro();
        BiomeSetting start = world.BiomeTrack.CurrentBiome;
        // The tile objects are captured before walking, so that the newly created tiles can be
        // recognised afterwards.
        BiomeTileBehaviour[] track = world.BiomeTrack.Track.Select(t => t.BiomeTileGameObject).ToArray();
        GameHost.Run("console ToggleVillagerUpkeep", "console ToggleAnimalUpkeep", "console UnlockTimeScale", "action General/MaxSpeed");
        // The map is generated at random: the Onbu walks tile after tile until one lies in another biome
        Village.RunUntil(() => world.BiomeTrack.CurrentBiome != start, 20000);
        GameHost.Run("frames 2");

        BiomeSetting biome = world.BiomeTrack.CurrentBiome;
        Assert.NotEqual(start, biome);
        // The current biome must be the one indexed by the BiomeId of the tile the Onbu stands on.
        Assert.Equal(Game.Settings.BiomeSettings[world.WorldMap.CurrentTile.BiomeId], biome);
        Assert.Equal(start, world.BiomeTrack.LastBiome);
        // The third track tile is no longer one of those captured at the start.
        Assert.DoesNotContain(world.BiomeTrack.Track[2].BiomeTileGameObject, track);
        Assert.Contains("Onbu enters a new biome: " + biome.Name.ToStringNoRTL(), Commands.RenderScreen());
    }

    [Fact]
    public void TheOnbusRemainsShowTheEpilogueWhoseMonumentEndsTheGame()
    {
        World world = GameHost.NewGamePastTheIntro();
        BiomeEventSetting remains = Game.Settings.BiomeEventSettings.Single(e => e.name == "OnbuRemains");
        // Research entries with Category None are taken as the monuments, and none of them is
        // unlocked at the start.
        ResearchSetting[] monuments = Game.Settings.ResearchSettings.Where(r => r.Category == ResearchCategory.None).ToArray();
        Assert.All(monuments, m => Assert.False(world.Research.ResearchUnlockStatus[m.ID]));

        // As BiomeSystem schedules the event of a world-map tile the Onbu walks into
        GlobalEventSystem.ScheduleEvent(world, remains);
        GameHost.Run("frames 10");
        Assert.True(Game.SceneReferences.UIRoot.DeadOnbuPanel.IsShown());
        Assert.True(world.Time.IsPaused);

        GameHost.Run("press DeadOnbuPanel/ContinueButton", "frames 60");
        // Single throws unless exactly one monument became unlocked after Continue.
        ResearchSetting monument = monuments.Single(m => world.Research.ResearchUnlockStatus[m.ID]);
        Assert.False(Game.SceneReferences.UIRoot.DeadOnbuPanel.IsShown());
        Assert.False(world.Time.IsPaused);

        // Placing that monument's occupant opens the game-end panel within 2 frames.
        AnimalTests.Place(world, monument.Occupant.name, 30, 38);
        GameHost.Run("frames 2");
        Assert.True(Game.SceneReferences.UIRoot.GameEndPanel.IsShown());
        Assert.True(world.GameEndScreenShown);
    }
}
