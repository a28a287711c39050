using Assets.Scripts.Settings;
using System.Linq;
using UnityEngine;
using Xunit;

public unsafe class ResourceTests
{
    private static ResourceSetting Resource(string name) => Game.Settings.Resources.First(r => r.name == name);

    private static FieldOccupant Storehouse(World world) =>
        Enumerable.Range(0, world.FieldOccupants.Count).Select(world.FieldOccupants.GetByIndex).First(o => o.Settings.name == "Storehouse");

    [Fact]
    public void ResourcesAddedToAStorehouseAreCountedInTheBooksAndShownInItsInventory()
    {
        World world = GameHost.NewGamePastTheIntro();
        int wood = world.GlobalResources[Resource("Wood").ID].FreeResourceAmount;
        // The village's first storehouse is still a construction site (no log entry links to it yet), selected as a click would
        world.Input.SelectedEntity = Storehouse(world).ID;
        GameHost.Run("frames 2");

        GameHost.Run("console AddResourceToOccupant Wood 5");

        Village.RunUntil(() => world.GlobalResources[Resource("Wood").ID].FreeResourceAmount == wood + 5, 600);
        Assert.Equal(5, world.ResourceSlot(Resource("Wood").ResourceID, Storehouse(world).Position)->Amount);
        Assert.Contains("AmountLabel \"5/", Commands.RenderScreen());
    }

    [Fact]
    public void WoodIsFetchedFromTheStacksIntoTheSawmill()
    {
        World world = GameHost.NewGamePastTheIntro();
        FieldOccupantID sawmill = Village.StaffedSawmill(world, out Worker worker);
        GameHost.Run("press MaxSpeedButton");

        Village.RunUntil(() => world.ResourceSlot(Resource("Wood").ResourceID, Village.Get(world, sawmill).Position)->Amount > 0, 3000);

        Assert.Contains(world.Workers.Values, w => w.CurrentTaskType == JobType.FetchResource);
    }

    [Fact]
    public void AStaffedSawmillTurnsWoodIntoPlanksUntilItsStoreIsFull()
    {
        World world = GameHost.NewGamePastTheIntro();
        FieldOccupantID sawmill = Village.StaffedSawmill(world, out Worker worker);
        GameHost.Run("press MaxSpeedButton");
        ResourceSlot* planks = world.ResourceSlot(Resource("Planks").ResourceID, Village.Get(world, sawmill).Position);

        Village.RunUntil(() => planks->Amount > 0, 3000);
        Assert.Equal(WorkType.Production, Village.Get(world, sawmill).Cold->Work.Type);

        Village.RunUntil(() => Village.Get(world, sawmill).Cold->UpdateError == ErrorMessage.StorageFull, 6000);
        Assert.Equal(20, planks->Amount);
        Assert.Equal((byte)ErrorMessage.StorageFull, Village.Get(world, sawmill).Cold->ErrorMessages[0]);
    }
}
