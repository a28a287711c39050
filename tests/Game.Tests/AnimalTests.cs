/*
 * Tests run a fresh game past its intro through GameHost script commands (press, point, action,
 * frames, console) and then check the Onbu's state on the World object. They cover its stats
 * changing over time, a horn command being accepted, two animal missions each creating one world
 * interaction, a doctor balloon surviving a save and load, and a quake knocking houses back to
 * construction. Place and StartMission do the shared setup: Place puts down a finished building,
 * and StartMission also waits for that building to be ready and presses the mission's button in
 * the animal view. Every test starts from its own call to GameHost.NewGamePastTheIntro.
 */
using System.Linq;
using UnityEngine;
using Assets.Scripts.Settings;
using Xunit;

public class AnimalTests
{
    // A finished building of the given kind, on the first free spot from (x, y) on (the world is random)
    internal static FieldOccupant Place(World world, string name, int x, int y)
    {
        return Village.Get(world, Village.Build(world, name, x, y));
    }

    // A mission building placed, staffed and sent on the mission from the animal view
    private static unsafe void StartMission(World world, string building, string mission)
    {
        FieldOccupant occupant = Place(world, building, 30, 38);
        GameHost.Run("press MaxSpeedButton");
        // Waits for the building to become ready for an animal mission, with a limit of 3000.
        Village.RunUntil(() => FieldOccupantSystem.IsReadyForAnimalMission(world, occupant), 3000);
        // Points at a spot near the building, opens the animal view, gives it 120 frames, then
        // presses the button found under the mission's name.
        GameHost.Run("point 30 34", "action General/AnimalView", "frames 120", $"press {mission}/Button", "frames 2");
        // Cold is reached through a pointer, which is why this method and the tests that call it
        // are unsafe.
        Assert.Equal(WorkType.AnimalMission, occupant.Cold->Work.Type);
    }

    [Fact]
    public void TheOnbuLivesOnItsStats()
    {
        World world = GameHost.NewGamePastTheIntro();
        // Both stats are copied before time runs so the values after 600 fast frames can be
        // compared with them.
        float energy = world.Animal.Stats[AnimalSystem.Energy];
        float heartbeat = world.Animal.Stats[AnimalSystem.Heartbeat];
        GameHost.Run("press MaxSpeedButton", "frames 600");

        Assert.NotEqual(energy, world.Animal.Stats[AnimalSystem.Energy]);
        Assert.NotEqual(heartbeat, world.Animal.Stats[AnimalSystem.Heartbeat]);
        Assert.NotEqual(AnimalMovementState.None, world.Animal.MovementState);
    }

    [Fact]
    public void AHornCommandFromTheAnimalViewIsAcceptedAtTheStartTrust()
    {
        World world = GameHost.NewGamePastTheIntro();
        Place(world, "HornTower", 30, 38);
        GameHost.Run("point 30 34", "action General/AnimalView", "frames 120", "press HornWalk/Button", "frames 2");

        // The start trust (0.5) is above the walk command's whole trust check range (0 to 0.4)
        Assert.Equal(CameraMode.Animal, world.CameraMovement.CameraMode);
        Assert.True(world.Animal.LastCommandAcceptedTime > 0);
        Assert.Equal(0, world.Animal.LastCommandRejectedTime);
        Assert.Contains("Onbu follows the command.", Commands.RenderScreen());
        // The decision shows on the button, and every horn command waits out its cooldown
        HornCommandButton walk = Object.FindObjectsOfType<HornCommandButton>().Single(b => b.name == "HornWalk");
        Assert.True(walk.AcceptedImage.gameObject.activeSelf);
        // The HornRest press comes only two frames later, so both timestamps must stay as they
        // were: the accepted time unchanged and the rejected time still 0.
        double accepted = world.Animal.LastCommandAcceptedTime;
        GameHost.Run("press HornRest/Button", "frames 2");
        Assert.Equal((accepted, 0d), (world.Animal.LastCommandAcceptedTime, world.Animal.LastCommandRejectedTime));
    }

    [Fact]
    public unsafe void AnAnimalMissionSendsTheDoctorsWithTheirBalloonToTheOnbusHead()
    {
        World world = GameHost.NewGamePastTheIntro();
        StartMission(world, "AnimalDoctor", "HealOnbu");
        // IsType checks the interaction's type and returns it cast; Single fails if the mission
        // made no interaction or more than one.
        var balloon = Assert.IsType<OnbuDoctorBalloon>(world.Animal.AnimalWorldInteractions.Single());

        // Once the balloon has started, 200 more frames must bring it exactly onto the head's
        // stored position.
        Village.RunUntil(() => balloon.Started, 6000);
        GameHost.Run("frames 200");
        Assert.True(balloon.gameObject.activeSelf);
        Assert.Equal(balloon.BodypartPositions[(int) OnbuBodypartLocation.Head], balloon.Balloon.position);
    }

    [Fact]
    public void AFoodCatapultThrowsAMealIntoTheOnbusMouth()
    {
        World world = GameHost.NewGamePastTheIntro();
        StartMission(world, "FoodCatapult", "FeedOnbu");
        var meal = Assert.IsType<OnbuFoodThrow>(world.Animal.AnimalWorldInteractions.Single());

        // When the throw is cleaned up, the meal must sit exactly on its catch point and the
        // animal's food-throw flag must be cleared again.
        Village.RunUntil(() => meal.IsCleanedUp, 6000);
        Assert.Equal(meal.CatchPoint, meal.transform.position);
        Assert.False(world.Animal.FoodThrowStarted);
    }

    [Fact]
    public void ADoctorBalloonIsSavedAndLoadedWithTheWorld()
    {
        World world = GameHost.NewGamePastTheIntro();
        FieldOccupant doctor = Place(world, "AnimalDoctor", 30, 38);
        // Sent directly instead of through a mission, so the balloon has not started when it is
        // saved.
        AnimalSystem.SendDoctorBalloon(world, OnbuBodypartLocation.Tail, 40f, doctor);
        // Only the id is kept, because loading builds a new world with new occupant objects.
        var doctorId = doctor.ID.ID;
        // Saving waits while the world map rebuilds (SaveGamePanel disables its button meanwhile).
        for (int i = 0; i < 600 && world.WorldMap.IsRebuilding; i++)
        {
            EngineLoop.RunFrame();
        }

        SaveSystem.Save(Game.CurrentSaveFile);
        // Load is a coroutine, so it advances only as frames run; the loop below stops once
        // Game.Data holds a different world that has finished loading, or after 600 frames.
        Game.SceneReferences.StartCoroutine(SaveSystem.Load(Game.CurrentSaveFile));
        for (int i = 0; i < 600 && (Game.Data.World == world || !Game.Data.FinishedLoading); i++)
        {
            EngineLoop.RunFrame();
        }

        // Fails if the loop ran out of frames with the old world still in place.
        Assert.NotSame(world, Game.Data.World);
        var balloon = Assert.IsType<OnbuDoctorBalloon>(Game.Data.World.Animal.AnimalWorldInteractions.Single());
        Assert.Equal((OnbuBodypartLocation.Tail, 40f, doctorId, false), (balloon.BodypartLocation, balloon.Duration, balloon.OccupantId.ID, balloon.Started));
    }

    [Fact]
    public void AQuakeCollapsesFinishedBuildingsOnTheOnbu()
    {
        World world = GameHost.NewGamePastTheIntro();
        FieldOccupant[] houses = { Place(world, "House", 30, 30), Place(world, "House", 34, 30), Place(world, "House", 30, 26), Place(world, "House", 34, 26) };
        // Runs the console command TriggerQuake with argument 200, then gives the quake 10 frames
        // to take effect.
        GameHost.Run("console TriggerQuake 200", "frames 10");

        Assert.True(world.Animal.LastQuakeTime > 0);
        // Passes if at least one of the four houses fell back to construction, not necessarily all
        // of them.
        Assert.Contains(houses, h => h.State == FieldOccupantState.Construction);
    }
}
