using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

// Starts the game as play/ does, in a fresh persistent-data folder.
public static class GameHost
{
    public static string DataFolder;

    public static void Load(string scene)
    {
        EngineLoop.Reset();
        EngineLoop.ThrowExceptions = true;
        DataFolder = Path.Combine(Path.GetTempPath(), "onbu-test-" + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable(Application.PersistentDataPathVariable, DataFolder);
        Game.CurrentSaveFile = null;
        Scenes.Register();
        SceneManager.LoadScene(scene);
        EngineLoop.RunFrames(2);
    }
}
