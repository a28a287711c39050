/*
 * Checks how resources are discovered, stored, moved and produced in a running village. Amounts
 * are read in two ways: as the global books through world.GlobalResources by resource ID, and per
 * building through world.ResourceSlot. ResourceSlot returns a pointer to the slot for a resource
 * at a grid position, which is why the class is unsafe. Work is set up with console commands and
 * UI presses through GameHost.Run. Time is then sped up, and Village.RunUntil waits until a
 * condition on those slots or books holds.
 */
using Assets.Scripts.Settings;
using System.Linq;
using UnityEngine;
using Xunit;

public unsafe class ResourceTests
{
    /// <summary>
    /// Looks a resource setting up by name; First throws if none matches.
    /// </summary>
    private static ResourceSetting Resource(string name) => Game.Settings.Resources.First(r => r.name == name);

    /// <summary>
    /// Occupants are reached by index through GetByIndex, so the scan walks every index and takes
    /// the first occupant whose setting is named Storehouse.
    /// </summary>
    private static FieldOccupant Storehouse(World world) =>
        Enumerable.Range(0, world.FieldOccupants.Count).Select(world.FieldOccupants.GetByIndex).First(o => o.Settings.name == "Storehouse");

    [Fact]
    public void TheStartResourcesAreDiscoveredAndShownOnTheResourceBar()
    {
        World world = GameHost.NewGamePastTheIntro();

        Assert.True(world.DiscoveredResources[Resource("Wood").ID].Collected);
        Assert.Contains("NameLabel \"Wood\"", Commands.RenderScreen());

        // A villager's needs at this population level, selected as a click would select them
        world.Input.SelectedEntity = world.Workers.Values.First().ID;
        GameHost.Run("frames 2");
        // Every need element on the worker's detail panel must be active, and the status shows 0/1
        // below.
        Assert.All(Game.SceneReferences.UIRoot.DetailDisplay.WorkerNeeds.NeedUiElements, n => Assert.True(n.gameObject.activeInHierarchy));
        Assert.Contains("StatusLabel \"0/1\"", Commands.RenderScreen());
    }

    [Fact]
    public void TheStartStacksAreCarriedIntoTheStorehouse()
    {
        World world = GameHost.NewGamePastTheIntro();
        GameHost.Run("press MaxSpeedButton");

        // Passes once any wood is in the storehouse's slot. The pointer is dereferenced on each
        // check, so it sees the current amount.
        Village.RunUntil(() => world.ResourceSlot(Resource("Wood").ResourceID, Storehouse(world).Position)->Amount > 0, 3000);
    }

    [Fact]
    public void ResourcesAddedToAStorehouseAreCountedInTheBooksAndShownInItsInventory()
    {
        World world = GameHost.NewGamePastTheIntro();
        // The baseline before adding makes the check compare against wood + 5 rather than a fixed
        // amount.
        int wood = world.GlobalResources[Resource("Wood").ID].FreeResourceAmount;
        // The village's first storehouse stands from the start (no log entry links to it), selected as a click would
        world.Input.SelectedEntity = Storehouse(world).ID;
        GameHost.Run("frames 2");

        // The console adds the wood to the selected occupant, here the storehouse.
        GameHost.Run("console AddResourceToOccupant Wood 5");

        Village.RunUntil(() => world.GlobalResources[Resource("Wood").ID].FreeResourceAmount == wood + 5, 600);
        Assert.Equal(5, world.ResourceSlot(Resource("Wood").ResourceID, Storehouse(world).Position)->Amount);
        GameHost.Run("frames 1");
        // Only the stored amount is matched; the capacity after the slash is left unchecked.
        Assert.Contains("AmountLabel \"5/", Commands.RenderScreen());
    }

    [Fact]
    public void WoodIsFetchedFromTheStacksIntoTheSawmill()
    {
        World world = GameHost.NewGamePastTheIntro();
        FieldOccupantID sawmill = Village.StaffedSawmill(world, out Worker worker);
        GameHost.Run("press MaxSpeedButton");

        // First waits for some worker to take a fetch job, then for wood to arrive in the
        // sawmill's own slot.
        Village.RunUntil(() => world.Workers.Values.Any(w => w.CurrentTaskType == JobType.FetchResource), 3000);
        Village.RunUntil(() => world.ResourceSlot(Resource("Wood").ResourceID, Village.Get(world, sawmill).Position)->Amount > 0, 3000);
    }

    [Fact]
    public void AWoodcutterCutsTheTreesAroundItAndWearsOutItsStoneToolsWhichItsCheckboxTurnsOffAndOn()
    {
        World world = GameHost.NewGamePastTheIntro();
        FieldOccupantID woodcutter = Village.Build(world, "Woodcutter", 32, 31);
        GridPosition at = Village.Get(world, woodcutter).Position;
        // Shift keeps tree placement going for three clicks: two cells right of the woodcutter, in
        // two rows, and one cell left of it. Escape then ends placing.
        GameHost.Run("console SpawnOccupant Tree", "hold leftShift", $"click {at.X + 2} {at.Y}", "frames 1", $"click {at.X + 2} {at.Y + 1}", "frames 1",
            $"click {at.X - 1} {at.Y}", "frames 1", "release leftShift", "key escape");
        world.Input.SelectedEntity = woodcutter;
        GameHost.Run("frames 2");
        // Its tool section's checkbox turns the stone tools off and on again
        Assert.Contains("Checkbox [toggle on]", Commands.RenderScreen());
        GameHost.Run("press Tools/Checkbox", "frames 1");
        Assert.False(Village.Get(world, woodcutter).UsesTool());
        // A second press turns the tools back on; ten meals go to the selected woodcutter before
        // the speed-up.
        GameHost.Run("press Tools/Checkbox", "frames 1", "console AddResourceToOccupant Meal 10", "press MaxSpeedButton");
        Assert.True(Village.Get(world, woodcutter).UsesTool());
        int wood = world.GlobalResources[Resource("Wood").ID].FreeResourceAmount;
        // A pointer to the stone slot at the woodcutter's cell, read again on every check.
        ResourceSlot* stone = world.ResourceSlot(Resource("Stone").ResourceID, at);

        // The stone comes in and one is used up (kept once seen, as more stone may be brought), then the free wood, which goes up and down, rises
        bool stoneIn = false, toolUsed = false;
        // stoneIn latches once the slot has held 5, and toolUsed latches once it later drops below
        // 5. For example, amounts 0, 5, 5, 4 set stoneIn at the first 5 and toolUsed at 4. After
        // that the condition only waits for free wood to rise above the baseline.
        Village.RunUntil(() => (toolUsed |= (stoneIn |= stone->Amount == 5) && stone->Amount < 5)
            && world.GlobalResources[Resource("Wood").ID].FreeResourceAmount > wood, 1500);
    }

    [Fact]
    public void AQuarryBesideAStoneDepositMinesItsStone()
    {
        World world = GameHost.NewGamePastTheIntro();
        // FreeCell searches for a free cell starting from (3, 2). The quarry goes one cell to its
        // right, so it borders the deposit.
        GridPosition cell = BuildingTests.FreeCell(world, new GridPosition(3, 2));
        GameHost.Run("console FreeBuilding", "console SpawnOccupant StoneDeposit", $"click {cell.X} {cell.Y}",
            "frames 1", "console SpawnOccupant Quarry", $"click {cell.X + 1} {cell.Y}", "frames 2", "press MaxSpeedButton");
        // The quarry is found by the cell it was clicked on; the assert fails if nothing stands
        // there.
        Assert.True(world.GetFieldOccupant(new GridPosition(cell.X + 1, cell.Y), out FieldOccupant quarry));
        // Read by its cell: the handle points at another occupant once any occupant is removed
        ResourceSlot* stone = world.ResourceSlot(Resource("Stone").ResourceID, quarry.Position);

        // Passes once the quarry's stone slot holds any stone.
        Village.RunUntil(() => stone->Amount > 0, 3000);
    }

    [Fact]
    public void WithTheStorehouseDisabledAStaffedSawmillTurnsWoodIntoPlanksUntilItsStoreIsFull()
    {
        World world = GameHost.NewGamePastTheIntro();
        world.Input.SelectedEntity = Storehouse(world).ID;
        // With the storehouse disabled, the sawmill's planks cannot leave it and pile up in its
        // own store.
        GameHost.Run("frames 2", "press DisableButton", "frames 1");
        FieldOccupantID sawmill = Village.StaffedSawmill(world, out Worker worker);
        // Wood for 20 planks at once, whatever the villagers stored before the storehouse closed (fetching it is tested above)
        world.Input.SelectedEntity = sawmill;
        // The console adds to the selected occupant, so the wood goes straight into the sawmill.
        GameHost.Run("console AddResourceToOccupant Wood 40", "press MaxSpeedButton");
        ResourceSlot* planks = world.ResourceSlot(Resource("Planks").ResourceID, Village.Get(world, sawmill).Position);

        Village.RunUntil(() => planks->Amount > 0, 3000);
        // Once planks appear, the sawmill's current work is production.
        Assert.Equal(WorkType.Production, Village.Get(world, sawmill).Cold->Work.Type);

        // Waits until the update reports StorageFull. Then exactly 20 planks are stored, and the
        // first error slot holds the same code stored as a byte.
        Village.RunUntil(() => Village.Get(world, sawmill).Cold->UpdateError == ErrorMessage.StorageFull, 6000);
        Assert.Equal(20, planks->Amount);
        Assert.Equal((byte)ErrorMessage.StorageFull, Village.Get(world, sawmill).Cold->ErrorMessages[0]);
    }
}
