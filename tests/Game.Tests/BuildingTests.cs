/*
 * Drives the building, road and tool modes through GameHost.Run's typed commands against a new
 * game past the tutorial intro, then checks the world's occupants, their states and the
 * interaction mode. Each test starts its own game. The map differs per game, so FreeCell and Find
 * look up a spot or an occupant at run time, while Drag and PressBuilding wrap command sequences
 * that recur. Occupants are looked up again by cell or ID after any step that removes one, because
 * a FieldOccupant read earlier can then refer to a different occupant.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

// The building and interaction modes, run through the game as play/ runs it.
public unsafe class BuildingTests
{
    /// <summary>
    /// Places a house through the menu and checks the result, then repeats with shift held to show
    /// that the tool stays active.
    /// </summary>
    [Fact]
    public void BuildingMenuPicksAHouseAndAClickPlacesItsConstructionSite()
    {
        World world = GameHost.NewGamePastTheIntro();
        OccupantSettings house = DataAssets.Get<OccupantSettings>("House");
        GridPosition cell = FreeCell(world, house.Size);

        GameHost.Run("press MainButton", "press VillageButton/Button");
        PressBuilding("House");
        Assert.Equal(InteractionMode.PlaceBuilding, world.StateManager.GetCurrentMode());
        GameHost.Run($"click {cell.X} {cell.Y}", "frames 1");

        // The cell one step diagonally from the click belongs to the same occupant, and that
        // occupant's Position is the clicked cell.
        Assert.True(world.GetFieldOccupant(new GridPosition(cell.X + 1, cell.Y + 1), out FieldOccupant site));
        Assert.Equal(house, site.Settings);
        Assert.Equal(cell, site.Position);
        // The region was empty, so the site goes straight to MaterialGather. The tree test below
        // shows it starting in CleanConstructionSite instead.
        Assert.Equal(FieldOccupantState.MaterialGather, site.State);
        // Without shift, a single successful placement ends the tool and returns to Standard.
        Assert.Equal(InteractionMode.Standard, world.StateManager.GetCurrentMode());

        // Shift held keeps placing
        GameHost.Run("press MainButton", "press VillageButton/Button");
        PressBuilding("House");
        // The first house now occupies the earlier spot, so FreeCell returns another one.
        cell = FreeCell(world, house.Size);
        // Shift is released only after the frame in which the click is handled, so the placement
        // counts as shift-held and the mode stays PlaceBuilding.
        GameHost.Run("hold leftShift", $"click {cell.X} {cell.Y}", "frames 1", "release leftShift");
        Assert.True(world.GetFieldOccupant(cell, out site));
        Assert.Equal(InteractionMode.PlaceBuilding, world.StateManager.GetCurrentMode());
    }

    [Fact]
    public void EveryBuildingCategoryOffersABuildingFromTheStart()
    {
        GameHost.NewGamePastTheIntro();
        GameHost.Run("press MainButton");
        // Visits each enum value below the LASTENTRY sentinel. Each button is named after its
        // category, for example "VillageButton/Button".
        for (BuildingCategory category = BuildingCategory.Village; category < BuildingCategory.LASTENTRY; category++)
        {
            GameHost.Run($"press {category}Button/Button");
            Assert.NotEmpty(UnityEngine.Object.FindObjectsOfType<BuildingButton>());
        }
    }

    [Fact]
    public unsafe void ABuildingPlacedOverATreeHasItsSiteClearedFirst()
    {
        World world = GameHost.NewGamePastTheIntro();
        OccupantSettings house = DataAssets.Get<OccupantSettings>("House");
        // The tree picked must sit where a house-sized region passes the placement check, so
        // TryPlacingOccupant below accepts it even though the tree is still standing.
        FieldOccupant tree = Find(world, o => o.Settings.name == "Tree" && world.IsGridRegionFreeForBuildingPlacement(o.Position, house.Size, AnimalRegionType.FullAnimal));

        Assert.True(FieldOccupantSystem.TryPlacingOccupant(world, house, tree.Position));
        GameHost.Run("frames 1");
        // The site is read from the field cell, whose ConstructionSiteID names the site placed
        // over the tree.
        FieldOccupantID site = world.Field(tree.Position)->ConstructionSiteID;
        Assert.Equal(FieldOccupantState.CleanConstructionSite, Village.Get(world, site).State);
        Assert.True(Village.Get(world, tree.ID).Cold->MarkedForCollection);

        // The tree is cut (handles move when it goes), then the site gathers its materials
        GameHost.Run("press MaxSpeedButton");
        // The site is fetched by ID on each check, because handles move when the tree is removed.
        // 3000 is the bound given to RunUntil.
        Village.RunUntil(() => Village.Get(world, site).State == FieldOccupantState.MaterialGather, 3000);
        Assert.Equal(house, Village.Get(world, site).Settings);
    }

    [Fact]
    public void PlacingOnAnOccupiedCellIsRefusedAndTheToolStaysActive()
    {
        World world = GameHost.NewGamePastTheIntro();
        FieldOccupant storehouse = Find(world, o => o.Settings.name == "Storehouse");
        // The occupant count is taken first, to show that the refused click adds nothing.
        int count = world.FieldOccupants.Count;

        GameHost.Run("press MainButton", "press VillageButton/Button");
        PressBuilding("House");
        GameHost.Run($"click {storehouse.Position.X} {storehouse.Position.Y}", "frames 1");

        Assert.Equal(count, world.FieldOccupants.Count);
        Assert.True(world.GetFieldOccupant(storehouse.Position, out FieldOccupant there));
        // The same ID is still at the cell, so the storehouse was neither replaced nor moved.
        Assert.Equal(storehouse.ID, there.ID);
        // A refused placement keeps the tool active, unlike the successful click in the first
        // test.
        Assert.Equal(InteractionMode.PlaceBuilding, world.StateManager.GetCurrentMode());
    }

    [Fact]
    public void ARoadDraggedFromAToBCoversTheLShapedCells()
    {
        World world = GameHost.NewGamePastTheIntro();
        // A 4x2 free region covers the whole rectangle from a to b. For a=(16,28), b=(19,29),
        // every cell the road could take is empty.
        GridPosition a = FreeCell(world, new GridPosition(4, 2));
        GridPosition b = new GridPosition(a.X + 3, a.Y + 1);

        GameHost.Run("press MainButton", "press VillageButton/Button");
        PressBuilding("Road");
        Assert.Equal(InteractionMode.PlaceRoad, world.StateManager.GetCurrentMode());
        Drag(a, b);

        // The road runs along a's row first, then steps up to b. With a=(16,28) that gives
        // (16,28), (17,28), (18,28), (19,28), (19,29).
        GridPosition[] road = { a, new GridPosition(a.X + 1, a.Y), new GridPosition(a.X + 2, a.Y), new GridPosition(a.X + 3, a.Y), b };
        Assert.All(road, cell => Assert.Equal("Road", OccupantAt(world, cell)));
        // Cells on the other L, which goes up first and then across, stay empty.
        Assert.Null(OccupantAt(world, new GridPosition(a.X, a.Y + 1)));
        Assert.Null(OccupantAt(world, new GridPosition(a.X + 2, a.Y + 1)));
    }

    [Fact]
    public void DestroyToolDeconstructsACompleteBuildingAndItsConstructionsFilterCancelsASite()
    {
        World world = GameHost.NewGamePastTheIntro();
        GridPosition siteCell = FreeCell(world, new GridPosition(2, 2));
        GameHost.Run("press MainButton", "press VillageButton/Button");
        PressBuilding("House");
        // FreeBuilding is switched on only after the first click, so that house stays a site while
        // the second one is finished at once.
        GameHost.Run($"click {siteCell.X} {siteCell.Y}", "frames 1", "console FreeBuilding true");
        // The first site now occupies the earlier spot, so a different cell is returned.
        GridPosition cell = FreeCell(world, new GridPosition(2, 2));
        GameHost.Run("press MainButton", "press VillageButton/Button");
        PressBuilding("House");
        GameHost.Run($"click {cell.X} {cell.Y}", "frames 1");
        Assert.True(world.GetFieldOccupant(siteCell, out FieldOccupant site));
        Assert.Equal(FieldOccupantState.MaterialGather, site.State);
        Assert.True(world.GetFieldOccupant(cell, out FieldOccupant house));
        Assert.Equal(FieldOccupantState.Complete, house.State);

        // the Constructions filter leaves the finished house and cancels the site
        GameHost.Run("press DestroyToolButton", "press Constructions");
        Assert.Equal(InteractionMode.DestructionTool, world.StateManager.GetCurrentMode());
        // Clicks the finished house first and then the site, with one frame after each click.
        GameHost.Run($"click {cell.X} {cell.Y}", "frames 1", $"click {siteCell.X} {siteCell.Y}", "frames 1");
        // looked up again: a handle points at another occupant once one is removed
        Assert.True(world.GetFieldOccupant(cell, out house));
        Assert.Equal(FieldOccupantState.Complete, house.State);
        // This holds if the cell is empty or if whatever is there is no longer a gathering site.
        Assert.False(world.GetFieldOccupant(siteCell, out site) && site.State == FieldOccupantState.MaterialGather);

        // The All filter also takes finished buildings. The drag covers a 4x2 area starting at the
        // house cell.
        GameHost.Run("press All");
        Drag(cell, new GridPosition(cell.X + 3, cell.Y + 1));
        Assert.True(world.GetFieldOccupant(cell, out house));
        // A completed building is not removed at once: it enters Deconstruction.
        Assert.Equal(FieldOccupantState.Deconstruction, house.State);
    }

    [Fact]
    public void HarvestToolMarksATreeOfTheLevelForCollection()
    {
        World world = GameHost.NewGamePastTheIntro();
        FieldOccupant tree = Find(world, o => o.Settings.name == "Tree");
        Assert.True(WorldUtil.CanBeHarvested(tree));
        // The camera is moved to the tree and given 120 frames before the harvest tool is used on
        // it.
        CameraMovementSystem.MoveCameraTowardsOccupant(world, tree.ID);
        GameHost.Run("frames 120");

        GameHost.Run("press HarvestToolButton");
        Assert.Equal(InteractionMode.CollectionTool, world.StateManager.GetCurrentMode());
        // The area runs from 3 columns left and 1 row below the tree up to the tree itself. For a
        // tree at (30,32) that is (27,31) to (30,32).
        Drag(new GridPosition(tree.Position.X - 3, tree.Position.Y - 1), tree.Position);

        // Re-read by ID before its Cold flag is checked.
        Assert.True(world.GetFieldOccupant(tree.ID, out tree));
        Assert.True(tree.Cold->MarkedForCollection);
    }

    [Fact]
    public void NegatedHarvestToolUnmarksAMarkedPlant()
    {
        World world = GameHost.NewGamePastTheIntro();
        GridPosition cell = FreeCell(world, new GridPosition(1, 1));
        // SpawnOccupant puts a berry bush on the clicked 1x1 free cell. The harvest tool then
        // marks it.
        GameHost.Run("console SpawnOccupant BerryBush", $"click {cell.X} {cell.Y}", "frames 1");
        GameHost.Run("press HarvestToolButton", $"click {cell.X} {cell.Y}", "frames 1");

        // The NegateTool action switches the active tool to unmarking, which shows in
        // world.Input.NegationActive.
        GameHost.Run("action StrategyView/NegateTool");
        Assert.True(world.Input.NegationActive);
        GameHost.Run($"click {cell.X} {cell.Y}", "frames 1");

        Assert.True(world.GetFieldOccupant(cell, out FieldOccupant bush));
        Assert.False(bush.Cold->MarkedForCollection);
    }

    [Fact]
    public void PriorityToolSetsTheChosenPriorityOfAConstructionSite()
    {
        World world = GameHost.NewGamePastTheIntro();
        OccupantSettings settings = DataAssets.Get<OccupantSettings>("House");
        GridPosition cell = FreeCell(world, settings.Size);
        // Placed directly rather than through the menu, which leaves a construction site at cell.
        Assert.True(FieldOccupantSystem.TryPlacingOccupant(world, settings, cell));
        GameHost.Run("frames 1");
        Assert.True(world.GetFieldOccupant(cell, out FieldOccupant house));

        GameHost.Run("press PriorityToolButton", "press PrioHigh");
        Assert.Equal(InteractionMode.Priority, world.StateManager.GetCurrentMode());
        Drag(house.Position, new GridPosition(house.Position.X + 3, house.Position.Y + 1));

        Assert.True(world.GetFieldOccupant(house.ID, out house));
        // Choosing PrioHigh leaves a stored Priority of 3.
        Assert.Equal(3, house.Cold->Priority);
    }

    [Fact]
    public void RingMenuOpensAndItsSlotPicksTheDestroyTool()
    {
        World world = GameHost.NewGamePastTheIntro();

        // Its key opens it and, while it is open (a popup: General actions off), closes it again
        GameHost.Run("key c");
        Assert.True(Game.SceneReferences.UIRoot.RingMenu.IsShown());
        GameHost.Run("key c");
        Assert.False(Game.SceneReferences.UIRoot.RingMenu.IsShown());

        // The test waits 15 frames after opening the menu before pressing one of its slots.
        GameHost.Run("key c", "frames 15");
        // The bottom-left slot closes the menu and picks the destroy tool.
        GameHost.Run("press RingBottomLeft");

        Assert.False(Game.SceneReferences.UIRoot.RingMenu.IsShown());
        Assert.Equal(InteractionMode.DestructionTool, world.StateManager.GetCurrentMode());
    }

    [Fact]
    public void ResetLeavesTheToolForTheStandardMode()
    {
        World world = GameHost.NewGamePastTheIntro();
        GameHost.Run("press HarvestToolButton");
        Assert.Equal(InteractionMode.CollectionTool, world.StateManager.GetCurrentMode());

        // Both the state manager's mode and the input state are checked, since each holds the mode
        // separately.
        GameHost.Run("action General/Reset");

        Assert.Equal(InteractionMode.Standard, world.StateManager.GetCurrentMode());
        Assert.Equal(InteractionMode.Standard, world.Input.State);
    }

    // The generated map differs each game: the first empty, buildable spot of the size in the camera's view.
    internal static GridPosition FreeCell(World world, GridPosition size)
    {
        // Scans rows 28 to 35 and, within each row, columns 16 to 43, returning the first top-left
        // corner whose region of the given size passes both checks. Throws when none does.
        for (int y = 28; y < 36; y++)
        for (int x = 16; x < 44; x++)
        {
            // Both checks must pass. The placement check on its own accepts a region holding a
            // tree, which the tree test above relies on.
            if (world.IsGridRegionFreeForBuildingPlacement(new GridPosition(x, y), size, AnimalRegionType.FullAnimal)
                && world.IsGridRegionFree(new GridPosition(x, y), size, AnimalRegionType.FullAnimal))
            {
                return new GridPosition(x, y);
            }
        }
        throw new Exception("no free cell");
    }

    internal static FieldOccupant Find(World world, Func<FieldOccupant, bool> match)
    {
        // The filter accepts every occupant, and the match is tested in iteration order. The first
        // match is returned, and an exception is thrown if nothing matches.
        var iterator = world.FieldOccupants.GetIterator(o => true);
        while (iterator.Next())
        {
            if (match(iterator.Current))
            {
                return iterator.Current;
            }
        }
        throw new Exception("no such occupant");
    }

    /// <summary>
    /// Returns null for an empty cell, otherwise the name of the occupant's settings.
    /// </summary>
    private static string OccupantAt(World world, GridPosition cell) =>
        world.GetFieldOccupant(cell, out FieldOccupant occupant) ? occupant.Settings.name : null;

    // The mouse button held from one cell to another (a tool's area, a road's course).
    private static void Drag(GridPosition from, GridPosition to)
    {
        // The final frame lets the game handle the release before anything is asserted.
        GameHost.Run($"point {from.X} {from.Y}", "hold Mouse0", $"point {to.X} {to.Y}", "release Mouse0", "frames 1");
    }

    // A click on the build button of the named building in the open building menu.
    private static void PressBuilding(string name)
    {
        // The name is quoted so that the press picks the build button labelled with it.
        GameHost.Run("press BuildingButtonPrefab(Clone)/BuildButton \"" + name + "\"");
    }
}
