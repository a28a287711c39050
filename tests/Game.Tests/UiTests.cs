/*
 * Checks the HUD, top bar, popups, tooltips and detail displays of a running game through the
 * commands a player would give: actions, keys, presses on objects found by name, hovering and link
 * clicks. Results are read from world.Input and world.Time, from whether windows under
 * Game.SceneReferences.UIRoot are shown, and from the rendered screen, where a label appears as
 * its object name followed by its quoted text. The loading test instead starts at the start screen
 * and steps frames itself until the world has loaded.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Assets.Scripts.UI.Components.StartScreen;
using I2.Loc;
using UnityEngine;
using Xunit;

public class UiTests
{
    [Fact]
    public void PauseMenuPausesAndResumeClosesIt()
    {
        World world = GameHost.NewGamePastTheIntro();
        GameHost.Run("frames 30");

        GameHost.Run("action UI/SelectSettings");
        Assert.Contains("ResumeButton", Commands.RenderScreen());
        Assert.True(world.Time.IsPaused);

        // Two frames let the menu close and time resume before the screen is read.
        GameHost.Run("press ResumeButton", "frames 2");
        Assert.DoesNotContain("ResumeButton", Commands.RenderScreen());
        Assert.False(world.Time.IsPaused);
    }

    [Fact]
    public void HideHudActionHidesAndShowsTheHud()
    {
        GameHost.NewGamePastTheIntro();

        GameHost.Run("action General/HideHUD");
        Assert.True(Game.SceneReferences.UIRoot.UIHidden);
        Assert.DoesNotContain("DateLabel", Commands.RenderScreen());
        Assert.DoesNotContain("MainButton", Commands.RenderScreen());
        // The main button is pressed while hidden, and the building display must stay closed.
        GameHost.Run("press MainButton");
        Assert.False(Game.SceneReferences.UIRoot.BuildingDisplay.IsShown());

        GameHost.Run("action General/HideHUD");
        Assert.Contains("DateLabel", Commands.RenderScreen());
        Assert.Contains("MainButton", Commands.RenderScreen());
    }

    [Fact]
    public void TopBarShowsTheDayAndItsButtonsSetTheSpeed()
    {
        World world = GameHost.NewGame();
        // A new game starts on day 0; the quote is left open, so the rest of the label text does
        // not matter.
        Assert.Contains("DateLabel \"Day 0", Commands.RenderScreen());

        GameHost.Run("press PauseButton");
        Assert.True(world.Time.IsPaused);

        // From pause, the first Faster press resumes time at scale 1, and the second raises it to
        // 2.
        GameHost.Run("press FasterButton");
        Assert.False(world.Time.IsPaused);
        Assert.Equal(1, world.Time.SelectedTimeScale);

        GameHost.Run("press FasterButton");
        Assert.Equal(2, world.Time.SelectedTimeScale);
    }

    [Fact]
    public void TutorialGlossaryButtonOpensTheGlossaryAtTheTutorialsEntry()
    {
        GameHost.NewGamePastTheIntro();
        // After 60 frames the tutorial prefab is on screen; its glossary button opens the glossary
        // on the village category page.
        GameHost.Run("frames 60", "press TutorialPrefab(Clone)/GlossaryButton \"Knowledge\"", "frames 2");

        Assert.True(Game.SceneReferences.UIRoot.Glossary.IsShown());
        Assert.Contains("TitleLabel \"Villagers\"", Commands.RenderScreen());
        Assert.Contains("TitleLabel \"Building category: Village\"", Commands.RenderScreen());

        GameHost.Run("press EntryPrefab(Clone)/Button \"House\"", "frames 2");
        Assert.Contains("BuildingDescriptionLabel \"Beds for four villagers\"", Commands.RenderScreen());
        // The house entry replaces that page, so the villagers description is no longer shown.
        Assert.DoesNotContain("DescriptionLabel \"Villagers need food", Commands.RenderScreen());
    }

    [Fact]
    public void APopupsOwnKeyOpensAndClosesIt()
    {
        GameHost.NewGamePastTheIntro();
        UIRoot ui = Game.SceneReferences.UIRoot;

        GameHost.Run("key r");
        Assert.True(ui.ResearchWindow.IsShown());
        GameHost.Run("key r");
        Assert.False(ui.ResearchWindow.IsShown());

        // Twelve frames pass before the next keys, which then open the glossary and the report
        // panel side by side.
        GameHost.Run("frames 12", "key g", "key f8", "frames 2");
        Assert.True(ui.Glossary.IsShown());
        Assert.True(ui.UserReportPanel.IsShown());
    }

    [Fact]
    public void AGlossaryLinkOpensTheLinkedPage()
    {
        GameHost.NewGamePastTheIntro();
        GameHost.Run("frames 60", "press TutorialHolderTransfrom/TutorialPrefab(Clone)/GlossaryButton", "press IconEntryPrefab(Clone)/Button", "frames 2");
        // The resource details text holds a link tag around the word Sawmill; the link command
        // below clicks it by that shown word.
        Assert.Contains("<link=glo:5>Sawmill</link>", Commands.RenderScreen());

        GameHost.Run("link ResourceDetailsLabel Sawmill", "frames 2");

        Assert.Contains("BuildingDescriptionLabel \"Saws wood into planks\"", Commands.RenderScreen());
    }

    [Fact]
    public void ATooltipShowsOverABuildingCategoryButton()
    {
        World world = GameHost.NewGamePastTheIntro();

        // Forty frames of hovering let the tooltip appear, and the pointer over the button also
        // counts as over the UI.
        GameHost.Run("hover FoodButton/Button", "frames 40");
        Assert.Contains("ToolTip \"Food\"", Commands.RenderScreen());
        Assert.True(world.Input.IsOverUI);

        // Moving the pointer off the button to 40 40 must leave no tooltip label at all.
        GameHost.Run("point 40 40", "frames 2");
        Assert.DoesNotContain("ToolTip \"", Commands.RenderScreen());
    }

    [Fact]
    public void SelectingABuildingOrAVillagerShowsTheirTranslatedDetailSections()
    {
        World world = GameHost.NewGamePastTheIntro();
        FieldOccupantID sawmill = Village.Build(world, "Sawmill", 40, 40, true);
        // Built by villagers, the sawmill must be staffed within 60 frames.
        Village.RunUntil(() => Village.Get(world, sawmill).WorkerCount > 0, 60);

        Village.Select(sawmill);
        Assert.Equal((EntityID)sawmill, world.Input.SelectedEntity);
        // Carriage returns are stripped so the title and its indented name line match on any
        // platform.
        Assert.Contains("OccupantTitle\n      Name \"Sawmill\"", Commands.RenderScreen().Replace("\r", ""));

        GameHost.Run("press WorkerIconPrefab(Clone)/Button", "frames 2");
        Worker villager = world.Workers.Values.Single(w => Village.Get(world, sawmill).HasWorker(w.ID));
        string screen = Commands.RenderScreen();
        Assert.Contains("WorkerTitle", screen);
        Assert.Contains("Name \"" + villager.Name + "\"", screen);
        Assert.DoesNotContain("OccupantTitle", screen);
        // A leftover {[ in the screen text would mark a section text that was not filled in.
        Assert.DoesNotContain("{[", screen);

        GameHost.Run("action General/Reset", "frames 2");
        Assert.DoesNotContain("DetailDisplay", Commands.RenderScreen());
    }

    [Fact]
    public void LoadingScreenShowsATipUntilTheWorldHasLoaded()
    {
        GameHost.StartScreen();
        GameHost.Run("press StartGameButton", "press NameInputField", "type Tippers", "press ModeButtonPrefab(Clone)/Button", "press StartButton");
        // Frames run one at a time, up to 600, until a tip label is shown.
        for (int i = 0; i < 600 && !Commands.RenderScreen().Contains("TipLabel"); i++)
        {
            EngineLoop.RunFrame();
        }

        // Each translated term of the Tips category is regex-escaped and joined with |, so the
        // label must hold exactly one whole tip.
        string tips = string.Join("|", LocalizationManager.GetTermsList("Tips").Select(t => Regex.Escape(LocalizationManager.GetTermTranslation(t))));
        Assert.Matches("TipLabel \"(" + tips + ")\"", Commands.RenderScreen());
        // Once the world has finished loading, the tip label must be gone.
        for (int i = 0; i < 600 && !Game.Data.FinishedLoading; i++)
        {
            EngineLoop.RunFrame();
        }
        Assert.DoesNotContain("TipLabel", Commands.RenderScreen());
    }
}
