/*
 * Drives the research tree through its UI and checks the research state kept in world.Research.
 * Tests open the tree with TechTreeButton, switch categories by their buttons' labels and press
 * research entries. They then compare CurrentResearch and ResearchSystem.IsFutureResearch with
 * settings fetched by name through Research. A library built with Village.Build provides the
 * researchers who work through the queue. Max speed together with Village.RunUntil lets that
 * progress happen.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public unsafe class ResearchTests
{
    /// <summary>
    /// First throws if no research setting has that name, so a renamed setting fails the test at
    /// the lookup.
    /// </summary>
    private static ResearchSetting Research(string name) => Game.Settings.ResearchSettings.First(r => r.name == name);

    [Fact]
    public void TheTechTreeButtonOpensTheResearchTree()
    {
        GameHost.NewGamePastTheIntro();

        GameHost.Run("press TechTreeButton", "frames 2");

        string screen = Commands.RenderScreen();
        Assert.Contains("ResearchWindow", screen);
        // Masonry is the entry shown in the category the tree opens on.
        Assert.Contains("ResearchTitle \"Masonry\"", screen);
        // A free research shows no knowledge cost; Preservation shows its own
        Assert.DoesNotContain("ResearchKnowledge", screen);
        Assert.Contains("Label \"Resources\"", screen);

        // A press addresses a cloned category button by prefab path and label text, which picks
        // one clone among several.
        GameHost.Run("press CategoryButtonPrefab(Clone)/Button \"Resources\"");
        Assert.Contains("ResearchTitle \"Sawmill\"", Commands.RenderScreen());
        GameHost.Run("press CategoryButtonPrefab(Clone)/Button \"Onbu\"", "frames 2");
        Assert.Contains("ResearchTitle \"Preservation\"", Commands.RenderScreen());
        // Preservation's cost of 10 is relied on below, where 15 knowledge added leaves 5.
        Assert.Contains("ResearchKnowledge \"10\"", Commands.RenderScreen());
    }

    [Fact]
    public void ClickingAResearchStartsItAndClickingItAgainCancelsIt()
    {
        World world = GameHost.NewGamePastTheIntro();
        GameHost.Run("press TechTreeButton", "frames 2");

        // Without a label, the press takes the first research entry, Masonry. With nothing
        // running, it starts at once.
        GameHost.Run("press ResearchPrefab(Clone)/Button", "frames 2");
        Assert.Equal(Research("Research_Masonry"), world.Research.CurrentResearch);
        Assert.True(world.Research.CurrentResearchStarted);

        // Another research, clicked while this one runs, asks first: No leaves it out of the queue
        GameHost.Run("press CategoryButtonPrefab(Clone)/Button \"Resources\"", "press ResearchPrefab(Clone)/Button \"Sawmill\"", "press NoButton", "frames 2");
        Assert.Equal(Research("Research_Masonry"), world.Research.CurrentResearch);
        // The out value is discarded; only whether Sawmill is queued matters here.
        Assert.False(ResearchSystem.IsFutureResearch(world, Research("Research_Sawmill"), out int _));
        GameHost.Run("press CategoryButtonPrefab(Clone)/Button \"Village\"");

        // Back in the Village category, pressing the running research asks whether to cancel it.
        GameHost.Run("press ResearchPrefab(Clone)/Button");
        Assert.Contains("Are you sure you want to cancel Masonry?", Commands.RenderScreen());
        GameHost.Run("press YesButton", "frames 2");
        Assert.Null(world.Research.CurrentResearch);

        // Shift queues a research for later
        GameHost.Run("press CategoryButtonPrefab(Clone)/Button \"Resources\"", "hold leftShift", "press ResearchPrefab(Clone)/Button \"Sawmill\"", "release leftShift");
        Assert.Null(world.Research.CurrentResearch);
        Assert.True(ResearchSystem.IsFutureResearch(world, Research("Research_Sawmill"), out int _));

        // Preservation, hovered as it is clicked, shows its tooltip and, over the research it needs first, its line
        GameHost.Run("press CategoryButtonPrefab(Clone)/Button \"Onbu\"", "press ResearchPrefab(Clone)/Button \"Preservation\"", "frames 2");
        Assert.True(ResearchSystem.IsFutureResearch(world, Research("Research_Preservation"), out int _));
        string screen = Commands.RenderScreen();
        Assert.Contains("NameLabel \"Preservation\"", screen);
        // The render dump nests the line renderer under Lines0, so the indentation is part of the
        // match.
        Assert.Contains("Lines0\n      LineRendererPrefab(Clone) [line]", screen);
        Assert.Contains("KnowledgeCostLabel \"Knowledge cost: 10\"", screen);

        // Researchers in a library take the queue in order: Onbu care, then Preservation, which waits for its knowledge
        GameHost.Run("press BackButton");
        // The library's researcher takes the queued research in order, with no further input.
        Village.Build(world, "Library", 40, 40);
        GameHost.Run("press MaxSpeedButton");
        // Stops as soon as Preservation becomes current, meaning the research before it in the
        // queue has finished.
        Village.RunUntil(() => world.Research.CurrentResearch == Research("Research_Preservation"), 3000);
        // Back at normal speed, 60 frames show that Preservation neither starts nor gains progress
        // while knowledge is short. Hovering it shows the warning.
        GameHost.Run("press NormalSpeedButton", "frames 60", "press TechTreeButton", "press CategoryButtonPrefab(Clone)/Button \"Onbu\"",
            "hover ResearchPrefab(Clone)/Button \"Preservation\"", "frames 2");
        Assert.False(world.Research.CurrentResearchStarted);
        Assert.Equal(0f, world.Research.CurrentResearchAmount);
        Assert.Contains("WarningLabel \"Not enough knowledge\"", Commands.RenderScreen());

        // Enough knowledge starts it and is spent; a cancel gives it back
        GameHost.Run("console AddKnowledge 15", "frames 2");
        Assert.True(world.Research.CurrentResearchStarted);
        Assert.Contains("KnowledgeAmount \"5\"", Commands.RenderScreen());
        // Cancelling refunds the 10 spent, so knowledge returns to 15.
        GameHost.Run("press ResearchPrefab(Clone)/Button \"Preservation\"", "press YesButton", "frames 2");
        Assert.Null(world.Research.CurrentResearch);
        Assert.Equal(15, world.Research.KnowledgeAmount);
    }

    [Fact]
    public void ResearchersInALibraryCompleteTheResearchAndTheNextIsSuggested()
    {
        World world = GameHost.NewGamePastTheIntro();
        FieldOccupantID library = Village.Build(world, "Library", 40, 40);
        // The unlabelled press starts Masonry, the first entry, before the game is sped up.
        GameHost.Run("press TechTreeButton", "frames 2", "press ResearchPrefab(Clone)/Button", "press BackButton", "press MaxSpeedButton");

        // Runs until Masonry is unlocked, with one worker staffing the library all along.
        Village.RunUntil(() => world.Research.IsUnlocked(Research("Research_Masonry")), 6000);

        Assert.Equal(1, Village.Get(world, library).WorkerCount);
        // Finishing clears CurrentResearch and posts a notice naming the research that finished.
        Assert.Null(world.Research.CurrentResearch);
        string screen = Commands.RenderScreen();
        Assert.Contains("Research finished: Masonry", screen);
        // After 600 more frames the research popup appears with an estimate. Neither knowledge
        // label is shown on it.
        GameHost.Run("frames 600");
        Assert.Contains("ResearchPopup", Commands.RenderScreen());
        Assert.Contains("Estimate: ", Commands.RenderScreen());
        Assert.DoesNotContain("KnowledgeIconLabel", Commands.RenderScreen());
        Assert.DoesNotContain("KnowledgeCostLabel", Commands.RenderScreen());
        GameHost.Run("press OpenTechTreeButton", "frames 2");
        // The researcher count is fixed at 1, but the speed varies, so only the text before it is
        // matched.
        Assert.Contains("1 researchers, speed ", Commands.RenderScreen());
    }
}
