/*
 * Describes one step of a worker's task as a flat value type, with static factories that fill only
 * the fields each step kind needs. Before a task runs, PreprocessTask walks its array of steps in
 * order: it tracks where the worker would stand after each move, reserves resources, work
 * positions and plant collection jobs, and can shift an earlier move's destination so the worker
 * stands at a fitting spot. CalculateDurationAndPosition then gives each step's duration and
 * advances the projected position, and Cleanup releases what a step claimed, chosen by its Type.
 * Save and Load write and read every field except PathInfo in one fixed order, and GetDescription
 * turns a step into localized text for display.
 */
using System;
using System.IO;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using Utilities;
using Random = UnityEngine.Random;
using Assets.Scripts.Gameplay.Systems.Battle;
using Assets.Scripts.Settings;

/// <summary>
/// All step kinds share these fields; each factory sets only the ones its Type reads and leaves the
/// rest at their default values, and code below treats a default TargetGridPosition or
/// TargetPosition as unset.
/// </summary>
public struct SubTask {
    public SubTaskType Type;
    /// <summary>
    /// When not None, this ID is the first key used to find the target occupant, ahead of
    /// TargetGridPosition and TargetPosition.
    /// </summary>
    public FieldOccupantID Target;
    /// <summary>
    /// World-space point; for Move it is the destination, and both PreprocessTask and
    /// CalculateDurationAndPosition may rewrite it.
    /// </summary>
    public Vector2 TargetPosition;
    /// <summary>
    /// Saved as a count followed by each point; a null list is saved as a count of zero.
    /// </summary>
    public List<Vector2> Path;
    /// <summary>
    /// Not written by Save or read by Load.
    /// </summary>
    public PathInfo PathInfo;
    public ResourceID ResourceID;
    public int Amount;
    /// <summary>
    /// Copied from the resource slot when a grab or place step is built, and handed back to the
    /// slot when Cleanup removes that reservation.
    /// </summary>
    public byte Version;
    public WorkType WorkType;
    public bool HasAnimation;
    public bool AnimationHidden;
    public AnimationType AnimationType;
    public short OccupantSettingsID;
    /// <summary>
    /// Second lookup key for the target, used only when Target is None; GrabResource, PlaceResource
    /// and spawn steps also use it to find their resource slot or spawn cell.
    /// </summary>
    public GridPosition TargetGridPosition;
    /// <summary>
    /// Set only by StartPlantCollection in this code, and persisted by Save and Load.
    /// </summary>
    public float ProductivityModifier;
    /// <summary>
    /// Returned as the step's duration by CalculateDurationAndPosition for grab, wait, employment,
    /// eat, heal, gather and recharge steps.
    /// </summary>
    public float WaitTime;
    /// <summary>
    /// The worker being served by a Heal step; Cleanup clears that worker's ServiceWorker when this
    /// is not default.
    /// </summary>
    public WorkerID ServiceTarget;

    /// <summary>
    /// Tries the three keys in priority order: occupant ID, then grid position, then the world
    /// position converted to a grid cell. With all three unset, it returns false and target stays
    /// default. A default value counts as unset, so a target at the default grid cell cannot be
    /// found by position alone.
    /// </summary>
    public bool GetTargetOccupant(World world, out FieldOccupant target) {
        target = default;
        bool found = false;
        if (Target != FieldOccupantID.None) {
            found = WorldUtil.GetFieldOccupant(world, Target, out target);
        } else if (TargetGridPosition != default) {
            found = WorldUtil.GetFieldOccupant(world, TargetGridPosition, out target);
        } else if (TargetPosition != default) {
            var position = new GridPosition(TargetPosition);
            found = WorldUtil.GetFieldOccupant(world, position, out target);
        }

        return found;
    }

    /// <summary>
    /// Has no Target, so PreprocessTask clamps the point into world bounds instead of computing a
    /// door position.
    /// </summary>
    public static SubTask Move(Vector2 targetPosition) {
        return new SubTask {
            Type = SubTaskType.Move,
            TargetPosition = targetPosition,
            AnimationType = AnimationType.Walk
        };
    }

    /// <summary>
    /// The door position computed here is provisional; since Target is set, PreprocessTask
    /// recomputes the door relative to where the worker will be at that point in the task.
    /// </summary>
    public static SubTask Move(FieldOccupant occupant) {
        return new SubTask {
            Type = SubTaskType.Move,
            TargetPosition = occupant.CalculateDoorPosition(),
            Target = occupant.ID,
            AnimationType = AnimationType.Walk
        };
    }

    public static SubTask MoveHiddenIfNecessary(Worker worker, FieldOccupant occupant) {
        var doorPosition = occupant.CalculateDoorPosition();
        // Stays hidden only if the worker is already hidden and strictly within 1 unit of the
        // door; for example, a distance of 0.6 keeps the worker hidden, while 1.0 does not.
        bool hidden = worker.Hidden && Vector2.Distance(worker.Position, doorPosition) < 1;
        return new SubTask {
            Type = SubTaskType.Move,
            TargetPosition = doorPosition,
            Target = occupant.ID,
            AnimationType = AnimationType.Walk,
            AnimationHidden = hidden
        };
    }

    public static SubTask Delete(FieldOccupantID occupant) {
        return new SubTask {
            Type = SubTaskType.DeleteOccupant,
            Target = occupant
        };
    }

    /// <summary>
    /// Cleanup for this kind removes the worker from the building and clears the worker's Employer.
    /// </summary>
    public static SubTask EndEmployment(FieldOccupant building, float waitTime, bool hidden) {
        return new SubTask {
            Type = SubTaskType.EndEmployment,
            Target = building.ID,
            WaitTime = waitTime,
            AnimationHidden = hidden
        };
    }

    public static SubTask StartEmployment(FieldOccupant building, float waitTime, bool hidden) {
        return new SubTask {
            Type = SubTaskType.StartEmployment,
            WaitTime = waitTime,
            Target = building.ID,
            AnimationHidden = hidden
        };
    }

    /// <summary>
    /// Targets the plant by grid position rather than ID; PreprocessTask sets CollectionJobTaken on
    /// it, and Cleanup clears that flag and stops collecting.
    /// </summary>
    public static SubTask StartPlantCollection(FieldOccupant plant, float productivityGain = 0f) {
        return new SubTask {
            Type = SubTaskType.CollectPlant,
            TargetGridPosition = plant.Position,
            ProductivityModifier = productivityGain,
            AnimationHidden = false
        };
    }

    /// <summary>
    /// The slot pointer is read only here, for its ResourceID and Version; later code finds the
    /// slot again through world.ResourceSlot with ResourceID and position.
    /// </summary>
    public static unsafe SubTask GrabResource(World world, ResourceSlot* slot, GridPosition position, int amount,
        bool grabConstructionResource = false) {
        // The worker is drawn hidden only when a complete building that can be entered stands on
        // the grab cell, since the worker is then inside it.
        bool hidden = false;
        if (WorldUtil.GetFieldOccupant(world, position, out var occupant)
            && occupant.Type == OccupantType.Building
            && occupant.State == FieldOccupantState.Complete
            && occupant.Settings.Building.CanBeEntered) {
            hidden = true;
        }

        return new SubTask {
            Type = SubTaskType.GrabResource,
            WaitTime = Random.Range(.5f, 1.5f),
            ResourceID = slot->ResourceID,
            TargetGridPosition = position,
            Amount = amount,
            Version = slot->Version,
            WorkType = grabConstructionResource ? WorkType.Construction : WorkType.None,
            AnimationHidden = hidden
        };
    }

    /// <summary>
    /// Same hiding rule as GrabResource; PreprocessTask reserves storage rather than resources for
    /// this kind.
    /// </summary>
    public static unsafe SubTask PlaceResource(World world, ResourceSlot* slot, GridPosition position, int amount) {
        bool hidden = false;

        if (WorldUtil.GetFieldOccupant(world, position, out var occupant)
            && occupant.Type == OccupantType.Building
            && occupant.State == FieldOccupantState.Complete
            && occupant.Settings.Building.CanBeEntered) {
            hidden = true;
        }

        return new SubTask {
            Type = SubTaskType.PlaceResource,
            WaitTime = Random.Range(.5f, 1.5f),
            ResourceID = slot->ResourceID,
            TargetGridPosition = position,
            Amount = amount,
            Version = slot->Version,
            AnimationHidden = hidden
        };
    }

    /// <summary>
    /// PreprocessTask always treats a discard as valid, and CalculateDurationAndPosition gives it
    /// zero duration.
    /// </summary>
    public static SubTask DiscardResource(ResourceID resourceID, int amount, bool hidden = false) {
        return new SubTask {
            Type = SubTaskType.DiscardResource,
            ResourceID = resourceID,
            Amount = amount,
            AnimationHidden = hidden
        };
    }

    /// <summary>
    /// Asks WorkerSystem for the animation and hidden flag that match the work type; Idle and false
    /// are the starting values passed by ref, and the returned bool becomes HasAnimation.
    /// </summary>
    public static SubTask Work(FieldOccupantID target, WorkType type) {
        AnimationType animation = AnimationType.Idle;
        bool hidden = false;
        bool hasAnim = WorkerSystem.WorkTypeToAnimationType(type, ref animation, ref hidden);

        return Work(target, type, animation, hasAnim, hidden);
    }

    public static SubTask Work(FieldOccupantID target, WorkType type, AnimationType animation, bool hasAnim = true,
        bool hidden = false) {
        return new SubTask {
            Type = SubTaskType.Work,
            Target = target,
            WorkType = type,
            AnimationType = animation,
            HasAnimation = hasAnim,
            AnimationHidden = hidden
        };
    }

    /// <summary>
    /// Finds its target by grid cell, because Target stays None.
    /// </summary>
    public static SubTask Work(GridPosition targetPosition, WorkType type, AnimationType animation, bool hasAnim = true,
        bool hidden = false) {
        return new SubTask {
            Type = SubTaskType.Work,
            TargetGridPosition = targetPosition,
            WorkType = type,
            AnimationType = animation,
            HasAnimation = hasAnim,
            AnimationHidden = hidden
        };
    }

    /// <summary>
    /// Always valid in PreprocessTask, with zero duration.
    /// </summary>
    public static SubTask WaitForFollowupTask() {
        return new SubTask {
            Type = SubTaskType.WaitForFollowupTask
        };
    }

    /// <summary>
    /// The byte ID is widened into the short field; Load remaps this ID through the occupant
    /// settings lookup.
    /// </summary>
    public static SubTask SpawnOccupant(byte occupantSettingsID, GridPosition position) {
        return new SubTask {
            Type = SubTaskType.SpawnOccupant,
            OccupantSettingsID = occupantSettingsID,
            TargetGridPosition = position,
        };
    }

    /// <summary>
    /// The ID meant for the new stack is kept in Target so that Cleanup can clear grid cells that
    /// still carry it.
    /// </summary>
    public static SubTask SpawnResourceStack(GridPosition position, ResourceID resource, int amount,
        FieldOccupantID newID) {
        return new SubTask {
            Type = SubTaskType.SpawnResourceStack,
            ResourceID = resource,
            TargetGridPosition = position,
            Amount = amount,
            Target = newID
        };
    }

    /// <summary>
    /// Duration is exactly the given time.
    /// </summary>
    public static SubTask Wait(float time) {
        return new SubTask {
            Type = SubTaskType.Wait,
            WaitTime = time
        };
    }

    public static SubTask Eat(ResourceID resourceId, float time) {
        return new SubTask {
            Type = SubTaskType.Eat,
            ResourceID = resourceId,
            WaitTime = time,
            AnimationType = AnimationType.Eat
        };
    }

    /// <summary>
    /// PreprocessTask can reject this step when the healer's employer has limited charges and none
    /// remain.
    /// </summary>
    public static SubTask Heal(float time, WorkerID target) {
        return new SubTask {
            Type = SubTaskType.Heal,
            WaitTime = time,
            ServiceTarget = target
        };
    }

    /// <summary>
    /// Always hidden, since the worker is inside the building while recharging; the duration is a
    /// random 0.5 to 1.5 seconds.
    /// </summary>
    public static SubTask Recharge(FieldOccupant building, int amount, ResourceID resource) {
        return new SubTask {
            Type = SubTaskType.Recharge,
            WaitTime = Random.Range(.5f, 1.5f),
            Amount = amount,
            ResourceID = resource,
            Target = building.ID,
            AnimationHidden = true
        };
    }

    /// <summary>
    /// Takes its animation from the Collect work type; the byte amount is widened into the int
    /// Amount field.
    /// </summary>
    public static SubTask GatherResource(ResourceID resourceID, float time, byte amount) {
        AnimationType animation = AnimationType.Idle;
        bool hidden = false;
        bool hasAnim = WorkerSystem.WorkTypeToAnimationType(WorkType.Collect, ref animation, ref hidden);

        return new SubTask {
            Type = SubTaskType.GatherResource,
            ResourceID = resourceID,
            WaitTime = time,
            Amount = amount,
            AnimationType = animation,
            HasAnimation = hasAnim,
            AnimationHidden = hidden
        };
    }

    /// <summary>
    /// Writes fields in one fixed order with no tags or lengths, except for the path; Load must
    /// read them back in exactly this order, so adding or reordering a field has to change both
    /// methods together.
    /// </summary>
    public void Save(BinaryWriter writer) {
        writer.Write((byte)Type);
        writer.Write(Target.ID);
        writer.Write(TargetPosition);

        // A null Path becomes a zero count, so Load can tell there are no points to read.
        int pathLength = Path?.Count ?? 0;
        writer.Write(pathLength);
        for (int i = 0; i < pathLength; i++) {
            // Path is non-null here, because the loop runs only when the count taken from it is
            // above zero.
            writer.Write(Path![i]);
        }


        writer.Write(ResourceID.ID);
        writer.Write(Amount);
        writer.Write(Version);
        writer.Write((byte)WorkType);
        writer.Write(OccupantSettingsID);
        // TargetGridPosition writes its own format, which its Load must match.
        TargetGridPosition.Save(writer);
        writer.Write(HasAnimation);
        writer.Write(AnimationHidden);
        writer.Write((byte)AnimationType);
        writer.Write(WaitTime);
        writer.Write(ServiceTarget.ID);
        writer.Write(ProductivityModifier);
    }

    /// <summary>
    /// Reads fields in the same order Save wrote them; resource and occupant settings indices are
    /// mapped through indexLookup, because stored indices may not match the current settings
    /// tables.
    /// </summary>
    public void Load(BinaryReader reader, uint version, SettingsIndexLookup indexLookup) {
        Type = (SubTaskType)reader.ReadByte();
        // Read as an unsigned 16-bit value, so the width Save writes for Target.ID must match.
        Target.ID = reader.ReadUInt16();
        TargetPosition = reader.ReadVector2();

        int pathLength = reader.ReadInt32();
        // A zero count leaves Path unassigned here, so it keeps whatever value the struct already
        // held.
        if (pathLength > 0) {
            Path = new List<Vector2>(pathLength);
            for (int i = 0; i < pathLength; i++) {
                Path.Add(reader.ReadVector2());
            }
        }

        // The stored 16-bit resource index is turned into its current index before it is used.
        ResourceID.ID = indexLookup.Resources.GetNewIndex(reader.ReadInt16());
        Amount = reader.ReadInt32();
        Version = reader.ReadByte();
        WorkType = (WorkType)reader.ReadByte();
        OccupantSettingsID = indexLookup.OccupantSettings.GetNewIndex(reader.ReadInt16());
        TargetGridPosition.Load(reader);
        HasAnimation = reader.ReadBoolean();
        AnimationHidden = reader.ReadBoolean();
        AnimationType = (AnimationType)reader.ReadByte();
        WaitTime = reader.ReadSingle();
        ServiceTarget.ID = reader.ReadUInt16();
        ProductivityModifier = reader.ReadSingle();
    }

    /// <summary>
    /// Finds the target with the same three-key order as GetTargetOccupant, then picks a
    /// localization key under keyPrefix. Most kinds use a "...Target" key variant when a target was
    /// found, filling its Target parameter with the occupant's settings name.
    /// </summary>
    public string GetDescription(World world) {
        bool found = false;
        FieldOccupant target = default;
        if (Target != FieldOccupantID.None) {
            found = WorldUtil.GetFieldOccupant(world, Target, out target);
        } else if (TargetGridPosition != default) {
            found = WorldUtil.GetFieldOccupant(world, TargetGridPosition, out target);
        } else if (TargetPosition != default) {
            var position = new GridPosition(TargetPosition);
            found = WorldUtil.GetFieldOccupant(world, position, out target);
        }

        string keyPrefix = "MainScene/DetailDisplay/TaskDescriptions/";
        string translation = "";
        switch (Type) {
            case SubTaskType.Move:
                if (found) {
                    translation = LocalizationManager.GetTranslation(keyPrefix + "MoveTarget");
                    LocalizationManager.ApplyLocalizationParams(ref translation, "Target",
                        target.Settings.Name.ToStringNoRTL());
                } else {
                    translation = LocalizationManager.GetTranslation(keyPrefix + "Move");
                }

                break;

            case SubTaskType.GrabResource:
                if (found) {
                    translation = LocalizationManager.GetTranslation(keyPrefix + "GrabTarget");
                    LocalizationManager.ApplyLocalizationParams(ref translation, "Target",
                        target.Settings.Name.ToStringNoRTL());
                } else {
                    translation = LocalizationManager.GetTranslation(keyPrefix + "Grab");
                }

                // Amount and ResourceName are filled after either key is chosen, so both key
                // variants are given these parameters.
                LocalizationManager.ApplyLocalizationParams(ref translation, "Amount", Amount.ToString());
                // Casts ResourceID to int to index the game's resource settings table.
                LocalizationManager.ApplyLocalizationParams(ref translation, "ResourceName",
                    Game.Settings.Resources[(int)ResourceID].Name.ToStringNoRTL());
                break;

            case SubTaskType.PlaceResource:
                if (found) {
                    translation = LocalizationManager.GetTranslation(keyPrefix + "PlaceTarget");
                    LocalizationManager.ApplyLocalizationParams(ref translation, "Target",
                        target.Settings.Name.ToStringNoRTL());
                } else {
                    translation = LocalizationManager.GetTranslation(keyPrefix + "Place");
                }

                LocalizationManager.ApplyLocalizationParams(ref translation, "Amount", Amount.ToString());
                LocalizationManager.ApplyLocalizationParams(ref translation, "ResourceName",
                    Game.Settings.Resources[(int)ResourceID].Name.ToString());
                break;

            case SubTaskType.DiscardResource:
                translation = LocalizationManager.GetTranslation(keyPrefix + "Discard");
                LocalizationManager.ApplyLocalizationParams(ref translation, "Amount", Amount.ToString());
                LocalizationManager.ApplyLocalizationParams(ref translation, "ResourceName",
                    Game.Settings.Resources[(int)ResourceID].Name.ToStringNoRTL());
                break;

            case SubTaskType.Work:
                if (found) {
                    translation = LocalizationManager.GetTranslation(keyPrefix + "WorkTarget");
                    LocalizationManager.ApplyLocalizationParams(ref translation, "WorkType", WorkType.ToLocalizedString());
                    LocalizationManager.ApplyLocalizationParams(ref translation, "Target",
                        target.Settings.Name.ToStringNoRTL());
                } else {
                    // With no target found, the text is the work type's enum name, not a localized
                    // string.
                    translation = WorkType.ToString();
                }

                break;

            case SubTaskType.SpawnOccupant:
                translation = LocalizationManager.GetTranslation(keyPrefix + "SpawnOccupant");
                LocalizationManager.ApplyLocalizationParams(ref translation, "OccupantName",
                    Game.Settings.OccupantSettings[OccupantSettingsID].Name.ToStringNoRTL());
                break;

            case SubTaskType.SpawnResourceStack:
                translation = LocalizationManager.GetTranslation(keyPrefix + "SpawnResourceStack");
                LocalizationManager.ApplyLocalizationParams(ref translation, "Amount", Amount.ToString());
                LocalizationManager.ApplyLocalizationParams(ref translation, "ResourceName",
                    Game.Settings.Resources[(int)ResourceID].Name.ToStringNoRTL());
                break;

            case SubTaskType.Wait:
            // Both wait kinds share a single text.
            case SubTaskType.WaitForFollowupTask:
                translation = LocalizationManager.GetTranslation(keyPrefix + "Wait");
                break;

            case SubTaskType.Eat:
                translation = LocalizationManager.GetTranslation(keyPrefix + "Eat");
                break;

            case SubTaskType.Heal:
                // Only the last out value, the served worker, is used; when it is default or null,
                // the WorkerName parameter is filled with an empty string.
                WorkerSystem.GetWorkerInfo(world, this, out _, out _, out _, out _, out var targetWorker);
                translation = LocalizationManager.GetTranslation(keyPrefix + "Heal");
                LocalizationManager.ApplyLocalizationParams(ref translation, "WorkerName",
                    targetWorker.IsDefaultOrNull() ? "" : targetWorker.Name);
                break;

            case SubTaskType.GatherResource:
                translation = LocalizationManager.GetTranslation(keyPrefix + "Gather");
                LocalizationManager.ApplyLocalizationParams(ref translation, "Amount", Amount.ToString());
                LocalizationManager.ApplyLocalizationParams(ref translation, "ResourceName",
                    Game.Settings.Resources[(int)ResourceID].Name.ToStringNoRTL());
                break;

            case SubTaskType.DeleteOccupant:
                translation = LocalizationManager.GetTranslation(keyPrefix + "Delete");
                LocalizationManager.ApplyLocalizationParams(ref translation, "OccupantName",
                    target.Settings.Name.ToStringNoRTL());
                break;

            case SubTaskType.StartEmployment:
                if (found) {
                    translation = LocalizationManager.GetTranslation(keyPrefix + "StartEmploymentTarget");
                    LocalizationManager.ApplyLocalizationParams(ref translation, "Target",
                        target.Settings.Name.ToStringNoRTL());
                } else {
                    translation = LocalizationManager.GetTranslation(keyPrefix + "StartEmployment");
                }
                break;

            case SubTaskType.EndEmployment:
                if (found) {
                    translation = LocalizationManager.GetTranslation(keyPrefix + "EndEmploymentTarget");
                    LocalizationManager.ApplyLocalizationParams(ref translation, "Target",
                        target.Settings.Name.ToStringNoRTL());
                } else {
                    translation = LocalizationManager.GetTranslation(keyPrefix + "EndEmployment");
                }
                break;

            // When the plant is not found, translation stays empty, so an empty string is
            // returned.
            case SubTaskType.CollectPlant:
                if (found) {
                    translation = LocalizationManager.GetTranslation(keyPrefix + "Collect");
                    LocalizationManager.ApplyLocalizationParams(ref translation, "Target",
                        target.Settings.Name.ToStringNoRTL());
                }
                break;

            case SubTaskType.Recharge:
                translation = LocalizationManager.GetTranslation(keyPrefix + "Recharge");
                LocalizationManager.ApplyLocalizationParams(ref translation, "Target",
                    target.Settings.Name.ToStringNoRTL());
                break;

            // Reached for None and for any kind with no case here.
            default:
                throw new ArgumentOutOfRangeException();
        }

        return translation;
    }

    /// <summary>
    /// Simulates the task step by step from the given position: position is where the worker would
    /// stand after the steps so far, prePosition is where it stood before the latest Move, and
    /// lastMoveTask is that Move's index, so later Work or GrabResource steps can rewrite its
    /// destination. The loop stops at the first invalid step, and reservations made by earlier
    /// steps are not undone here.
    /// </summary>
    public static unsafe void PreprocessTask(World world, SubTask[] task, Worker worker, Vector2 position) {
        Vector2 prePosition = position;
        int lastMoveTask = -1;
        for (int i = 0; i < task.Length; i++) {
            // subTask is a copy of the array element, so every change that must last is written
            // through task[i].
            var subTask = task[i];
            bool valid = false;
            switch (subTask.Type) {
                case SubTaskType.Move:
                    valid = true;
                    lastMoveTask = i;
                    prePosition = position;
                    if (subTask.Target != FieldOccupantID.None) {
                        WorldUtil.GetFieldOccupant(world, subTask.Target, out var occupant);
                        // The door is computed relative to the current projected position and
                        // stored back, so the Move's destination follows the worker's actual
                        // approach.
                        position = occupant.CalculateDoorPosition(position);
                        task[i].TargetPosition = position;
                    } else {
                        // Untargeted moves only update the projected position here; the stored
                        // TargetPosition is clamped later by CalculateDurationAndPosition.
                        position = world.ClampIntoBounds(subTask.TargetPosition);
                    }

                    break;

                case SubTaskType.CollectPlant:
                    if (subTask.GetTargetOccupant(world, out var plantOccupant)) {
                        // Flags the plant so its collection job counts as taken; Cleanup for
                        // CollectPlant sets it back to false.
                        plantOccupant.Cold->CollectionJobTaken = true;
                    }

                    valid = true;
                    break;

                case SubTaskType.DiscardResource:
                case SubTaskType.SpawnOccupant:
                case SubTaskType.Wait:
                case SubTaskType.StartEmployment:
                case SubTaskType.EndEmployment:
                case SubTaskType.Eat:
                case SubTaskType.GatherResource:
                case SubTaskType.SpawnResourceStack:
                case SubTaskType.DeleteOccupant:
                case SubTaskType.WaitForFollowupTask:
                case SubTaskType.Recharge:
                    valid = true;
                    break;

                // Valid when the employer has no limited charges or cannot be found; otherwise the
                // worker needs at least one remaining charge.
                case SubTaskType.Heal:
                    if (WorldUtil.GetFieldOccupant(world, worker.Employer, out var occ)
                        && FieldOccupantUtil.HasLimitedCharges(occ)) {
                        valid = worker.RemainingCharges > 0;
                    } else {
                        valid = true;
                    }

                    break;

                case SubTaskType.Work:
                    if (subTask.GetTargetOccupant(world, out var workOccupant)) {
                        int workIndex = -1;
                        // Reuses the worker's existing slot on the occupant, or else tries to
                        // reserve one; workIndex stays -1 if neither succeeds, which turns off the
                        // per-slot position lookups below.
                        if (workOccupant.Cold->Work.GetWorkerIndex(worker.ID, out int existingWorkIndex)) {
                            workIndex = existingWorkIndex;
                        } else if (workOccupant.Cold->Work.ReservePosition(worker.ID, out int newWorkIndex)) {
                            workIndex = newWorkIndex;
                        }

                        var animationType = subTask.AnimationType;
                        bool hidden = subTask.AnimationHidden;

                        // If subtask is supposed to show their worker, re-calculate the position and animation type since that all depends on the work type
                        if (subTask.HasAnimation && !hidden && lastMoveTask != -1) {
                            var newPosition = task[lastMoveTask].TargetPosition;

                            // Construction is a special case, there are pre-computed positions that we can use here
                            if ((subTask.WorkType == WorkType.Construction ||
                                 subTask.WorkType == WorkType.Deconstruction ||
                                 subTask.WorkType == WorkType.Repairing) &&
                                workOccupant.Type == OccupantType.Building && workIndex >= 0) {
                                var constructionPositions = workOccupant.Settings.Building.ConstructionSettings
                                    .ConstructionPositions;
                                if (constructionPositions.Length > workIndex) {
                                    // TargetPosition contains the location we are supposed to move to
                                    // However, constructions take many workers. To re-use the computed path we need to reset the final position as well
                                    newPosition = workOccupant.CalculateCenterPosition() +
                                                  constructionPositions[workIndex];
                                }
                            } else if (subTask.WorkType == WorkType.Mining && workOccupant.Type == OccupantType.Building &&
                                       workIndex >= 0) {
                                if (WorldUtil.GetFieldOccupant(
                                    world,
                                    new GridPosition(newPosition),
                                    out var plantOcc)) {
                                    var miningPositions = plantOcc.Settings.Plant.Mining.MiningPositions;
                                    if (miningPositions.Length > workIndex) {
                                        newPosition = plantOcc.CalculateCenterPosition() +
                                                      miningPositions[workIndex];
                                    }
                                }
                            } else {
                                // Workers need some distance from the target position to be able to see the animation
                                // We know only now which type of animation the worker will be playing, the distance depends
                                // on the type.
                                // Unfortunately, we can't query the current animation. Maybe it's possible if we don't destroy old ones.

                                var workAnimation =
                                    WorkerSystem.GetAnimation(
                                        WorkerSystem.GetAnimationID(world, worker, animationType), animationType);
                                // The worker came from the left when its x before the last move
                                // was less than the x after it. For example, with prePosition.x 3,
                                // position.x 8 and TargetOffset 1.5, leftSide is true and the new
                                // x becomes 8 minus 1.5, which is 6.5.
                                bool leftSide = prePosition.x < position.x;

                                newPosition = task[lastMoveTask].TargetPosition;
                                newPosition.x += leftSide
                                    ? -workAnimation.TargetOffset
                                    : workAnimation.TargetOffset;

                                // If the new position can't be walked on, fall back to the original.
                                // If worker was hidden and the computed position is outside, this will prevent a NRE
                                if (!PathfindingSystem.IsWalkable(world, new GridPosition(newPosition))) {
                                    newPosition = task[lastMoveTask].TargetPosition;
                                    // Mirrors the offset onto the other side of the target; this
                                    // fallback is not checked here, but the check below still
                                    // guards it.
                                    newPosition.x += !leftSide
                                        ? -workAnimation.TargetOffset
                                        : workAnimation.TargetOffset;
                                }
                            }


                            // A position is committed only if it is walkable; otherwise the Move
                            // keeps its destination. When it is committed, the projected position
                            // moves too, so later steps start from it.
                            if (PathfindingSystem.IsWalkable(world, new GridPosition(newPosition))) {
                                position = newPosition;
                                task[lastMoveTask].TargetPosition = position;
                            }
                        }

                        // A Work step is valid only when its target was found, so a missing target
                        // ends preprocessing at this step.
                        valid = true;
                    }

                    break;

                case SubTaskType.GrabResource:
                    // Special case for grabbing from plantations
                    if (lastMoveTask != -1
                        && WorldUtil.GetFieldOccupant(world, subTask.TargetGridPosition, out var minedPlant)
                        && minedPlant.HasFunction(PlantFunction.MiningSpot)
                        && WorldUtil.GetFieldOccupant(world, worker.Employer, out var factory)) {
                        int workIndex = -1;
                        if (factory.Cold->Work.GetWorkerIndex(worker.ID, out int existingWorkIndex)) {
                            workIndex = existingWorkIndex;
                        } else if (factory.Cold->Work.ReservePosition(worker.ID, out int newWorkIndex)) {
                            workIndex = newWorkIndex;
                        }

                        if (workIndex >= 0) {
                            var miningPositions = minedPlant.Settings.Plant.Mining.MiningPositions;
                            if (miningPositions.Length > workIndex) {
                                var newPosition = minedPlant.CalculateCenterPosition() +
                                                  miningPositions[workIndex];

                                if (PathfindingSystem.IsWalkable(world, new GridPosition(newPosition))) {
                                    position = newPosition;
                                    task[lastMoveTask].TargetPosition = position;
                                }
                            }
                        }
                    }

                    // Whether the step is valid depends only on reserving the resources; a mining
                    // position chosen above stays in place even if this reservation fails.
                    valid = world.ResourceSlot(subTask.ResourceID, subTask.TargetGridPosition)
                        ->TryReserveResources(world, worker.ID, subTask.Amount);
                    break;

                case SubTaskType.PlaceResource:
                    // Reserves room in the target slot for Amount units of the resource.
                    valid = world.ResourceSlot(subTask.ResourceID, subTask.TargetGridPosition)
                        ->TryReserveStorage(world, worker.ID, subTask.Amount);
                    break;

                case SubTaskType.None:
                    // A None step is invalid, so the walk stops here.
                    valid = false;
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }

            if (!valid) {
                // Leaves the for loop, not just the switch, so later steps are not preprocessed.
                break;
            }
        }
    }

    /// <summary>
    /// Releases what this step claimed in PreprocessTask or while it ran, chosen by Type; kinds
    /// that claim nothing fall through to an empty case, and None or unknown kinds throw.
    /// </summary>
    public unsafe void Cleanup(World world, Worker worker) {
        switch (Type) {
            case SubTaskType.Eat:
                worker.HasEaten = false;
                break;

            case SubTaskType.SpawnResourceStack:
                var occupantSetting = ResourceID.Setting.ResourceStackOccupant;
                // Clears cells in a region the size of the stack occupant, starting at
                // TargetGridPosition, but only those still holding the ID saved in Target.
                WorldUtil.ResetOccupantIDInGridRegionIfMatch(world, TargetGridPosition, occupantSetting.Size,
                    Target);
                break;

            case SubTaskType.StartEmployment:
            case SubTaskType.EndEmployment:
                // This should refresh worker state after its no longer employed
                if (WorldUtil.GetFieldOccupant(world, Target, out var building)) {
                    building.RemoveWorker(worker.ID);
                }

                // The Employer is cleared for both starting and ending employment, whether or not
                // the building was found.
                worker.Employer = FieldOccupantID.None;
                break;
            case SubTaskType.CollectPlant:
                if (GetTargetOccupant(world, out var plant)) {
                    plant.Cold->CollectionJobTaken = false;
                    FieldOccupantSystem.StopCollecting(world, plant);
                }

                break;
            case SubTaskType.Work:
                // Acts only when the occupant's current work type still matches this step's;
                // otherwise the reservation on it is left alone.
                if (GetTargetOccupant(world, out var fieldOccupant) && fieldOccupant.Cold->Work.Type == WorkType) {
                    fieldOccupant.Cold->Work.TryRemoveReservation(worker.ID);
                    if (fieldOccupant.Cold->Work.Type == WorkType.Collect) {
                        FieldOccupantSystem.StopCollecting(world, fieldOccupant);
                    }

                    // Ending a Plantation work step sets the target worker count to zero, clears
                    // the occupant's work and moves it to the Destroyed state.
                    if (WorkType == WorkType.Plantation) {
                        fieldOccupant.TargetWorkerCount = 0;
                        fieldOccupant.ClearWork();
                        FieldOccupantSystem.ApplyState(world, fieldOccupant, FieldOccupantState.Destroyed);
                    }
                }

                break;

            case SubTaskType.GrabResource:
                world.ResourceSlot(ResourceID, TargetGridPosition)
                    ->TryRemoveResourceReservation(world, worker.ID, (byte)Amount, Version);
                break;

            case SubTaskType.PlaceResource:
                world.ResourceSlot(ResourceID, TargetGridPosition)
                    ->TryRemoveStorageReservation(world, worker.ID, (byte)Amount, Version);
                break;

            case SubTaskType.Heal:
                // A default ServiceTarget is skipped; otherwise the served worker's ServiceWorker
                // link is cleared when that worker is found.
                if (ServiceTarget != default && WorldUtil.GetWorker(world, ServiceTarget, out var healTarget)) {
                    healTarget.ServiceWorker = default;
                }

                break;

            case SubTaskType.Move:
            case SubTaskType.DiscardResource:
            case SubTaskType.SpawnOccupant:
            case SubTaskType.Wait:
            case SubTaskType.GatherResource:
            case SubTaskType.DeleteOccupant:
            case SubTaskType.WaitForFollowupTask:
            case SubTaskType.Recharge:
                break;

            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Returns the step's duration in seconds and, for Move only, advances position to the
    /// destination. TargetPosition is clamped into world bounds for every kind first, which changes
    /// this struct, so the call must be made on the stored element for that change to last.
    /// </summary>
    public unsafe float CalculateDurationAndPosition(World world, Worker worker, ref Vector2 position) {
        TargetPosition = world.ClampIntoBounds(TargetPosition);
        switch (Type) {
            case SubTaskType.Move:
                // For example, moving from (0,0) to (3,4) gives a distance of 5, and at a speed of
                // 2.5 that takes 2 seconds.
                float dist = (TargetPosition - position).magnitude;
                position = TargetPosition;
                return dist / worker.GetMovementSpeed(world);

            case SubTaskType.Work:
                if (GetTargetOccupant(world, out var occupant)) {
                    // If the occupant's current work matches this step, that work's Required value
                    // is the duration; otherwise a duration is taken from the occupant's settings
                    // for the work type, and 10 is used when none applies.
                    if (occupant.Cold->Work.Type == WorkType) {
                        return occupant.Cold->Work.Required;
                    }

                    if (WorkType == WorkType.Collect && occupant.HasFunction(PlantFunction.Collectable)) {
                        return occupant.Settings.Plant.Collectable.CollectDuration;
                    }

                    if (WorkType == WorkType.Construction && occupant.Type == OccupantType.Building) {
                        return occupant.Settings.Building.ConstructionDuration;
                    }

                    if (WorkType == WorkType.Repairing && occupant.Type == OccupantType.Building) {
                        return occupant.Settings.Building.RepairDuration;
                    }

                    if (WorkType == WorkType.Deconstruction && occupant.Type == OccupantType.Building) {
                        return occupant.Settings.Building.DeconstructionDuration;
                    }

                    return 10;
                }

                // A Work step whose target cannot be found takes no time.
                return 0;

            case SubTaskType.PlaceResource:
            case SubTaskType.DiscardResource:
            case SubTaskType.SpawnOccupant:
            case SubTaskType.SpawnResourceStack:
            case SubTaskType.DeleteOccupant:
            case SubTaskType.CollectPlant:
            case SubTaskType.WaitForFollowupTask:
                // These kinds complete instantly.
                return 0;

            case SubTaskType.GrabResource:
            case SubTaskType.Wait:
            case SubTaskType.StartEmployment:
            case SubTaskType.EndEmployment:
            case SubTaskType.Eat:
            case SubTaskType.Heal:
            case SubTaskType.GatherResource:
            case SubTaskType.Recharge:
                // These kinds last exactly the WaitTime set when they were built.
                return WaitTime;

            default:
                throw new ArgumentOutOfRangeException();
        }
    }
}
