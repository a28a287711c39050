using Assets.Scripts.Settings;
using System.Linq;
using UnityEngine;
using Xunit;

// World map & scavenging: locations selected on the map, parties sent and tracked, the path chosen.
public unsafe class ScavengingTests
{
    // The world map in the overview camera, settled (its first rebuilds replace the tiles); the villagers' upkeep off, lest
    // they starve while the Onbu walks at top speed.
    private static void OnTheMap(World world)
    {
        // Sixty frames let the camera reach the Overview mode asserted next.
        GameHost.Run("action General/WorldView", "frames 60", "console ToggleVillagerUpkeep", "console UnlockTimeScale");
        Assert.Equal(CameraMode.Overview, world.CameraMovement.CameraMode);
        SaveLoadTests.SettleWorldMap();
    }

    // A wanted model clicked where the map shows it. The map is random: when none is in view (not just at its edge), the
    // Onbu walks on at top speed until one comes into view.
    private static WorldMapModel SelectOnTheMap(World world, System.Func<WorldMapModel, bool> wanted)
    {
        GameHost.Run("action General/MaxSpeed");
        WorldMapModel model = null;
        // Assigned inside the condition so the model found is kept. "wanted" is only asked of
        // models in view. The wait is capped at 3000 frames.
        Village.RunUntil(() => (model = world.WorldMap.VisibleModels.FirstOrDefault(m => InView(world, m) && wanted(m))) != null, 3000);
        GameHost.Run("action General/ResetSpeed");
        Click(world, model);
        return model;
    }

    /// <summary>
    /// Half a unit inside the view radius, so a model at the very edge isn't picked.
    /// </summary>
    private static bool InView(World world, WorldMapModel model) => model.IsInVisibleList
        && Vector3.Distance(model.transform.position, world.WorldMap.PlayerPosition) < world.WorldMap.ViewRadius - 0.5f;

    // A click where the world map shows the model selects it. The map settles first: a rebuild that lands in the click's
    // frame moves every model by a section before the click's ray is cast.
    private static void Click(World world, WorldMapModel model)
    {
        SaveLoadTests.SettleWorldMap();
        // Invariant formatting keeps a '.' decimal separator whatever the culture, so the command
        // parses. The map lies in the x-z plane.
        GameHost.Run(System.FormattableString.Invariant($"click {model.transform.position.x} {model.transform.position.z}"), "frames 2");
        Assert.Equal(model, world.WorldMap.SelectedObject);
    }

    /// <summary>
    /// Unvisited means a location setting exists, the tile has no visits and no running mission.
    /// The mission is looked up by the tile's MissionId.
    /// </summary>
    private static System.Func<WorldMapModel, bool> Unvisited(System.Func<ScavengingMission, bool> wanted) => m =>
        m.LocationSetting != null && m.Tile.TimesVisited < 1 && !m.Tile.MissionStarted && wanted(Game.Settings.ScavengingMissions[m.Tile.MissionId]);

    /// <summary>
    /// Only missions whose outcome asks no decision.
    /// </summary>
    private static bool WithoutDecision(ScavengingMission mission) => !mission.Outcome.Decision.Enabled;

    [Fact]
    public void MapLocationsClickedInTurnShowTheirNameAndDescriptionUntilReset()
    {
        World world = GameHost.NewGamePastTheIntro();
        OnTheMap(world);
        WorldMapModel first = SelectOnTheMap(world, Unvisited(mission => true));

        WorldMapLocationDisplay display = Game.SceneReferences.UIRoot.WorldMapLocationDisplay;
        Assert.True(display.gameObject.activeInHierarchy);
        Assert.Equal(first.LocationSetting.Name.ToString(), display.TitleLabel.text);
        Assert.Equal(first.LocationSetting.Description.ToString(), display.DescriptionLabel.text);
        // No scavenger camp is built, so no party exists: the panel says so and hides the
        // expedition button.
        Assert.True(display.NoScavengingPanel.activeSelf);
        Assert.False(display.StartExpeditionButton.gameObject.activeSelf);

        // A location with a different setting, so both labels must change.
        WorldMapModel second = SelectOnTheMap(world, m => m.LocationSetting != null && m.LocationSetting != first.LocationSetting);
        Assert.Equal(second.LocationSetting.Name.ToString(), display.TitleLabel.text);
        Assert.Equal(second.LocationSetting.Description.ToString(), display.DescriptionLabel.text);
        Assert.NotEqual(first.LocationSetting.Description.ToString(), display.DescriptionLabel.text);

        // Reset clears the selection and hides the display.
        GameHost.Run("action General/Reset", "frames 2");
        Assert.Null(world.WorldMap.SelectedObject);
        Assert.False(display.gameObject.activeInHierarchy);
    }

    [Fact]
    public void APartySentToALocationBringsBackItsFindAndNoOtherGoesWithoutAFreeSquadOrToAVisitedPlace()
    {
        World world = GameHost.NewGamePastTheIntro();
        FieldOccupantID camp = Village.Build(world, "ScavengerCamp", 40, 40);
        OnTheMap(world);
        // One beside another unvisited location. Then the Onbu stands, lest it meet an Onbu's remains while the party is out,
        // and both stay in view.
        WorldMapModel location = SelectOnTheMap(world, m => Unvisited(WithoutDecision)(m)
            && world.WorldMap.VisibleModels.Any(other => other != m && InView(world, other) && Unvisited(mission => true)(other)));
        GameHost.Run("console ToggleBiomeProgression");
        WorldMapLocationDisplay display = Game.SceneReferences.UIRoot.WorldMapLocationDisplay;
        // Its party forms when the camp's villager has arrived
        Village.RunUntil(() => display.StartExpeditionButton.gameObject.activeInHierarchy, 3000);

        GameHost.Run("press StartExpeditionButton", "frames 2");
        // The tile counts as started as soon as the button is pressed, before the party is back.
        Assert.True(location.Tile.MissionStarted);
        Assert.Equal(WorkType.Scavenging, Village.Get(world, camp).Cold->Work.Type);

        // The camp's only squad is out
        SelectOnTheMap(world, Unvisited(mission => true));
        Assert.False(display.StartExpeditionButton.gameObject.activeSelf);
        Assert.Equal("No party available", display.ButtonBlankLabel.text);

        // Read before the party returns, so its find shows as a rise.
        var knowledge = world.Research.KnowledgeAmount;
        GameHost.Run("action General/MaxSpeed");
        // MissionStarted clears when the party is back; a single run makes one visit.
        Village.RunUntil(() => !location.Tile.MissionStarted, 3000);
        Assert.Equal(1, location.Tile.TimesVisited);
        Assert.True(world.Research.KnowledgeAmount > knowledge);

        GameHost.Run("action General/ResetSpeed");
        // Normal speed first, then a settled map, so the click hits the location.
        Click(world, location);
        Assert.False(display.StartExpeditionButton.gameObject.activeSelf);
        Assert.Equal("Already scavenged", display.ButtonBlankLabel.text);
    }

    [Fact]
    public void APartyButtonOpensItsScavengersPendingDecisionWhoseAnswerTakesEffect()
    {
        World world = GameHost.NewGamePastTheIntro();
        FieldOccupantID camp = Village.Build(world, "ScavengerCamp", 40, 40);
        OnTheMap(world);
        // A postponable decision: the popup stays closed until the party button opens it.
        WorldMapModel location = SelectOnTheMap(world, Unvisited(mission => mission.Outcome.Decision.Enabled && mission.Outcome.Decision.Postponable));
        // The Onbu stands, lest it meet an Onbu's remains while the party is out
        GameHost.Run("console ToggleBiomeProgression");
        // Its party forms when the camp's villager has arrived
        Village.RunUntil(() => Game.SceneReferences.UIRoot.WorldMapLocationDisplay.StartExpeditionButton.gameObject.activeInHierarchy, 3000);
        // Reset closes the location display; max speed brings the party's progress on.
        GameHost.Run("press StartExpeditionButton", "action General/Reset", "action General/MaxSpeed");

        // Only the spawned button ends in "(Clone)", and one party is out.
        ScavengingPartyButton party = Object.FindObjectsOfType<ScavengingPartyButton>().Single(b => b.name.EndsWith("(Clone)"));
        Village.RunUntil(() => party.MissionProgressBar.fillAmount > 0.5f, 3000);
        // Beside the parties, how far the Onbu has walked
        Assert.Matches(@": \d+\.\d\d$", Game.SceneReferences.UIRoot.WorldMapScavengingPartyDisplay.TravelText.text);
        // The decision event is tied to the camp that sent the party.
        Village.RunUntil(() => world.GlobalEvents.ActiveEvents.Any(e => e.ScavengingBuildingId == camp), 3000);
        ScavengingDecisionDisplay popup = Game.SceneReferences.UIRoot.DecisionPopup;
        Assert.False(popup.IsShown());

        GameHost.Run("press PartyButtonPrefab(Clone)/Button", "frames 2");
        Assert.True(popup.IsShown());
        DecidableEvent decision = Game.Settings.ScavengingMissions[location.Tile.MissionId].Outcome.Decision;
        Assert.Equal(decision.Title.ToString(), popup.TitleLabel.text);

        // The first answer, its other outcomes given no chance
        EventDecisionOutcome outcome = decision.Answers[0].Outcomes[0];
        // Changes the settings' outcomes in place, so only the first outcome can be drawn.
        decision.Answers[0].Outcomes.ForEach(o => o.Chance = o == outcome ? o.Chance : 0);
        int knowledge = world.Research.KnowledgeAmount;
        // Sixty frames for the outcome text to replace the question.
        GameHost.Run("press FirstAnswer/Button", "press ChooseButton", "frames 60");
        Assert.Equal(outcome.OutcomeText.ToString(), popup.DescriptionLabel.text);
        GameHost.Run("press AcceptButton", "frames 30");
        Assert.False(popup.IsShown());
        Assert.True(world.Research.KnowledgeAmount > knowledge);
    }

    [Fact]
    public void WithAHornTowerTheOnbuTrustedToGoNorthTakesTheTopPathAtTheCrossroad()
    {
        World world = GameHost.NewGamePastTheIntro();
        FieldOccupantID tower = Village.Build(world, "HornTower", 40, 40);
        // The tower must be staffed before the command is offered.
        Village.RunUntil(() => Village.Get(world, tower).WorkerCount > 0, 3000);
        GameHost.Run("console SetAnimalStat Trust 1");
        OnTheMap(world);
        // The next waypoint is the crossroad where the path splits.
        MapTile crossroad = world.WorldMap.NextWaypoint;
        SelectOnTheMap(world, m => m == crossroad.Model);

        WorldMapLocationDisplay display = Game.SceneReferences.UIRoot.WorldMapLocationDisplay;
        Assert.Equal("Crossroad", display.TitleLabel.text);
        Assert.True(display.GoNorthButton.Button.IsActive() && display.GoNorthButton.Button.interactable);

        GameHost.Run("press GoNorthButton/Button", "frames 2");
        Assert.True(world.WorldMap.IsFuturePathSelected);
        Assert.True(world.WorldMap.IsTopPathSelected);
        Assert.Contains("Onbu follows the command.", Commands.RenderScreen());

        GameHost.Run("action General/MaxSpeed");
        // The walk runs until the crossroad is behind; the path then taken must be that section's
        // top path.
        Village.RunUntil(() => world.WorldMap.PreviousWaypoint == crossroad, 3000);
        Assert.Same(crossroad.Section.TopPath, world.WorldMap.CurrentPath);
    }
}
