using System;
using System.IO;
using UnityEngine;
using Xunit;

// Starts the game as play/ does (same scenes, same typed commands), in a fresh persistent-data folder.
public static class GameHost
{
    public static string DataFolder;

    public static void StartScreen()
    {
        EngineLoop.Reset();
        EngineLoop.ThrowExceptions = true;
        DataFolder = Path.Combine(Path.GetTempPath(), "onbu-test-" + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable(Application.PersistentDataPathVariable, DataFolder);
        Game.CurrentSaveFile = null;
        Commands.Start();
        EngineLoop.RunFrames(2);
    }

    // A new game started from the start screen as play/new-game.txt starts it; returns the running world.
    public static World NewGame(string name = "Pioneers")
    {
        StartScreen();
        Run("press StartGameButton", "press NameInputField", "type " + name, "press ModeButtonPrefab(Clone)/Button", "press StartButton");
        for (int i = 0; i < 600 && !(Game.Data.FinishedLoading && Game.Data.World != null); i++)
        {
            EngineLoop.RunFrame();
        }
        Assert.True(Game.Data.FinishedLoading);
        return Game.Data.World;
    }

    public static void Run(params string[] lines)
    {
        foreach (string line in lines)
        {
            Commands.Run(line);
        }
    }
}
