using Assets.Scripts.Settings;
using System.Linq;
using UnityEngine;
using Xunit;

// §12 World map & scavenging (WM2-WM5): locations selected on the map, parties sent and tracked, the path chosen.
public unsafe class ScavengingTests
{
    // The world map in the overview camera, a location of the wanted kind selected as WorldMapSystem.HandleInput selects
    // the model the pointer's raycast hits (the stand-in's physics hits nothing: the model's own Select is called, as
    // there). The map is random: when no such location is in view, the Onbu walks on until one comes into view (at top
    // speed, the villagers' upkeep off lest they starve on the way).
    private static WorldMapModel SelectOnTheMap(World world, System.Func<ScavengingMission, bool> wanted)
    {
        GameHost.Run("action General/WorldView", "frames 60", "console ToggleVillagerUpkeep", "console UnlockTimeScale", "action General/MaxSpeed");
        Assert.Equal(CameraMode.Overview, world.CameraMovement.CameraMode);
        WorldMapModel model = null;
        Village.RunUntil(() => (model = world.WorldMap.VisibleModels.FirstOrDefault(m => m.LocationSetting != null
            && m.Tile.TimesVisited < 1 && wanted(Game.Settings.ScavengingMissions[m.Tile.MissionId]))) != null, 1200);
        model.Select(world);
        GameHost.Run("action General/ResetSpeed", "frames 2");
        return model;
    }

    private static bool WithoutDecision(ScavengingMission mission) => !mission.Outcome.Decision.Enabled;

    [Fact]
    public void SelectingAMapLocationShowsItsNameAndDescriptionUntilReset()
    {
        World world = GameHost.NewGamePastTheIntro();
        WorldMapModel location = SelectOnTheMap(world, mission => true);

        WorldMapLocationDisplay display = Game.SceneReferences.UIRoot.WorldMapLocationDisplay;
        Assert.True(display.gameObject.activeInHierarchy);
        Assert.Equal(location.LocationSetting.Name.ToString(), display.TitleLabel.text);
        Assert.Equal(location.LocationSetting.Description.ToString(), display.DescriptionLabel.text);
        Assert.NotEqual("", display.DescriptionLabel.text);
        Assert.True(display.NoScavengingPanel.activeSelf);
        Assert.False(display.StartExpeditionButton.gameObject.activeSelf);

        GameHost.Run("action General/Reset", "frames 2");
        Assert.Null(world.WorldMap.SelectedObject);
        Assert.False(display.gameObject.activeInHierarchy);
    }

    [Fact]
    public void AScavengingPartySentToALocationBringsBackItsFindAndUsesThePlaceUp()
    {
        World world = GameHost.NewGamePastTheIntro();
        FieldOccupantID camp = Village.Build(world, "ScavengerCamp", 40, 40);
        WorldMapModel location = SelectOnTheMap(world, WithoutDecision);
        // Its party forms when the camp's villager has arrived
        Village.RunUntil(() => Game.SceneReferences.UIRoot.WorldMapLocationDisplay.StartExpeditionButton.gameObject.activeInHierarchy, 3000);

        GameHost.Run("press StartExpeditionButton", "frames 2");
        Assert.True(location.Tile.MissionStarted);
        Assert.Equal(WorkType.Scavenging, Village.Get(world, camp).Cold->Work.Type);

        var knowledge = world.Research.KnowledgeAmount;
        GameHost.Run("action General/MaxSpeed");
        Village.RunUntil(() => !location.Tile.MissionStarted, 3000);
        Assert.Equal(1, location.Tile.TimesVisited);
        Assert.True(world.Research.KnowledgeAmount > knowledge);
    }

    [Fact]
    public void APartyButtonTracksItsScavengersAndOpensTheirPendingDecision()
    {
        World world = GameHost.NewGamePastTheIntro();
        FieldOccupantID camp = Village.Build(world, "ScavengerCamp", 40, 40);
        WorldMapModel location = SelectOnTheMap(world, mission => mission.Outcome.Decision.Enabled && mission.Outcome.Decision.Postponable);
        // Its party forms when the camp's villager has arrived
        Village.RunUntil(() => Game.SceneReferences.UIRoot.WorldMapLocationDisplay.StartExpeditionButton.gameObject.activeInHierarchy, 3000);
        GameHost.Run("press StartExpeditionButton", "action General/Reset", "action General/MaxSpeed");

        ScavengingPartyButton party = Object.FindObjectsOfType<ScavengingPartyButton>().Single(b => b.name.EndsWith("(Clone)"));
        Village.RunUntil(() => party.MissionProgressBar.fillAmount > 0.5f, 3000);
        Village.RunUntil(() => world.GlobalEvents.ActiveEvents.Any(e => e.ScavengingBuildingId == camp), 3000);
        Assert.False(Game.SceneReferences.UIRoot.DecisionPopup.IsShown());

        GameHost.Run("press PartyButtonPrefab(Clone)/Button", "frames 2");
        Assert.True(Game.SceneReferences.UIRoot.DecisionPopup.IsShown());
        Assert.Equal(Game.Settings.ScavengingMissions[location.Tile.MissionId].Outcome.Decision.Title.ToString(),
            Game.SceneReferences.UIRoot.DecisionPopup.TitleLabel.text);
    }

    [Fact]
    public void WithAHornTowerTheOnbuTrustedToGoNorthTakesTheTopPathAtTheCrossroad()
    {
        World world = GameHost.NewGamePastTheIntro();
        FieldOccupantID tower = Village.Build(world, "HornTower", 40, 40);
        Village.RunUntil(() => Village.Get(world, tower).WorkerCount > 0, 3000);
        GameHost.Run("console SetAnimalStat Trust 1", "action General/WorldView", "console UnlockTimeScale", "action General/MaxSpeed");
        // The Onbu walks until the crossroad ahead comes into view
        Village.RunUntil(() => world.WorldMap.NextWaypoint.Model != null && world.WorldMap.NextWaypoint.Model.IsInVisibleList, 1200);
        world.WorldMap.NextWaypoint.Model.Select(world);
        GameHost.Run("action General/ResetSpeed", "frames 2");

        WorldMapLocationDisplay display = Game.SceneReferences.UIRoot.WorldMapLocationDisplay;
        Assert.Equal("Crossroad", display.TitleLabel.text);
        Assert.True(display.GoNorthButton.Button.IsActive() && display.GoNorthButton.Button.interactable);

        GameHost.Run("press GoNorthButton/Button", "frames 2");
        Assert.True(world.WorldMap.IsFuturePathSelected);
        Assert.True(world.WorldMap.IsTopPathSelected);
        Assert.Contains("Onbu follows the command.", Commands.RenderScreen());
    }
}
