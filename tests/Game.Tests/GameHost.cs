using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

// Starts the game as play/ does (same scenes, same typed commands), in a fresh persistent-data folder.
public static class GameHost
{
    public static string DataFolder;

    public static void StartScreen()
    {
        EngineLoop.Reset();
        ReloadStatics();
        EngineLoop.ThrowExceptions = true;
        DataFolder = Path.Combine(Path.GetTempPath(), "onbu-test-" + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable(Application.PersistentDataPathVariable, DataFolder);
        Commands.Start();
        EngineLoop.RunFrames(2);
    }

    // A new game started from the start screen as play/new-game.txt starts it; returns the running world.
    public static World NewGame(string name = "Pioneers")
    {
        StartScreen();
        return NewGameFromTheStartScreen(name);
    }

    // A new game started from the start screen that is showing, as play/new-game.txt starts it; returns the running world.
    public static World NewGameFromTheStartScreen(string name)
    {
        Run("press StartGameButton", "press NameInputField", "type " + name, "press ModeButtonPrefab(Clone)/Button", "press StartButton");
        for (int i = 0; i < 600 && !(Game.Data.FinishedLoading && Game.Data.World != null); i++)
        {
            EngineLoop.RunFrame();
        }
        Assert.True(Game.Data.FinishedLoading);
        return Game.Data.World;
    }

    // A new game (tutorial mode, the first on the start screen) past the tutorial's intro slides, a popup that pauses
    // the game and locks its input until they are clicked through.
    public static World NewGamePastTheIntro(string name = "Pioneers")
    {
        World world = NewGame(name);
        Run("frames 2");
        for (int i = 0; i < 10 && !world.Tutorial.TutorialDecided; i++)
        {
            Run("press TutorialDisplay/ContinueButton");
        }
        Assert.True(world.Tutorial.TutorialDecided);
        // For a moment after a popup closed no other can close (PopUpComponent.CanClose): that moment passes first
        for (int i = 0; i < 60 && PopUpComponent.AnyPopUpOpen(); i++)
        {
            EngineLoop.RunFrame();
        }
        Assert.False(PopUpComponent.AnyPopUpOpen());
        Assert.False(world.Time.IsPaused);
        return world;
    }

    public static void Run(params string[] lines)
    {
        foreach (string line in lines)
        {
            Commands.Run(line);
        }
    }

    // Unity reloads the scripts when play starts: the game's static state that would outlive a test begins anew.
    private static void ReloadStatics()
    {
        Game.CurrentSaveFile = null;
        Game.Data = new RuntimeData();
        ResetStatics(typeof(DevCommands), "_isInitialized");
        ResetStatics(typeof(PopUpComponent), "PopUps", "InputActions", "_unPauseOnClose", "_lastTimePopUpClosed");
        ResetStatics(typeof(AudioSystem), "CurrentClickSounds");
        ResetStatics(typeof(TwitchManager), "_instance");
    }

    // A collection is emptied, any other field gets its type's default value.
    private static void ResetStatics(Type type, params string[] names)
    {
        foreach (string name in names)
        {
            FieldInfo field = type.GetField(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            if (field.IsInitOnly)
            {
                field.FieldType.GetMethod("Clear", Type.EmptyTypes).Invoke(field.GetValue(null), null);
            }
            else
            {
                field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
            }
        }
    }
}
