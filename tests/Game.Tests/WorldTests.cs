/*
 * Checks a new game's world against the level settings it was built from, and the placement test
 * on single cells.
 */
using System.Linq;
using Xunit;

// The world built by World.GenerateWorld on the new-game path, and the placement rule that guards its cells.
public unsafe class WorldTests
{
    [Fact]
    public void NewGameWorldHoldsTheLevelsStartBuildingsResourcesAndVillagers()
    {
        World world = GameHost.NewGamePastTheIntro();
        LevelSettings level = Game.Settings.Level;

        Assert.NotEmpty(level.StartOccupants);
        foreach (var start in level.StartOccupants)
        {
            Assert.True(world.GetFieldOccupant(start.Position, out FieldOccupant occupant));
            // Each start occupant stands at its level position, and its settings are the same
            // instance as the level's.
            Assert.Same(start.Occupant, occupant.Settings);
        }
        foreach (var start in level.StartResources)
        {
            Assert.True(world.GetFieldOccupant(start.Position, out FieldOccupant stack));
            Assert.Equal(OccupantType.ResourceStack, stack.Type);
        }
        Assert.Equal(level.StartWorkerCount, world.Workers.Count);
        // Each villager starts within 4 units of the level's start position.
        Assert.All(world.Workers.Values, w => Assert.True((w.Position - level.StartPosition.ToVector2).magnitude < 4f));
    }

    [Fact]
    public void PlacingABuildingIsRefusedOnADisabledOrBlockedCell()
    {
        World world = GameHost.NewGamePastTheIntro();
        OccupantSettings house = Game.Settings.OccupantSettings.Single(o => o.name == "House");
        // The first disabled cell along row 0 serves as the refused spot; First throws if the row
        // has none.
        GridPosition disabled = Enumerable.Range(0, world.GridWidth).Select(x => new GridPosition(x, 0)).First(p => !world.Field(p)->Enabled);
        GridPosition free = new GridPosition(30, 25);
        int count = world.FieldOccupants.Count;

        Assert.False(FieldOccupantSystem.TryPlacingOccupant(world, house, disabled));
        // Blocking one otherwise free cell is enough to refuse the house.
        world.Field(free)->Blocked = true;
        Assert.False(FieldOccupantSystem.TryPlacingOccupant(world, house, free));
        // Neither refusal added an occupant.
        Assert.Equal(count, world.FieldOccupants.Count);

        world.Field(free)->Blocked = false;
        Assert.True(FieldOccupantSystem.TryPlacingOccupant(world, house, free));
        // A successful placement starts a construction site, and the cell records its nonzero id.
        Assert.NotEqual(0, world.Field(free)->ConstructionSiteID.ID);
    }
}
