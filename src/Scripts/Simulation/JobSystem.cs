/*
 * Matches workers who are idle, or will be free soon, to open jobs, and spreads the work over
 * several calls so that each call does only a slice of it. CreateJobsForIdleWorkers runs one stage
 * per call, chosen by NextStep. The stages refresh worker priorities, gather employment, contract,
 * plant-collection and resource-transport jobs into the priority-sorted OpenJobs set, collect
 * schedulable workers into FreeWorkers, and then hand out jobs. Each job goes to the suitable
 * worker with the lowest estimated arrival time, who is then taken out of the pool, and the job
 * becomes a list of subtasks passed to WorkerSystem.ScheduleTask. The static fields carry this
 * state between calls, so Init must run before the first cycle for a world.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Utilities;
using Assets.Scripts.Gameplay.Systems.Battle;
using Assets.Scripts.Settings;
using Assets.Scripts.Gameplay.Scanner;

/// <summary>
/// Marked unsafe because occupant cold data and resource slots are read through pointers.
/// </summary>
public static unsafe class JobSystem {
    /// <summary>
    /// Holds the workers that can take a job this round. AggregateAllFreeWorkers fills it, and
    /// ProcessJobs drains it one worker at a time as it assigns them.
    /// </summary>
    private static readonly List<FreeWorker> FreeWorkers = new List<FreeWorker>();

    /// <summary>
    /// Keeps jobs ordered by JobComparer, with the highest total priority first. It is cleared at
    /// the start of each employment stage, so it holds only the current round's jobs.
    /// </summary>
    private static readonly SortedSet<Job> OpenJobs = new SortedSet<Job>(new JobComparer());
    /// <summary>
    /// Names the stage that the next call to CreateJobsForIdleWorkers runs. A stage that stops
    /// early points this back at itself, so the following call resumes it.
    /// </summary>
    public static AssignJobsStep NextStep;
    /// <summary>
    /// Resource index where AggregateResourceJobs resumes after it hits its per-call limit.
    /// </summary>
    public static int CurrentResource = 0;

    /// <summary>
    /// Index on the current job to restore when capping the task assignment time.
    /// </summary>
    private static int CurrentJobIndex = 0;

    /// <summary>
    /// Restarts the cycle at PreprocessWorkers and drops any jobs or workers left from earlier
    /// rounds. The world argument is not read.
    /// </summary>
    public static void Init(World world) {
        NextStep = AssignJobsStep.PreprocessWorkers;
        OpenJobs.Clear();
        FreeWorkers.Clear();
    }

    /// <summary>
    /// Runs exactly one stage per call and does nothing while game time is paused, so the stage
    /// stays put until time resumes. A full round takes at least seven calls: PreprocessWorkers,
    /// AggregateEmploymentJobs, AggregateContractJobs, AggregatePlantCollectionJobs,
    /// AggregateResourceJobs, AggregateAllWorkers and ProcessJobs. It takes more when the resource
    /// or processing stage splits its work.
    /// </summary>
    public static void CreateJobsForIdleWorkers(World world) {
        if (world.Time.IsPaused) {
            return;
        }

        switch (NextStep) {
            case AssignJobsStep.PreprocessWorkers: {
                PreprocessWorkers(world);
            }
                break;
            case AssignJobsStep.AggregateEmploymentJobs: {
                // The set is cleared here rather than in ProcessJobs, which keeps it unchanged
                // while ProcessJobs resumes across calls by index.
                OpenJobs.Clear();
                AggregateEmploymentJobs(world);
            }
                break;
            case AssignJobsStep.AggregateContractJobs: {
                AggregateContractJobs(world);
            }
                break;
            case AssignJobsStep.AggregatePlantCollectionJobs: {
                AggregatePlantCollectionJobs(world);
            }
                break;
            case AssignJobsStep.AggregateResourceJobs: {
                AggregateResourceJobs(world);
            }
                break;
            case AssignJobsStep.AggregateAllWorkers: {
                AggregateAllFreeWorkers(world);
            }
                break;
            case AssignJobsStep.ProcessJobs: {
                ProcessJobs(world);
            }
                break;
        }
    }

    // Determines whether new tasks can be scheduled. Agents can only schedule new tasks when they are idle or when their remaining time is
    // less than a given threshold
    public static void PreprocessWorkers(World world) {
        // Recomputes each worker's current and next task priority as the stored base priority plus
        // the present priority of the occupant tied to that task. This way, priority changes made
        // since scheduling are seen when FindAndRemoveBestFreeWorker compares workers against new
        // jobs. For example, a base of 0.6 and an occupant priority of 3 give 3.6.
        foreach (var worker in world.Workers.Values) {
            // Cached here because the matching step reads this flag for every job.
            worker.HasFollowupTask = worker.HasTask(SubTaskType.WaitForFollowupTask);
            if (worker.CurrentTaskPriorityOccupant != FieldOccupantID.None) {
                var priority = WorldUtil.GetPriority(world, worker.CurrentTaskPriorityOccupant);
                worker.CurrentTaskPriority = worker.CurrentTaskBasePrio + priority;
            }

            if (worker.NextTaskPriorityOccupant != FieldOccupantID.None) {
                var priority = WorldUtil.GetPriority(world, worker.NextTaskPriorityOccupant);
                worker.NextTaskPriority = worker.NextTaskBasePrio + priority;
            }
        }

        NextStep = AssignJobsStep.AggregateEmploymentJobs;
    }

    /// <summary>
    /// Rebuilds the free-worker pool from scratch each round. A worker waiting for a doctor whose
    /// wait should be cancelled loses all tasks first, which can make that worker free in the same
    /// pass.
    /// </summary>
    public static void AggregateAllFreeWorkers(World world) {
        FreeWorkers.Clear();
        foreach (var worker in world.Workers.Values) {
            if (worker.WaitingForDoctor && WorkerSystem.ShouldCancelTaskWhileWaitingForDoctor(worker, world)) {
                WorkerSystem.ClearAllTasks(worker, world);
            }

            if (WorkerSystem.IsFreeForSchedule(worker, world)) {
                // Estimates when and where the worker will finish its current work. Both values
                // feed the travel-time estimate in FindAndRemoveBestFreeWorker.
                var remainderTime = WorkerSystem.CalculateRemainingTaskDurationAndPosition(worker, world, out var endPosition);
                if (worker.FoodTask != null) {
                    // A pending food task adds its duration, and its end position replaces the one
                    // from the current task.
                    remainderTime += WorkerSystem.CalculateFoodTaskDurationAndPosition(worker, world, out endPosition);
                }
                FreeWorkers.Add(new FreeWorker {
                    Worker = worker,
                    RemainingTime = remainderTime,
                    EndPosition = endPosition
                });
            }
        }

        // Resets the job cursor so that ProcessJobs starts at the top of OpenJobs.
        NextStep = AssignJobsStep.ProcessJobs;
        CurrentJobIndex = 0;
    }

    /// <summary>
    /// Adds one employment job per unfilled position in each enabled, undamaged building, but stops
    /// once there are as many jobs as unemployed workers. For example, 3 unemployed workers and a
    /// building wanting 5 more gives only 3 jobs, and buildings later in iteration order get none
    /// this round.
    /// </summary>
    public static void AggregateEmploymentJobs(World world) {
        var occupants = WorldIterators.AllOccupants(world);
        var maxFreeWorkers = WorldUtil.GetUnemployedWorkerCount(world);
        var workerCount = 0;
        while (occupants.Next()) {
            if (workerCount >= maxFreeWorkers) {
                break;
            }

            var occupant = occupants.Current;
            if (occupant.Type != OccupantType.Building || occupant.Disabled || occupant.Cold->WasDamaged) {
                continue;
            }

            var remainingPositions = occupant.TargetWorkerCount - occupant.WorkerCount;
            if (remainingPositions <= 0) {
                continue;
            }

            for (var i = 0; i < remainingPositions; i++) {
                if (workerCount >= maxFreeWorkers) {
                    break;
                }

                // A base of 6.0 puts employment far above the base values the other stages use.
                // For example, a building priority of 2 gives a total of 8.
                var employmentJob = new Job {
                    Position = occupant.Position,
                    WalkPosition = occupant.CalculateDoorPosition(),
                    BasePriority = 6.0f,
                    PriorityOccupant = occupant.ID,
                    TotalPriority = occupant.Cold->Priority + 6.0f,
                    Occupant = occupant.ID,
                    JobType = JobType.Employment
                };
                OpenJobs.Add(employmentJob);
                workerCount++;
            }
        }

        NextStep = AssignJobsStep.AggregateContractJobs;
    }

    /// <summary>
    /// Adds a single contract job per occupant that has contractor work with open positions,
    /// however many positions are open. AssignJobToWorker checks the work again before scheduling.
    /// </summary>
    public static void AggregateContractJobs(World world) {
        var occupants = WorldIterators.AllOccupants(world);
        while (occupants.Next()) {
            var occupant = occupants.Current;
            var work = occupant.Cold->Work;
            if (work.Type == WorkType.None ||
                work.EmploymentType != EmploymentType.Contractor ||
                work.OpenPositions <= 0 ||
                occupant.Disabled) {
                continue;
            }

            // Default bonus for contract work.
            var extraBasePriority = 0.6f; // only few agents, equal to normal job

            // Buildings that are being cleared, built or supplied with material count as
            // construction work and get a larger bonus below.
            var isConstructionOrDeconstructionJob = occupant.Type == OccupantType.Building && (
                                                        occupant.State == FieldOccupantState.CleanConstructionSite ||
                                                        occupant.State == FieldOccupantState.Construction ||
                                                        occupant.State == FieldOccupantState.MaterialGather);
            var occupantPriority = occupant.Cold->Priority;
            // The job keeps this occupant's id as its priority reference, even when the priority
            // value below is taken from a construction site.
            var occupantWorkPriorityOccupant = occupant.ID;
            // An occupant being deconstructed to make room for a building placed on top takes the
            // construction site's priority when that is higher. It is then treated as construction
            // work.
            if (occupant.Settings.RemoveWhenPlacingBuildingOnTop &&
                occupant.State == FieldOccupantState.Deconstruction &&
                WorldUtil.IsConstructionSiteUnderOccupant(world, occupant, out var constructionSiteID) &&
                WorldUtil.GetFieldOccupant(world, constructionSiteID, out var constructionOccupant)) {
                if (constructionOccupant.Cold->Priority > occupantPriority) {
                    occupantPriority = constructionOccupant.Cold->Priority;
                }

                isConstructionOrDeconstructionJob = true;
            }

            // Road work gets 0.65 and other construction gets 1.3, against 0.6 for ordinary
            // contracts.
            if (isConstructionOrDeconstructionJob) {
                // special priority if those jobs get executed on construction sites
                if (occupant.HasFunction(BuildingFunction.Road)) {
                    extraBasePriority = 0.65f;
                }
                else {
                    extraBasePriority = 1.3f;
                }
            }

            var position = occupant.CalculateDoorPosition();
            var contractJob = new Job {
                Position = occupant.Position,
                WalkPosition = position,
                TotalPriority = occupantPriority + extraBasePriority,
                BasePriority = extraBasePriority,
                PriorityOccupant = occupantWorkPriorityOccupant,
                Occupant = occupant.ID,
                JobType = JobType.Contract
            };
            OpenJobs.Add(contractJob);
        }

        NextStep = AssignJobsStep.AggregatePlantCollectionJobs;
        // Resets the resource cursor so the resource stage starts at index 0.
        CurrentResource = 0;
    }

    /// <summary>
    /// Creates a collection job for each finished, collectable plant that is marked for collection
    /// and whose collection is not already taken. A plant above a construction site takes the
    /// site's priority when that is higher, and gets a larger bonus: 0.6 under roads and 1.2 under
    /// other buildings, against 0.5 otherwise. It also gets its own job type, so construction
    /// workers may take it.
    /// </summary>
    public static void AggregatePlantCollectionJobs(World world) {
        var occupants = WorldIterators.AllOccupants(world);
        while (occupants.Next()) {
            var occupant = occupants.Current;
            if (occupant.State == FieldOccupantState.Complete &&
                occupant.HasFunction(PlantFunction.Collectable) &&
                occupant.Cold->MarkedForCollection &&
                !occupant.Cold->CollectionJobTaken) {
                var extraBasePriority = 0.5f; // low priority

                var onConstructionSite = false;
                var occupantPriority = occupant.Cold->Priority;
                var priorityOccupant = occupant.ID;
                if (WorldUtil.IsConstructionSiteUnderOccupant(world, occupant, out var constructionSiteID) &&
                    WorldUtil.GetFieldOccupant(world, constructionSiteID, out var constructionSiteOccupant)) {
                    if (constructionSiteOccupant.Cold->Priority > occupantPriority) {
                        occupantPriority = constructionSiteOccupant.Cold->Priority;
                    }

                    if (constructionSiteOccupant.HasFunction(BuildingFunction.Road)) {
                        extraBasePriority = 0.6f;
                    }
                    else {
                        extraBasePriority = 1.2f; // +140 % to make collecting on a construction site primary work for agents
                    }

                    onConstructionSite = true;
                }

                var position = occupant.CalculateDoorPosition();
                // AssignJobToWorker finds the plant by Position.
                var plantCollectionJob = new Job {
                    Position = occupant.Position,
                    WalkPosition = position,
                    TotalPriority = occupantPriority + extraBasePriority,
                    BasePriority = extraBasePriority,
                    PriorityOccupant = priorityOccupant,
                    JobType = onConstructionSite
                        ? JobType.CollectPlantFromConstructionSite
                        : JobType.PlantCollection
                };
                OpenJobs.Add(plantCollectionJob);
            }
        }

        NextStep = AssignJobsStep.AggregateResourceJobs;
        CurrentResource = 0;
    }

    /// <summary>
    /// Checks the slot at every occupant's position for each resource type, handling at most 10
    /// resource types per call. The counter counts resource indices, not jobs. With 25 resource
    /// types, the calls cover indices 0–9, 10–19 and 20–24, and only the last call moves on to
    /// AggregateAllWorkers.
    /// </summary>
    public static void AggregateResourceJobs(World world) {
        // Scratch buffer reused for every slot. Its length of 10 caps the number of jobs a single
        // slot can add.
        var tempJobs = new Job[10];
        var currentJob = 0;
        for (var resourceIndex = CurrentResource;
             resourceIndex < world.ResourceSlots.Length;
             resourceIndex++) {
            currentJob++;
            // On reaching the eleventh index, this saves the index and runs this stage again on
            // the next call.
            if (currentJob > 10) {
                NextStep = AssignJobsStep.AggregateResourceJobs;
                CurrentResource = resourceIndex;
                return;
            }

            var occupants = WorldIterators.AllOccupants(world);
            while (occupants.Next()) {
                var occupant = occupants.Current;
                // Slot of this resource type at the occupant's position.
                var slot = world.ResourceSlot(new ResourceID(resourceIndex), occupant.Position);
                if (CreateFetchJobsForIdleWorkers(world, slot, occupant, tempJobs, out var createdJobs)) {
                    for (var jobIndex = 0; jobIndex < createdJobs; jobIndex++) {
                        var job = tempJobs[jobIndex];
                        OpenJobs.Add(job);
                    }
                }
            }
        }

        NextStep = AssignJobsStep.AggregateAllWorkers;
        CurrentResource = 0;
    }

    /// <summary>
    /// Assigns jobs to free workers. Every agent gets assigned one job max.
    /// Removes already assigned jobs to make each job unique.
    /// The distance to jobs is calculated by using an approximation based on movement-duration.
    /// </summary>
    /// <param name="world">the world</param>
    private static void ProcessJobs(World world) {
        // With no jobs or no workers, the round ends at once and the cycle restarts.
        if (OpenJobs.Count <= 0 || FreeWorkers.Count <= 0) {
            NextStep = AssignJobsStep.PreprocessWorkers;
            CurrentJobIndex = 0;
            return;
        }

        var maxJobRun = 0;
        // The set is copied to an array so the loop can resume by index. Nothing changes the set
        // between calls of this stage, so a saved index points to the same job.
        var jobArray = OpenJobs.ToArray();
        for (var jobIndex = CurrentJobIndex; jobIndex < jobArray.Length; jobIndex++) {
            var job = jobArray[jobIndex];
            // Examines at most 20 jobs per call. On the 21st, it stores the index and resumes
            // there on the next call.
            maxJobRun++;
            if (maxJobRun > 20) {
                NextStep = AssignJobsStep.ProcessJobs;
                CurrentJobIndex = jobIndex;
                return;
            }

            // Jobs are visited in priority order, so higher-priority jobs take the closest
            // suitable workers first.
            if (FindAndRemoveBestFreeWorker(world, job, out var bestWorker)) {
                var taskScheduleSuccess = AssignJobToWorker(world, job, bestWorker);
                if (!taskScheduleSuccess) {
                    // A worker whose scheduling failed goes back into the pool, at the end of the
                    // list, for lower-priority jobs.
                    FreeWorkers.Add(bestWorker);
                }
            }

            // Once every worker is taken, the call returns without changing NextStep. The next
            // call then finds an empty pool and restarts the cycle.
            if (FreeWorkers.Count <= 0) {
                return;
            }
        }

        NextStep = AssignJobsStep.PreprocessWorkers;
        CurrentJobIndex = 0;
    }

    /// <summary>
    /// Turns a job into subtasks and asks WorkerSystem.ScheduleTask to give them to the worker,
    /// returning whether that succeeded. Each case checks world state again, because the job was
    /// built in an earlier call. A dead worker, or any case whose checks fail, returns false.
    /// </summary>
    private static bool AssignJobToWorker(World world, Job job, FreeWorker freeWorker) {
        if (freeWorker.Worker.IsDead) {
            return false;
        }

        var assigned = false;
        // Straight-line distance from where the worker finishes its current work, passed on to
        // ScheduleTask.
        var toJobDist = Vector2.Distance(freeWorker.EndPosition, job.WalkPosition);

        switch (job.JobType) {
            case JobType.Employment: {
                if (WorldUtil.GetFieldOccupant(world, job.Occupant, out var occupant)) {
                    // Instant employment skips the walk and uses a start duration of zero.
                    // Otherwise the worker walks to the building and starts after a random 0.5 to
                    // 1.0.
                    var isInstantEmployment = occupant.Settings.Building.InstantEmployment;
                    var subTasks = new List<SubTask>();
                    if (!isInstantEmployment) {
                        subTasks.Add(SubTask.Move(occupant));
                    }

                    subTasks.Add(SubTask.StartEmployment(occupant,
                        isInstantEmployment ? 0.0f : Random.Range(0.5f, 1.0f), !isInstantEmployment));
                    assigned = WorkerSystem.ScheduleTask(freeWorker.Worker, world, subTasks.ToArray(), job.JobType,
                        job.TotalPriority, job.BasePriority, job.PriorityOccupant, toJobDist);
                    if (assigned) {
                        // Registers the worker on the building only after scheduling succeeded.
                        occupant.AddWorker(freeWorker.Worker.ID);
                    }
                }
            }

                break;
            case JobType.Contract: {
                if (WorldUtil.GetFieldOccupant(world, job.Occupant, out var occupant)) {
                    var work = occupant.Cold->Work;
                    // Repeats the aggregation checks, and also rejects finished work and work this
                    // worker already does here.
                    if (!occupant.Disabled &&
                        work.OpenPositions > 0 &&
                        work.EmploymentType == EmploymentType.Contractor &&
                        work.Type != WorkType.None && !work.Finished &&
                        !work.IsWorkingHere(freeWorker.Worker.ID)) {
                        var doWork = SubTask.Work(occupant.ID, work.Type);
                        var tasks = new[] {SubTask.Move(occupant), doWork};

                        assigned = WorkerSystem.ScheduleTask(freeWorker.Worker, world, tasks, job.JobType,
                            job.TotalPriority, job.BasePriority, job.PriorityOccupant, toJobDist);
                    }
                }
            }
                break;
            case JobType.PlantCollection:
            case JobType.CollectPlantFromConstructionSite: {
                // Plant jobs are looked up by grid position.
                if (!WorldUtil.GetFieldOccupant(world, job.Position, out var occupant)) {
                    break;
                }

                var anim = occupant.Settings.Plant.Collectable.CollectAnimationType;
                var work = SubTask.Work(job.Position, WorkType.Collect, anim, true, false);
                // The trailing WaitForFollowupTask is what PreprocessWorkers later records as
                // HasFollowupTask.
                var tasks = new[] {
                    SubTask.Move(occupant), SubTask.StartPlantCollection(occupant),
                    work, SubTask.WaitForFollowupTask()
                };
                assigned = WorkerSystem.ScheduleTask(freeWorker.Worker, world, tasks, job.JobType, job.TotalPriority,
                    job.BasePriority, job.PriorityOccupant, toJobDist);
            }
                break;
            case JobType.FetchResource:
            case JobType.FetchConstructionResource: {
                // A fetch job names its destination slot. The source is the nearest slot holding
                // this resource, searched from the job position.
                if (!ResourceSystem.FindNearestResources(world, job.Position, job.ResourceSlotId, out var firstSlot,
                        out var firstSlotPosition, false)) {
                    break;
                }

                var secondSlot = world.ResourceSlot(job.ResourceSlotId, job.ResourceSlotPosition);
                // The carried amount is the smallest of three values: what the source holds, what
                // the destination can store, and what this worker can carry for the destination
                // slot. For example, 8 available, 5 free and a carry of 3 gives 3.
                var amount = MathUtil.Min(
                    firstSlot->BucketResourceAmount,
                    secondSlot->BucketStorageAmount,
                    secondSlot->CarryAmount(freeWorker.Worker));
                if (amount <= 0 || !WorldUtil.GetFieldOccupant(world, job.Occupant, out var secondOccupant)) {
                    break;
                }

                // Material for a building in the gathering state is grabbed with the construction
                // flag, which also appends a WaitForFollowupTask.
                var isMaterialGather = secondOccupant.State == FieldOccupantState.MaterialGather;
                var tasks = CreateTransportResourceTask(world, freeWorker.Worker,
                    firstSlotPosition, firstSlot,
                    job.Position, secondSlot, (byte) amount, isMaterialGather);

                assigned = WorkerSystem.ScheduleTask(freeWorker.Worker, world, tasks, job.JobType,
                    job.TotalPriority,
                    job.BasePriority, job.PriorityOccupant, toJobDist);
            }

                break;
            // Moves a resource stack off a construction site to the nearest free field. Before
            // scheduling, it reserves a new occupant id and writes it into the target grid region;
            // if scheduling fails, both are released again.
            case JobType.MoveStacksFromConstructionSite: {
                if (WorldUtil.GetFieldOccupant(world, job.Position, out var occupant) &&
                    WorldUtil.FindNearestFreeField(world, occupant.Position, out var freeCornerPosition, false)) {
                    var resSlot = world.ResourceSlot(job.ResourceSlotId, job.ResourceSlotPosition);
                    var resourceID = resSlot->ResourceID;
                    var amount = resSlot->BucketResourceAmount;
                    if (amount > 0) {
                        var newOccupantId = world.FieldOccupants.ReserveEntityID();
                        WorldUtil.SetOccupantIDInGridRegion(world, freeCornerPosition,
                            resourceID.Setting.ResourceStackOccupant.Size, newOccupantId);
                        var displaceTasks = CreateDisplaceResourceTask(world, job.Position, occupant.ID,
                            job.WalkPosition, freeCornerPosition.ToVector2, resSlot, amount, newOccupantId);

                        assigned = WorkerSystem.ScheduleTask(freeWorker.Worker, world, displaceTasks,
                            job.JobType, job.TotalPriority, job.BasePriority, job.PriorityOccupant, toJobDist);
                        if (!assigned) {
                            // Clears only the cells that still carry this id.
                            WorldUtil.ResetOccupantIDInGridRegionIfMatch(world, freeCornerPosition,
                                resourceID.Setting.ResourceStackOccupant.Size, newOccupantId);
                            world.FieldOccupants.FreeEntityID(newOccupantId);
                        }
                    }
                }
            }

                break;
            case JobType.StoreResourceStacks:
            case JobType.EmptyOutputSlots: {
                // A store or empty job names its source slot. The destination is the nearest
                // storage with room for this resource.
                if (!ResourceSystem.FindNearestResourceStorage(world, job.Position, job.ResourceSlotId,
                        out var firstSlot, out var firstSlotPosition)) {
                    break;
                }

                var secondSlot = world.ResourceSlot(job.ResourceSlotId, job.ResourceSlotPosition);
                // The same three-way minimum as fetching, with the source and destination roles
                // swapped.
                var transportAmount = Mathf.Min(firstSlot->BucketStorageAmount,
                    secondSlot->BucketResourceAmount, secondSlot->CarryAmount(freeWorker.Worker));
                if (transportAmount <= 0) {
                    break;
                }

                var tasks = CreateTransportResourceTask(world, freeWorker.Worker, job.Position, secondSlot,
                    firstSlotPosition, firstSlot,
                    (byte) transportAmount);

                assigned = WorkerSystem.ScheduleTask(freeWorker.Worker, world, tasks, job.JobType,
                    job.TotalPriority, job.BasePriority, job.PriorityOccupant, toJobDist);
            }
                break;
        }

        return assigned;
    }

    /// <summary>
    /// Finds the best worker for the given job.
    /// </summary>
    /// <param name="world">The world.</param>
    /// <param name="job">The job.</param>
    /// <param name="bestWorker">The best worker found.</param>
    /// <returns>Best worker found or none.</returns>
    private static bool FindAndRemoveBestFreeWorker(World world, Job job, out FreeWorker bestWorker) {
        var bestWorkerId = -1;
        var bestTravelTime = float.MaxValue;

        for (var freeWorkerIndex = 0; freeWorkerIndex < FreeWorkers.Count; freeWorkerIndex++) {
            var freeWorker = FreeWorkers[freeWorkerIndex];
            var suitable = true;

            // do resource jobs require resource carrying?
            if (job.JobType == JobType.FetchResource ||
                job.JobType == JobType.EmptyOutputSlots || job.JobType == JobType.FetchConstructionResource ||
                job.JobType == JobType.StoreResourceStacks) {
                var resourceSlot = world.ResourceSlot(job.ResourceSlotId, job.ResourceSlotPosition);
                suitable &= freeWorker.Worker.Setting.CanPerformFreeCarry && resourceSlot->CarryAmount(freeWorker.Worker) > 0;
            }
            // do contract jobs require the worker to perform construction work?
            else if (job.JobType == JobType.Contract || job.JobType == JobType.MoveStacksFromConstructionSite ||
                     job.JobType == JobType.PlantCollection || job.JobType == JobType.CollectPlantFromConstructionSite) {
                suitable &= freeWorker.Worker.Setting.CanPerformContractWork;
            }
            // employment requires the worker to be of the employment type
            else if (job.JobType == JobType.Employment) {
                suitable &= freeWorker.Worker.Setting.CanBeEmployed && WorkerSystem.IsUnemployed(freeWorker.Worker, world);
            }

            // is the worker free?
            suitable &= WorkerSystem.IsFreeForSchedule(freeWorker.Worker, world);

            // If no first task exists, it is required that no follow up tasks exist.
            var firstTaskSuitable = false;
            // If no second task exists, it is required that no follow up tasks exist.
            var secondTaskSuitable = false;
            // A worker with a current task qualifies only if that task may be cancelled for this
            // job's priority. A worker without one must not be waiting on a follow-up.
            if (freeWorker.Worker.Task != null) {
                if (WorkerSystem.CanTaskBeCancelledForHigherPrio(freeWorker.Worker, job.TotalPriority,
                    job.PriorityOccupant)) {
                    firstTaskSuitable = true;
                }
            }
            else {
                firstTaskSuitable = !freeWorker.Worker.HasFollowupTask && !freeWorker.Worker.HasTask(SubTaskType.WaitForFollowupTask);
            }

            // A queued next task must have a lower priority than this job, with no follow-up
            // pending. It is enough for either the current or the next slot to be usable.
            if (freeWorker.Worker.NextTask != null) {
                if (freeWorker.Worker.NextTaskPriority < job.TotalPriority &&
                    !freeWorker.Worker.HasFollowupTask && !freeWorker.Worker.HasTask(SubTaskType.WaitForFollowupTask)) {
                    secondTaskSuitable = true;
                }
            }
            else {
                secondTaskSuitable = !freeWorker.Worker.HasFollowupTask && !freeWorker.Worker.HasTask(SubTaskType.WaitForFollowupTask);
            }

            suitable &= (firstTaskSuitable || secondTaskSuitable);

            suitable &= IsAllowedToPerformJob(world, freeWorker.Worker, job.JobType);

            if (suitable) {
                var toJobDist = (job.WalkPosition - freeWorker.EndPosition).magnitude;
                // Travel time is the distance divided by movement speed, plus the remaining time
                // of current work. For example, a worker 12 units away at speed 3 with 2 remaining
                // gives 6, while one 6 units away at the same speed finishing in 5 gives 7, so the
                // first wins.
                var travelTime = toJobDist / freeWorker.Worker.GetMovementSpeed(world) +
                                 freeWorker.RemainingTime;
                // The strict comparison keeps the earlier worker in list order on ties.
                if (travelTime < bestTravelTime) {
                    bestTravelTime = travelTime;
                    bestWorkerId = freeWorkerIndex;
                }
            }
        }

        if (bestWorkerId == -1) {
            bestWorker = default;
            return false;
        }

        bestWorker = FreeWorkers[bestWorkerId];
        FreeWorkers[bestWorkerId] = FreeWorkers[FreeWorkers.Count - 1];
        FreeWorkers.RemoveAt(FreeWorkers.Count - 1);
        return true;
    }

    /// <summary>
    /// Maps the worker's type to the job kinds it may take. General workers take any job.
    /// Construction workers take site work and construction fetching. Transport workers take
    /// fetching, storing and emptying. Harvesters take plant collection and stack moving or
    /// storing. Any other type takes none.
    /// </summary>
    public static bool IsAllowedToPerformJob(World world, Worker worker, JobType jobType) {
        var workerType = worker.GetWorkerType(world);
        switch (workerType) {
            case WorkerJobType.General:
                return true;
            case WorkerJobType.Construction:
                return jobType == JobType.Contract
                       || jobType == JobType.CollectPlantFromConstructionSite
                       || jobType == JobType.MoveStacksFromConstructionSite
                       || jobType == JobType.FetchConstructionResource;
            case WorkerJobType.Transport:
                return jobType == JobType.FetchResource
                       || jobType == JobType.StoreResourceStacks
                       || jobType == JobType.EmptyOutputSlots;
            case WorkerJobType.Harvest:
                return jobType == JobType.PlantCollection
                       || jobType == JobType.StoreResourceStacks
                       || jobType == JobType.CollectPlantFromConstructionSite
                       || jobType == JobType.MoveStacksFromConstructionSite;
            default:
                return false;
        }
    }

    /// <summary>
    /// Returns the distance from a point to the end position of the closest pooled worker, or
    /// float.MaxValue when the pool is empty, as it is after Init. During AggregateResourceJobs the
    /// pool still holds the workers left over from the previous round, because it is rebuilt only
    /// afterwards.
    /// </summary>
    private static float GetDistanceToNearestWorker(Vector2 jobPosition) {
        var result = float.MaxValue;
        for (var workerIndex = 0; workerIndex < FreeWorkers.Count; workerIndex++) {
            var freeWorker = FreeWorkers[workerIndex];
            var dist = (jobPosition - freeWorker.EndPosition).magnitude;
            if (dist < result) {
                result = dist;
            }
        }

        return result;
    }

    /// <summary>
    /// Writes the jobs one slot needs into the shared buffer and reports how many there are. Slots
    /// with priority No or lower, and slots that CalculateFetchJobPriority rejects, produce none.
    /// </summary>
    private static bool CreateFetchJobsForIdleWorkers(World world, ResourceSlot* slot, FieldOccupant occupant,
        Job[] jobs, out int jobCount) {
        jobCount = 0;
        if (slot->Priority <= Priority.No) {
            return false;
        }

        var position = occupant.CalculateCenterPosition();
        var distanceToWorker = GetDistanceToNearestWorker(position);
        if (CalculateFetchJobPriority(world, slot, occupant, out var basePriority, out var jobType)) {
            jobCount = 1;
            // Construction fetching splits the free space into jobs of about two units each. For
            // example, free storage of 7 gives ceil(3.5) = 4 jobs, which is then capped at the
            // buffer length of 10.
            if (jobType == JobType.FetchConstructionResource) {
                var amount = slot->FreeStorageAmount;
                jobCount = Mathf.CeilToInt(amount / 2.0f);
            }

            jobCount = Mathf.Min(jobCount, jobs.Length);

            var occupantPriority = occupant.Cold->Priority;
            var occupantWorkPriorityOccupant = occupant.ID;
            if (occupant.Settings.RemoveWhenPlacingBuildingOnTop &&
                occupant.State == FieldOccupantState.Deconstruction &&
                WorldUtil.IsConstructionSiteUnderOccupant(world, occupant, out var constructionSiteID) &&
                WorldUtil.GetFieldOccupant(world, constructionSiteID, out var constructionOccupant)) {
                if (constructionOccupant.Cold->Priority > occupantPriority) {
                    occupantPriority = constructionOccupant.Cold->Priority;
                }
            }

            for (var createIndex = 0; createIndex < jobCount; createIndex++) {
                // All copies are identical. Because JobComparer never reports two jobs as equal,
                // OpenJobs keeps every copy.
                Job job = new Job {
                    TotalPriority = basePriority + occupantPriority,
                    BasePriority = basePriority,
                    PriorityOccupant = occupantWorkPriorityOccupant,
                    WalkPosition = position,
                    Position = occupant.Position,
                    DistanceToNearestWorker = distanceToWorker,
                    JobType = jobType,
                    ResourceSlotId = slot->ResourceID,
                    ResourceSlotPosition = slot->Position,
                    Occupant = occupant.ID,
                };
                jobs[createIndex] = job;
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Chooses the job kind and base priority for one slot from its fill level, its role and
    /// whether it sits on a construction site. Returns false when no job should be made.
    /// </summary>
    private static bool CalculateFetchJobPriority(World world, ResourceSlot* slot, FieldOccupant occupant,
        out float basePriority, out JobType jobType) {
        if (slot->Capacity == 0) {
            // special case for `InfiniteStorage`, return no fetch job or we end up with a fetch job that fetches infinite resources
            basePriority = 0;
            jobType = JobType.None;
            return false;
        }

        // For example, a future amount of 3 in a capacity of 10 gives 0.3.
        var fillLevel = slot->FutureAmount / (float) slot->Capacity;
        var onConstructionSite = occupant.State == FieldOccupantState.MaterialGather;
        var hasRoad = occupant.HasFunction(BuildingFunction.Road);
        var baseDifficulty = 0f;
        // An input slot on a site in the gathering state starts with 0.2 extra.
        if (onConstructionSite && slot->Input) {
            baseDifficulty = 0.2f;
        }

        // on top of building
        if (world.Field(occupant.Position)->ConstructionSiteID != FieldOccupantID.None) {
            onConstructionSite = true;
            if (WorldUtil.GetFieldOccupant(world, world.Field(occupant.Position)->ConstructionSiteID,
                out var constructionSite) &&
                constructionSite.HasFunction(BuildingFunction.Road)) {
                hasRoad = true;
            }
        }

        // normal resource stacks on construction site use helper functions not palettes => +50% material per fetch job, e.g. wood pallet
        if (occupant.Type == OccupantType.ResourceStack) {
            if (onConstructionSite) {
                fillLevel = 1.0f;
            }
            else {
                fillLevel = 0.5f;
            }
        }

        // Site work adds 0.1 under roads and 0.2 otherwise.
        if (onConstructionSite) {
            if (hasRoad) {
                baseDifficulty += 0.1f;
            }
            else {
                baseDifficulty += 0.2f;
            }
        }

        // on input, fetch resources
        if (slot->Input && slot->BucketStorageAmount > 0) {
            // Input slots with Medium or higher priority rank fuller slots higher, while lower
            // priorities rank emptier slots higher. For example, a fill of 0.3 with no extra gives
            // (1 + 0.3) / 2 = 0.65 at Medium and (1 − 0.3) / 2 = 0.35 below. A job is made only
            // when the global pool has free resources of this type.
            basePriority = slot->Priority >= Priority.Medium ? 1.0f + fillLevel : 1.0f - fillLevel;
            basePriority = basePriority / 2.0f;
            basePriority = basePriority + baseDifficulty;
            jobType = onConstructionSite ? JobType.FetchConstructionResource : JobType.FetchResource;
            return world.GlobalResources[(int) slot->ResourceID].FreeResourceAmount > 0;
        }

        // on output / deconstruction, empty resources
        if (slot->Output && slot->BucketResourceAmount > 0) {
            // For output slots, automatic production adds 0.1.
            var productionAutomatic = false;
            if (occupant.HasFunction(BuildingFunction.Production) && occupant.State == FieldOccupantState.Complete &&
                FieldOccupantUtil.GetCurrentProductionItem(occupant, out var item)) {
                productionAutomatic = item.ProductionAutomatic;
            }

            if (productionAutomatic) {
                baseDifficulty += 0.1f;
            }

            // For example, a fill of 0.8 with no extra gives (2 − 0.8) / 2 = 0.6 at Medium or
            // higher, and 0.4 below.
            basePriority = slot->Priority >= Priority.Medium ? 2.0f - fillLevel : fillLevel;
            basePriority = basePriority / 2.0f;
            basePriority = basePriority + baseDifficulty;
            jobType = onConstructionSite ? JobType.MoveStacksFromConstructionSite : JobType.EmptyOutputSlots;
            // Sets the final type. Stacks on a site are moved off it, other stacks go to storage,
            // and every other occupant empties its output slots. Off a site, the job needs free
            // global storage; on a site, it is always made.
            if (occupant.Type == OccupantType.ResourceStack) {
                if (onConstructionSite) {
                    jobType = JobType.MoveStacksFromConstructionSite;
                }
                else {
                    jobType = JobType.StoreResourceStacks;
                }
            }
            else {
                jobType = JobType.EmptyOutputSlots;
            }

            return onConstructionSite || world.GlobalResources[(int) slot->ResourceID].FreeStorageAmount > 0;
        }

        basePriority = 0;
        jobType = JobType.None;
        return false;
    }

    /// <summary>
    /// Builds a carry trip from this slot to the nearest storage with room. Returns null when there
    /// is no such storage or nothing can be moved.
    /// </summary>
    public static SubTask[] CreateRemoveResourceTask(World world, Worker worker, ResourceSlot* sourceSlot,
        GridPosition sourcePosition) {
        if (ResourceSystem.FindNearestResourceStorage(world, sourcePosition, sourceSlot->ResourceID,
            out var destinationSlot, out var destinationPosition)) {
            var amount =
                Mathf.Min(destinationSlot->BucketStorageAmount, sourceSlot->BucketResourceAmount,
                    sourceSlot->CarryAmount(worker));
            if (amount > 0) {
                return CreateTransportResourceTask(world, worker,
                    sourcePosition, sourceSlot,
                    destinationPosition, destinationSlot,
                    amount, false);
            }
        }

        return null;
    }

    /// <summary>
    /// Builds a carry trip from the nearest slot holding the resource into this slot, or returns
    /// null.
    /// </summary>
    public static SubTask[] CreateFetchResourceTask(World world, Worker worker, ResourceSlot* destinationSlot,
        GridPosition destinationPosition) {
        if (ResourceSystem.FindNearestResources(world, destinationPosition, destinationSlot->ResourceID,
            out var sourceSlot, out var sourcePosition, false)) {
            var amount =
                MathUtil.Min(sourceSlot->BucketResourceAmount, destinationSlot->BucketStorageAmount,
                    destinationSlot->CarryAmount(worker));
            if (amount > 0) {
                return CreateTransportResourceTask(world, worker, sourcePosition, sourceSlot, destinationPosition,
                    destinationSlot,
                    amount, false);
            }
        }

        return null;
    }

    /// <summary>
    /// Builds a walk to the pickup, a grab, a walk to the drop and a place. Setting
    /// grabConstructionResource passes the construction flag to the grab and appends a
    /// WaitForFollowupTask.
    /// </summary>
    public static SubTask[] CreateTransportResourceTask(World world, Worker worker,
        GridPosition sourceSlotPosition, ResourceSlot* sourceSlot,
        GridPosition destinationSlotPosition, ResourceSlot* destinationSlot,
        int amount, bool grabConstructionResource = false) {
        // resources can be picked up at `X` doors
        var firstTargetPosition = sourceSlotPosition.ToVector2;
        if (WorldUtil.GetFieldOccupant(world, sourceSlotPosition, out var fieldOccupant)) {
            // The pickup door is chosen relative to the worker's position and the drop door
            // relative to the pickup point, so the doors follow the route.
            firstTargetPosition = fieldOccupant.CalculateDoorPosition(worker.Position);
        }

        // resources can be droped at `X` doors, prefer door closer to fetch position
        var secondTargetPosition = destinationSlotPosition.ToVector2;
        if (WorldUtil.GetFieldOccupant(world, destinationSlotPosition, out var fieldOccupant2)) {
            secondTargetPosition = fieldOccupant2.CalculateDoorPosition(firstTargetPosition);
        }

        if (grabConstructionResource) {
            return new[] {
                SubTask.Move(firstTargetPosition), // pickup position
                SubTask.GrabResource(world, sourceSlot, sourceSlotPosition, amount, true),
                SubTask.Move(secondTargetPosition), // dest position
                SubTask.PlaceResource(world, destinationSlot, destinationSlotPosition, amount),
                SubTask.WaitForFollowupTask()
            };
        }

        return new[] {
            SubTask.Move(firstTargetPosition), // pickup position
            SubTask.GrabResource(world, sourceSlot, sourceSlotPosition, amount, false),
            SubTask.Move(secondTargetPosition), // dest position
            SubTask.PlaceResource(world, destinationSlot, destinationSlotPosition, amount)
        };
    }

    /// <summary>
    /// Picks up the stack's contents, deletes the old stack, walks to the target and spawns a new
    /// stack there with the id reserved in AssignJobToWorker, then discards the carried amount.
    /// </summary>
    public static SubTask[] CreateDisplaceResourceTask(World world, GridPosition sourceSlotPosition,
        FieldOccupantID resourceStackid, Vector2 sourceWalkPosition, Vector2 targetWalkPos,
        ResourceSlot* sourceSlot, int amount, FieldOccupantID stackId) {
        return new[] {
            SubTask.Move(sourceWalkPosition), // pickup position
            SubTask.GrabResource(world, sourceSlot, sourceSlotPosition, amount, false),
            SubTask.Delete(resourceStackid),
            SubTask.Move(targetWalkPos), // dest position
            SubTask.SpawnResourceStack(new GridPosition(targetWalkPos), sourceSlot->ResourceID, amount, stackId),
            SubTask.DiscardResource(sourceSlot->ResourceID, amount, false)
        };
    }

    /// <summary>
    /// Pool entry holding a worker, the time until it finishes its current work, and where it will
    /// be then.
    /// </summary>
    private struct FreeWorker {
        public Worker Worker;
        public float RemainingTime;
        public Vector2 EndPosition;
    }

    /// <summary>
    /// The numeric values do not follow execution order; each stage sets which stage follows it.
    /// </summary>
    public enum AssignJobsStep : byte {
        AggregateAllWorkers = 0,
        AggregateEmploymentJobs = 1,
        AggregateContractJobs = 2,
        AggregatePlantCollectionJobs = 3,
        AggregateResourceJobs = 4,
        ProcessJobs = 5,
        PreprocessWorkers = 6
    }


    /// <summary>
    /// A candidate job. Position is the target grid cell and WalkPosition is where the worker walks
    /// to. The resource fields are set only for transport jobs.
    /// </summary>
    private struct Job {
        public float TotalPriority;
        public float BasePriority;
        public FieldOccupantID PriorityOccupant;
        public GridPosition Position;
        public Vector2 WalkPosition;
        /// <summary>
        /// Tie-breaker in JobComparer. It is set only for resource jobs and is zero otherwise.
        /// </summary>
        public float DistanceToNearestWorker;
        public JobType JobType;
        public ResourceID ResourceSlotId;
        public GridPosition ResourceSlotPosition;
        public FieldOccupantID Occupant;
    }

    /// <summary>
    /// Orders jobs by total priority, descending, then by distance to the nearest worker,
    /// ascending. It never returns 0, so SortedSet treats no two jobs as duplicates.
    /// </summary>
    private class JobComparer : IComparer<Job> {
        public int Compare(Job a, Job b) {
            var comp = b.TotalPriority.CompareTo(a.TotalPriority);
            if (comp == 0) {
                comp = a.DistanceToNearestWorker.CompareTo(b.DistanceToNearestWorker);
                if (comp == 0) {
                    comp = 1;
                }
            }

            return comp;
        }
    }
}
