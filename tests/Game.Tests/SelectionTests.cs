/*
 * Drives the running game through scripted commands to check the detail panel of a selected field
 * occupant. Each test starts a new game past the intro, builds or finds an occupant and selects
 * it. It then presses named buttons and reads the occupant's state through Village.Get or the
 * rendered screen text. Two helpers are shared. BuiltAndSelected places a building and selects it
 * by setting the world's input selection directly, and OccupantAt names whatever stands on a grid
 * cell. A press is followed by frames before its effect is asserted.
 */
using System;
using Assets.Scripts.Gameplay.Plants;
using Xunit;

// The selected occupant's detail display: its status buttons and the sections that configure a building.
public unsafe class SelectionTests
{
    [Fact]
    public void StatusButtonsDisableADeconstructAndCancelTheDeconstruction()
    {
        World world = GameHost.NewGamePastTheIntro();
        FieldOccupantID kitchen = Village.Build(world, "Kitchen", 40, 40, true);
        Village.Select(kitchen);

        // The disable button is a toggle: a second press returns Disabled to false, so the
        // building is enabled again before deconstruction is tried.
        GameHost.Run("press DisableButton", "frames 1");
        Assert.True(Village.Get(world, kitchen).Disabled);
        GameHost.Run("press DisableButton", "frames 1");
        Assert.False(Village.Get(world, kitchen).Disabled);

        // Cancel in the status section returns a building marked for deconstruction to Complete
        // instead of removing it.
        GameHost.Run("press DeconstructButton", "frames 1");
        Assert.Equal(FieldOccupantState.Deconstruction, Village.Get(world, kitchen).State);
        GameHost.Run("press Status/CancelButton", "frames 1");
        Assert.Equal(FieldOccupantState.Complete, Village.Get(world, kitchen).State);
    }

    [Fact]
    public void StatusButtonsMarkAPlantForCollectionWithAPriorityAndUnmarkIt()
    {
        World world = GameHost.NewGamePastTheIntro();
        // Find picks the first tree the world reports as harvestable, so the test searches for one
        // rather than relying on fixed coordinates.
        FieldOccupant tree = BuildingTests.Find(world, o => o.Settings.name == "Tree" && WorldUtil.CanBeHarvested(o));
        // A plant shows no link, and the world pick finds nothing on the renderer stand-in: selected as a click would select it
        world.Input.SelectedEntity = tree.ID;
        // Two frames pass before pressing, as in BuiltAndSelected, so the panel has time to react
        // to the new selection.
        GameHost.Run("frames 2");

        GameHost.Run("press CollectButton", "frames 1");
        // The collection mark and the priority live in the occupant's Cold data, reached through a
        // pointer, which is why the class is declared unsafe.
        Assert.True(Village.Get(world, tree.ID).Cold->MarkedForCollection);
        GameHost.Run("press PriorityHighButton", "frames 1");
        // The high-priority button is expected to store 3 in Priority.
        Assert.Equal(3, Village.Get(world, tree.ID).Cold->Priority);

        // For a plant, the same status Cancel button clears the collection mark instead of
        // cancelling a deconstruction.
        GameHost.Run("press Status/CancelButton", "frames 1");
        Assert.False(Village.Get(world, tree.ID).Cold->MarkedForCollection);
    }

    [Fact]
    public void TheProductChooserSwitchesAWorkshopToItsNextRecipe()
    {
        World world = GameHost.NewGamePastTheIntro();
        FieldOccupantID kitchen = Village.Build(world, "Kitchen", 40, 40, true);
        Village.Select(kitchen);

        // One press right moves the recipe index from 0 to 1. The rendered panel then shows that
        // recipe's product, a Wood entry and the production speed line.
        GameHost.Run("press ProductChooser/RightButton", "frames 1");

        Assert.Equal(1, Village.Get(world, kitchen).Cold->Production_ProductionIndex);
        // Carriage returns are stripped so the match does not depend on the platform's line
        // endings.
        string screen = Commands.RenderScreen().Replace("\r", "");
        Assert.Contains("ValueLabel \"Hearty meal\"", screen);
        Assert.Contains("NameLabel \"Wood\"", screen);
        Assert.Contains("RateMultiplierLabel \"Production speed: ", screen);
    }

    [Fact]
    public void TheForemansJobTypeChooserNamesEachType()
    {
        World world = GameHost.NewGamePastTheIntro();
        FieldOccupantID foreman = BuiltAndSelected(world, "Foreman");
        // A new foreman starts on Transport, and one press right gives Harvest, so the chooser
        // lists Harvest right after Transport.
        Assert.Contains("ValueLabel \"Transport\"", Commands.RenderScreen());

        GameHost.Run("press JobTypeChooser/RightButton", "frames 1");

        Assert.Equal(WorkerJobType.Harvest, Village.Get(world, foreman).Cold->WorkerJobType);
        Assert.Contains("ValueLabel \"Harvest\"", Commands.RenderScreen());
    }

    [Fact]
    public void ACampfireWarmsTheFarmBesideItWithinItsRange()
    {
        World world = GameHost.NewGamePastTheIntro();
        // The Farm where the Campfire has room three cells to its right, inside its radius (the new world's trees stand anywhere)
        int x = 32;
        // The free area checked is 6 by 4, starting one cell left of x on row 30. For x = 32 it
        // spans columns 31 to 36 and rows 30 to 33, which holds both the Farm at (x, 31) and the
        // Campfire at (x + 3, 31).
        while (!Village.Free(world, new GridPosition(x - 1, 30), new GridPosition(6, 4), AnimalRegionType.FullAnimal))
        {
            x++;
        }
        FieldOccupant farm = Village.Get(world, Village.Build(world, "Farm", x, 31));
        // The farm's temperature is read before the campfire exists, as the baseline for both
        // checks below.
        TemperatureType before = FieldOccupantSystem.GetOccupantTemperature(world, farm.Position, farm.Settings.Size);
        FieldOccupantID campfire = BuiltAndSelected(world, "Campfire", x + 3, 31);
        // Confirms the campfire stands where asked, so the temperature checks measure the intended
        // neighbour.
        Assert.Equal(x + 3, Village.Get(world, campfire).Position.X);

        // Its range is 0 to +2: the third press changes nothing
        GameHost.Run("press IncreaseButton/Button", "press IncreaseButton/Button", "press IncreaseButton/Button", "frames 2");
        Assert.Equal(2, Village.Get(world, campfire).Cold->ClimateControlTemperature);
        Assert.Contains("TemperatureLabel \"Temperature: +2\"", Commands.RenderScreen());
        // The expected warmth is clamped at Torrid: a baseline one step below Torrid plus 2 still
        // reads Torrid.
        Assert.Equal((TemperatureType)Math.Min((int)before + 2, (int)TemperatureType.Torrid),
            FieldOccupantSystem.GetOccupantTemperature(world, farm.Position, farm.Settings.Size));

        // Three decreases from +2 stop at 0, the low end of the range, and the farm returns
        // exactly to its baseline.
        GameHost.Run("press DecreaseButton/Button", "press DecreaseButton/Button", "press DecreaseButton/Button", "frames 2");
        Assert.Equal(0, Village.Get(world, campfire).Cold->ClimateControlTemperature);
        Assert.Equal(before, FieldOccupantSystem.GetOccupantTemperature(world, farm.Position, farm.Settings.Size));
    }

    [Fact]
    public void AFarmPlantsAndHarvestsOnTheCellsAssignedAsItsPlot()
    {
        World world = GameHost.NewGamePastTheIntro();
        FieldOccupantID farm = BuiltAndSelected(world, "Farm");
        GridPosition at = Village.Get(world, farm).Position;
        // Enters plot assignment and drags with the left button held from (x + 2, y) to (x + 2, y
        // + 2). It then leaves assignment mode and sets maximum speed so the planting below fits
        // in the RunUntil limits.
        GameHost.Run("press AssignPlotButton", "frames 1", $"point {at.X + 2} {at.Y}", "hold Mouse0", "frames 1",
            $"point {at.X + 2} {at.Y + 2}", "frames 1", "release Mouse0", "frames 1", "press AssignPlotButton", "press MaxSpeedButton");
        // The middle cell of the drag is checked, showing the plot covers the cells between the
        // two ends and not only the endpoints.
        Assert.Equal(farm, world.Field(new GridPosition(at.X + 2, at.Y + 1))->PlotID);

        // RunUntil advances the game until the condition holds, within the given limit. The first
        // seed in the chooser is berries.
        Village.RunUntil(() => OccupantAt(world, at.X + 2, at.Y) == "BerrySeedling", 600);
        // The next seed chosen, the plot's next cell is planted with it; berries chosen again, the one after with berries
        GameHost.Run("press SeedChooser/RightButton", "frames 1");
        Assert.Contains("ValueLabel \"Tree seedling\"", Commands.RenderScreen());
        Village.RunUntil(() => OccupantAt(world, at.X + 2, at.Y + 1) == "TreeSeedling", 300);
        GameHost.Run("press SeedChooser/LeftButton", "frames 1");
        Assert.Contains("ValueLabel \"Berry seedling\"", Commands.RenderScreen());
        Village.RunUntil(() => OccupantAt(world, at.X + 2, at.Y + 2) == "BerrySeedling", 300);
        // The grown bush harvested leaves its berries stacked where it stood
        Village.RunUntil(() => OccupantAt(world, at.X + 2, at.Y) == "ResourceStack", 1200);
    }

    // Finished at once (no log entry links to it), selected as a click would select it
    private static FieldOccupantID BuiltAndSelected(World world, string name, int x = 32, int y = 31)
    {
        FieldOccupantID building = Village.Build(world, name, x, y);
        // Setting SelectedEntity directly skips the pointer pick; the two frames let the selection
        // reach the display.
        world.Input.SelectedEntity = building;
        GameHost.Run("frames 2");
        return building;
    }

    /// <summary>
    /// Returns the settings name of the occupant on a cell, or null on an empty cell, so RunUntil
    /// conditions can compare names with == directly.
    /// </summary>
    private static string OccupantAt(World world, int x, int y) =>
        world.GetFieldOccupant(new GridPosition(x, y), out FieldOccupant occupant) ? occupant.Settings.name : null;

    [Fact]
    public void AFarmCanStopHarvestingButNotBothHarvestingAndPlanting()
    {
        World world = GameHost.NewGamePastTheIntro();
        FieldOccupantID farm = Village.Build(world, "Farm", 40, 40, true);
        Village.Select(farm);

        // Harvesting can be turned off alone. Turning planting off next turns harvesting back on,
        // so the two are never both disabled here.
        GameHost.Run("press AllowHarvestButton", "frames 1");
        Assert.False(Village.Get(world, farm).Cold->CollectionEnabled);
        Assert.True(Village.Get(world, farm).Cold->PlantationEnabled);

        GameHost.Run("press AllowPlantButton", "frames 1");
        Assert.False(Village.Get(world, farm).Cold->PlantationEnabled);
        Assert.True(Village.Get(world, farm).Cold->CollectionEnabled);
        // The panel keeps showing the growth rate line after both toggles.
        Assert.Contains("RateMultiplierLabel \"Growth rate: ", Commands.RenderScreen());
    }
}
