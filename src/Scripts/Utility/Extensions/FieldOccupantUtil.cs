/*
 * Turns a completed building's configured functions into the next job for one of its workers,
 * returned as an ordered array of SubTask steps (move, grab, place, work and so on).
 * RequestNewTask is the entry point: it lets tool resupply go first, then tries each function's
 * request method in a rotating order, so one function does not starve the others. Each request
 * method either returns a ready step list or returns null and may set the shared errorMessage, so
 * the caller can show why no work was found. The methods read and update occupant state through
 * the Hot and Cold pointers (last function served, mining spot, mined counter, durability), which
 * persists between calls. Extension helpers at the end answer smaller questions about workers and
 * occupants, such as tool use, charges, growth time and production speed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Utilities;
using Assets.Scripts.HelperStructs;
using Assets.Scripts.Settings;

public static class FieldOccupantUtil
{
    /// <summary>
    /// Pairs a building function with its position in the candidate list, so the rotation in
    /// RequestNewTask can store which entry produced the last task.
    /// </summary>
    private struct FunctionOrder
    {
        /// <summary>
        /// Position of the entry in the unrotated candidate list; written to Hot-&gt;LastFunction
        /// when this function yields a task.
        /// </summary>
        public byte OriginalIndex;
        public BuildingFunction Function;

        public FunctionOrder(byte index, BuildingFunction function)
        {
            OriginalIndex = index;
            Function = function;
        }
    }

    #region Task

    /// <summary>
    /// Returns null unless the occupant is a completed building. A successful tool resupply request
    /// wins over every function. Otherwise the candidates come from the custom work order as
    /// configured, or from the enum order filtered by HasFunction. That list is rotated to start
    /// just after the last function that produced work, and the first function whose request method
    /// returns a non-null task wins.
    /// </summary>
    public static unsafe SubTask[] RequestNewTask(FieldOccupant occupant, World world, Worker worker, out ErrorMessage errorMessage)
    {
        errorMessage = ErrorMessage.None;
        if (occupant.Type == OccupantType.Building && occupant.State == FieldOccupantState.Complete)
        {
            SubTask[] task = null;
            // RequestToolTask reports success only when it built a transport task, so a false
            // result falls through to the regular functions with its errorMessage possibly set.
            if (occupant.UsesTool() && RequestToolTask(world, occupant, worker, ref errorMessage, out var toolTask))
                return toolTask;

            var function = Enum.GetValues(typeof(BuildingFunction));
            var findOrder = new List<FunctionOrder>();

            // A custom work order is taken as is, without a HasFunction check, so only the
            // configured entries and their order decide what is tried.
            if (occupant.Settings.Building.HasCustomWorkOrder)
            {
                for (byte i = 0; i < occupant.Settings.Building.WorkOrder.Length; i++)
                {
                    var functionValue = occupant.Settings.Building.WorkOrder[i];
                    findOrder.Add(new FunctionOrder(i, functionValue));
                }
            }
            else
            {
                // Default order follows the enum declaration order; functions outside this case
                // list (for example Housing) are never candidates.
                for (byte i = 0; i < function.Length; i++)
                {
                    var functionValue = (BuildingFunction)function.GetValue(i);
                    switch(functionValue)
                    {
                        case BuildingFunction.Collection:
                        case BuildingFunction.Plantation:
                        case BuildingFunction.Production:
                        case BuildingFunction.Storage:
                        case BuildingFunction.AnimalMissionGiver:
                        case BuildingFunction.Service:
                        case BuildingFunction.HornTower:
                        case BuildingFunction.Scout:
                        case BuildingFunction.Scavenging:
                        case BuildingFunction.Gathering:
                        case BuildingFunction.Mining:
                        case BuildingFunction.Research:
                            {
                                if (occupant.HasFunction(functionValue))
                                    findOrder.Add(new FunctionOrder((byte)findOrder.Count, functionValue));
                            }
                            break;
                    }
                }
            }

            var orderedFunctions = new FunctionOrder[findOrder.Count];
            // Starts the search one past the last served entry. Example: three candidates A, B, C
            // and LastFunction 0 give offset 1 and the order B, C, A; if B yields a task,
            // LastFunction becomes 1 and the next call tries C, A, B.
            int originalOffset = occupant.Hot->LastFunction + 1;

            // With no candidates the loop body never runs, so the modulo never divides by zero.
            for (byte i = 0; i < findOrder.Count; i++)
            {
                orderedFunctions[i] = findOrder[(i + originalOffset) % findOrder.Count];
            }

            for (byte i = 0; i < orderedFunctions.Length; i++)
            {
                switch (orderedFunctions[i].Function)
                {
                    case BuildingFunction.Collection: task = RequestCollectionTask(world, occupant, worker, ref errorMessage); break;
                    case BuildingFunction.Plantation: task = RequestPlantationTask(world, occupant, worker, ref errorMessage); break;
                    case BuildingFunction.Production: task = RequestProductionTask(world, occupant, worker, ref errorMessage); break;
                    case BuildingFunction.HornTower: task = RequestHornTowerTask(world, occupant, worker, ref errorMessage); break;
                    case BuildingFunction.Service: task = RequestServiceTask(world, occupant, worker, ref errorMessage); break;
                    case BuildingFunction.Scout: task = RequestScoutTask(world, occupant, worker, ref errorMessage); break;
                    case BuildingFunction.Gathering: task = RequestGatherTask(world, occupant, worker, ref errorMessage); break;
                    case BuildingFunction.Mining: task = RequestMiningTask(world, occupant, worker, ref errorMessage); break;
                    case BuildingFunction.Research: task = RequestResearchTask(world, occupant, worker, ref errorMessage); break;
                    case BuildingFunction.AnimalMissionGiver: task = RequestAnimalMissionTasks(world, occupant, worker, ref errorMessage); break;
                    case BuildingFunction.Scavenging: task = RequestScavengingTasks(world, occupant, worker, ref errorMessage); break;
                    case BuildingFunction.Storage: task = RequestStorageTasks(world, occupant, worker, ref errorMessage); break;
                }
                // task is only assigned inside the switch, but any earlier non-null result has
                // already returned, so a function without a case here leaves it null.
                if(task != null)
                {
                    // Stores the unrotated index, not i, so the next rotation is measured against
                    // the stable candidate list.
                    var index = orderedFunctions[i].OriginalIndex;
                    occupant.Hot->LastFunction = index;
                    return task;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Matches plantation occupants still under construction with free work positions. The final
    /// comparison parses as (Required &lt; TotalWork) == seedUsed: with seedUsed true it matches
    /// plantings where some work has already been done, and with false it matches ones where none
    /// has been done yet.
    /// </summary>
    private static unsafe bool IsPlantationWorkUnfinished(FieldOccupant occupant, bool seedUsed)
    {
        return occupant.State == FieldOccupantState.Construction
            && occupant.Cold->Work.OpenPositions > 0
            && occupant.Cold->Work.Type == WorkType.Plantation
            && occupant.Cold->Work.Required < occupant.Cold->Work.TotalWork == seedUsed;
    }

    /// <summary>
    /// Returns null at once when plantation is switched off on this building. The plant type comes
    /// from the currently selected seed index.
    /// </summary>
    public static unsafe SubTask[] RequestPlantationTask(World world, FieldOccupant occupant, Worker worker, ref ErrorMessage errorMessage)
    {
        if (!occupant.Cold->PlantationEnabled)
        {
            return null;
        }

        BuildingSettings settings = occupant.Settings.Building;
        OccupantPlantationSetting plantSetting = settings.Plantation.PlantSettings[occupant.Cold->Plantation_SeedIndex];
        OccupantSettings plantOccupant = plantSetting.Occupant;

        // With seeds, work is chosen in this order: finish a planting already in progress, which
        // needs no new seed; restock seeds if the building holds fewer than one planting's worth;
        // carry a seed to an untouched planting; create a new planting.
        if (plantSetting.RequireSeedResource)
        {
            if (WorldUtil.FindActiveOccupantInPlot(world, occupant, o => IsPlantationWorkUnfinished(o, true), out var targetOccupant))
                return new SubTask[]
                {
                    SubTask.Move(targetOccupant),
                    SubTask.Work(targetOccupant.ID, WorkType.Plantation)
                };

            var resourceSlot = ResourceSystem.GetResourceSlot(world, occupant.Position, plantSetting.Seed.Resource.ResourceID);
            // Fetching takes priority while stock is short. A null fetch task is returned as is,
            // with NoResourceAvailable set.
            if (resourceSlot->FreeResourceAmount < plantSetting.Seed.Amount)
            {
                var fetchTask = JobSystem.CreateFetchResourceTask(world, worker, resourceSlot, occupant.Position);
                if (fetchTask == null)
                    errorMessage = ErrorMessage.NoResourceAvailable;
                return fetchTask;
            }

            if (WorldUtil.FindActiveOccupantInPlot(world, occupant, o => IsPlantationWorkUnfinished(o, false), out targetOccupant))
                return new SubTask[] 
                {
                    SubTask.Move(occupant),
                    SubTask.GrabResource(world, resourceSlot, occupant.Position, plantSetting.Seed.Amount),
                    SubTask.Move(targetOccupant),
                    SubTask.DiscardResource(plantSetting.Seed.Resource.ResourceID, plantSetting.Seed.Amount),
                    SubTask.Work(targetOccupant.ID, WorkType.Plantation)
                };

            // A new plant is placed only where a region of the plant's size and kind fits inside
            // the building's plot.
            if (WorldUtil.FindRegionInPlot(world, occupant, plantOccupant.Size, plantOccupant.Region, out var targetPosition))
            {
                float productivityGain = 0f;
                // Tool durability is spent only when tools are enabled, and the gain is applied
                // only if UseTool managed to pay the cost.
                if (occupant.UsesTool() && occupant.UseTool(world, settings.Tool.ToolConsumptionPerAction))
                    productivityGain = settings.Tool.ToolProductivityGain;

                // The plant is created at once in Construction state and gets one plantation work
                // position lasting PlantDuration, time-based, so IsPlantationWorkUnfinished can
                // find it on later calls.
                var createdOccupant = WorldUtil.CreateFieldOccupantInstantly(world, plantOccupant, targetPosition, FieldOccupantState.Construction, productivityGain);
                createdOccupant.AddEmploymentWork(WorkType.Plantation, plantOccupant.Plant.Plantable.PlantDuration, 1, WorkUpdateType.Time);
                return new SubTask[]
                {
                    SubTask.Move(occupant),
                    SubTask.GrabResource(world, resourceSlot, occupant.Position, plantSetting.Seed.Amount),
                    SubTask.Move(createdOccupant),
                    SubTask.DiscardResource(plantSetting.Seed.Resource.ResourceID, plantSetting.Seed.Amount),
                    SubTask.Work(createdOccupant.ID, WorkType.Plantation)
                };
            }
        }
        else
        {
            // Without seeds, only plantings that already have work done are resumed here;
            // otherwise a new planting is created directly.
            if (WorldUtil.FindActiveOccupantInPlot(world, occupant, o => IsPlantationWorkUnfinished(o, true), out var targetOccupant))
                return new SubTask[]
                {
                    SubTask.Move(targetOccupant),
                    SubTask.Work(targetOccupant.ID, WorkType.Plantation)
                };

            if (WorldUtil.FindRegionInPlot(world, occupant, plantOccupant.Size, plantOccupant.Region, out var targetPosition))
            {
                float productivityGain = 0f;
                if (occupant.UsesTool() && occupant.UseTool(world, settings.Tool.ToolConsumptionPerAction))
                    productivityGain = settings.Tool.ToolProductivityGain;

                var createdOccupant = WorldUtil.CreateFieldOccupantInstantly(world, plantOccupant, targetPosition, FieldOccupantState.Construction, productivityGain);
                createdOccupant.AddEmploymentWork(WorkType.Plantation, plantOccupant.Plant.Plantable.PlantDuration, 1, WorkUpdateType.Time);

                return new SubTask[]
                {
                    SubTask.Move(createdOccupant),
                    SubTask.Work(createdOccupant.ID, WorkType.Plantation)
                };
            }
        }
        // Reached when no planting work or free region was found; a building that needs a plot but
        // has none reports that instead of a lack of space.
        if (occupant.Settings.Building.HasCustomizablePlot && !occupant.Cold->HasPlot)
        {
            errorMessage = ErrorMessage.NoPlotAssigned;
            return null;
        }

        errorMessage = ErrorMessage.NoSpaceForPlanting;
        return null;
    }

    /// <summary>
    /// A resource stack counts as collectable when its settings are among the building's collect
    /// targets and at least one of its slots has unreserved resources.
    /// </summary>
    private static bool IsCollectableResourceStack(World world, FieldOccupant o, OccupantSettings[] gatherTargets)
    {
        return
            o.Type == OccupantType.ResourceStack
            && gatherTargets.Contains(o.Settings)
            && ResourceSystem.AnyResources(world, o.Position, s => s.FreeResourceAmount > 0);
    }

    /// <summary>
    /// A plant with the Collectable function can be collected when complete, or while being
    /// deconstructed with open positions and work left. Plants already claimed by a collection job
    /// are excluded.
    /// </summary>
    private static unsafe bool IsCollectable(FieldOccupant o)
    {
        return o.HasFunction(PlantFunction.Collectable)
            && (o.State == FieldOccupantState.Complete
                || (o.State == FieldOccupantState.Deconstruction
                    && o.Cold->Work.OpenPositions > 0
                    && o.Cold->Work.Required > 0))
            && !o.Cold->CollectionJobTaken;
    }

    private static bool IsCollectionTarget(FieldOccupant o, OccupantSettings[] gatherTargets)
    {
        if (IsCollectable(o))
        {
            for (int i = 0; i < gatherTargets.Length; i++)
            {
                if(gatherTargets[i] == o.Settings)
                {
                    return true;
                }
            }
        }
        return false;
    }


    /// <summary>
    /// Collection runs through these steps in order: empty matching resource stacks in the plot
    /// into the building; recharge a worker with no charges left; collect the best plant; drag
    /// foreign resource stacks out of the plot; try a recharge. The first step that yields a task
    /// ends the search.
    /// </summary>
    public static unsafe SubTask[] RequestCollectionTask(World world, FieldOccupant occupant, Worker worker, ref ErrorMessage errorMessage)
    {
        if (!occupant.Cold->CollectionEnabled)
            return null;

        var settings = occupant.Settings.Building;
        var collectSetting = settings.Collection;
        // The world and collection settings are handed over as a tuple state argument, and the
        // lambda reads them from its first parameter rather than capturing them.
        if (WorldUtil.FindActiveOccupantInPlot(world, occupant, (world, collectSetting), (c, o) => IsCollectableResourceStack(c.world, o, c.collectSetting.CollectTargets), out var targetOccupant))
        {
            ResourceSlot* carryAmount;
            // Takes the first slot of the stack with unreserved resources; the stack was chosen
            // because such a slot exists.
            ResourceSystem.FirstResource(world, targetOccupant.Position, s => s.FreeResourceAmount > 0, out carryAmount);
            var storageSlot = ResourceSystem.GetResourceSlot(world, occupant.Position, carryAmount->ResourceID);
            // The trip size is the smallest of what the stack offers, what this worker can carry
            // and what the building can still store. Example: 7 free, carry 4, storage room 10
            // gives 4. The byte casts below depend on this staying in byte range.
            int amount = MathUtil.Min(carryAmount->FreeResourceAmount, carryAmount->CarryAmount(worker), storageSlot->FreeStorageAmount);
            if (amount > 0)
            {
                return new SubTask[]
                {
                    SubTask.Move(targetOccupant),
                    SubTask.GrabResource(world, carryAmount, targetOccupant.Position, (byte)amount),
                    SubTask.Move(occupant),
                    SubTask.PlaceResource(world, storageSlot, occupant.Position, (byte)amount)
                };
            }
            else
            {
                // A zero amount leads to a job carrying this resource out of the building's slot.
                // If none can be made, StorageFull is set and the search continues with plant
                // collection.
                var removeTask = JobSystem.CreateRemoveResourceTask(world, worker, storageSlot, occupant.Position);
                if (removeTask == null)
                    errorMessage = ErrorMessage.StorageFull;
                else
                    return removeTask;
            }
        }

        // Workers of buildings with limited charges must recharge first. A failed recharge returns
        // its null task with NoResourceAvailable.
        if (HasLimitedCharges(occupant) && worker.RemainingCharges <= 0)
        {
            if (RequestRechargeTask(world, occupant, worker, ref errorMessage, out var rechargeTask))
                return rechargeTask;
            errorMessage = ErrorMessage.NoResourceAvailable;
            return rechargeTask;
        }

        var nearestCollectableOccupant = new FieldOccupant();
        bool anyCollectableFound = false;
        // First finds the nearest collectable plant of any target type, which is the fallback if
        // the priority search below finds nothing.
        if (WorldUtil.FindActiveOccupantInPlot(world, occupant, collectSetting.CollectTargets, (targets, o) => IsCollectionTarget(o, targets), out var nearestOccupant))
        {
            nearestCollectableOccupant = nearestOccupant;
            anyCollectableFound = true;
        }

        if (anyCollectableFound)
        {
            // Consecutive CollectPriority entries flagged SamePriorityAsNext form one group that
            // is searched together. Example: A (same), B (not same), C gives the searches {A, B}
            // and then {C}. The first group with a match overrides the fallback target.
            if (collectSetting.HasCustomCollectPriority)
            {
                var priorityTargets = new List<OccupantSettings>();
                for (int i = 0; i < collectSetting.CollectPriority.Length; i++)
                {
                    var collectPrioritySetting = collectSetting.CollectPriority[i];
                    priorityTargets.Add(collectPrioritySetting.Occupant);
                    if (!collectPrioritySetting.SamePriorityAsNext)
                    {
                        if (WorldUtil.FindActiveOccupantInPlot(world, occupant, priorityTargets.ToArray(), (targets, o) => IsCollectionTarget(o, targets), out var priorityOccupant))
                        {
                            nearestCollectableOccupant = priorityOccupant;
                            break;
                        }
                        else
                            priorityTargets.Clear();
                    }
                }
            }

            // The building's time reduction and the tool gain add up. Example: 0.2 plus a tool
            // gain of 0.3 gives 0.5.
            float productivityGain = collectSetting.CollectTimeReduction;
            var toolSetting = settings.Tool;
            if (occupant.UsesTool() && occupant.UseTool(world, toolSetting.ToolConsumptionPerAction))
                productivityGain += toolSetting.ToolProductivityGain;

            var animationType = AnimationType.Collect;
            // The animation comes from the plant's own collect setting, with Collect as the
            // default.
            if (nearestCollectableOccupant.HasFunction(PlantFunction.Collectable))
                animationType = nearestCollectableOccupant.Settings.Plant.Collectable.CollectAnimationType;

            return new SubTask[]
            {
                SubTask.Move(nearestCollectableOccupant),
                SubTask.StartPlantCollection(nearestCollectableOccupant, productivityGain),
                SubTask.Work(nearestCollectableOccupant.Position, WorkType.Collect, animationType)
            };
        }

        // Resource stacks lying in the plot that are not collect targets are moved out, to the
        // nearest free field that belongs to no plot.
        if (occupant.Cold->HasPlot)
        {
            var collectableTargets = occupant.Settings.Building.Collection.CollectTargets;
            if (WorldUtil.FindActiveOccupantInPlot(world, occupant, o => o.Type == OccupantType.ResourceStack && !collectableTargets.Contains(o.Settings), out var activeOccupant))
            {
                if (WorldUtil.FindNearestField(world, activeOccupant.Position, f => WorldUtil.IsFieldFree(world, f) && world.Field(f)->PlotID == FieldOccupantID.None, out var fieldPosition))
                {
                    var resourceID = activeOccupant.Cold->StackedResource;
                    var fetchSlot = ResourceSystem.GetResourceSlot(world, activeOccupant.Position, resourceID);
                    int dragAmount = fetchSlot->BucketResourceAmount;
                    if (dragAmount > 0)
                    {
                        // An entity ID is reserved and written into the grid region of the
                        // destination before the displace task exists, so the fields already read
                        // as occupied by the dragged stack.
                        var draggedOccupant = world.FieldOccupants.ReserveEntityID();
                        WorldUtil.SetOccupantIDInGridRegion(world, fieldPosition, resourceID.Setting.ResourceStackOccupant.Size, draggedOccupant);
                        return JobSystem.CreateDisplaceResourceTask(world, activeOccupant.Position, activeOccupant.ID, activeOccupant.Position.ToVector2, fieldPosition.ToVector2, fetchSlot, dragAmount, draggedOccupant);
                    }
                }
            }
        }

        // With nothing to collect or clear, the worker may still pick up a recharge trip.
        if (RequestRechargeTask(world, occupant, worker, ref errorMessage, out var task))
            return task;

        if (occupant.Settings.Building.HasCustomizablePlot && !occupant.Cold->HasPlot)
        {
            errorMessage = ErrorMessage.NoPlotAssigned;
            return null;
        }

        return null;
    }

    /// <summary>
    /// Production logic is delegated entirely to FieldOccupantSystem.StartProductionOrCreateJob.
    /// </summary>
    public static SubTask[] RequestProductionTask(World world, FieldOccupant occupant, Worker worker, ref ErrorMessage errorMessage)
    {
        return FieldOccupantSystem.StartProductionOrCreateJob(world, occupant, worker, ref errorMessage);
    }

    /// <summary>
    /// If the building has no work yet, standby work is created with one unit and MaxWorkerCount
    /// positions. The worker then goes to the building, hidden if needed, and works standby there,
    /// so this never returns null.
    /// </summary>
    public static unsafe SubTask[] RequestScoutTask(World world, FieldOccupant occupant, Worker worker, ref ErrorMessage errorMessage)
    {
        var settings = occupant.Settings.Building;
        if (occupant.Cold->Work.Type is WorkType.None)
            occupant.AddEmploymentWork(WorkType.Standby, 1, settings.MaxWorkerCount, WorkUpdateType.Time, true);

        return new SubTask[]
        {
            SubTask.MoveHiddenIfNecessary(worker, occupant),
            SubTask.Work(occupant.ID, WorkType.Standby)
        };
    }

    /// <summary>
    /// Same standby setup as RequestScoutTask: creates work only when none exists and always
    /// returns a task.
    /// </summary>
    public static unsafe SubTask[] RequestHornTowerTask(World world, FieldOccupant occupant, Worker worker, ref ErrorMessage errorMessage)
    {
        var settings = occupant.Settings.Building;
        if (occupant.Cold->Work.Type is WorkType.None)
            occupant.AddEmploymentWork(WorkType.Standby, 1, settings.MaxWorkerCount, WorkUpdateType.Time, true);

        return new SubTask[]
        {
            SubTask.MoveHiddenIfNecessary(worker, occupant),
            SubTask.Work(occupant.ID, WorkType.Standby)
        };
    }

    /// <summary>
    /// Heals one poisoned worker. Workers with Poison of at least 2 that nobody is serving are
    /// preferred; only if none exists is Poison 1 accepted.
    /// </summary>
    public static unsafe SubTask[] RequestServiceTask(World world, FieldOccupant occupant, Worker worker, ref ErrorMessage errorMessage)
    {
        if (!occupant.Cold->ServiceEnabled)
        {
            return null;
        }

        var settings = occupant.Settings.Building;
        var serviceSettings = settings.Service;

        // A healer out of charges recharges first; if that fails, its null task is returned with
        // NoResourceAvailable.
        if (HasLimitedCharges(occupant) && worker.RemainingCharges <= 0)
        {
            if (RequestRechargeTask(world, occupant, worker, ref errorMessage, out var rechargeTask))
                return rechargeTask;
            errorMessage = ErrorMessage.NoResourceAvailable;
            return rechargeTask;
        }

        Worker targetWorker;
        WorldUtil.TryGetSuitableWorker(world, settings.WorkerType, occupant.Position.ToVector2, w => w.Poison >= 2 && w.ServiceWorker == default(WorkerID), out targetWorker);
        if (targetWorker == null)
        {
            WorldUtil.TryGetSuitableWorker(world, settings.WorkerType, occupant.Position.ToVector2, w => w.Poison >= 1 && w.ServiceWorker == default(WorkerID), out targetWorker);
        }

        if (targetWorker != null)
        {
            // The heal spot is a random point within half a unit of the patient's position at
            // request time.
            var workerPosition = targetWorker.Position + UnityEngine.Random.insideUnitCircle * .5f;

            // Claims the patient by recording this healer, so the ServiceWorker filter above skips
            // the patient for other healers.
            targetWorker.ServiceWorker = worker.ID;
            return new SubTask[]
            {
                SubTask.Move(workerPosition),
                SubTask.Heal(serviceSettings.Duration, targetWorker.ID)
            };
        }
        else
        {
            // With no one to heal, a recharge trip is offered instead; task stays null when no
            // recharge is possible.
            RequestRechargeTask(world, occupant, worker, ref errorMessage, out var task);
            return task;
        }
    }

    /// <summary>
    /// Walks the stored resources, the full game resource list when StoreEverything is set, and
    /// returns the first fetch task that can fill a slot with room that is not disabled for
    /// storage. A success clears any error set by an earlier resource.
    /// </summary>
    public static unsafe SubTask[] RequestStorageTasks(World world, FieldOccupant occupant, Worker worker, ref ErrorMessage errorMessage)
    {
        var settings = occupant.Settings.Building;
        var storedResources = settings.Storage.StoreEverything ? Game.Settings.Resources : settings.Storage.Resources;
        foreach (var storedResource in storedResources)
        {
            var resourceID = storedResource.ResourceID;
            var resourceSlot = ResourceSystem.GetResourceSlot(world, occupant.Position, resourceID);
            if (resourceSlot->FreeStorageAmount <= 0)
                continue;
            if (resourceSlot->DisableForStorage)
                continue;

            var fetchTask = JobSystem.CreateFetchResourceTask(world, worker, resourceSlot, occupant.Position);
            if (fetchTask == null)
            {
                if (resourceSlot->FreeResourceAmount < 0)
                    errorMessage = ErrorMessage.NoResourceAvailable;
            }
            else
            {
                errorMessage = ErrorMessage.None;
                return fetchTask;
            }
        }

        return null;
    }

    /// <summary>
    /// Gathers from the surroundings instead of from a target occupant. Efficiency comes from
    /// matching area occupants within the building's radius, and positions receives candidate spots
    /// to walk to.
    /// </summary>
    public static unsafe SubTask[] RequestGatherTask(World world, FieldOccupant occupant, Worker worker, ref ErrorMessage errorMessage)
    {
        if (!occupant.Cold->GatheringEnabled)
        {
            return null;
        }

        var settings = occupant.Settings.Building;
        var gathering = settings.Gathering;

        var gatherEfficiency = WorldUtil.GetGatheringEfficiencyInRadius(world, occupant, settings.Radius, o => gathering.AreaOccupants.Contains(o.Settings), out var positions);
        if (gatherEfficiency <= float.Epsilon)
        {
            errorMessage = ErrorMessage.NothingToCollect;
            return null;
        }

        // Mathf.Lerp clamps efficiency to 0..1, so duration goes from GatherTime.Max at zero
        // efficiency to GatherTime.Min at full. Example: Max 10, Min 4, efficiency 0.5 gives 7.
        var duration = Mathf.Lerp(gathering.GatherTime.Max, gathering.GatherTime.Min, gatherEfficiency);
        var rand = new System.Random();
        // Only entries with no required research, or whose research is unlocked, can be picked;
        // the pick is weighted by Probability.
        var gatherResource = gathering.GatherResources.Where(g => !g.RequiredResearch || world.Research.IsUnlocked(g.RequiredResearch)).ToList().RandomItemProbability(l => l.Probability, rand);

        var resourceSlot = ResourceSystem.GetResourceSlot(world, occupant.Position, gatherResource.Resource.ResourceID);
        // A random gather amount capped by carry capacity and free storage. Example: roll 5, carry
        // 3, room 10 gives 3.
        int amount = MathUtil.Min(gathering.GatherAmount.Random(), resourceSlot->CarryAmount(worker), resourceSlot->FreeStorageAmount);

        // A weight of 1 for each entry makes the walk target a uniform pick among the returned
        // positions.
        var targetPosition = positions.RandomItemProbability(_ => 1f, rand);

        if (amount > 0)
            return new SubTask[]
            {
                SubTask.Move(targetPosition.ToVector2),
                SubTask.GatherResource(gatherResource.Resource.ResourceID, duration, (byte)amount),
                SubTask.Move(occupant),
                SubTask.PlaceResource(world, resourceSlot, occupant.Position, (byte)amount)
            };

        // No room or no carry capacity: a job emptying the building's slot is offered instead, and
        // StorageFull is set if none exists.
        var removeTask = JobSystem.CreateRemoveResourceTask(world, worker, resourceSlot, occupant.Position);
        if (removeTask == null)
            errorMessage = ErrorMessage.StorageFull;
        return removeTask;
    }

    /// <summary>
    /// Mining uses a nearby spot occupant, MiningSpot, and a counter, MinedResources, that
    /// CompleteMining raises. Requests haul mined units from the spot's slot into the building;
    /// when nothing is mined yet, they queue mining work at the building instead.
    /// </summary>
    public static unsafe SubTask[] RequestMiningTask(World world, FieldOccupant occupant, Worker worker, ref ErrorMessage errorMessage)
    {
        if (!occupant.Cold->MiningEnabled)
        {
            return null;
        }

        // Refreshed first so the checks below use a spot that still exists and matches the
        // configured type.
        FindMiningSpotIfNecessary(world, occupant);

        var settings = occupant.Settings.Building;
        var miningSettings = settings.Mining;

        var resourceID = miningSettings.MiningOccupant.Plant.Mining.MiningResource.ResourceID;
        var storageSlot = ResourceSystem.GetResourceSlot(world, occupant.Position, resourceID);
        // A full building slot blocks mining entirely; the worker is offered a job emptying it, or
        // StorageFull when none exists.
        if (storageSlot->FreeStorageAmount <= 0)
        {
            var removeTask = JobSystem.CreateRemoveResourceTask(world, worker, storageSlot, occupant.Position);
            if (removeTask == null)
                errorMessage = ErrorMessage.StorageFull;
            return removeTask;
        }

        // Without a spot, leftover stock is still carried out; only an empty building reports
        // NothingToCollect.
        if (!WorldUtil.GetFieldOccupant(world, occupant.Cold->MiningSpot, out var miningSpot))
        {
            if (storageSlot->FreeResourceAmount > 0)
            {
                var removeTask = JobSystem.CreateRemoveResourceTask(world, worker, storageSlot, occupant.Position);
                if (removeTask == null)
                    errorMessage = ErrorMessage.StorageFull;
                return removeTask;
            }

            errorMessage = ErrorMessage.NothingToCollect;
            return null;
        }
        var spotStorageSlot = ResourceSystem.GetResourceSlot(world, miningSpot.Position, resourceID);

        // A spot whose slot has nothing unreserved is treated like a missing spot.
        if (spotStorageSlot->FreeResourceAmount <= 0)
        {
            if (storageSlot->FreeResourceAmount > 0)
            {
                var removeTask = JobSystem.CreateRemoveResourceTask(world, worker, storageSlot, occupant.Position);
                if (removeTask == null)
                    errorMessage = ErrorMessage.StorageFull;
                return removeTask;
            }
            errorMessage = ErrorMessage.NothingToCollect;
            return null;
        }

        var positionsOfOccupant = miningSpot.Position;

        // Hauling is limited by carry capacity, the counter of mined units and the building's free
        // room. Example: carry 4, mined 6, room 10 gives 4, leaving 2 on the counter.
        int amount = MathUtil.Min(storageSlot->CarryAmount(worker), occupant.Cold->MinedResources, storageSlot->FreeStorageAmount);

        if (amount > 0)
        {
            // The counter drops when the haul is assigned, not when it is delivered, so the next
            // request does not claim the same units.
            occupant.Cold->MinedResources -= (byte)amount;

            return new SubTask[]
            {
                SubTask.Move(miningSpot),
                SubTask.GrabResource(world, spotStorageSlot, positionsOfOccupant, amount),
                SubTask.Move(occupant),
                SubTask.PlaceResource(world, storageSlot, occupant.Position, amount)
            };
        }

        // Mining work is created only when the building is not already mining. The worker then
        // works on the building's ID, but at the spot and with the spot's animation.
        if (occupant.Cold->Work.Type != WorkType.Mining)
            occupant.AddEmploymentWork(WorkType.Mining, miningSettings.MiningDuration, occupant.Settings.Building.MaxWorkerCount, WorkUpdateType.Time);
        return new SubTask[]
        {
            SubTask.Move(miningSpot),
            SubTask.Work(occupant.ID, WorkType.Mining, miningSpot.Settings.Plant.Mining.MiningAnimationType)
        };
    }

    /// <summary>
    /// Raises the mined counter by MiningAmount, capped by what the spot's slot has unreserved.
    /// Example: MiningAmount 5 with 3 free adds 3. The building's work is then cleared so that
    /// RequestMiningTask can create it again.
    /// </summary>
    public static unsafe void CompleteMining(World world, FieldOccupant occupant)
    {
        FindMiningSpotIfNecessary(world, occupant);
        if (!WorldUtil.GetFieldOccupant(world, occupant.Cold->MiningSpot, out var miningSpot))
            return;

        var settings = occupant.Settings.Building;
        var miningSettings = settings.Mining;

        var resourceSetting = miningSettings.MiningOccupant.Plant.Mining.MiningResource;
        var storageSlot = ResourceSystem.GetResourceSlot(world, miningSpot.Position, resourceSetting.ResourceID);

        byte addedAmount = MathUtil.Min((byte)miningSettings.MiningAmount, (byte)storageSlot->FreeResourceAmount);

        occupant.Cold->MinedResources += addedAmount;
        occupant.ClearWork();
    }

    /// <summary>
    /// Keeps the current spot if it still resolves to the configured mining occupant. Otherwise it
    /// scans the footprint grown by one cell on every side and takes the first match, x by x.
    /// Example: at (10,10) with size 2x2 it checks x and y from 9 to 12.
    /// </summary>
    private static unsafe void FindMiningSpotIfNecessary(World world, FieldOccupant occupant)
    {
        var miningSettings = occupant.Settings.Building.Mining;
        if (WorldUtil.GetFieldOccupant(world, occupant.Cold->MiningSpot, out var miningSpot)
            && miningSpot.Settings == miningSettings.MiningOccupant)
        {
            return;
        }

        bool spotFound = false;
        for (int x = occupant.Position.X - 1; x <= occupant.Position.X + occupant.Settings.Size.X; x++)
        {
            for (int y = occupant.Position.Y - 1; y <= occupant.Position.Y + occupant.Settings.Size.Y; y++)
            {
                if (WorldUtil.GetFieldOccupant(world, new GridPosition(x, y), out var foundMiningSpot)
                    && foundMiningSpot.Settings == miningSettings.MiningOccupant)
                {
                    occupant.Cold->MiningSpot = foundMiningSpot.ID;
                    spotFound = true;
                    break;
                }
            }
            // break only leaves the inner loop, so this check ends the outer one as well.
            if (spotFound)
                return;
        }

        // No match resets the stored spot to the default ID.
        occupant.Cold->MiningSpot = default;
    }

    /// <summary>
    /// Research needs a selected project that has been started. A project that is selected but not
    /// started reports MissingResources.
    /// </summary>
    public static unsafe SubTask[] RequestResearchTask(World world, FieldOccupant occupant, Worker worker, ref ErrorMessage errorMessage)
    {
        if (!world.Research.HasResearch())
        {
            errorMessage = ErrorMessage.NoResearchSelected;
            return null;
        }

        if (!world.Research.CurrentResearchStarted)
        {
            errorMessage = ErrorMessage.MissingResources;
            return null;
        }

        // One time-based work unit with MaxWorkerCount positions is created when the building is
        // not already doing research work.
        if (occupant.Cold->Work.Type != WorkType.Research)
            occupant.AddEmploymentWork(WorkType.Research, 1, occupant.Settings.Building.MaxWorkerCount, WorkUpdateType.Time, true);

        return new SubTask[]
        {
            SubTask.MoveHiddenIfNecessary(worker, occupant),
            SubTask.Work(occupant.ID, WorkType.Research)
        };
    }

    /// <summary>
    /// Workers join mission work that is already running. Otherwise they fetch the first mission
    /// input the building still has room for, across all missions in order.
    /// </summary>
    public static unsafe SubTask[] RequestAnimalMissionTasks(World world, FieldOccupant occupant, Worker worker, ref ErrorMessage errorMessage)
    {
        if(occupant.Cold->Work.Type == WorkType.AnimalMission)
        {
            return new SubTask[]
            {
                SubTask.MoveHiddenIfNecessary(worker, occupant),
                SubTask.Work(occupant.ID, WorkType.AnimalMission)
            };
        }

        var allMissions = occupant.Settings.Building.Mission.Missions;
        foreach (var mission in allMissions)
        {
            foreach (var requireResource in mission.RequiredResources)
            {
                var resourceSlot = ResourceSystem.GetResourceSlot(world, occupant.Position, requireResource.Resource.ResourceID);
                if (resourceSlot->FreeStorageAmount <= 0)
                    continue;

                var fetchTask = JobSystem.CreateFetchResourceTask(world, worker, resourceSlot, occupant.Position);
                if (fetchTask == null)
                {
                    // NoResourceAvailable is set only when the building holds less than the
                    // mission needs; a later successful fetch clears it.
                    if (resourceSlot->FreeResourceAmount < requireResource.Amount)
                        errorMessage = ErrorMessage.NoResourceAvailable;
                }
                else
                {
                    errorMessage = ErrorMessage.None;
                    return fetchTask;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Scavenging work is never started here, only joined; without it the function yields nothing.
    /// </summary>
    public static unsafe SubTask[] RequestScavengingTasks(World world, FieldOccupant occupant, Worker worker, ref ErrorMessage errorMessage)
    {
        if (occupant.Cold->Work.Type == WorkType.Scavenging)
        {
            return new SubTask[]
            {
                SubTask.MoveHiddenIfNecessary(worker, occupant),
                SubTask.Work(occupant.ID, WorkType.Scavenging)
            };
        }
        return null;
    }

    /// <summary>
    /// Parses as (room for a full carry and stock under half capacity) or stock empty. Example:
    /// capacity 10, carry 3, amount 4 refills; amount 6 does not. task starts as an empty array and
    /// keeps it on every false path, and true is returned only together with a transport job.
    /// </summary>
    public static unsafe bool RequestToolTask(World world, FieldOccupant occupant, Worker worker, ref ErrorMessage errorMessage, out SubTask[] task)
    {
        BuildingToolSettings toolSettings = occupant.Settings.Building.Tool;
        var resourceSlot = ResourceSystem.GetResourceSlot(world, occupant.Position, toolSettings.Tool.ResourceID);
        var carryAmount = resourceSlot->CarryAmount(worker);
        task = Array.Empty<SubTask>();
        if (resourceSlot->FreeStorageAmount >= carryAmount && resourceSlot->Amount < resourceSlot->Capacity / 2f || resourceSlot->Amount <= 0)
        {
            if (ResourceSystem.FindNearestResources(world, occupant.Position, toolSettings.Tool.ResourceID, out var foundResource, out GridPosition toolResourcePosition, false))
            {
                // Trip size is the smallest of the found bucket, the room in the building and the
                // carry amount.
                int amount = MathUtil.Min(foundResource->BucketResourceAmount, resourceSlot->FreeStorageAmount, carryAmount);
                if (amount > 0)
                {
                    task = JobSystem.CreateTransportResourceTask(world, worker, toolResourcePosition, foundResource, occupant.Position, resourceSlot, amount);
                    return true;
                }
                else if (resourceSlot->Amount <= 0)
                {
                    errorMessage = ErrorMessage.NoToolsAvailable;
                    return false;
                }
            }
            else
            {
                errorMessage = ErrorMessage.NoToolsAvailable;
                return false;
            }
        }
        return false;
    }

    /// <summary>
    /// Finds a way to restore a worker's charges from the building's stock. Direct recharge from
    /// stock is tried first; otherwise the building's slot is restocked. Returns false with a null
    /// task for buildings without limited charges.
    /// </summary>
    public static unsafe bool RequestRechargeTask(World world, FieldOccupant occupant, Worker worker, ref ErrorMessage errorMessage, out SubTask[] task)
    {
        task = null;
        if (!occupant.HasLimitedCharges())
        {
            return false;
        }

        var settings = occupant.Settings.Building;
        var recharge = settings.WorkerRecharge;
        var validResources = new List<ResourceSetting>();

        if (recharge.Type == ResourceType.Resource)
        {
            validResources.Add(recharge.Resource);
        }
        else
        {
            // With a resource group, every resource in the group qualifies, tried in SearchOrder
            // of their group.
            validResources.AddRange(Game.Settings.Resources.Where(r => r.IsInGroup(recharge.ResourceGroup.ID)).OrderBy(r => r.Group.SearchOrder));
        }

        // The number of missing charges, capped at the maximum. Example: max 5 with 2 remaining
        // gives 3, 7 remaining gives 0, and -1 remaining gives 5.
        var amountOfCharges = Mathf.Min(recharge.AmountOfCharges, Mathf.Max(0, recharge.AmountOfCharges - worker.RemainingCharges));

        bool anyResourceAvailable = false;

        foreach (var resource in validResources)
        {
            var resourceSlot = ResourceSystem.GetResourceSlot(world, occupant.Position, resource.ResourceID);
            // A worker with charges left can only top up with the resource it is already charged
            // with; an empty worker accepts any valid resource.
            if ((worker.RemainingCharges > 0 && resource.ID == worker.ChargedResource.ID) || (worker.RemainingCharges <= 0))
            {
                // One unit of resource is taken per charge. Example: 2 free in the slot and 3
                // missing charges grab 2.
                var rechargeFromAmount = Mathf.Min(resourceSlot->FreeResourceAmount, amountOfCharges);
                if (rechargeFromAmount > 0)
                {
                    // The worker goes to the door, takes the units from the building, consumes
                    // them, then receives the charges.
                    task = new SubTask[]
                    {
                    SubTask.Move(occupant.CalculateDoorPosition()),
                    SubTask.GrabResource(world, resourceSlot, occupant.Position, rechargeFromAmount),
                    SubTask.DiscardResource(resource.ResourceID, rechargeFromAmount, true),
                    SubTask.Recharge(occupant, rechargeFromAmount, resource.ResourceID)
                    };
                    return true;
                }
            }
            // A slot below capacity gets a fetch job. When none can be made, the flag is raised
            // and the next resource is tried.
            if (resourceSlot->Amount < resourceSlot->Capacity)
            {
                var rechargeTask = JobSystem.CreateFetchResourceTask(world, worker, resourceSlot, occupant.Position);
                if (rechargeTask == null)
                {
                    anyResourceAvailable = true;
                    continue;
                }
                else
                {
                    task = rechargeTask;
                    return true;
                }
            }
            else
            {
                // A full slot resets the flag, so the final error reflects the slots checked after
                // it.
                anyResourceAvailable = false;
            }
        }

        // NoResourceAvailable is reported only when some unfilled slot could not be supplied and
        // no full slot came after it; otherwise the error is cleared.
        errorMessage = anyResourceAvailable ? ErrorMessage.NoResourceAvailable : ErrorMessage.None;
        return false;
    }

    #endregion

    #region Worker

    /// <summary>
    /// True only while the worker runs a real task, not an idle one, whose current subtask has the
    /// given work type.
    /// </summary>
    public static bool IsDoingWork(this Worker worker, WorkType workType)
    {
        if (worker.Task != null
            && !worker.IdleTask
            && worker.Task[worker.SubTaskIndex].WorkType == workType)
            return true;
        return false;
    }

    /// <summary>
    /// Counts the building's first WorkerCount assigned workers whose current subtask is this work
    /// type; IDs that no longer resolve are skipped.
    /// </summary>
    public static unsafe int AmountOfWorkersDoingWork(this FieldOccupant occupant, World world, WorkType workType)
    {
        var result = 0;
        for (int i = 0; i < occupant.WorkerCount; i++)
        {
            if(WorldUtil.GetWorker(world, occupant.Workers[i], out var worker) &&
                worker.IsDoingWork(workType))
                result++;
        }
        return result;
    }

    public static bool HasWorkersDoingWork(this FieldOccupant occupant, World world, WorkType workType)
    {
        return occupant.AmountOfWorkersDoingWork(world, workType) > 0;
    }

    #endregion

    #region FieldOccupant

    /// <summary>
    /// Tools apply only when the building type supports them, its tool setting is on and tool use
    /// is enabled on this instance.
    /// </summary>
    public static unsafe bool UsesTool(this FieldOccupant occupant)
    {
        return occupant.Settings.Building.CanUseTool() && occupant.Settings.Building.Tool.UseTool && occupant.Cold->ToolUsageEnabled;
    }

    /// <summary>
    /// One tool unit equals 1.0 durability. When the remaining durability cannot pay the cost, one
    /// unreserved tool is consumed and the rest is kept. Example: 0.2 left and a cost of 0.5 gives
    /// 0.2 + 1 - 0.5 = 0.7. Returns false when no tool can be removed.
    /// </summary>
    public static unsafe bool UseTool(this FieldOccupant occupant, World world, float usage)
    {
        if (occupant.Cold->CurrentToolDurability >= usage)
        {
            occupant.Cold->CurrentToolDurability -= usage;
            return true;
        }
        else
        {
            var toolResourceSlot = ResourceSystem.GetResourceSlot(world, occupant.Position, occupant.Settings.Building.Tool.Tool.ResourceID);
            if (toolResourceSlot->TryRemoveUnreservedResources(world, 1))
            {
                occupant.Cold->CurrentToolDurability += 1 - usage;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Workers of such buildings carry charges that RequestRechargeTask refills.
    /// </summary>
    public static bool HasLimitedCharges(this FieldOccupant occupant)
    {
        return occupant.Settings.Building.CanHaveWorkerRecharge() && occupant.Settings.Building.WorkerRecharge.UseRecharge;
    }

    /// <summary>
    /// True for occupants marked for collection, those with contractor work, those gathering
    /// material or cleaning a site, and for any resource stack.
    /// </summary>
    public static unsafe bool UsesPriority(this FieldOccupant occupant)
    {
        if (occupant.Cold->MarkedForCollection)
        {
            return true;
        }

        var work = occupant.Cold->Work;

        if (work.Type != WorkType.None && work.EmploymentType == EmploymentType.Contractor)
        {
            return true;
        }
        if(occupant.State == FieldOccupantState.MaterialGather)
        {
            return true;
        }
        if(occupant.State == FieldOccupantState.CleanConstructionSite)
        {
            return true;
        }
        if(occupant.Type == OccupantType.ResourceStack)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Only buildings qualify. A completed one needs its CanBeDisabled setting, while buildings
    /// gathering material, under construction or under deconstruction always qualify.
    /// </summary>
    public static bool CanBeDisabled(this FieldOccupant occupant)
    {
        if(occupant.Type == OccupantType.Building)
        {
            if(occupant.State == FieldOccupantState.Complete)
            {
                if(occupant.Settings.Building.CanBeDisabled)
                {
                    return true;
                }
            }
            if(occupant.State == FieldOccupantState.MaterialGather)
            {
                return true;
            }
            if(occupant.State == FieldOccupantState.Construction)
            {
                return true;
            }
            if(occupant.State == FieldOccupantState.Deconstruction)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Takes a random growth duration and shortens it by the modifier fraction. Example: 100 with
    /// modifier 0.25 gives 75. Heartbeat updates round down to whole beats, so 74.6 becomes 74.
    /// </summary>
    public static unsafe float GetGrowthDuration(this FieldOccupant occupant, out WorkUpdateType updateType)
    {
        updateType = occupant.Settings.Plant.LifeCycle.Growth.UpdateType;
        var growthDuration = occupant.Settings.Plant.LifeCycle.Growth.GrowthDuration.Random();

        var duration = growthDuration - (growthDuration * occupant.Cold->GrowthModifier);

        if (updateType == WorkUpdateType.Heartbeat)
            duration = Mathf.FloorToInt(duration);

        return duration;
    }

    /// <summary>
    /// Returns -1 for anything that is not a housing building, otherwise the configured quality
    /// unchanged.
    /// </summary>
    public static int CalculateHousingQuality(this FieldOccupant occupant, World world)
    {
        if(occupant.Type != OccupantType.Building ||
            !occupant.HasFunction(BuildingFunction.Housing))
        {
            return -1;
        }

        var housingSettings = occupant.Settings.Building.Housing;
        var housingQuality = housingSettings.HousingQuality;

        return housingQuality;
    }

    /// <summary>
    /// byte.MaxValue in Production_ProductionIndex means no product is selected, which returns
    /// false with a default product.
    /// </summary>
    public static unsafe bool GetCurrentProductionItem(this FieldOccupant occupant, out BuildingProductionSettings.ProductionItem product)
    {
        product = default;
        if (occupant.Type != OccupantType.Building ||
            occupant.HasFunction(BuildingFunction.Production) == false ||
            occupant.Cold->Production_ProductionIndex == byte.MaxValue)
            return false;

        product = occupant.Settings.Building.Production.Products[occupant.Cold->Production_ProductionIndex];
        return true;
    }

    /// <summary>
    /// Returns 1 when nothing is being produced. Otherwise the product's humidity table is indexed
    /// by the biome's humidity value, when the product uses the humidity multiplier.
    /// </summary>
    public static float GetProductionWorkSpeedMultiplier(this FieldOccupant occupant, World world)
    {
        if (!occupant.GetCurrentProductionItem(out var product))
            return 1;

        float speedMultiplier = 1f;
        if (product.HasWorkSpeedMultiplierType(BuildingProductionSettings.WorkSpeedMultiplierType.Humidity))
        {
            speedMultiplier *= product.WorkSpeedMultiplierHumidity[(int)BiomeSystem.GetBiomeHumidity(world)];
        }
        return speedMultiplier;
    }
    #endregion
}
