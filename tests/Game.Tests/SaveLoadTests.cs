/*
 * Tests saving, loading, autosaving, deleting and version checks of save files through the pause
 * menu and the start screen. StandardGame and SettleWorldMap bring a new game to a state a save
 * accepts, and other test classes reuse both. SaveAs drives the pause menu's save dialog. Contents
 * reduces a world to strings, so a loaded world can be compared with the saved one. WriteSave
 * writes .onbu files by hand as a Deflate-compressed binary header, to see how the start screen
 * treats truncated or outdated saves. WaitForWorld runs frames until a load finishes.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using Assets.Scripts.UI.Components.StartScreen;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class SaveLoadTests
{
    // A Standard-mode game (no tutorial popup over the pause menu) started from the start screen; skips the intro.
    public static World StandardGame(string name, params string[] difficulty)
    {
        GameHost.StartScreen();
        // Types the game's name and picks Standard mode before any difficulty commands run.
        GameHost.Run("press StartGameButton", "press NameInputField", "type " + name, "press ModeButtonPrefab(Clone)/Button \"Standard\"");
        // The caller's extra commands, such as difficulty toggles, run between choosing the mode
        // and pressing Start.
        GameHost.Run(difficulty);
        GameHost.Run("press StartButton", "key escape");
        // Runs up to 600 frames until loading is done and a world exists. There is no assertion
        // here; the settle below asserts.
        for (int i = 0; i < 600 && !(Game.Data.FinishedLoading && Game.Data.World != null); i++)
        {
            EngineLoop.RunFrame();
        }
        SettleWorldMap();
        return Game.Data.World;
    }

    // A new world's map moves its origin once or twice (one rebuild right after another, on the map thread);
    // a save needs it settled (SaveGamePanel disables its button meanwhile, MapSection.Save needs the waypoints).
    public static void SettleWorldMap()
    {
        // calm counts consecutive frames without a rebuild and drops to 0 on any rebuild. Two calm
        // frames in a row end the loop, so a rebuild that starts right after another is still
        // waited out. For example, rebuilding, calm, rebuilding, calm, calm stops after the fifth
        // frame.
        for (int i = 0, calm = 0; i < 600 && calm < 2; i++)
        {
            EngineLoop.RunFrame();
            calm = Game.Data.World.WorldMap.IsRebuilding ? 0 : calm + 1;
        }
        // Fails if 600 frames pass without two calm frames in a row.
        Assert.False(Game.Data.World.WorldMap.IsRebuilding);
    }

    // What a world holds: its workers, occupants, the animal's state and the world map's sections.
    private static string[] Contents(World world)
    {
        // Workers are described by ID and name, occupants by setting and position, and sections by
        // position, seed and waypoint index. Sorting makes the order of the collections
        // irrelevant.
        return world.Workers.Values.Select(w => "worker " + w.ID + " " + w.Name)
            .Concat(Enumerable.Range(0, world.FieldOccupants.Count).Select(i => world.FieldOccupants.GetByIndex(i))
                .Select(o => "occupant " + o.Settings.name + "@" + o.Position))
            .Concat(world.WorldMap.MapSections.SelectMany(c => c).Select(m => "section " + m.GlobalPosition + " " + m.Seed + " " + m.WaypointTile.Index))
            .OrderBy(x => x)
            .Append("animal " + world.Animal.MovementState + " map " + world.WorldMap.GlobalMapPositionX + "," + world.WorldMap.GlobalMapPositionY)
            .ToArray();
    }

    private static void WriteSave(string name, uint version, bool corruptWorld)
    {
        // The whole file is Deflate-compressed. Disposing the writer flushes the compressor and
        // closes the file.
        using (var writer = new BinaryWriter(new DeflateStream(File.Create(Path.Combine(SaveSystem.SaveFileFolderPath, name + ".onbu")), CompressionMode.Compress)))
        {
            // The header is the version, the name and a false flag. Without corruptWorld the file
            // ends here.
            writer.Write(version);
            writer.Write(name);
            writer.Write(false);
            if (corruptWorld)
            {
                // Default difficulty and the first difficulty mode's GUID are written, then three
                // stray bytes. Loading runs out of data, which gives the end-of-stream message the
                // corrupt-save test expects.
                new DifficultySettings().Save(writer);
                writer.Write(Game.Settings.DifficultyModeSettings[0].PersistentGUID);
                writer.Write(new byte[] { 1, 2, 3 });
            }
        }
    }

    private static void SaveAs(string name)
    {
        // Opens the pause menu, picks a new save slot, types the name into the dialog and confirms
        // it.
        GameHost.Run("key escape", "frames 2", "press SaveGameButton", "press CreateNewSavePrefab(Clone)/Button",
            "frames 1", "press SaveButton", "press InputDialog/InputField", "type " + name, "press InputDialog/YesButton");
    }

    private static void WaitForWorld()
    {
        for (int i = 0; i < 600 && !(Game.Data.FinishedLoading && Game.Data.World != null); i++)
        {
            EngineLoop.RunFrame();
        }
        // Only FinishedLoading is asserted; callers check the world itself.
        Assert.True(Game.Data.FinishedLoading);
    }

    [Fact]
    public void SavingFromThePauseMenuWritesANamedSave()
    {
        World world = StandardGame("Pioneers");
        SaveAs("Camp");

        // An autosave may be listed too, but exactly one manual save must exist.
        SaveFileInformation save = SaveSystem.GetAllSaveFiles().Single(s => !s.AutoSave);
        Assert.Equal("Camp", save.Name);
        Assert.Equal(Path.Combine(SaveSystem.SaveFileFolderPath, "Camp.onbu"), save.FilePath);
        Assert.Equal(SaveSystem.VERSION, save.Version);
        Assert.Equal("Camp", Game.CurrentSaveFile.Name);

        // Picking the entry overwrites it after the confirmation
        File.SetLastWriteTimeUtc(save.FilePath, new System.DateTime(2000, 1, 1));
        GameHost.Run("press SaveGameButton", "press SaveButtonPrefab(Clone)/Button \"Camp\"", "press SaveButton", "press SaveGamePanel/ConfirmationDialog/YesButton");
        Assert.True(File.GetLastWriteTimeUtc(save.FilePath).Year > 2000);
        // The save it overwrote stays beside it as a backup, which the list doesn't show as a save
        Assert.True(File.Exists(save.FilePath + ".bak"));
        Assert.Equal("Camp", SaveSystem.GetAllSaveFiles().Single(s => !s.AutoSave).Name);
    }

    [Fact]
    public void ASaveLoadedFromTheStartScreenBringsBackOccupantsAndWorkers()
    {
        World world = StandardGame("Pioneers");
        SaveAs("Camp");
        string[] saved = Contents(world);
        Assert.NotEmpty(world.Workers);

        // The list starts at the newer autosave; the d-pad moves down to the save
        GameHost.Run("press ExitToMainMenuButton", "frames 3", "gamepad", "press LoadGameButton", "stick dpad 0 -1", "stick dpad 0 0", "press LoadButton");
        WaitForWorld();

        // The loaded world is a new instance, yet its Contents match the saved ones entry for
        // entry.
        Assert.NotSame(world, Game.Data.World);
        Assert.Equal("Camp", Game.CurrentSaveFile.Name);
        Assert.False(Game.CurrentSaveFile.AutoSave);
        Assert.Equal(saved, Contents(Game.Data.World));
    }

    [Fact]
    public void ExitToTheMenuAutosavesAndResumeLoadsThatSave()
    {
        World world = StandardGame("Pioneers");
        // Sawmill, the first of the settings' research, under way in a library
        Village.Build(world, "Library", 40, 40);
        GameHost.Run("press TechTreeButton", "frames 2", "press CategoryButtonPrefab(Clone)/Button \"Resources\"",
            "press ResearchPrefab(Clone)/Button \"Sawmill\"", "press BackButton", "press MaxSpeedButton");
        // Waits for some progress, so the saved amount is above zero and can be compared after
        // resuming.
        Village.RunUntil(() => world.Research.CurrentResearchAmount > 0, 3000);
        GameHost.Run("press NormalSpeedButton");
        SettleWorldMap();
        string[] saved = Contents(world);
        float progress = world.Research.CurrentResearchAmount;

        GameHost.Run("key escape", "frames 2", "press ExitToMainMenuButton", "frames 3");
        Assert.True(File.Exists(Path.Combine(SaveSystem.SaveFileFolderPath, "Pioneers (Autosave).onbu")));
        Assert.Contains("ResumeButton", Commands.RenderScreen());

        GameHost.Run("press ResumeButton");
        WaitForWorld();

        Assert.True(Game.CurrentSaveFile.AutoSave);
        // Only the counts and the worker IDs are compared here. Progress may grow in the frames
        // after loading, hence the >= check.
        Assert.Equal(saved.Length, Contents(Game.Data.World).Length);
        Assert.Equal(world.Workers.Keys.OrderBy(k => k), Game.Data.World.Workers.Keys.OrderBy(k => k));
        // The loaded research is the settings object itself: Sawmill, at index 0.
        Assert.Same(Game.Settings.ResearchSettings[0], Game.Data.World.Research.CurrentResearch);
        Assert.True(Game.Data.World.Research.CurrentResearchAmount >= progress);
    }

    [Fact]
    public void ACorruptSaveShowsTheLoadErrorAndReturnsToTheStartScreen()
    {
        GameHost.StartScreen();
        WriteSave("Broken", SaveSystem.VERSION, true);
        // The file is written after the start screen is up, so the scene is reloaded to list it.
        SceneManager.LoadScene(Scenes.Startscreen);
        EngineLoop.RunFrames(2);

        // Resume takes the broken save. Within 100 frames the load fails, no world remains and the
        // error popup shows.
        GameHost.Run("press ResumeButton", "frames 100");
        Assert.Null(Game.Data.World);
        Assert.Contains("Title \"The save could not be loaded.\"", Commands.RenderScreen());
        Assert.Contains("Unable to read beyond the end of the stream.", Commands.RenderScreen());

        // Closing the error returns to the start screen, where Resume still shows because the file
        // is still there.
        GameHost.Run("press ErrorPopup/CloseButton", "frames 100");
        Assert.Equal(Scenes.Startscreen, SceneManager.ActiveSceneName);
        Assert.Contains("ResumeButton", Commands.RenderScreen());
    }

    [Fact]
    public void AGameWithoutSavesCannotOpenTheSaveOrLoadPanel()
    {
        // The difficulty commands turn NoSaves on before Start is pressed.
        StandardGame("Hardy", "frames 1", "press DifficultyButton", "press NoSavesToggle", "press DifficultyBackButton");
        GameHost.Run("key escape", "frames 2");

        Assert.True(Game.Data.World.Difficulty.NoSaves);
        Assert.Contains("SaveGameButton [ExposedButton, disabled]", Commands.RenderScreen());
        Assert.Contains("LoadGameButton [ExposedButton, disabled]", Commands.RenderScreen());
    }

    [Fact]
    public void ASceneStartedWithoutASaveFileIsNeverWritten()
    {
        GameHost.StartScreen();
        // Loading Main directly, without a game started from the start screen, gives a save named
        // Editor Save that Save does not write.
        SceneManager.LoadScene(Scenes.Main);
        WaitForWorld();

        Assert.Equal("Editor Save", Game.CurrentSaveFile.Name);
        SaveSystem.Save(Game.CurrentSaveFile);
        Assert.Empty(Directory.GetFiles(SaveSystem.SaveFileFolderPath));
    }

    [Fact]
    public void DeletingASaveAfterConfirmingRemovesItsFiles()
    {
        GameHost.StartScreen();
        WriteSave("Old", SaveSystem.VERSION, true);
        // An empty backup beside the save; a confirmed delete removes both files.
        File.WriteAllText(Path.Combine(SaveSystem.SaveFileFolderPath, "Old.onbu.bak"), "");
        SceneManager.LoadScene(Scenes.Startscreen);
        EngineLoop.RunFrames(2);

        GameHost.Run("press LoadGameButton", "press LoadGamePanel/DeleteButton", "press DeleteSaveConfirmationDialog/NoButton");
        // Answering No keeps both files.
        Assert.Equal(2, Directory.GetFiles(SaveSystem.SaveFileFolderPath).Length);

        GameHost.Run("press LoadGamePanel/DeleteButton", "press DeleteSaveConfirmationDialog/YesButton");
        Assert.Empty(Directory.GetFiles(SaveSystem.SaveFileFolderPath));
        // With no saves left, the start screen drops its load button.
        Assert.DoesNotContain("LoadGameButton", Commands.RenderScreen());
    }

    [Fact]
    public void SavesOutsideTheCompatibleVersionsAreListedButCannotBeResumed()
    {
        GameHost.StartScreen();
        // A header-only file with version 50; it is the newest file and falls outside the
        // compatible range.
        WriteSave("Ancient", 50, false);
        Assert.False(SaveSystem.IsCompatible(SaveSystem.GetNewestSaveFile()));
        // The header carries no difficulty mode, so the default mode is reported.
        Assert.Equal(Game.Settings.DifficultyModeSettings.Single(d => d.IsDefault), SaveSystem.GetNewestSaveFile().DifficultyMode);
        // LASTCOMPATIBLEVERSION is itself compatible, while anything above VERSION is not.
        Assert.True(SaveSystem.IsCompatible(new SaveFileInformation { Version = SaveSystem.LASTCOMPATIBLEVERSION }));
        Assert.False(SaveSystem.IsCompatible(new SaveFileInformation { Version = SaveSystem.VERSION + 1 }));

        SceneManager.LoadScene(Scenes.Startscreen);
        EngineLoop.RunFrames(2);

        string screen = Commands.RenderScreen();
        Assert.Contains("LoadGameButton", screen);
        // The outdated save keeps the load button, but Resume is not offered for it.
        Assert.DoesNotContain("ResumeButton", screen);
    }
}
