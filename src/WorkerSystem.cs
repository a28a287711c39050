/*
 * Runs the per-tick simulation for villagers: feeding, choosing and executing tasks, hunger and
 * poison upkeep, death, colony productivity and sprite animation. UpdateLogic first lets the
 * hungriest workers look for food. It then walks every living worker through task selection, one
 * step of the current subtask, and upkeep, and finally removes corpses and recomputes
 * productivity. Each worker has three task slots: Task (running), NextTask (queued) and FoodTask
 * (pending meal). The scheduling helpers decide whether a new task replaces, queues behind or is
 * refused by the current one, and ClearCurrentTaskAndAssignNext promotes the slots in a fixed
 * order. UpdateAnimation runs separately and picks each worker's animation, facing variant and
 * frame, spawning frame effects on changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.HelperStructs;
using I2.Loc;
using Lean.Pool;
using TalraDor.Linq;
using UnityEngine;
using Assets.Scripts.Gameplay.Systems.Battle;
using Assets.Scripts.Settings;
using Assets.Scripts.Gameplay.Scanner;

public static partial class WorkerSystem
{
    /// <summary>
    /// One simulation step for all workers. The order of the passes matters. Food tasks are
    /// scheduled before the task pass so a meal can be promoted in the same tick. Task execution
    /// runs before upkeep so a finished Eat resets hunger before the upkeep clock is checked. Dead
    /// workers are only collected during the last loop and removed after it, because removing from
    /// world.Workers while enumerating it would break the enumeration.
    /// </summary>
    public unsafe static void UpdateLogic(World world)
    {
        UpkeepSettings upkeepSettings = Game.Settings.UpkeepSettings;
        if (!Game.Data.DebugData.NoVillagerUpkeep)
        {
            // Runs four passes from hunger 3 down to 0, so the hungriest workers reserve food
            // before less hungry ones. For example, a worker at hunger 2 calls TryToEat before any
            // worker at hunger 0. This file only ever sets Hunger to 0, increments it or caps it
            // at 3, so these passes reach every living worker it manages.
            for (int hunger = 3; hunger >= 0; hunger--)
            {
                foreach (Worker worker in world.Workers.Values)
                {
                    if (!worker.IsDead && worker.Hunger == hunger)
                    {
                        TryToEat(world, worker);
                    }
                }
            }
        }
        foreach (Worker worker in world.Workers.Values)
        {
            if (!worker.IsDead)
            {
                FieldOccupant employer;
                // The employer lookup is done once per worker and reused below for task requests,
                // charge consumption in Heal and CollectPlant, and the employer's poison
                // resistance.
                bool hasEmployer = WorldUtil.GetFieldOccupant(world, worker.Employer, out employer);
                bool taskRequested = false;
                // New work is only chosen when the worker has no task or is merely wandering (an
                // idle task). Carried goods take precedence over employer work, so a worker never
                // starts a job while still holding a load.
                if (worker.Task == null || worker.IdleTask)
                {
                    if (worker.CarryAmount > 0)
                    {
                        WorkerSystem.TryAssignResourceDisposeTask(world, worker);
                    }
                    else if (hasEmployer)
                    {
                        // RequestNewTask writes its error straight into worker.TaskError. If it
                        // returns null, AssignTask returns false and leaves the worker without a
                        // task, so the worker drifts into idling below.
                        SubTask[] requestedTask = FieldOccupantUtil.RequestNewTask(employer, world, worker, out worker.TaskError);
                        taskRequested = true;
                        WorkerSystem.AssignTask(worker, world, requestedTask, false);
                    }
                }
                // TaskError only survives for a tick in which a request was actually made, so it
                // always describes the latest request rather than a stale one. The next check also
                // clears it for workers without an employer.
                if (!taskRequested)
                {
                    worker.TaskError = ErrorMessage.None;
                }
                if (!hasEmployer)
                {
                    worker.TaskError = ErrorMessage.None;
                }
                // The idle timer restarts at 0 both when any task slot is filled and on the first
                // tick with all three slots empty. IdleTime therefore measures how long the worker
                // has been continuously without any task.
                if (worker.Task != null || worker.NextTask != null || worker.FoodTask != null)
                {
                    worker.IsIdling = false;
                    worker.IdleTime = 0f;
                }
                else if (!worker.IsIdling)
                {
                    worker.IsIdling = true;
                    worker.IdleTime = 0f;
                }
                if (worker.IsIdling)
                {
                    worker.IdleTime += world.Time.DeltaTime;
                }
                // After more than one second idle, the worker first heads back toward its employer
                // if it is farther than 4 units away. Only if that doesn't happen and
                // ShouldMoveAway asks for it does the worker wander up to 2 units. Both are
                // assigned as idle tasks, so the next real assignment at the top of this loop
                // replaces them.
                if (worker.IsIdling && worker.IdleTime > 1f)
                {
                    bool movedToEmployer = false;
                    if (worker.Employer != FieldOccupantID.None)
                    {
                        movedToEmployer = WorkerSystem.TryAssignMoveToEmployerTask(worker, world, 4f);
                    }
                    if (!movedToEmployer && WorldUtil.ShouldMoveAway(world, worker, 0.3f))
                    {
                        WorkerSystem.TryAssignRandomMoveTask(worker, world, 2f);
                    }
                }
                // A worker waiting for a doctor is frozen: no subtask advances. The subtask is
                // taken by ref so that changes to WaitTime, Path and PathInfo are written back
                // into the task array and persist across ticks.
                if (worker.Task != null && !worker.WaitingForDoctor)
                {
                    ref SubTask subTask = ref worker.Task[worker.SubTaskIndex];
                    bool subTaskDone = false;
                    bool subTaskFailed = false;
                    switch (subTask.Type)
                    {
                        // Move resolves its path lazily. On the first tick it starts an
                        // asynchronous search. While the search is pending the worker doesn't
                        // move, and UpdateAnimation shows Idle. A search that ends with an error
                        // fails the whole task, not just this subtask.
                        case SubTaskType.Move:
                            if (subTask.Path == null && subTask.PathInfo == null)
                            {
                                subTask.PathInfo = PathfindingSystem.FindPathAsync(world, worker.Position, subTask.TargetPosition);
                            }
                            if (subTask.PathInfo != null && subTask.PathInfo.HasFinished)
                            {
                                if (subTask.PathInfo.HasError)
                                {
                                    subTaskFailed = true;
                                    subTask.PathInfo = null;
                                }
                                else
                                {
                                    subTask.Path = subTask.PathInfo.Path;
                                    subTask.PathInfo = null;
                                }
                            }
                            if (subTask.Path != null)
                            {
                                // The path is consumed from its end: the last element is the next
                                // waypoint, and it is removed once the worker is within 0.1 units
                                // (squared distance 0.01). The step length is base speed times the
                                // current cell's MovementSpeed. For example, speed 2, field speed
                                // 0.5 and DeltaTime 0.1 move the worker 0.1 units.
                                Vector2 waypoint = subTask.Path[subTask.Path.Count - 1];
                                worker.WalkDirection = (waypoint - worker.Position).normalized;
                                float fieldSpeed = (*world.Field(new GridPosition(worker.Position))).MovementSpeed;
                                worker.Position = Vector2.MoveTowards(worker.Position, waypoint, world.Time.DeltaTime * worker.GetMovementSpeed(world) * fieldSpeed);
                                if ((worker.Position - waypoint).sqrMagnitude < 0.01f)
                                {
                                    subTask.Path.RemoveAt(subTask.Path.Count - 1);
                                }
                                // Move completes when the waypoint list is empty. The look-ahead
                                // cancel check runs on every tick a path exists, even the tick the
                                // path finishes. Because failure is tested before completion at
                                // the end of the switch, a cancelled move discards the whole task.
                                subTaskDone = (subTask.Path.Count <= 0);
                                if (WorkerSystem.ShouldCancelMoveTask(world, worker))
                                {
                                    subTask.Path = null;
                                    subTaskFailed = true;
                                }
                            }
                            break;
                        // GrabResource simulates time spent inside the building. WaitTime only has
                        // to run out if the target is a completed building that can be entered;
                        // otherwise the grab happens at once. The removal only succeeds against
                        // this worker's reservation with a matching slot version. On failure,
                        // subTaskDone is also set, but the failure check below wins and the task
                        // is cleared.
                        case SubTaskType.GrabResource:
                            {
                                bool canEnter = false;
                                FieldOccupant building;
                                if (WorldUtil.GetFieldOccupant(world, subTask.TargetGridPosition, out building) && building.Type == OccupantType.Building && building.State == FieldOccupantState.Complete && building.Settings.Building.CanBeEntered)
                                {
                                    canEnter = true;
                                }
                                subTask.WaitTime = Mathf.MoveTowards(subTask.WaitTime, 0f, world.Time.DeltaTime);
                                if (subTask.WaitTime <= 0f || !canEnter)
                                {
                                    if ((*world.ResourceSlot(subTask.ResourceID, subTask.TargetGridPosition)).TryRemoveReservedResources(world, (EntityID)worker.ID, subTask.Amount, subTask.Version))
                                    {
                                        worker.CarryingResource = subTask.ResourceID;
                                        worker.CarryAmount = subTask.Amount;
                                        subTaskFailed = false;
                                    }
                                    else
                                    {
                                        subTaskFailed = true;
                                    }
                                    subTaskDone = true;
                                }
                                break;
                            }
                        // PlaceResource uses the same entry wait as GrabResource. If the slot
                        // refuses the reserved deposit, the task is cleared, and ClearCurrentTask
                        // then drops the carried load as a stack on the nearest free field, or
                        // discards it if there is none.
                        case SubTaskType.PlaceResource:
                            {
                                bool canEnter = false;
                                FieldOccupant building;
                                if (WorldUtil.GetFieldOccupant(world, subTask.TargetGridPosition, out building) && building.Type == OccupantType.Building && building.State == FieldOccupantState.Complete && building.Settings.Building.CanBeEntered)
                                {
                                    canEnter = true;
                                }
                                subTask.WaitTime = Mathf.MoveTowards(subTask.WaitTime, 0f, world.Time.DeltaTime);
                                if (subTask.WaitTime <= 0f || !canEnter)
                                {
                                    if ((*world.ResourceSlot(subTask.ResourceID, subTask.TargetGridPosition)).TryAddReservedResources(world, (EntityID)worker.ID, subTask.Amount, subTask.Version))
                                    {
                                        worker.CarryAmount = 0;
                                        subTaskDone = true;
                                    }
                                    else
                                    {
                                        subTaskFailed = true;
                                    }
                                }
                                break;
                            }
                        // Succeeds only if the target occupant can still be resolved; otherwise
                        // the task fails.
                        case SubTaskType.DeleteOccupant:
                            {
                                FieldOccupant targetOccupant;
                                if (subTask.GetTargetOccupant(world, out targetOccupant))
                                {
                                    WorldUtil.DeleteOccupant(world, targetOccupant);
                                    subTaskDone = true;
                                }
                                else
                                {
                                    subTaskFailed = true;
                                }
                                break;
                            }
                        // Discards the carried amount without placing it anywhere. It ends both
                        // the food task, after eating, and the dispose task, after the stack has
                        // been spawned. It also ends the eating state.
                        case SubTaskType.DiscardResource:
                            worker.CarryAmount = 0;
                            worker.IsEating = false;
                            subTaskDone = true;
                            break;
                        // Work only advances while the target still offers work of the same type
                        // and that work is driven by time. If another kind of work has been set up
                        // there, or the target is gone, the task fails. The worker faces the
                        // mining spot's centre for mining and the building door otherwise;
                        // UpdateAnimation uses this direction to choose a sprite.
                        case SubTaskType.Work:
                            {
                                FieldOccupant workTarget;
                                if (subTask.GetTargetOccupant(world, out workTarget) && (*workTarget.Cold).Work.Type == subTask.WorkType && (*workTarget.Cold).Work.UpdateType == WorkUpdateType.Time)
                                {
                                    if (subTask.WorkType == WorkType.Mining)
                                    {
                                        FieldOccupant miningSpot;
                                        if (WorldUtil.GetFieldOccupant(world, (*workTarget.Cold).MiningSpot, out miningSpot))
                                        {
                                            worker.WalkDirection = miningSpot.CalculateCenterPosition() - worker.Position;
                                        }
                                    }
                                    else
                                    {
                                        worker.WalkDirection = workTarget.CalculateDoorPosition() - worker.Position;
                                    }
                                    // Endless work never reduces Required here, so it only ends
                                    // through failure or cancellation. Finite work loses DeltaTime
                                    // times an effective productivity each tick. That productivity
                                    // starts from the colony-wide value and is adjusted per work
                                    // type below.
                                    if (!(*workTarget.Cold).Work.Endless)
                                    {
                                        float productivity = world.Productivity.EffectiveProductivity;
                                        if ((*workTarget.Cold).Work.Type == WorkType.Production)
                                        {
                                            float productionWorkSpeedMultiplier = FieldOccupantUtil.GetProductionWorkSpeedMultiplier(workTarget, world);
                                            // A production multiplier of zero or less fails the
                                            // task. The break leaves the whole switch, so the
                                            // reservation and completion checks below are skipped
                                            // for this tick.
                                            if (productionWorkSpeedMultiplier <= 0f)
                                            {
                                                subTaskFailed = true;
                                                break;
                                            }
                                            productivity *= productionWorkSpeedMultiplier;
                                        }
                                        // Scavenging and animal missions are group work. Nothing
                                        // happens until at least TargetWorkerCount workers are on
                                        // it, and then each worker adds only its share. For
                                        // example, with productivity 0.8 and a target of 4 workers
                                        // all present, each adds 0.2 per second, so the group
                                        // total is 0.8 per second. With only 3 present,
                                        // productivity is 0.
                                        if ((*workTarget.Cold).Work.Type == WorkType.Scavenging || (*workTarget.Cold).Work.Type == WorkType.AnimalMission)
                                        {
                                            if (FieldOccupantUtil.AmountOfWorkersDoingWork(workTarget, world, (*workTarget.Cold).Work.Type) < workTarget.TargetWorkerCount)
                                            {
                                                productivity = 0f;
                                            }
                                            else
                                            {
                                                if ((*workTarget.Cold).Work.Type == WorkType.AnimalMission)
                                                {
                                                    // An animal mission configured not to use work
                                                    // efficiency ignores colony productivity: each
                                                    // worker's base becomes 1 before the division by the
                                                    // target worker count.
                                                    AnimalMission animalMission = Game.Settings.AnimalMissions.FirstOrDefault((AnimalMission m) => m.ID == (*workTarget.Cold).AnimalMissionId);
                                                    if (animalMission != null && !animalMission.UseWorkEfficiency)
                                                    {
                                                        productivity = 1f;
                                                    }
                                                }
                                                if (workTarget.TargetWorkerCount > 0)
                                                {
                                                    productivity *= 1f / (float)workTarget.TargetWorkerCount;
                                                }
                                            }
                                        }
                                        (*workTarget.Cold).Work.Required = Mathf.MoveTowards((*workTarget.Cold).Work.Required, 0f, world.Time.DeltaTime * productivity);
                                    }
                                    // Research fails when no research is running, checked after
                                    // the decrement. When Required reaches 0, the worker's
                                    // reservation on the work is released and the subtask
                                    // completes.
                                    if ((*workTarget.Cold).Work.Type == WorkType.Research && !world.Research.CurrentResearchStarted)
                                    {
                                        subTaskFailed = true;
                                    }
                                    if ((*workTarget.Cold).Work.Required <= 0f)
                                    {
                                        (*workTarget.Cold).Work.TryRemoveReservation(worker.ID);
                                        subTaskDone = true;
                                    }
                                }
                                else
                                {
                                    subTaskFailed = true;
                                }
                                break;
                            }
                        // The cell must still carry the occupant ID that
                        // TryAssignResourceDisposeTask reserved for this stack. If anything else
                        // took the cell in the meantime, the spawn fails instead of overwriting
                        // it.
                        case SubTaskType.SpawnResourceStack:
                            if ((*world.Field(subTask.TargetGridPosition)).OccupantID == subTask.Target)
                            {
                                WorldUtil.CreateResourceStack(world, subTask.TargetGridPosition, subTask.ResourceID, (int)subTask.Amount, subTask.Target);
                                subTaskDone = true;
                            }
                            else
                            {
                                subTaskFailed = true;
                            }
                            break;
                        // The occupant settings are looked up by index. The spawn fails if any
                        // cell of the configured region is no longer free.
                        case SubTaskType.SpawnOccupant:
                            {
                                OccupantSettings occupantSettings = Game.Settings.OccupantSettings[(int)subTask.OccupantSettingsID];
                                if (WorldUtil.IsGridRegionFree(world, subTask.TargetGridPosition, occupantSettings.Size, occupantSettings.Region, false))
                                {
                                    WorldUtil.CreateFieldOccupant(world, occupantSettings, subTask.TargetGridPosition, FieldOccupantState.Complete, true, 0);
                                    subTaskDone = true;
                                }
                                else
                                {
                                    subTaskFailed = true;
                                }
                                break;
                            }
                        case SubTaskType.Wait:
                            subTask.WaitTime = Mathf.MoveTowards(subTask.WaitTime, 0f, world.Time.DeltaTime);
                            if (subTask.WaitTime <= 0f)
                            {
                                subTaskDone = true;
                            }
                            break;
                        // Completes immediately, which lets a task end right after its previous
                        // step.
                        case SubTaskType.WaitForFollowupTask:
                            subTaskDone = true;
                            break;
                        // IsEating stays set for the whole countdown. When it finishes, hunger
                        // drops to 0 and HasEaten is set, which stops the next upkeep tick from
                        // raising hunger again. The food is pushed into the worker's meal history,
                        // which feeds the food-quality and variety needs, and one unit is added to
                        // the consumption statistic.
                        case SubTaskType.Eat:
                            worker.IsEating = true;
                            subTask.WaitTime = Mathf.MoveTowards(subTask.WaitTime, 0f, world.Time.DeltaTime);
                            if (subTask.WaitTime <= 0f)
                            {
                                worker.HasEaten = true;
                                worker.Hunger = 0;
                                worker.AddFoodEaten(subTask.ResourceID);
                                world.Statistics.FoodConsumtionStat.Add(1, world.Time.Time);
                                subTaskDone = true;
                            }
                            break;
                        // After the wait, the patient's poison state is fully reset and the
                        // patient's doctor link is released. One charge is used if the doctor's
                        // employer works with limited charges. While the patient can't be
                        // resolved, the subtask stays unfinished.
                        case SubTaskType.Heal:
                            {
                                subTask.WaitTime = Mathf.MoveTowards(subTask.WaitTime, 0f, world.Time.DeltaTime);
                                Worker patient;
                                if (subTask.WaitTime <= 0f && WorldUtil.GetWorker(world, subTask.ServiceTarget, out patient))
                                {
                                    patient.ServiceWorker = default(WorkerID);
                                    patient.PoisonLevel = 0f;
                                    patient.PoisonTime = 0.0;
                                    if (hasEmployer && FieldOccupantUtil.HasLimitedCharges(employer))
                                    {
                                        worker.ReduceCharges(1);
                                    }
                                    subTaskDone = true;
                                }
                                break;
                            }
                        // After the wait, the gathered amount becomes the worker's carried load.
                        // Resources in the configured food group are also counted toward the food
                        // production statistic.
                        case SubTaskType.GatherResource:
                            subTask.WaitTime = Mathf.MoveTowards(subTask.WaitTime, 0f, world.Time.DeltaTime);
                            if (subTask.WaitTime <= 0f)
                            {
                                worker.CarryingResource = subTask.ResourceID;
                                worker.CarryAmount = (int)subTask.Amount;
                                if (Game.Settings.Resources[(int)subTask.ResourceID].IsInGroup(Game.Settings.UpkeepSettings.FoodResource.ID))
                                {
                                    world.Statistics.FoodProductionStat.Add((int)subTask.Amount, world.Time.Time);
                                }
                                subTaskDone = true;
                            }
                            break;
                        // Hands the plant to FieldOccupantSystem with the subtask's productivity
                        // modifier, then clears CollectionJobTaken so the plant can be claimed by
                        // the next job. Each collection uses one charge if the employer has
                        // limited charges.
                        case SubTaskType.CollectPlant:
                            {
                                FieldOccupant plant;
                                if (subTask.GetTargetOccupant(world, out plant))
                                {
                                    FieldOccupantSystem.StartCollecting(world, plant, worker, subTask.ProductivityModifier);
                                    (*plant.Cold).CollectionJobTaken = false;
                                    if (hasEmployer && FieldOccupantUtil.HasLimitedCharges(employer))
                                    {
                                        worker.ReduceCharges(1);
                                    }
                                    subTaskDone = true;
                                }
                                else
                                {
                                    subTaskFailed = true;
                                }
                                break;
                            }
                        // Leaving an employer settles unused charges. Within 5 units of a
                        // limited-charge building, charges go back into its slot up to its free
                        // storage. For example, with 5 charges and 3 free, 3 are stored and the
                        // other 2 are cleared with the charges. With no room, all charges are
                        // dropped as a stack. Farther away, the charges are dropped as a stack
                        // regardless of the building's charge setting.
                        case SubTaskType.EndEmployment:
                            subTask.WaitTime = Mathf.MoveTowards(subTask.WaitTime, 0f, world.Time.DeltaTime);
                            if (subTask.WaitTime <= 0f)
                            {
                                FieldOccupant formerEmployer;
                                if (WorldUtil.GetFieldOccupant(world, subTask.Target, out formerEmployer))
                                {
                                    formerEmployer.RemoveWorker(worker.ID);
                                    GridPosition position = formerEmployer.Position;
                                    if (Vector2.Distance(position.ToVector2, worker.Position) < 5f)
                                    {
                                        if (FieldOccupantUtil.HasLimitedCharges(formerEmployer))
                                        {
                                            ResourceID chargedResource = worker.ChargedResource;
                                            ResourceSlot* resourceSlot = ResourceSystem.GetResourceSlot(world, formerEmployer.Position, chargedResource);
                                            int returnAmount = Mathf.Min((*resourceSlot).FreeStorageAmount, worker.RemainingCharges);
                                            if (returnAmount > 0)
                                            {
                                                (*resourceSlot).AddUnreservedResources(world, returnAmount);
                                            }
                                            else
                                            {
                                                GridPosition dropPosition;
                                                if (WorldUtil.FindNearestFreeField(world, new GridPosition(worker.Position), out dropPosition, false))
                                                {
                                                    returnAmount = worker.RemainingCharges;
                                                    WorldUtil.CreateResourceStack(world, dropPosition, chargedResource, returnAmount);
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        GridPosition leftoverPosition;
                                        if (WorldUtil.FindNearestFreeField(world, new GridPosition(worker.Position), out leftoverPosition, false))
                                        {
                                            ResourceID leftoverResource = worker.ChargedResource;
                                            int remainingCharges = worker.RemainingCharges;
                                            WorldUtil.CreateResourceStack(world, leftoverPosition, leftoverResource, remainingCharges);
                                        }
                                    }
                                    worker.ChargedResource = default(ResourceID);
                                    worker.RemainingCharges = 0;
                                }
                                // The worker becomes unemployed when the wait ends even if the
                                // former employer no longer exists.
                                worker.Employer = FieldOccupantID.None;
                                subTaskDone = true;
                            }
                            break;
                        // Employment only takes effect if the building already lists the worker
                        // among its workers; the building side registers first and the worker side
                        // confirms here.
                        case SubTaskType.StartEmployment:
                            subTask.WaitTime = Mathf.MoveTowards(subTask.WaitTime, 0f, world.Time.DeltaTime);
                            if (subTask.WaitTime <= 0f)
                            {
                                FieldOccupant newEmployer;
                                if (WorldUtil.GetFieldOccupant(world, subTask.Target, out newEmployer))
                                {
                                    if (newEmployer.HasWorker(worker.ID))
                                    {
                                        worker.Employer = subTask.Target;
                                        subTaskDone = true;
                                    }
                                    else
                                    {
                                        subTaskFailed = true;
                                    }
                                }
                                else
                                {
                                    subTaskFailed = true;
                                }
                            }
                            break;
                        // Recharging sets which resource the charges are made of and adds the
                        // subtask amount to the charges already held. It fails if the source
                        // building is gone.
                        case SubTaskType.Recharge:
                            subTask.WaitTime = Mathf.MoveTowards(subTask.WaitTime, 0f, world.Time.DeltaTime);
                            if (subTask.WaitTime <= 0f)
                            {
                                FieldOccupant rechargeSource;
                                if (WorldUtil.GetFieldOccupant(world, subTask.Target, out rechargeSource))
                                {
                                    worker.ChargedResource = subTask.ResourceID;
                                    worker.RemainingCharges += (int)subTask.Amount;
                                    subTaskDone = true;
                                }
                                else
                                {
                                    subTaskFailed = true;
                                }
                            }
                            break;
                        default:
                            // Any subtask type not handled above stops the step with an exception
                            // rather than being skipped silently.
                            throw new ArgumentOutOfRangeException();
                    }
                    // A failure discards the rest of the task and promotes the next slot. A
                    // success moves to the next subtask and restarts its clock, and clears the
                    // task once the index passes the end.
                    if (subTaskFailed)
                    {
                        WorkerSystem.ClearCurrentTaskAndAssignNext(worker, world);
                    }
                    else if (subTaskDone)
                    {
                        worker.SubTaskStartTime = world.Time.Time;
                        worker.SubTaskIndex++;
                        if (worker.SubTaskIndex >= worker.Task.Length)
                        {
                            WorkerSystem.ClearCurrentTaskAndAssignNext(worker, world);
                        }
                    }
                }
                else if (worker.Task == null && worker.FoodTask != null)
                {
                    WorkerSystem.ClearCurrentTaskAndAssignNext(worker, world);
                }
                if (!Game.Data.DebugData.NoVillagerUpkeep)
                {
                    // Workers away on scavenging or animal missions don't get hungry: their upkeep
                    // timer is pushed forward by each tick's duration. Ground poison builds up in
                    // MissionPoisonGain instead and is applied when they return.
                    bool onMission = FieldOccupantUtil.IsDoingWork(worker, WorkType.Scavenging) || FieldOccupantUtil.IsDoingWork(worker, WorkType.AnimalMission);
                    if (onMission)
                    {
                        worker.LastUpkeepTime += world.Time.DeltaTime;
                        worker.MissionPoisonGain += BiomeSystem.GetPoisonAmountGround(world) * world.Time.DeltaTime;
                    }
                    else
                    {
                        // Hunger rises once per UpkeepIntervalInSeconds, unless the worker ate
                        // during the interval or has a meal running or pending. It is capped at 3,
                        // which is the starvation level checked later. HasEaten is reset so the
                        // next interval needs a new meal.
                        if (worker.LastUpkeepTime + upkeepSettings.UpkeepIntervalInSeconds <= world.Time.Time)
                        {
                            if (!worker.HasEaten && !worker.HasTask(SubTaskType.Eat) && worker.FoodTask == null)
                            {
                                worker.Hunger++;
                                if (worker.Hunger > 3)
                                {
                                    worker.Hunger = 3;
                                }
                            }
                            worker.HasEaten = false;
                            worker.LastUpkeepTime = world.Time.Time;
                        }
                        // Poison gathered on a mission is applied in one step on return, scaled by
                        // the worker's own resistance.
                        if (worker.MissionPoisonGain > 0f)
                        {
                            worker.PoisonLevel += worker.MissionPoisonGain / worker.PoisonResistance;
                            worker.MissionPoisonGain = 0f;
                        }
                        // New poison only accumulates while PoisonLevel is below 1. The gain
                        // combines the biome rate, the cell's PoisonCount and a hunger surcharge
                        // on the biome rate. For example, biome 0.01 plus a field part of 0.01
                        // gives 0.02. Hunger 1 with multiplier 0.5 adds 0.005, for 0.025.
                        if (worker.PoisonLevel < 1f)
                        {
                            float poisonGain = BiomeSystem.GetPoisonAmount(world) * world.Time.DeltaTime;
                            float basePoisonGain = poisonGain;
                            Field* field = world.Field(new GridPosition(worker.Position));
                            poisonGain += (float)(*field).PoisonCount * upkeepSettings.GroundPoisonCountMultiplier * world.Time.DeltaTime;
                            if (worker.Hunger == 1)
                            {
                                poisonGain += basePoisonGain * upkeepSettings.PoisonHungryMultiplier;
                            }
                            else if (worker.Hunger >= 2)
                            {
                                poisonGain += basePoisonGain * upkeepSettings.PoisonStarvingMultiplier;
                            }
                            // Residence and employer resistances each subtract their fraction of
                            // the same total. Continuing the example, resistances of 0.4 and 0.2
                            // take 0.01 and 0.005, leaving 0.01. With worker resistance 2,
                            // PoisonLevel rises by 0.005. Combined resistances above 1 would go
                            // negative, which the clamp turns into 0.
                            basePoisonGain = poisonGain;
                            FieldOccupant residence;
                            if (!worker.IsHomeless && WorldUtil.GetFieldOccupant(world, worker.Residence, out residence))
                            {
                                poisonGain -= basePoisonGain * residence.Settings.Building.BuildingPoisonResistance;
                            }
                            if (hasEmployer)
                            {
                                poisonGain -= basePoisonGain * employer.Settings.Building.BuildingPoisonResistance;
                            }
                            poisonGain = Mathf.Clamp(poisonGain, 0f, float.MaxValue);
                            worker.PoisonLevel += poisonGain / worker.PoisonResistance;
                        }
                    }
                    // Badly poisoned workers without an assigned doctor accumulate PoisonTime,
                    // which the next loop compares with PoisonKillTime. Time spent on a mission
                    // doesn't count.
                    if (worker.Poison >= 2 && worker.ServiceWorker == default(WorkerID) && !onMission)
                    {
                        worker.PoisonTime += world.Time.DeltaTime;
                    }
                }
            }
        }
        float totalProductivity = 0f;
        List<Worker> deadWorkers = new List<Worker>();
        ushort starvingCount = 0;
        ushort poisonedCount = 0;
        int population = 0;
        foreach (KeyValuePair<ushort, Worker> entry in world.Workers)
        {
            if (!entry.Value.IsDead)
            {
                population++;
            }
        }
        // The population level is chosen by LastIndexOf over NeedLevels with the test population
        // >= Population. It is stored in LastPopulationLevel, which GetCurrentFullfillmentSetting
        // reads to decide which needs apply.
        int populationLevel = upkeepSettings.NeedLevels.LastIndexOf((NeedLevel n) => population >= n.Population);
        if (populationLevel > world.LastPopulationLevel)
        {
            UISystem.ShowNotification(world, Game.Settings.Notifications.PopulationLevelUp, null);
        }
        else if (populationLevel < world.LastPopulationLevel)
        {
            UISystem.ShowNotification(world, Game.Settings.Notifications.PopulationLevelDown, null);
        }
        world.LastPopulationLevel = populationLevel;
        // Corpses whose DeathTime has elapsed are queued for removal after this loop. Living
        // workers die of starvation at hunger 3 or of poison once PoisonTime reaches
        // PoisonKillTime, unless the difficulty disables villager death or they are on a mission.
        foreach (Worker worker in world.Workers.Values)
        {
            if (worker.IsDead && world.Time.Time - worker.DeathTime >= (double)worker.Setting.DeathTime)
            {
                deadWorkers.Add(worker);
            }
            else if (!worker.IsDead && !Game.Data.DebugData.NoVillagerUpkeep)
            {
                bool onMission = FieldOccupantUtil.IsDoingWork(worker, WorkType.Scavenging) || FieldOccupantUtil.IsDoingWork(worker, WorkType.AnimalMission);
                if (!world.Difficulty.NoVillagerDeath && !onMission)
                {
                    if (worker.Hunger >= 3)
                    {
                        WorkerSystem.KillWorker(world, worker, EWorkerDeathReason.Starved);
                        // A worker killed here skips the productivity sum and the starving and
                        // poisoned counters, because IsDead is now true.
                        continue;
                    }
                    if (worker.PoisonTime >= Game.Settings.UpkeepSettings.PoisonKillTime)
                    {
                        WorkerSystem.KillWorker(world, worker, EWorkerDeathReason.Poisoned);
                        continue;
                    }
                }
                // Only living workers add productivity, and only when upkeep is enabled. The total
                // is averaged further below.
                totalProductivity += WorkerSystem.GetWorkerProductivity(worker, world);
            }
            if (!worker.IsDead)
            {
                if (worker.Hunger >= 2)
                {
                    starvingCount += 1;
                }
                if (worker.Poison >= 1)
                {
                    poisonedCount += 1;
                }
            }
        }
        // The counts passed here cover living workers only, while the thresholds inside the method
        // scale with all entries in world.Workers.
        WorkerSystem.UpdateUpkeepNotifications(world, poisonedCount, starvingCount);
        foreach (Worker deadWorker in deadWorkers)
        {
            world.Workers.Remove(deadWorker.ID.ID);
        }
        // With upkeep disabled in the debug data, productivity is pinned at 1, and status effects
        // are not applied.
        if (Game.Data.DebugData.NoVillagerUpkeep)
        {
            world.Productivity.WorkerProductivity = 1f;
            return;
        }
        // Productivity is the average over GetTotalWorkerCount, plus every enabled status-effect
        // change added on top. For example, workers at 1.0, 0.8 and 0.6 with a total count of 3
        // give 0.8; an active +0.1 effect makes it 0.9. With no workers it is 0 before the effects
        // are added.
        int totalWorkerCount = WorldUtil.GetTotalWorkerCount(world);
        if (totalWorkerCount > 0)
        {
            world.Productivity.WorkerProductivity = totalProductivity / (float)totalWorkerCount;
        }
        else
        {
            world.Productivity.WorkerProductivity = 0f;
        }
        float statusProductivityChange = 0f;
        foreach (StatusEffect statusEffect in world.StatusEffects.ActiveEffects)
        {
            if (statusEffect.Setting.ChangeProductivity.Enabled)
            {
                statusProductivityChange += statusEffect.Setting.ChangeProductivity.ProductivityChange;
            }
        }
        world.Productivity.WorkerProductivity += statusProductivityChange;
    }

    /// <summary>
    /// Raises the many-poisoned and many-starving warnings with hysteresis. Each threshold is a
    /// fraction of world.Workers.Count, rounded up. For example, with 20 workers, a 25% warning and
    /// a 10% reset, the warning fires when the count rises to 5 or more. It stays silent until the
    /// count falls to 2 or fewer. A warning also requires the count to have risen since the
    /// previous tick.
    /// </summary>
    private static void UpdateUpkeepNotifications(World world, ushort poisonedCount, ushort starvingCount)
    {
        NotificationSettings notifications = Game.Settings.Notifications;
        int poisonedWarningCount = Mathf.CeilToInt((float)world.Workers.Count * notifications.PoisonedWarningPercentage);
        int poisonedResetCount = Mathf.CeilToInt((float)world.Workers.Count * notifications.PosionedWarningResetPercentage);
        int starvingWarningCount = Mathf.CeilToInt((float)world.Workers.Count * notifications.StarvingWarningPercentage);
        int starvingResetCount = Mathf.CeilToInt((float)world.Workers.Count * notifications.StarvingWarningResetPercentage);
        if (world.Upkeep.PoisonedVillagerCount < poisonedCount && (int)poisonedCount >= poisonedWarningCount && world.Upkeep.ShowPoisonedWarning)
        {
            UISystem.ShowNotification(world, Game.Settings.Notifications.ManyPoisoned, null);
            world.Upkeep.ShowPoisonedWarning = false;
        }
        else if (!world.Upkeep.ShowPoisonedWarning && (int)poisonedCount <= poisonedResetCount)
        {
            world.Upkeep.ShowPoisonedWarning = true;
        }
        if (world.Upkeep.StarvingVillagerCount < starvingCount && (int)starvingCount >= starvingWarningCount && world.Upkeep.ShowStarvingWarning)
        {
            UISystem.ShowNotification(world, Game.Settings.Notifications.ManyStarving, null);
            world.Upkeep.ShowStarvingWarning = false;
        }
        else if (!world.Upkeep.ShowStarvingWarning && (int)starvingCount <= starvingResetCount)
        {
            world.Upkeep.ShowStarvingWarning = true;
        }
        // The counts are stored every call so the next call can tell whether they rose.
        world.Upkeep.PoisonedVillagerCount = poisonedCount;
        world.Upkeep.StarvingVillagerCount = starvingCount;
    }

    /// <summary>
    /// Food searches are rate-limited per worker by TryToEatIntervalInSeconds. LastEatingTime moves
    /// forward whenever the interval elapses, whether or not a search happened. An existing pending
    /// meal is cleaned up and searched again, unless ShouldSkipFoodTask says otherwise.
    /// </summary>
    private static void TryToEat(World world, Worker worker)
    {
        UpkeepSettings upkeepSettings = Game.Settings.UpkeepSettings;
        if (worker.LastEatingTime + upkeepSettings.TryToEatIntervalInSeconds <= world.Time.Time)
        {
            if (!worker.HasEaten && !worker.HasTask(SubTaskType.Eat))
            {
                if (worker.FoodTask == null)
                {
                    WorkerSystem.TryAssignGetFoodTask(world, worker);
                }
                else
                {
                    worker.ClearFoodTask(world);
                    if (!worker.ShouldSkipFoodTask(world))
                    {
                        WorkerSystem.TryAssignGetFoodTask(world, worker);
                    }
                }
            }
            worker.LastEatingTime = world.Time.Time;
        }
    }

    /// <summary>
    /// Looks ahead at the subtasks after the current one and asks the current move to stop when its
    /// destination is no longer worth reaching. Reasons include a resource slot whose version
    /// changed since the reservation or whose priority is disabled, and a storage slot that no
    /// longer outputs (for a grab) or accepts input (for a placement). Others are a disabled
    /// building still gathering materials, a plant no longer marked for an unemployed worker, and
    /// an employment target that vanished or no longer lists the worker.
    /// </summary>
    private unsafe static bool ShouldCancelMoveTask(World world, Worker worker)
    {
        for (int index = worker.SubTaskIndex + 1; index < worker.Task.Length; index++)
        {
            SubTask subTask = worker.Task[index];
            if (subTask.Type == SubTaskType.GrabResource)
            {
                ResourceSlot* slot = world.ResourceSlot(subTask.ResourceID, subTask.TargetGridPosition);
                if ((*slot).Version != subTask.Version)
                {
                    return true;
                }
                if ((*slot).Priority == Priority.Disabled)
                {
                    return true;
                }
                FieldOccupant fieldOccupant;
                if (WorldUtil.GetFieldOccupant(world, (*slot).Position, out fieldOccupant) && fieldOccupant.HasFunction(BuildingFunction.Storage) && !(*slot).Output)
                {
                    return true;
                }
            }
            else if (subTask.Type == SubTaskType.PlaceResource)
            {
                ResourceSlot* slot = world.ResourceSlot(subTask.ResourceID, subTask.TargetGridPosition);
                if ((*slot).Version != subTask.Version)
                {
                    return true;
                }
                if ((*slot).Priority == Priority.Disabled)
                {
                    return true;
                }
                FieldOccupant fieldOccupant;
                if (WorldUtil.GetFieldOccupant(world, (*slot).Position, out fieldOccupant))
                {
                    if (fieldOccupant.HasFunction(BuildingFunction.Storage) && !(*slot).Input)
                    {
                        return true;
                    }
                    if (fieldOccupant.State == FieldOccupantState.MaterialGather && fieldOccupant.Disabled)
                    {
                        return true;
                    }
                }
            }
            else if (subTask.Type == SubTaskType.CollectPlant)
            {
                FieldOccupant fieldOccupant;
                if (WorldUtil.GetFieldOccupant(world, subTask.TargetGridPosition, out fieldOccupant) && fieldOccupant.Type == OccupantType.Plant && !(*fieldOccupant.Cold).MarkedForCollection && worker.Employer == FieldOccupantID.None)
                {
                    return true;
                }
            }
            else if (subTask.Type == SubTaskType.EndEmployment)
            {
                FieldOccupant fieldOccupant;
                if (!WorldUtil.GetFieldOccupant(world, subTask.Target, out fieldOccupant))
                {
                    return true;
                }
            }
            else if (subTask.Type == SubTaskType.StartEmployment)
            {
                FieldOccupant newEmployer;
                if (!WorldUtil.GetFieldOccupant(world, subTask.Target, out newEmployer) || !newEmployer.HasWorker(worker.ID))
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Starts from 1 and subtracts one hunger drop (hungry or starving) and one poison drop (bad or
    /// mild). It then adds the need adjustments for the first three NeedType values that the
    /// current population level defines. For example, a hungry drop of 0.2 and a poison drop of 0.1
    /// give 0.7 before needs. The result isn't clamped here.
    /// </summary>
    public static float GetWorkerProductivity(this Worker worker, World world)
    {
        UpkeepSettings upkeepSettings = Game.Settings.UpkeepSettings;
        float productivity = 1f;
        if (worker.Hunger == 1)
        {
            productivity -= upkeepSettings.HungryProductivityDrop;
        }
        else if (worker.Hunger >= 2)
        {
            productivity -= upkeepSettings.StarvingProductivityDrop;
        }
        if (worker.Poison >= 2)
        {
            productivity -= upkeepSettings.BadPoisonProductivityDrop;
        }
        else if (worker.Poison >= 1)
        {
            productivity -= upkeepSettings.PoisonProductivityDrop;
        }
        for (int i = 0; i < 3; i++)
        {
            NeedType need = (NeedType)i;
            NeedFulfillmentSetting needFulfillmentSetting;
            if (WorkerSystem.GetCurrentFullfillmentSetting(world, need, out needFulfillmentSetting))
            {
                productivity += WorkerSystem.GetNeedFulfillmentProductivityChange(world, worker, need, needFulfillmentSetting);
            }
        }
        return productivity;
    }

    /// <summary>
    /// Reads the need level stored by UpdateLogic, so the needs in force change only when the
    /// population crosses a level.
    /// </summary>
    public static bool GetCurrentFullfillmentSetting(World world, NeedType need, out NeedFulfillmentSetting setting)
    {
        UpkeepSettings upkeepSettings = Game.Settings.UpkeepSettings;
        NeedLevel needLevel = upkeepSettings.NeedLevels[world.LastPopulationLevel];
        if (needLevel.Needs.ContainsKey(need))
        {
            setting = needLevel.Needs[need];
            return true;
        }
        setting = null;
        return false;
    }

    /// <summary>
    /// Gives a plain count for each need. FoodQuality counts remembered meals in the processed-food
    /// group. FoodVariety counts distinct non-default food IDs in the history. HousingQuality is
    /// the residence's calculated quality, or 0 for a homeless worker.
    /// </summary>
    public unsafe static int GetNeedStatus(World world, Worker worker, NeedType type)
    {
        switch (type)
        {
            case NeedType.FoodQuality:
                {
                    bool[] processedFoods = new bool[worker.LastFoodsEaten.Length];
                    for (int i = 0; i < worker.LastFoodsEaten.Length; i++)
                    {
                        processedFoods[i] = worker.LastFoodsEaten[i].Setting.IsInGroup(Game.Settings.UpkeepSettings.ProcessedFoodResource.ID);
                    }
                    return processedFoods.Count((bool f) => f);
                }
            case NeedType.FoodVariety:
                {
                    List<short> list = new List<short>();
                    for (int j = 0; j < worker.LastFoodsEaten.Length; j++)
                    {
                        if (worker.LastFoodsEaten[j] != default(ResourceID) && !list.Contains(worker.LastFoodsEaten[j].ID))
                        {
                            list.Add(worker.LastFoodsEaten[j].ID);
                        }
                    }
                    return list.Count;
                }
            case NeedType.HousingQuality:
                {
                    FieldOccupant residence;
                    if (!WorldUtil.GetFieldOccupant(world, worker.Residence, out residence))
                    {
                        return 0;
                    }
                    return (*residence.Cold).Housing.CalculatedQuality;
                }
            default:
                return 0;
        }
    }

    public static bool IsNeedFulfilled(World world, Worker worker, NeedType type, int toFulfill)
    {
        return WorkerSystem.GetNeedStatus(world, worker, type) >= toFulfill;
    }

    /// <summary>
    /// Maps the need status onto a productivity change. The status is measured from BaselineValue
    /// and divided by the span to ThresholdToFulfill. That fraction then blends from minus the loss
    /// to the gain, and Mathf.Lerp clamps the fraction to 0..1. For example, with baseline 1,
    /// threshold 3 and status 2, the fraction is 0.5; with loss 0.2 and gain 0.1 the change is
    /// -0.05. A status at or below the baseline gives -0.2.
    /// </summary>
    public static float GetNeedFulfillmentProductivityChange(World world, Worker worker, NeedType type, NeedFulfillmentSetting toFulfill)
    {
        int status = WorkerSystem.GetNeedStatus(world, worker, type);
        status -= toFulfill.BaselineValue;
        return Mathf.Lerp(-toFulfill.ProductivityLossWhenNotFulfilled, toFulfill.ProductivityGainWhenFulfilled, (float)status / (float)(toFulfill.ThresholdToFulfill - toFulfill.BaselineValue));
    }

    /// <summary>
    /// Shifts the meal history one place toward the end, drops the oldest entry and puts the new
    /// food at index 0. For example, [A, B, C] plus D becomes [D, A, B]: the modulo moves C to
    /// index 0, where D then overwrites it. A fresh array is assigned rather than the existing one
    /// being changed.
    /// </summary>
    public static void AddFoodEaten(this Worker worker, ResourceID resourceId)
    {
        int length = worker.LastFoodsEaten.Length;
        ResourceID[] array = new ResourceID[length];
        for (int i = 0; i < length; i++)
        {
            array[(i + 1) % length] = worker.LastFoodsEaten[i];
        }
        array[0] = resourceId;
        worker.LastFoodsEaten = array;
    }

    /// <summary>
    /// Returns the building's workers that still resolve, in slot order. The list is empty if the
    /// building no longer exists.
    /// </summary>
    public unsafe static List<Worker> GetEmployees(this World world, FieldOccupantID buildingID)
    {
        List<Worker> list = new List<Worker>();
        FieldOccupant fieldOccupant;
        if (WorldUtil.GetFieldOccupant(world, buildingID, out fieldOccupant))
        {
            for (int i = 0; i < fieldOccupant.WorkerCount; i++)
            {
                Worker worker;
                if (WorldUtil.GetWorker(world, fieldOccupant.Workers[i], out worker))
                {
                    list.Add(worker);
                }
            }
        }
        return list;
    }

    /// <summary>
    /// Kills one randomly chosen living worker of the given setting, or nobody if none matches. A
    /// passed-in list is shuffled in place, so the caller's order changes.
    /// </summary>
    public static void KillRandomWorker(this World world, WorkerSetting worker, EWorkerDeathReason reason, List<Worker> workers = null)
    {
        if (workers == null)
        {
            workers = world.Workers.Values.ToList<Worker>();
        }
        workers.Shuffle(new System.Random());
        foreach (Worker candidate in workers)
        {
            if (!candidate.IsDead && candidate.Setting == worker)
            {
                WorkerSystem.KillWorker(world, candidate, reason);
                return;
            }
        }
    }

    public static void KillRandomEmployee(this World world, WorkerSetting worker, EWorkerDeathReason reason, FieldOccupantID buildingId)
    {
        world.KillRandomWorker(worker, reason, world.GetEmployees(buildingId));
    }

    /// <summary>
    /// Pushes one random living, not yet poisoned worker of the given setting straight to poison
    /// level 1.
    /// </summary>
    public static void PoisonRandomHealthyWorker(this World world, WorkerSetting worker, List<Worker> workers = null)
    {
        if (workers == null)
        {
            workers = world.Workers.Values.ToList<Worker>();
        }
        workers.Shuffle(new System.Random());

        foreach (Worker candidate in workers)
        {
            if (!candidate.IsDead && candidate.Setting == worker && candidate.PoisonLevel < 1f)
            {
                candidate.PoisonLevel = 1f;
                return;
            }
        }
    }

    public static void PoisonRandomHealthyEmployee(this World world, WorkerSetting worker, FieldOccupantID building)
    {
        world.PoisonRandomHealthyWorker(worker, world.GetEmployees(building));
    }

    /// <summary>
    /// Only workers at hunger 0 or lower qualify, so this raises one random fed worker of the given
    /// setting to hungry and never worsens an already hungry one.
    /// </summary>
    public static void MakeRandomWorkerHungry(this World world, WorkerSetting worker, List<Worker> workers = null)
    {
        if (workers == null)
        {
            workers = world.Workers.Values.ToList<Worker>();
        }
        workers.Shuffle(new System.Random());

        foreach (Worker candidate in workers)
        {
            if (!candidate.IsDead && candidate.Setting == worker && candidate.Hunger <= 0)
            {
                candidate.Hunger++;
                return;
            }
        }
    }

    public static void MakeRandomEmployeeHungry(this World world, WorkerSetting worker, FieldOccupantID building)
    {
        world.MakeRandomWorkerHungry(worker, world.GetEmployees(building));
    }

    /// <summary>
    /// Marks the worker dead and clears all tasks with force set, so any load is dropped on the
    /// spot instead of delivered. It then detaches the worker from employer, residence and any
    /// doctor's pending service task. The body stays in world.Workers until its DeathTime has
    /// passed. When no living worker remains, the game ends.
    /// </summary>
    public static void KillWorker(this World world, Worker worker, EWorkerDeathReason reason)
    {
        worker.IsDead = true;
        worker.DeathTime = world.Time.Time;
        worker.ClearAllTasks(world, true);
        FieldOccupant employer;
        if (WorldUtil.GetFieldOccupant(world, worker.Employer, out employer))
        {
            employer.RemoveWorker(worker.ID);
        }
        FieldOccupant residence;
        if (WorldUtil.GetFieldOccupant(world, worker.Residence, out residence))
        {
            residence.RemoveResident(worker);
        }
        Worker serviceWorker;
        if (WorldUtil.GetWorker(world, worker.ServiceWorker, out serviceWorker))
        {
            serviceWorker.TryClearServiceTask(world, worker.ID);
        }
        // The death notification is chosen by indexing WorkerDeathReasons with the reason's
        // numeric value, so that list must follow the enum order.
        NotificationSetting notificationSetting = Game.Settings.Notifications.WorkerDeathReasons[(int)reason];
        UISystem.ShowNotification(world, notificationSetting, "WorkerName", UISystem.GetWorkerLink(worker));
        if (world.Workers.Count((KeyValuePair<ushort, Worker> w) => !w.Value.IsDead) <= 0 && !world.IsGameOver)
        {
            world.GameOver(LocalizationManager.GetTranslation("MainScene/GameOver/WorkersDied", true, 0, true, false, null, null, true));
        }
    }

    /// <summary>
    /// Tries up to 10 random points in a disc of the given radius and takes the first one that is
    /// walkable and that ShouldWalkOnField accepts. The move is assigned as an idle task, so any
    /// real job can replace it. It returns false when all 10 samples are rejected.
    /// </summary>
    public static bool TryAssignRandomMoveTask(this Worker worker, World world, float radius = 2f)
    {
        for (int i = 0; i < 10; i++)
        {
            Vector2 destination = worker.Position + UnityEngine.Random.insideUnitCircle * radius;
            GridPosition gridPosition = new GridPosition(destination);
            if (PathfindingSystem.IsWalkable(world, gridPosition) && WorldUtil.ShouldWalkOnField(world, gridPosition))
            {
                SubTask[] task = new SubTask[]
                {
                    SubTask.Move(destination)
                };
                WorkerSystem.AssignTask(worker, world, task, true);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Only acts when the worker is farther than radius from the employer's grid position. It then
    /// samples up to 10 points within radius of that position, checking walkability only, and
    /// assigns the move as an idle task.
    /// </summary>
    public static bool TryAssignMoveToEmployerTask(this Worker worker, World world, float radius)
    {
        FieldOccupant fieldOccupant;
        if (WorldUtil.GetFieldOccupant(world, worker.Employer, out fieldOccupant) && (Vector2.Distance(worker.Position, fieldOccupant.Position.ToVector2) > radius))
        {
            for (int i = 0; i < 10; i++)
            {
                Vector2 destination = fieldOccupant.Position.ToVector2 + UnityEngine.Random.insideUnitCircle * radius;
                GridPosition gridPosition = new GridPosition(destination);
                if (PathfindingSystem.IsWalkable(world, gridPosition))
                {
                    SubTask[] task = new SubTask[]
                    {
                        SubTask.Move(destination)
                    };
                    WorkerSystem.AssignTask(worker, world, task, true);
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Gets rid of a carried load by the first option that works. The first is spawning a stack on
    /// the nearest free field. The next is storing in the nearest storage, then delivering to a
    /// slot that requests the resource. If none works, the load is discarded. The target cells are
    /// reserved with a new occupant ID right away, so nothing else can claim them before the worker
    /// arrives; the SpawnResourceStack subtask checks that ID.
    /// </summary>
    private unsafe static bool TryAssignResourceDisposeTask(World world, Worker worker)
    {
        GridPosition freePosition;
        ResourceSlot* slot;
        GridPosition slotPosition;
        if (WorldUtil.FindNearestFreeField(world, new GridPosition(worker.Position), out freePosition, false))
        {
            ResourceID carryingResource = worker.CarryingResource;
            int carryAmount = worker.CarryAmount;
            FieldOccupantID fieldOccupantID = world.FieldOccupants.ReserveEntityID();
            WorldUtil.SetOccupantIDInGridRegion(world, freePosition, carryingResource.Setting.ResourceStackOccupant.Size, fieldOccupantID);
            SubTask[] task = new SubTask[]
            {
                SubTask.Move(freePosition.ToVector2),
                SubTask.SpawnResourceStack(freePosition, carryingResource, carryAmount, fieldOccupantID),
                SubTask.DiscardResource(carryingResource, carryAmount, false)
            };
            WorkerSystem.AssignTask(worker, world, task, false);
            return true;
        }
        if (ResourceSystem.FindNearestResourceStorage(world, new GridPosition(worker.Position), worker.CarryingResource, out slot, out slotPosition))
        {
            // Storage only takes what fits. The amount is the smaller of free storage and the
            // carried amount, cast to byte for the subtask. Workers head for the building's door
            // when the slot belongs to an occupant.
            int amount = Mathf.Min((*slot).FreeStorageAmount, worker.CarryAmount);
            Vector2 destination = slotPosition.ToVector2;
            FieldOccupant fieldOccupant;
            if (WorldUtil.GetFieldOccupant(world, slotPosition, out fieldOccupant))
            {
                destination = fieldOccupant.CalculateDoorPosition(worker.Position);
            }
            SubTask[] storeTask = new SubTask[]
            {
                SubTask.Move(destination),
                SubTask.PlaceResource(world, slot, slotPosition, (byte)amount)
            };
            WorkerSystem.AssignTask(worker, world, storeTask, false);
            return true;
        }
        if (ResourceSystem.FindRequestedResourceSlot(world, new GridPosition(worker.Position), worker.CarryingResource, out slot, out slotPosition))
        {
            int amount = Mathf.Min((*slot).FreeStorageAmount, worker.CarryAmount);
            Vector2 destination = slotPosition.ToVector2;
            FieldOccupant fieldOccupant;
            if (WorldUtil.GetFieldOccupant(world, slotPosition, out fieldOccupant))
            {
                destination = fieldOccupant.CalculateDoorPosition(worker.Position);
            }
            SubTask[] deliverTask = new SubTask[]
            {
                SubTask.Move(destination),
                SubTask.PlaceResource(world, slot, slotPosition, (byte)amount)
            };
            WorkerSystem.AssignTask(worker, world, deliverTask, false);
            return true;
        }
        worker.CarryAmount = 0;
        return false;
    }

    /// <summary>
    /// Drops the whole load on the nearest free field at once, without walking there. It returns
    /// false and keeps the load when no free field is found.
    /// </summary>
    private static bool TryDropCarryResources(World world, Worker worker)
    {
        GridPosition gridPosition;
        if (WorldUtil.FindNearestFreeField(world, new GridPosition(worker.Position), out gridPosition, false))
        {
            ResourceID carryingResource = worker.CarryingResource;
            int carryAmount = worker.CarryAmount;
            WorldUtil.CreateResourceStack(world, gridPosition, carryingResource, carryAmount);
            worker.CarryAmount = 0;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Searches for food from where the current task will end, not from the worker's present
    /// position, so the meal fits after the current work.
    /// </summary>
    private unsafe static bool TryAssignGetFoodTask(World world, Worker worker)
    {
        Vector2 searchPosition;
        worker.CalculateRemainingTaskDurationAndPosition(world, out searchPosition);
        short id = Game.Settings.UpkeepSettings.FoodResource.ID;
        ResourceID resourceID;
        ResourceSlot* slot;
        GridPosition gridPosition;
        if (ResourceSystem.FindNearestFoodResources(world, worker, searchPosition, id, out resourceID, out slot, out gridPosition))
        {
            Vector2 pickupPosition = gridPosition.ToVector2;
            FieldOccupant fieldOccupant;
            if (WorldUtil.GetFieldOccupant(world, gridPosition, out fieldOccupant))
            {
                pickupPosition = fieldOccupant.CalculateDoorPosition(worker.Position);
            }
            // An eating spot is sampled up to 10 times within 2 units of the pickup point and must
            // be walkable and free. If none is found, the worker eats at the slot's grid position.
            bool foundEatingSpot = false;
            GridPosition eatingPosition = default(GridPosition);
            for (int i = 0; i < 10; i++)
            {
                Vector2 candidate = pickupPosition + UnityEngine.Random.insideUnitCircle * 2f;
                eatingPosition = new GridPosition(candidate);
                if (PathfindingSystem.IsWalkable(world, eatingPosition) && WorldUtil.IsFieldFree(world, eatingPosition, false))
                {
                    foundEatingSpot = true;
                    break;
                }
            }
            // The meal runs move, grab FoodUpkeepPerWorker units, move to the eating spot, eat for
            // 2 seconds, then discard what is still carried. ScheduleFoodTask decides whether it
            // starts now or waits.
            byte amount = (byte)Game.Settings.UpkeepSettings.FoodUpkeepPerWorker;
            SubTask[] task = new SubTask[]
            {
                SubTask.Move(pickupPosition),
                SubTask.GrabResource(world, slot, gridPosition, amount, false),
                SubTask.Move(foundEatingSpot ? eatingPosition.ToVector2 : gridPosition.ToVector2),
                SubTask.Eat(resourceID, 2f),
                SubTask.DiscardResource(resourceID, amount, false)
            };
            worker.ScheduleFoodTask(world, task);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Allows a task to be dropped while the worker waits for a doctor only in narrow cases. The
    /// worker must be free (at a worker post or unemployed) and doing real, non-idle work. No
    /// employment change or meal may be involved, and the current step must be a walk, so work in
    /// progress is never abandoned.
    /// </summary>
    public static bool ShouldCancelTaskWhileWaitingForDoctor(this Worker worker, World world)
    {
        if (worker.Task == null)
        {
            return false;
        }
        if (worker.IdleTask)
        {
            return false;
        }
        if (!worker.IsFreeWorker(world))
        {
            return false;
        }
        if (worker.HasTask(SubTaskType.EndEmployment) || worker.HasTask(SubTaskType.Eat) || worker.HasTask(SubTaskType.StartEmployment) || worker.HasFutureTask(SubTaskType.StartEmployment) || worker.HasFutureTask(SubTaskType.EndEmployment))
        {
            return false;
        }
        return worker.Task[worker.SubTaskIndex].Type == SubTaskType.Move;
    }

    /// <summary>
    /// The checks run from cheapest to strictest. The new priority must be at least 1.2 and
    /// strictly higher than the current one. It must come from a different occupant, and the worker
    /// must be walking with empty hands. For example, a worker walking to a 1.5 job can be taken by
    /// a 2.0 job from another building, but not by a 1.1 job or by a second job from the same
    /// building.
    /// </summary>
    public static bool CanTaskBeCancelledForHigherPrio(this Worker worker, float totalPriority, FieldOccupantID occupantID)
    {
        if (worker.Task == null)
        {
            return true;
        }
        if (worker.IdleTask)
        {
            return true;
        }
        if (worker.HasTask(SubTaskType.EndEmployment) || worker.HasTask(SubTaskType.Eat) || worker.HasTask(SubTaskType.StartEmployment) || worker.HasFutureTask(SubTaskType.StartEmployment) || worker.HasFutureTask(SubTaskType.EndEmployment))
        {
            return false;
        }
        if (worker.CarryAmount > 0)
        {
            return false;
        }
        if ((double)totalPriority < 1.2)
        {
            return false;
        }
        if (worker.CurrentTaskPriority >= totalPriority)
        {
            return false;
        }
        if (worker.CurrentTaskPriorityOccupant == occupantID)
        {
            return false;
        }
        return worker.Task[worker.SubTaskIndex].Type == SubTaskType.Move;
    }

    /// <summary>
    /// Only work inside buildings or at a mine (production, scavenging, standby, mining) can be
    /// interrupted for a meal. Employment changes and healing are never interrupted.
    /// </summary>
    public static bool CanWorkBeInterruptedToEat(this Worker worker)
    {
        if (worker.Task == null)
        {
            return true;
        }
        if (worker.IdleTask)
        {
            return true;
        }
        if (worker.HasTask(SubTaskType.EndEmployment) || worker.HasTask(SubTaskType.StartEmployment) || worker.HasFutureTask(SubTaskType.StartEmployment) || worker.HasFutureTask(SubTaskType.EndEmployment) || worker.HasTask(SubTaskType.Heal))
        {
            return false;
        }
        WorkType workType = worker.Task[worker.SubTaskIndex].WorkType;
        return workType == WorkType.Production || workType == WorkType.Scavenging || workType == WorkType.Standby || workType == WorkType.Mining;
    }

    /// <summary>
    /// Sets hidden for work done inside a building and Build or Collect for outdoor work, and
    /// returns true. For other work types it returns false and leaves both references unchanged.
    /// </summary>
    public static bool WorkTypeToAnimationType(WorkType workType, ref AnimationType animationType, ref bool hidden)
    {
        switch (workType)
        {
            case WorkType.Production:
            case WorkType.Scavenging:
            case WorkType.Standby:
            case WorkType.Research:
            case WorkType.AnimalMission:
            case WorkType.PestControl:
                hidden = true;
                return true;
            case WorkType.Construction:
            case WorkType.Deconstruction:
            case WorkType.Plantation:
            case WorkType.Repairing:
                animationType = AnimationType.Build;
                return true;
            case WorkType.Collect:
                animationType = AnimationType.Collect;
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Chooses each worker's animation, facing variant and frame once per frame. The subtask's
    /// animation settings apply while it runs. Walking shows Carrying or Walk, but Idle while the
    /// path is still being computed. A worker without a task or employer is always shown, and death
    /// overrides everything.
    /// </summary>
    public static void UpdateAnimation(World world)
    {
        foreach (Worker worker in world.Workers.Values)
        {
            AnimationType animationType = AnimationType.Idle;
            bool hidden = worker.Hidden;
            if (worker.Task != null && !(worker.WaitingForDoctor))
            {
                SubTask subTask = worker.Task[worker.SubTaskIndex];
                animationType = subTask.AnimationType;
                hidden = subTask.AnimationHidden;
                if (subTask.Type == SubTaskType.Move)
                {
                    animationType = ((worker.CarryAmount > 0) ? AnimationType.Carrying : AnimationType.Walk);
                    if (subTask.PathInfo != null && !(subTask.PathInfo.HasFinished))
                    {
                        animationType = AnimationType.Idle;
                    }
                }
            }
            else if (worker.Employer == FieldOccupantID.None)
            {
                hidden = false;
            }
            if (worker.IsDead)
            {
                animationType = AnimationType.Death;
                hidden = false;
            }
            short animationID = WorkerSystem.GetAnimationID(world, worker, animationType);
            Animation animation = WorkerSystem.GetAnimation(animationID, animationType);
            bool animationChanged = false;
            worker.Hidden = hidden;
            // Any change of type, animation set or a pending reload restarts the animation. After
            // a reload, the first frame swap is offset by a random 0 to 1 second so reloaded
            // workers don't animate in lockstep.
            if (animationType != worker.AnimationType || animationID != worker.AnimationID || worker.ReloadAnimationEffects)
            {
                worker.AnimationID = animationID;
                worker.AnimationType = animationType;
                worker.FrameIndex = 0;
                worker.FrameVariantIndex = 0;
                worker.LastFrameSwap = world.Time.Time + (worker.ReloadAnimationEffects ? UnityEngine.Random.Range(0f, 1f) : 0f);
                worker.ReloadAnimationEffects = false;
                animationChanged = true;
            }
            if (!hidden)
            {
                Vector3 screenPosition;
                Vector3 screenDirectionPoint;
                // While paused, the stored pause matrix is used instead of the camera. Its output
                // is treated as normalized device coordinates from -1 to 1 and scaled to pixels.
                // For example, x 0 on a 1920-pixel-wide view gives 960.
                if (world.Time.IsPaused)
                {
                    Vector3 clipPosition = world.CameraMovement.PauseWorldToScreenMatrix.MultiplyPoint(new Vector3(worker.Position.x, 0f, worker.Position.y));
                    Vector3 clipDirectionPoint = world.CameraMovement.PauseWorldToScreenMatrix.MultiplyPoint(new Vector3(worker.Position.x, 0f, worker.Position.y) + new Vector3(worker.WalkDirection.normalized.x, 0f, worker.WalkDirection.normalized.y));
                    screenPosition = new Vector3((clipPosition.x + 1f) * 0.5f * (float)Game.SceneReferences.Camera.pixelWidth, (clipPosition.y + 1f) * 0.5f * (float)Game.SceneReferences.Camera.pixelHeight, 0f);
                    screenDirectionPoint = new Vector3((clipDirectionPoint.x + 1f) * 0.5f * (float)Game.SceneReferences.Camera.pixelWidth, (clipDirectionPoint.y + 1f) * 0.5f * (float)Game.SceneReferences.Camera.pixelHeight, 0f);
                }
                else
                {
                    screenPosition = Game.SceneReferences.Camera.WorldToScreenPoint(new Vector3(worker.Position.x, 0f, worker.Position.y));
                    screenDirectionPoint = Game.SceneReferences.Camera.WorldToScreenPoint(new Vector3(worker.Position.x, 0f, worker.Position.y) + new Vector3(worker.WalkDirection.normalized.x, 0f, worker.WalkDirection.normalized.y));
                }
                // The walking direction is projected to screen space and turned into degrees
                // (57.29578 is 180/π). mirroredDirection flips the horizontal part so each variant
                // can also be matched as a mirrored sprite.
                Vector3 screenDirection = screenDirectionPoint - screenPosition;
                float direction = Mathf.Atan2(screenDirection.y, screenDirection.x) * 57.29578f;
                float mirroredDirection = Mathf.Atan2(screenDirection.y, -screenDirection.x) * 57.29578f;
                // Each variant scores 360 minus the smaller angular gap to the direct or mirrored
                // direction, so closer variants score higher. For example, a variant at 0° with
                // the worker facing 170° has a direct gap of 170 and a mirrored gap of 10, so it
                // scores 350.
                worker.AnimationVariantIndex = (byte)animation.Variants.IndexOfBestFit(direction, mirroredDirection, delegate (float dir, float altDir, AnimationVariant v)
                {
                    float directDelta = Mathf.Abs(Mathf.DeltaAngle(v.Direction, dir));
                    float mirroredDelta = Mathf.Abs(Mathf.DeltaAngle(v.Direction, altDir));
                    return 360f - Mathf.Min(directDelta, mirroredDelta);
                });
                AnimationVariant animationVariant = animation.Variants[(int)worker.AnimationVariantIndex];
                byte previousFrameVariantIndex = worker.FrameVariantIndex;
                if (animationChanged)
                {
                    worker.FrameVariantIndex = WorkerSystem.GetRandomFrameVariant(animationVariant, new System.Random());
                }
                FrameVariant frameVariant = animationVariant.FrameVariants[(int)worker.FrameVariantIndex];
                // The sprite is flipped when the mirrored direction matches the chosen variant
                // better than the direct one.
                worker.AnimationFlipped = (Mathf.Abs(Mathf.DeltaAngle(animationVariant.Direction, direction)) > Mathf.Abs(Mathf.DeltaAngle(animationVariant.Direction, mirroredDirection)));
                // Synced animations take the frame from world time, so all workers share the same
                // phase. For example, a frame duration of 0.1 at time 12.34 gives floor(123.4) =
                // 123, and with 8 frames that is frame 3. Otherwise each worker advances one frame
                // per FrameDuration on its own timer. Both paths pick a new weighted frame variant
                // whenever the loop wraps to frame 0.
                if (animation.SyncWithWorldTime)
                {
                    int frameIndex = (int)(Math.Floor(world.Time.Time * (1f / animation.FrameDuration)) % frameVariant.Frames.Length);
                    if (frameIndex != (int)worker.FrameIndex)
                    {
                        worker.FrameIndex = (byte)frameIndex;
                        worker.LastFrameSwap = world.Time.Time;
                        if (worker.FrameIndex == 0)
                        {
                            worker.FrameVariantIndex = WorkerSystem.GetRandomFrameVariant(animationVariant, new System.Random());
                        }
                    }
                }
                else if (worker.LastFrameSwap + (double)animation.FrameDuration <= world.Time.Time)
                {
                    worker.FrameIndex += 1;
                    worker.LastFrameSwap = world.Time.Time;
                    if (worker.FrameIndex >= frameVariant.Frames.Length)
                    {
                        worker.FrameIndex = 0;
                        worker.FrameVariantIndex = WorkerSystem.GetRandomFrameVariant(animationVariant, new System.Random());
                    }
                }
                // Effects spawn only when the animation restarts or the frame variant changes, not
                // on every frame. Each pooled effect is initialized with its worker.
                if (worker.FrameVariantIndex != previousFrameVariantIndex || animationChanged)
                {
                    FrameVariant currentFrameVariant = animationVariant.FrameVariants[(int)worker.FrameVariantIndex];
                    if (currentFrameVariant.Effects != null)
                    {
                        for (int i = 0; i < currentFrameVariant.Effects.Length; i++)
                        {
                            LeanPool.Spawn<WorkerEffect>(currentFrameVariant.Effects[i], Game.SceneReferences.SoundEffectParent, false).Init(worker);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// A single variant is returned directly. Otherwise each variant's Weight sets its chance in
    /// ChooseIndex, and the chosen index is returned as a byte.
    /// </summary>
    private static byte GetRandomFrameVariant(AnimationVariant variant, System.Random random)
    {
        if (variant.FrameVariants.Length == 1)
        {
            return 0;
        }
        List<WeightedItem<FrameVariant>> list = new List<WeightedItem<FrameVariant>>();
        for (int i = 0; i < variant.FrameVariants.Length; i++)
        {
            list.Add(new WeightedItem<FrameVariant>(variant.FrameVariants[i], variant.FrameVariants[i].Weight, i));
        }
        return (byte)WeightedItem<FrameVariant>.ChooseIndex(list);
    }

    public static Animation GetAnimation(Worker worker)
    {
        return WorkerSystem.GetAnimation(worker.AnimationID, worker.AnimationType);
    }

    public static Animation GetAnimation(short animationID, AnimationType animationType)
    {
        return Game.Settings.WorkerAnimation[(int)animationID].Animations[(int)animationType];
    }

    /// <summary>
    /// For an employed worker, follows the employer building's animation set and its Fallback chain
    /// until one overrides this animation type. If none does, the worker setting's default is used.
    /// Workers without an employer always get the free-worker set.
    /// </summary>
    public static short GetAnimationID(World world, Worker worker, AnimationType animationType)
    {
        FieldOccupant fieldOccupant;
        if (WorldUtil.GetFieldOccupant(world, worker.Employer, out fieldOccupant))
        {
            for (WorkerAnimation workerAnimation = fieldOccupant.Settings.Building.WorkerAnimation; workerAnimation != null; workerAnimation = workerAnimation.Fallback)
            {
                if (workerAnimation.Animations[(int)animationType].Overwrite)
                {
                    return workerAnimation.ID;
                }
            }
            return worker.Setting.DefaultAnimation.ID;
        }
        return worker.Setting.FreeWorkerAnimation.ID;
    }

    public static bool AssignTask(this Worker worker, World world, SubTask[] task, bool idleTask)
    {
        return worker.AssignTask(world, task, idleTask, JobType.None, 0f, 0f, FieldOccupantID.None);
    }

    /// <summary>
    /// Replaces the current task and resets the subtask index, clock and priority bookkeeping. Any
    /// previous task is not cleaned up here; callers clear it first when needed. PreprocessTask
    /// runs from the worker's present position.
    /// </summary>
    public static bool AssignTask(this Worker worker, World world, SubTask[] task, bool idleTask, JobType jobType, float taskPrio, float basePrio, FieldOccupantID priorityOccupant)
    {
        if (task == null)
        {
            return false;
        }
        worker.CurrentTaskPriority = taskPrio;
        worker.CurrentTaskBasePrio = basePrio;
        worker.CurrentTaskPriorityOccupant = priorityOccupant;
        worker.Task = task;
        worker.SubTaskIndex = 0;
        worker.SubTaskStartTime = world.Time.Time;
        worker.IdleTask = idleTask;
        worker.CurrentTaskType = jobType;
        SubTask.PreprocessTask(world, task, worker, worker.Position);
        return true;
    }

    /// <summary>
    /// Queues a task behind the current one. It is preprocessed from the position where the current
    /// task will end, because that is where it will start.
    /// </summary>
    public static bool AssignNextTask(this Worker worker, World world, SubTask[] task, bool idleTask, JobType jobType, float distance, float taskPrio, float basePrio, FieldOccupantID priorityOccupant)
    {
        if (task == null)
        {
            return false;
        }
        worker.NextTask = task;
        worker.NextTaskPriority = taskPrio;
        worker.NextTaskBasePrio = basePrio;
        worker.NextTaskPriorityOccupant = priorityOccupant;
        worker.NextTaskDistance = distance;
        worker.NextTaskType = jobType;
        Vector2 taskEndPosition;
        worker.CalculateRemainingTaskDurationAndPosition(world, out taskEndPosition);
        SubTask.PreprocessTask(world, task, worker, taskEndPosition);
        return true;
    }

    public static bool ScheduleTask(this Worker worker, World world, SubTask[] task)
    {
        return worker.ScheduleTask(world, task, JobType.None, 0f, 0f, FieldOccupantID.None, 0f);
    }

    /// <summary>
    /// The outcome depends on the current task. A free or idle worker starts the task at once. A
    /// preemptable current task is dropped together with the queue. Otherwise the task is queued,
    /// unless the queue holds an employment change, or the queued task has at least equal priority
    /// and is no farther away. Nothing is queued behind a running employment change.
    /// </summary>
    public static bool ScheduleTask(this Worker worker, World world, SubTask[] task, JobType jobType, float taskPriority, float basePriority, FieldOccupantID priorityOccupantId, float distance)
    {
        if (task == null)
        {
            return false;
        }
        if ((worker.Task == null) || worker.IdleTask)
        {
            return worker.AssignTask(world, task, false, jobType, taskPriority, basePriority, priorityOccupantId);
        }
        if ((worker.Task != null) && worker.CanTaskBeCancelledForHigherPrio(taskPriority, priorityOccupantId))
        {
            worker.ClearCurrentTask(world);
            worker.ClearNextTask(world);
            return worker.AssignTask(world, task, false, jobType, taskPriority, basePriority, priorityOccupantId);
        }
        if (worker.NextTask != null)
        {
            if (worker.HasFutureTask(SubTaskType.StartEmployment) || worker.HasFutureTask(SubTaskType.EndEmployment))
            {
                return false;
            }
            if ((worker.NextTaskPriority >= taskPriority) && (worker.NextTaskDistance <= distance))
            {
                return false;
            }
            worker.ClearNextTask(world);
        }
        if (worker.HasTask(SubTaskType.StartEmployment) || worker.HasTask(SubTaskType.EndEmployment))
        {
            return false;
        }
        return worker.AssignNextTask(world, task, false, jobType, distance, taskPriority, basePriority, priorityOccupantId);
    }

    /// <summary>
    /// Interruptible work is cleared completely (queue and pending meal included) so the meal can
    /// start now. A free worker without a follow-up task starts eating immediately. Otherwise the
    /// meal replaces any pending one and is preprocessed from the end of the current task.
    /// </summary>
    public static void ScheduleFoodTask(this Worker worker, World world, SubTask[] task)
    {
        if (task == null)
        {
            return;
        }
        if (worker.Task != null && worker.CanWorkBeInterruptedToEat())
        {
            worker.ClearAllTasks(world, false);
        }
        if ((worker.Task == null || worker.IdleTask) && !worker.HasFollowupTask)
        {
            worker.AssignTask(world, task, false);
            return;
        }
        if (worker.FoodTask != null)
        {
            worker.ClearFoodTask(world);
        }
        worker.FoodTask = task;
        Vector2 taskEndPosition;
        worker.CalculateRemainingTaskDurationAndPosition(world, out taskEndPosition);
        SubTask.PreprocessTask(world, task, worker, taskEndPosition);
    }

    /// <summary>
    /// Promotion order after a task ends: first dispose of any carried load, then run a pending
    /// meal, then start the queued task. A promoted meal discards the queued task unless that task
    /// changes employment, which must not be lost.
    /// </summary>
    public static void ClearCurrentTaskAndAssignNext(this Worker worker, World world)
    {
        worker.ClearCurrentTask(world);
        if (worker.CarryAmount > 0 && WorkerSystem.TryAssignResourceDisposeTask(world, worker))
        {
            return;
        }
        if (worker.FoodTask != null && !worker.ShouldSkipFoodTask(world))
        {
            worker.Task = worker.FoodTask;
            worker.FoodTask = null;
            if (worker.NextTask != null && !worker.HasFutureTask(SubTaskType.StartEmployment) && !worker.HasFutureTask(SubTaskType.EndEmployment))
            {
                for (int i = 0; i < worker.NextTask.Length; i++)
                {
                    worker.NextTask[i].Cleanup(world, worker);
                }
                worker.NextTask = null;
                worker.NextTaskType = JobType.None;
            }
        }
        else
        {
            worker.Task = worker.NextTask;
            worker.CurrentTaskType = worker.NextTaskType;
            worker.NextTask = null;
            worker.NextTaskType = JobType.None;
        }
        worker.SubTaskIndex = 0;
        worker.SubTaskStartTime = world.Time.Time;
        worker.IdleTask = false;
    }

    /// <summary>
    /// With force false, a carried load is sent for delivery through a new dispose task. With force
    /// true it is dropped on the spot, or lost if no free field exists. ClearCurrentTask already
    /// drops the load when a task existed, so a load normally reaches these checks only when there
    /// was no current task.
    /// </summary>
    public static void ClearAllTasks(this Worker worker, World world, bool force = false)
    {
        worker.ClearCurrentTask(world);
        worker.ClearNextTask(world);
        worker.ClearFoodTask(world);
        worker.IsEating = false;
        if (worker.CarryAmount > 0 && !force)
        {
            WorkerSystem.TryAssignResourceDisposeTask(world, worker);
            return;
        }
        if (worker.CarryAmount > 0 && !WorkerSystem.TryDropCarryResources(world, worker))
        {
            worker.CarryAmount = 0;
        }
    }

    /// <summary>
    /// Only subtasks from the current index on are cleaned up, since the finished ones have already
    /// used their reservations. Priority fields are reset so the next assignment starts fresh.
    /// </summary>
    public static void ClearCurrentTask(this Worker worker, World world)
    {
        if (worker.Task == null)
        {
            return;
        }
        for (int i = worker.SubTaskIndex; i < worker.Task.Length; i++)
        {
            worker.Task[i].Cleanup(world, worker);
        }
        worker.Task = null;
        worker.CurrentTaskType = JobType.None;
        worker.CurrentTaskPriority = 0f;
        worker.CurrentTaskBasePrio = 0f;
        worker.CurrentTaskPriorityOccupant = FieldOccupantID.None;
        if (worker.CarryAmount > 0 && !WorkerSystem.TryDropCarryResources(world, worker))
        {
            worker.CarryAmount = 0;
        }
    }

    public static void ClearNextTask(this Worker worker, World world)
    {
        if (worker.NextTask == null)
        {
            return;
        }
        for (int i = 0; i < worker.NextTask.Length; i++)
        {
            worker.NextTask[i].Cleanup(world, worker);
        }
        worker.NextTask = null;
        worker.NextTaskType = JobType.None;
        worker.NextTaskDistance = 0f;
        worker.NextTaskPriority = 0f;
        worker.NextTaskBasePrio = 0f;
        worker.NextTaskPriorityOccupant = FieldOccupantID.None;
    }

    public static void ClearFoodTask(this Worker worker, World world)
    {
        if (worker.FoodTask == null)
        {
            return;
        }
        for (int i = 0; i < worker.FoodTask.Length; i++)
        {
            worker.FoodTask[i].Cleanup(world, worker);
        }
        worker.FoodTask = null;
    }

    /// <summary>
    /// Drops the current or queued task if it serves the given patient, then makes sure any load
    /// the worker still carries gets disposed of.
    /// </summary>
    public static void TryClearServiceTask(this Worker worker, World world, WorkerID target)
    {
        if (worker.Task != null && worker.Task.Any((SubTask t) => t.ServiceTarget == target))
        {
            worker.ClearCurrentTask(world);
        }
        if (worker.NextTask != null && worker.NextTask.Any((SubTask t) => t.ServiceTarget == target))
        {
            worker.ClearNextTask(world);
        }
        if (worker.CarryAmount > 0)
        {
            WorkerSystem.TryAssignResourceDisposeTask(world, worker);
        }
    }

    /// <summary>
    /// Walks the remaining subtasks, summing their durations while each one moves the position
    /// forward. The position ends where the task will finish. With no task, it returns 0 and the
    /// worker's current position.
    /// </summary>
    public static float CalculateRemainingTaskDurationAndPosition(this Worker worker, World world, out Vector2 position)
    {
        position = worker.Position;
        if (worker.Task == null)
        {
            return 0f;
        }
        float duration = 0f;
        for (int i = worker.SubTaskIndex; i < worker.Task.Length; i++)
        {
            duration += worker.Task[i].CalculateDurationAndPosition(world, worker, ref position);
        }
        return duration;
    }

    /// <summary>
    /// Same as CalculateRemainingTaskDurationAndPosition but over the whole pending meal, starting
    /// from the worker's current position.
    /// </summary>
    public static float CalculateFoodTaskDurationAndPosition(this Worker worker, World world, out Vector2 position)
    {
        position = worker.Position;
        if (worker.FoodTask == null)
        {
            return 0f;
        }
        float duration = 0f;
        for (int i = 0; i < worker.FoodTask.Length; i++)
        {
            duration += worker.FoodTask[i].CalculateDurationAndPosition(world, worker, ref position);
        }
        return duration;
    }

    /// <summary>
    /// A worker can receive scheduled jobs only when alive, not waiting for a doctor, free, and
    /// allowed to do contract work or free carrying.
    /// </summary>
    public static bool IsFreeForSchedule(this Worker worker, World world)
    {
        return !worker.IsDead && !worker.WaitingForDoctor && worker.IsFreeWorker(world) && (worker.Setting.CanPerformContractWork || worker.Setting.CanPerformFreeCarry);
    }

    /// <summary>
    /// Uses the same one-second threshold after which UpdateLogic starts wandering, and also counts
    /// workers running an idle task as idle.
    /// </summary>
    public static bool IsIdle(this Worker worker)
    {
        return !worker.IsDead && ((worker.IsIdling && worker.IdleTime > 1f) || worker.IdleTask);
    }

    /// <summary>
    /// A worker is free when employed at a building with the WorkerManagement function, or
    /// unemployed with no employment change running or queued.
    /// </summary>
    public static bool IsFreeWorker(this Worker worker, World world)
    {
        if (worker.IsDead)
        {
            return false;
        }
        FieldOccupant fieldOccupant;
        return WorldUtil.GetFieldOccupant(world, worker.Employer, out fieldOccupant) ? fieldOccupant.HasFunction(BuildingFunction.WorkerManagement) : worker.IsUnemployed(world);
    }

    /// <summary>
    /// Workers at a worker post take that post's job type and report fromWorkerPost. Unemployed
    /// workers get General. The result is false for dead workers and for workers employed
    /// elsewhere.
    /// </summary>
    public unsafe static bool GetFreeWorkerJobType(this Worker worker, World world, out WorkerJobType jobType, out bool fromWorkerPost)
    {
        jobType = WorkerJobType.General;
        fromWorkerPost = false;
        if (worker.IsDead)
        {
            return false;
        }
        FieldOccupant fieldOccupant;
        if (WorldUtil.GetFieldOccupant(world, worker.Employer, out fieldOccupant) && fieldOccupant.HasFunction(BuildingFunction.WorkerManagement))
        {
            jobType = (*fieldOccupant.Cold).WorkerJobType;
            fromWorkerPost = true;
            return true;
        }
        return worker.IsUnemployed(world);
    }

    /// <summary>
    /// A worker that is about to start or leave a job doesn't count as unemployed, even while its
    /// Employer doesn't resolve.
    /// </summary>
    public static bool IsUnemployed(this Worker worker, World world)
    {
        if (worker.IsDead)
        {
            return false;
        }
        FieldOccupant fieldOccupant;
        return !WorldUtil.GetFieldOccupant(world, worker.Employer, out fieldOccupant) && !worker.HasTask(SubTaskType.StartEmployment) && !worker.HasFutureTask(SubTaskType.StartEmployment) && !worker.HasTask(SubTaskType.EndEmployment) && !worker.HasFutureTask(SubTaskType.EndEmployment);
    }
}
