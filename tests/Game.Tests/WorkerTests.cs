/*
 * Village drives buildings and villagers through typed console, click and button commands, the
 * same path a player takes. Build finds free ground, places the building and returns its ID.
 * Select and SelectWorker open detail displays through log links and buttons, and RunUntil steps
 * frames until a condition holds or a frame limit runs out, then asserts it. WorkerTests starts a
 * fresh game past the intro in each test and checks hiring, walking to work, death, staffing
 * buttons, status icons, renaming, camera following, poison and naming. The classes are unsafe
 * because an occupant's cold data is reached through a pointer.
 */
using Assets.Scripts.Gameplay.Systems.Battle;
using System.Linq;
using UnityEngine;
using Xunit;

// The steps the worker, resource and research tests share.
public static unsafe class Village
{
    // Placed as the console's SpawnOccupant and a click place it, on the first free spot from (x, y) on (the world is
    // random); FreeBuilding finishes it at once, else the villagers build it at top speed and its log entry
    // "Construction finished" links to it (see Select).
    public static FieldOccupantID Build(World world, string name, int x, int y, bool byVillagers = false)
    {
        // First throws if no occupant settings carry this name, so a misspelt building fails here.
        OccupantSettings settings = Game.Settings.OccupantSettings.First(o => o.name == name);
        // The footprint grows by one cell on every side (size + 2, starting at x - 1, y - 1),
        // which keeps a free ring around the building.
        GridPosition around = new GridPosition(settings.Size.X + 2, settings.Size.Y + 2);
        while (!Free(world, new GridPosition(x - 1, y - 1), around, settings.Region))
        {
            // Scans right along a row; after x = 50 it wraps to 36 on the next row, e.g. (50, 40)
            // becomes (36, 41).
            x = x < 50 ? x + 1 : 36;
            y = x == 36 ? y + 1 : y;
        }
        GameHost.Run("console FreeBuilding " + (byVillagers ? "false" : "true"), "console SpawnOccupant " + name, $"click {x} {y}", "frames 2");
        // Given a value because the lambda below captures it, and a captured variable must be
        // definitely assigned.
        FieldOccupant building = default;
        if (byVillagers)
        {
            // Top speed only while waiting for construction, up to 3000 frames; normal speed is
            // restored so later steps run at the usual pace.
            GameHost.Run("press MaxSpeedButton");
            RunUntil(() => world.GetFieldOccupant(new GridPosition(x, y), out building) && building.State == FieldOccupantState.Complete, 3000);
            GameHost.Run("press NormalSpeedButton");
        }
        // Confirms the clicked cell really holds the named building before its ID is returned.
        Assert.True(world.GetFieldOccupant(new GridPosition(x, y), out building));
        Assert.Equal(name, building.Settings.name);
        return building.ID;
    }

    // Whether a building of the region may stand on the cells from start over size: no occupant, no plot
    public static bool Free(World world, GridPosition start, GridPosition size, AnimalRegionType region) =>
        world.IsGridRegionFreeForBuildingPlacement(start, size, region) && world.IsGridRegionFree(start, size, region);

    public static FieldOccupant Get(World world, FieldOccupantID id)
    {
        Assert.True(world.GetFieldOccupant(id, out FieldOccupant occupant));
        return occupant;
    }

    // Selected through the link in its log entry "Construction finished" (the world pick finds nothing on the renderer stand-in).
    public static void Select(FieldOccupantID id)
    {
        // The log's text label carries links of the form "oc:" plus the occupant ID; following one
        // selects that occupant.
        GameHost.Run("link TextLabel oc:" + id.ID, "frames 2");
        Assert.Equal((EntityID)id, Game.Data.World.Input.SelectedEntity);
    }

    // The building's first villager, through the worker icon in its detail display.
    public static void SelectWorker(FieldOccupantID building)
    {
        Select(building);
        GameHost.Run("press WorkerIconPrefab(Clone)/Button", "frames 2");
    }

    // The error messages UpdateErrorMessages gathered for the occupant, most important first.
    public static ErrorMessage[] Errors(World world, FieldOccupantID id)
    {
        FieldOccupant occupant = Get(world, id);
        // ErrorCount bounds the read, so only the gathered entries of the ErrorMessages buffer are
        // returned.
        return Enumerable.Range(0, occupant.Cold->ErrorCount).Select(i => (ErrorMessage)occupant.Cold->ErrorMessages[i]).ToArray();
    }

    // At top speed the Onbu may meet the remains of another on the map, whose epilogue pauses the game till it is clicked through.
    public static void RunUntil(System.Func<bool> done, int maxFrames)
    {
        for (int i = 0; i < maxFrames && !done(); i++)
        {
            // The null-conditional chain lets this run before the UI exists, and == true turns the
            // nullable result into a plain bool.
            if (Game.SceneReferences?.UIRoot?.DeadOnbuPanel?.IsShown() == true)
            {
                GameHost.Run("press DeadOnbuPanel/ContinueButton");
            }
            EngineLoop.RunFrame();
        }
        // Also fails the test when the frame limit ran out before done() held.
        Assert.True(done());
    }

    // A sawmill whose worker has arrived and started the employment.
    public static FieldOccupantID StaffedSawmill(World world, out Worker worker, bool byVillagers = false)
    {
        FieldOccupantID sawmill = Build(world, "Sawmill", 40, 40, byVillagers);
        // Waits for Employer to be set, i.e. the employment has started; Single then insists on
        // exactly one such villager.
        RunUntil(() => world.Workers.Values.Any(w => w.Employer == sawmill), 3000);
        worker = world.Workers.Values.Single(w => w.Employer == sawmill);
        return sawmill;
    }
}

public unsafe class WorkerTests
{
    [Fact]
    public void IdleVillagersAreHandedTheEmploymentOfANewWorkshop()
    {
        World world = GameHost.NewGamePastTheIntro();

        FieldOccupantID sawmill = Village.Build(world, "Sawmill", 40, 40);
        // The first villager free of carrying the start stacks into the storehouse takes it
        Village.RunUntil(() => world.Workers.Values.Any(w => w.CurrentTaskType == JobType.Employment), 1200);

        Worker hired = world.Workers.Values.Single(w => w.CurrentTaskType == JobType.Employment);
        // The hire is a walk followed by starting the employment.
        Assert.Equal(new[] { SubTaskType.Move, SubTaskType.StartEmployment }, hired.Task.Select(t => t.Type));
        // The workshop already counts the villager while they are still on the way.
        Assert.True(Village.Get(world, sawmill).HasWorker(hired.ID));
        Assert.Equal(1, Village.Get(world, sawmill).WorkerCount);
    }

    [Fact]
    public void AHiredVillagerWalksToTheWorkshopAndStartsWork()
    {
        World world = GameHost.NewGamePastTheIntro();
        FieldOccupantID sawmill = Village.Build(world, "Sawmill", 40, 40);
        // The first villager free of carrying the start stacks into the storehouse takes it
        Village.RunUntil(() => world.Workers.Values.Any(w => w.CurrentTaskType == JobType.Employment), 1200);
        Worker hired = world.Workers.Values.Single(w => w.CurrentTaskType == JobType.Employment);
        Vector2 door = Village.Get(world, sawmill).Position.ToVector2;
        // The distance at the moment of hiring, compared after arrival.
        float distance = Vector2.Distance(hired.Position, door);

        Village.RunUntil(() => hired.Employer == sawmill, 3000);

        // The worker must end nearer than both their starting distance and 3 units; the message
        // prints both positions on failure.
        Assert.True(Vector2.Distance(hired.Position, door) < Mathf.Min(distance, 3f), hired.Position + " " + door);
        Assert.True(Village.Get(world, sawmill).AreAllWorkersEmployed(world));
    }

    [Fact]
    public void AVillagerWhoDiesLeavesTheirWorkplace()
    {
        World world = GameHost.NewGamePastTheIntro();
        FieldOccupantID sawmill = Village.StaffedSawmill(world, out Worker worker, true);
        Village.SelectWorker(sawmill);
        // Their status names the task they are on
        Village.RunUntil(() => worker.Task != null && !worker.IdleTask, 600);
        GameHost.Run("frames 1");
        Assert.Matches("CurrentTaskText \"[^\"]+\"", Commands.RenderScreen());

        GameHost.Run("console DestroyEntities", "console DestroySelectedEntity", "frames 2");

        Assert.True(worker.IsDead);
        Assert.False(Village.Get(world, sawmill).HasWorker(worker.ID));
        // Both a log line mentioning the death and the still-open details showing "Dead" are
        // expected.
        Assert.Contains("died", Commands.RenderScreen());
        Assert.Contains("CurrentTaskText \"Dead\"", Commands.RenderScreen());
    }

    [Fact]
    public void PlusAndMinusSetHowManyVillagersAWorkshopEmploys()
    {
        World world = GameHost.NewGamePastTheIntro();
        FieldOccupantID sawmill = Village.Build(world, "Sawmill", 40, 40, true);
        Village.Select(sawmill);

        GameHost.Run("press PlusButton");
        // Plus raises the target to 2, and a second villager must be employed within 60 frames.
        Village.RunUntil(() => Village.Get(world, sawmill).WorkerCount == 2, 60);
        Assert.Equal(2, Village.Get(world, sawmill).TargetWorkerCount);
        // At 2 the rendered line for PlusButton no longer reads as a plain exposed button.
        Assert.False(Commands.RenderScreen().Contains("PlusButton [ExposedButton]\n"));

        // Two presses take the target from 2 to 0, and nobody keeps an employment task.
        GameHost.Run("press MinusButton", "press MinusButton", "frames 5");
        Assert.Equal(0, Village.Get(world, sawmill).WorkerCount);
        Assert.DoesNotContain(world.Workers.Values, w => w.CurrentTaskType == JobType.Employment);
    }

    [Fact]
    public void AWorkshopWithoutWorkersRaisesNoWorkerShownInItsStatus()
    {
        World world = GameHost.NewGamePastTheIntro();
        FieldOccupantID sawmill = Village.StaffedSawmill(world, out Worker worker, true);
        Village.Select(sawmill);
        // Precondition: with its worker present the sawmill shows no NoWorker error.
        Assert.DoesNotContain(ErrorMessage.NoWorker, Village.Errors(world, sawmill));

        GameHost.Run("press MinusButton", "frames 5");

        Assert.Contains(ErrorMessage.NoWorker, Village.Errors(world, sawmill));
        StatusIcon[] icons = Game.SceneReferences.UIRoot.DetailDisplay.Status.StatusIconsList.GetComponentsInChildren<StatusIcon>();
        // One status icon per gathered error, no more and no fewer.
        Assert.Equal(Village.Errors(world, sawmill).Length, icons.Length);
        ErrorIconSet noWorker = Game.Settings.IconSettings.ErrorIcons[(int)ErrorMessage.NoWorker];
        Assert.Contains(icons, i => i.Tooltip.CustomText == noWorker.Tooltip.ToString() && i.Icon.sprite == noWorker.UiIcon.Sprite);
        // Guards the sprite comparison above from passing on two nulls.
        Assert.NotNull(noWorker.UiIcon.Sprite);
    }

    [Fact]
    public void RenamingAVillagerFromTheirDetailsChangesTheirNameButNotToAnEmptyOne()
    {
        World world = GameHost.NewGamePastTheIntro();
        FieldOccupantID sawmill = Village.StaffedSawmill(world, out Worker worker, true);
        Village.Select(sawmill);
        GameHost.Run("press WorkerIconPrefab(Clone)/Button", "frames 2");
        Assert.Equal((EntityID)worker.ID, world.Input.SelectedEntity);

        string name = worker.Name;
        // The name left empty by the backspace is refused and the old name stays; the next typing
        // still reaches the name field.
        GameHost.Run("press ChangeNameButton", "type \b", "press YesButton", "frames 2");
        Assert.Equal(name, worker.Name);
        GameHost.Run("type Ada Lovelace", "press YesButton", "frames 2");

        Assert.Equal("Ada Lovelace", worker.Name);
        Assert.Contains("\"Ada Lovelace\"", Commands.RenderScreen());
    }

    [Fact]
    public void FollowingAVillagerKeepsTheCameraOnThemAndTheirHomeButtonSelectsTheirNewHouse()
    {
        World world = GameHost.NewGamePastTheIntro();
        // The start house taken down by the destroy tool: its residents move into the two new houses
        GridPosition start = BuildingTests.Find(world, o => o.Settings.name == "House").Position;
        // Dragging from the house's cell to one diagonal step away with the All filter takes the
        // house down; escape leaves the tool.
        GameHost.Run("press DestroyToolButton", "press All", $"point {start.X} {start.Y}", "hold Mouse0",
            $"point {start.X + 1} {start.Y + 1}", "release Mouse0", "frames 1", "key escape");
        FieldOccupantID[] houses = { Village.Build(world, "House", 40, 36), Village.Build(world, "House", 44, 36) };
        // The first new house fills with four residents, and the residents' own records agree.
        Assert.Equal(4, Village.Get(world, houses[0]).Cold->Housing.ResidentCount);
        Assert.Equal(4, world.Workers.Values.Count(w => w.Residence == houses[0]));
        FieldOccupantID sawmill = Village.StaffedSawmill(world, out Worker worker, true);
        Village.SelectWorker(sawmill);

        GameHost.Run("press FollowWorkerButton", "frames 120");

        Assert.Equal((EntityID)worker.ID, world.CameraMovement.ForcedMovingID);
        Transform camera = Camera.main.transform;
        // Where the camera's view ray meets the ground plane y = 0: step length height /
        // -forward.y, e.g. height 10 with forward.y = -0.5 gives 20 units.
        Vector3 seen = camera.position + camera.forward * (camera.position.y / -camera.forward.y);
        // The ground point's x and z are compared with the villager's 2D position, within 2 units.
        Assert.True(Vector2.Distance(new Vector2(seen.x, seen.z), worker.Position) < 2, seen + " " + worker.Position);

        GameHost.Run("press WorkerHousing/BuildingButton/SelectBuildingButton", "frames 1");
        Assert.Contains(worker.Residence, houses);
        Assert.Equal((EntityID)worker.Residence, world.Input.SelectedEntity);
    }

    [Fact]
    public void VillagersInLowPoisonAreSlowlyPoisonedButLiveThroughTheirFirstDay()
    {
        World world = GameHost.NewGamePastTheIntro();
        // UnlockTimeScale before MaxSpeed; 600 frames must then cover a whole day.
        GameHost.Run("console SetPoison Low", "console UnlockTimeScale", "action General/MaxSpeed");

        Village.RunUntil(() => world.Time.Days >= 1, 600);

        Assert.Equal(Game.Settings.Level.StartWorkerCount, world.Workers.Values.Count(w => !w.IsDead));
        // Every villager is poisoned a little (at least 0.05) but stays below 1.
        Assert.All(world.Workers.Values, w => Assert.InRange(w.PoisonLevel, 0.05f, 0.99f));
    }

    [Fact]
    public void SpawnedVillagersGetNamesFromTheNameLists()
    {
        World world = GameHost.NewGamePastTheIntro();

        GameHost.Run("console SpawnWorkers 3");

        // Eight means five villagers at the start plus the three spawned.
        Assert.Equal(8, world.Workers.Count);
        Assert.All(world.Workers.Values, w => Assert.Contains(w.Name, NameSystem.FemaleNames.Concat(NameSystem.MaleNames)));
    }
}
