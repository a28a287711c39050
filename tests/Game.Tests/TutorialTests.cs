/*
 * Drives a new game through GameHost script commands and checks the tutorial. The intro slides
 * hold the game paused until the player has gone through them and chosen. Single tutorials are
 * cleared in world.Tutorial.TutorialClearStatus, indexed by each TutorialSetting's ID. Each test
 * runs frames so the tutorial system can react, then reads the result from world state and from
 * the screen text that Commands.RenderScreen prints.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class TutorialTests
{
    [Fact]
    public void TutorialSlidesAreShownUntilThePlayerTakesTheTutorial()
    {
        World world = GameHost.NewGame();
        GameHost.Run("frames 1");
        Assert.True(world.DifficultyMode.HasTutorial);
        // The first slide is up after one frame, with time paused and nothing decided yet.
        Assert.Contains("Welcome aboard!", Commands.RenderScreen());
        Assert.True(world.Time.IsPaused);
        Assert.False(world.Tutorial.TutorialDecided);

        GameHost.Run("press ContinueButton");
        Assert.Contains("Keep your villagers fed", Commands.RenderScreen());

        // The second press ends the slides; the 60 frames let the first in-game tutorial take
        // their place.
        GameHost.Run("press ContinueButton", "frames 60");
        Assert.True(world.Tutorial.TutorialDecided && world.Tutorial.TutorialEnabled);
        Assert.DoesNotContain("Keep your villagers fed", Commands.RenderScreen());
        Assert.Contains("Take a breath", Commands.RenderScreen());
    }

    [Fact]
    public void PausingTheGameClearsThePauseTutorial()
    {
        World world = GameHost.NewGamePastTheIntro();
        GameHost.Run("frames 60");
        Assert.Contains("Pause the game", Commands.RenderScreen());
        TutorialSetting pause = Game.Settings.TutorialSettings.First(t => t.name == "TutorialPause");

        GameHost.Run("action General/Pause", "frames 200");

        Assert.True(world.Tutorial.TutorialClearStatus[pause.ID]);
        Assert.DoesNotContain("Pause the game", Commands.RenderScreen());
    }

    [Fact]
    public void KnowledgeObjectiveIsFulfilledOnlyAtItsAmount()
    {
        World world = GameHost.NewGame();
        GameHost.Run("frames 60");
        TutorialSetting knowledge = Game.Settings.TutorialSettings.First(t => t.name == "TutorialKnowledge");
        // Zeroed so the amounts added below are the whole total: 99 leaves the objective
        // uncleared, and one more clears it.
        world.Research.KnowledgeAmount = 0;

        GameHost.Run("console AddKnowledge 99", "frames 5");
        Assert.False(world.Tutorial.TutorialClearStatus[knowledge.ID]);

        GameHost.Run("console AddKnowledge 1", "frames 5");
        Assert.True(world.Tutorial.TutorialClearStatus[knowledge.ID]);
    }

    [Fact]
    public void ShowTutorialCommandShowsATutorialAtOnce()
    {
        GameHost.NewGamePastTheIntro();
        GameHost.Run("frames 2");

        // The tutorial is shown without any frames being run.
        GameHost.Run("console ShowTutorial TutorialKnowledge");

        Assert.Contains("Gather knowledge", Commands.RenderScreen());
    }
}
