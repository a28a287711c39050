/*
 * Runs the life of every field occupant in a World: buildings, plants, resource stacks and
 * parasites. It deletes and spawns occupants between frames, advances their work timers and drives
 * a state machine for each occupant type. CreateAndDeleteFieldOccupants removes occupants flagged
 * Delete and builds the queued creations. UpdateFieldOccupants walks the occupants, either all of
 * them or a capped round-robin slice, through UpdateOccupant. UpdateOccupant counts down automated
 * work by elapsed time, refreshes effects, then hands off to UpdateBuilding, UpdatePlant,
 * UpdateResourceStack or UpdateParasite. These call ApplyState, which runs the entry actions for
 * the new state before storing it, and UpdateBuildingResourceSlots rebuilds a building's resource
 * slots from its functions through a shared static scratch array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.HelperStructs;
using MSLib.Linq;
using UnityEngine;
using Lean.Pool;
using Random = UnityEngine.Random;
using Assets.Scripts.Gameplay.Plants;
using Assets.Scripts.Gameplay.Scanner;
using Assets.Scripts.Gameplay.Systems.Battle;
using Assets.Scripts.Settings;

public static partial class FieldOccupantSystem
{
    #region Transitions

    /// <summary>
    /// Works in two phases. First, every occupant in Delete state is detached from the input
    /// selection, the grid occupant, construction and plot IDs and its particles, then removed from
    /// the collection. Second, every queued creation is built and the queue is emptied. Because
    /// deletion runs first, cells are cleared of the old IDs before any queued occupant is created
    /// on them.
    /// </summary>
    public static unsafe void CreateAndDeleteFieldOccupants(World world)
    {
        for (int i = 0; i < world.FieldOccupants.Count; i++)
        {
            var occupant = world.FieldOccupants.GetByIndex(i);

            if (occupant.State == FieldOccupantState.Delete)
            {
                // Drops the selection so input does not keep pointing at an ID that is about to be
                // removed.
                if (world.Input.SelectedEntity == occupant.ID)
                {
                    world.Input.SelectedEntity = EntityID.None;
                }

                // Passes the occupant's own ID so that only cells still referencing this occupant
                // are cleared; cells that already hold another ID keep it.
                WorldUtil.ResetOccupantIDInGridRegionIfMatch(
                    world, occupant.Position, occupant.Settings.Size, occupant.ID);
                WorldUtil.ClearConstructionIDInGridRegionIfMatch(
                    world, occupant.Position, occupant.Settings.Size, occupant.ID);

                // Plot IDs are written in a radius around the footprint, not just under it, so
                // only occupants that own a plot need the wider radius sweep.
                if (occupant.Cold->HasPlot)
                {
                    WorldUtil.ResetPlotIDInGridRadiusIfMatch(
                        world, occupant.Position, occupant.Settings.Size, occupant.Settings.Building.Radius,
                        occupant.ID);
                }

                world.RemoveOccupantParticles(occupant.ID);
                world.FieldOccupants.DeleteEntity(occupant.ID);
                // The index steps back so that slot i is examined again after the removal. Without
                // it, whatever occupant now sits at that index would be skipped in this pass.
                i--;
            }
        }

        // Count is re-read on each iteration, so the whole queue as it stands is processed.
        for (int i = 0; i < world.CreateFieldOccupantQueue.Count; ++i)
        {
            FieldOccupantCreation occupantCreation = world.CreateFieldOccupantQueue[i];
            WorldUtil.CreateReservedFieldOccupant(world, occupantCreation);
        }

        // Emptying the queue keeps the same creations from being built again on the next call.
        world.CreateFieldOccupantQueue.Clear();
    }

    #endregion

    #region General

    /// <summary>
    /// Round-robin cursor into world.FieldOccupants for the throttled update path. It persists
    /// between calls so each call continues where the last one stopped. Because it is static, it is
    /// shared by every World passed to UpdateFieldOccupants.
    /// </summary>
    private static int _occupantUpdateIndex = 0;

    /// <summary>
    /// When LimitNumberOfOccupantUpdates is set, at most MaxNumberOfOccupantUpdates occupants are
    /// updated per call, starting at the cursor and wrapping to 0. Example: 10 occupants, max 4,
    /// cursor 8 updates indices 8, 9, 0, 1 and leaves the cursor at 2. The Min with Count keeps any
    /// occupant from being updated twice in one call. Skipped occupants lose no progress, because
    /// UpdateOccupant applies all time elapsed since each occupant's own LastUpdate.
    /// </summary>
    public static void UpdateFieldOccupants(World world)
    {
        if (Game.Settings.LimitNumberOfOccupantUpdates)
        {
            int amountOfOccupantsToUpdate =
                Mathf.Min(Game.Settings.MaxNumberOfOccupantUpdates, world.FieldOccupants.Count);
            for (int i = 0; i < amountOfOccupantsToUpdate; ++i)
            {
                if (_occupantUpdateIndex >= world.FieldOccupants.Count)
                {
                    _occupantUpdateIndex = 0;
                }

                UpdateOccupant(world, _occupantUpdateIndex);
                ++_occupantUpdateIndex;
            }
        }
        else
        {
            for (int i = 0; i < world.FieldOccupants.Count; ++i)
            {
                UpdateOccupant(world, i);
            }
        }
    }

    /// <summary>
    /// Work is counted down by the time since this occupant's own LastUpdate rather than by the
    /// frame delta, so throttled occupants catch up in one step. Next come the effects and the
    /// type-specific update, then custom behaviours, and LastUpdate is stamped last.
    /// </summary>
    private static unsafe void UpdateOccupant(World world, int index)
    {
        var occupant = world.FieldOccupants.GetByIndex(index);

        float timeDifference = (float) (world.Time.Time - occupant.Cold->LastUpdate);
        // A negative gap means the world clock is behind the stored update time. The gap is logged
        // and replaced by one frame's DeltaTime, so work never moves backwards.
        if (timeDifference < 0f)
        {
            Debug.LogError($"World Time:{world.Time.Time} vs last update time:{occupant.Cold->LastUpdate}");
            timeDifference = world.Time.DeltaTime;
        }

        // While paused, work does not progress, but the state updates still run and LastUpdate is
        // still stamped at the end, so the paused interval is never applied later.
        if (!world.Time.IsPaused)
        {
            // Only automated work is counted down here, and only for enabled occupants; employment
            // work is not advanced by this method.
            if (!occupant.Disabled && occupant.Cold->Work.EmploymentType == EmploymentType.Automated)
            {
                float timeToApply = timeDifference;
                if (occupant.Type == OccupantType.Plant)
                {
                    // For temperature-dependent plants, growth and decomposition are scaled by the
                    // condition the plant has at its current temperature.
                    if (occupant.Settings.Plant.LifeCycle.TemperatureDependent)
                    {
                        if (occupant.Cold->Work.Type == WorkType.Growth ||
                            occupant.Cold->Work.Type == WorkType.Decomposition)
                        {
                            PlantLifeCycleSettings lifCycle = occupant.Settings.Plant.LifeCycle;
                            TemperatureType temp = GetOccupantTemperature(world, occupant.Position,
                                occupant.Settings.Size);
                            // Temperature (0..4) indexes the plant's condition table, and the
                            // resulting condition indexes the environment's multiplier table.
                            // Example: a GrowthMultiplier of 0.5 with 2 seconds elapsed removes
                            // only 1 from Work.Required.
                            PlantConditionType plantCondition = lifCycle.PlantConditionAtTemperature[(int) temp];
                            timeToApply *= occupant.Cold->Work.Type == WorkType.Growth
                                ? Game.Settings.Environment.PlantConditionSettings[(int) plantCondition]
                                    .GrowthMultiplier
                                : Game.Settings.Environment.PlantConditionSettings[(int) plantCondition]
                                    .DecompositionMultiplier;
                        }
                    }
                }

                if (occupant.Cold->Work.Type == WorkType.Production)
                {
                    // Production work is scaled by the building's work speed multiplier. A
                    // multiplier of 0 stalls it, which UpdateProductionWork reports as
                    // LowProductivity.
                    timeToApply *= FieldOccupantUtil.GetProductionWorkSpeedMultiplier(occupant, world);
                }

                // MoveTowards stops at zero instead of overshooting. Example: Required 1.5 with 2
                // to apply ends at 0, not -0.5.
                occupant.Cold->Work.Required =
                    Mathf.MoveTowards(occupant.Cold->Work.Required, 0, timeToApply);
            }
        }

        UpdateParticleEffects(world, occupant);
        UpdateSoundEffects(world, occupant);

        switch (occupant.Type)
        {
            case OccupantType.Plant:
                UpdatePlant(world, occupant);
                break;
            case OccupantType.ResourceStack:
                UpdateResourceStack(world, occupant);
                break;
            case OccupantType.Building:
                UpdateBuilding(world, occupant);
                break;
            case OccupantType.Parasite:
                UpdateParasite(world, occupant);
                break;
            default:
                break;
        }

        // Custom behaviours run after the built-in type update, so they see any state change made
        // during this update.
        foreach (var customBehaviour in occupant.Settings.CustomBehaviours)
        {
            customBehaviour.OnUpdate(world, occupant);
        }

        // Stamped even when paused or disabled; the next update measures its gap from here.
        occupant.Cold->LastUpdate = world.Time.Time;
    }

    /// <summary>
    /// Spawns one pooled sound-effect object per AlwaysActiveEffects entry, once per occupant, and
    /// records that in the Cold data so later updates skip the spawn.
    /// </summary>
    private static unsafe void UpdateSoundEffects(World world, FieldOccupant occupant)
    {
        // Occupants without always-active effects never set SoundEffectSpawned; they just return
        // here on every update.
        if (occupant.Settings.AlwaysActiveEffects.Length == 0)
        {
            return;
        }

        if (occupant.Cold->SoundEffectSpawned)
        {
            return;
        }

        foreach (OccupantSoundEffectSetting setting in occupant.Settings.AlwaysActiveEffects)
        {
            OccupantSoundEffect soundEffect = LeanPool.Spawn(
                Game.Settings.AudioSettings.OccupantSoundEffectPrefab, Game.SceneReferences.SoundEffectParent);
            soundEffect.Init(occupant, setting);
        }

        occupant.Cold->SoundEffectSpawned = true;
    }

    /// <summary>
    /// On the first call, every particle effect from the settings is spawned, plus the construction
    /// effects for buildings. HasParticleEffects records whether anything was spawned, so later
    /// calls only call UpdateOccupantParticleEffect for occupants that actually have effects.
    /// </summary>
    private static unsafe void UpdateParticleEffects(World world, FieldOccupant occupant)
    {
        if (occupant.Cold->ParticleSystemSpawned == false)
        {
            // Reset before the loops, so the flag ends true only if at least one effect was added.
            occupant.Cold->HasParticleEffects = false;

            // NOTE: particle effect has to be instantiated only once
            foreach (OccupantParticleEffectSetting setting in occupant.Settings.ParticleEffects)
            {
                world.AddOccupantParticleEffect(occupant, setting);
                occupant.Cold->HasParticleEffects = true;
            }

            if (occupant.Settings.Type == OccupantType.Building)
            {
                foreach (OccupantParticleEffectSetting setting in occupant.Settings.Building.ConstructionSettings
                    .ParticleEffects)
                {
                    world.AddOccupantParticleEffect(occupant, setting);
                    occupant.Cold->HasParticleEffects = true;
                }
            }

            occupant.Cold->ParticleSystemSpawned = true;
        }
        else if (occupant.Cold->HasParticleEffects)
        {
            world.UpdateOccupantParticleEffect(world, occupant);
        }
    }

    /// <summary>
    /// Sets the disabled flag. Buildings also reconfigure their resource slots for their current
    /// state through EnableBuilding.
    /// </summary>
    public static void EnableOccupant(World world, FieldOccupant occupant, bool enable)
    {
        occupant.Disabled = !enable;

        if (occupant.Type == OccupantType.Building)
        {
            EnableBuilding(world, occupant, enable);
        }
    }

    /// <summary>
    /// The per-type entry actions and the custom OnStateChange handlers run while occupant.State
    /// still holds the previous state. The entry code relies on that to tell where a transition
    /// comes from, for example Complete entered from Deconstruction. Only afterwards are the
    /// sprite, State and LastStateChangeTime updated.
    /// </summary>
    public static unsafe void ApplyState(World world, FieldOccupant occupant, FieldOccupantState state)
    {
        if (occupant.Type == OccupantType.Building)
        {
            ApplyState_Buildings(world, occupant, state);
        }
        else if (occupant.Type == OccupantType.Plant)
        {
            ApplyState_Plants(world, occupant, state);
        }
        else if (occupant.Type == OccupantType.ResourceStack)
        {
            ApplyState_ResourceStack(world, occupant, state);
        }
        else if (occupant.Type == OccupantType.Parasite)
        {
            ApplyState_Parasite(world, occupant, state);
        }

        foreach (var customBehaviour in occupant.Settings.CustomBehaviours)
        {
            // Handlers receive both the old state (still stored in occupant.State) and the new
            // one.
            customBehaviour.OnStateChange(world, occupant, occupant.State, state);
        }

        occupant.Hot->SpriteState.SetState(state);
        occupant.State = state;
        // LastStateChangeTime also serves resource stacks as the base of their 20-second priority
        // refresh.
        occupant.Cold->LastStateChangeTime = world.Time.Time;
    }

    /// <summary>
    /// Returns false when settings is null or the target region is not free; otherwise it places
    /// the occupant and returns true. Non-buildings, and all occupants while the FreeBuilding debug
    /// flag is on, are created at once in Complete state after clearing whatever occupies the
    /// rectangle. Other buildings get a construction site instead. Buildings also clear plot IDs
    /// under their footprint.
    /// </summary>
    public static bool TryPlacingOccupant(World world,
        OccupantSettings settings, GridPosition position)
    {
        if (settings == null)
        {
            return false;
        }

        // When the settings report a region that depends on an occupant, freeness is checked
        // against the building's mining occupant rather than against size and region.
        if (settings.RegionDependingOnOccupant())
        {
            if (!WorldUtil.IsGridRegionFreeForBuildingPlacement(
                world, position, settings.Building.Mining.MiningOccupant))
            {
                return false;
            }
        }
        else if (!WorldUtil.IsGridRegionFreeForBuildingPlacement(
            world, position, settings.Size, settings.Region))
        {
            return false;
        }

        if (Game.Data.DebugData.FreeBuilding || settings.Type != OccupantType.Building)
        {
            // Every occupant inside the new footprint is deleted, so the instantly created
            // occupant does not overlap them.
            var cache = WorldIterators.OccupantRect(world, position, settings.Size);
            foreach (var occupant in cache)
            {
                WorldUtil.DeleteOccupant(world, occupant);
            }

            WorldUtil.CreateFieldOccupant(world, settings, position, FieldOccupantState.Complete, true, 0);
        }
        else
        {
            WorldUtil.CreateConstructionSite(world, settings, position);
        }

        if (settings.Type == OccupantType.Building)
        {
            // Plot IDs under a building's footprint are cleared for both instant and
            // construction-site placement.
            WorldUtil.ClearPlotIDInGridRegion(world, position, settings.Size);
        }

        return true;
    }

    #endregion

    #region Temperature

    /// <summary>
    /// Adds the biome temperature to the single strongest field TemperatureChange under the
    /// footprint. The strongest is chosen by magnitude but keeps its sign, and changes are not
    /// summed. Example: biome 2 with field changes +1, -2, +1 gives 2 + (-2) = 0. On a tie in
    /// magnitude, the first field met is kept because the comparison is strict.
    /// </summary>
    public static unsafe TemperatureType GetOccupantTemperature(World world, GridPosition position, GridPosition size)
    {
        int biomeTemp = (int) BiomeSystem.GetBiomeTemperature(world);
        int maxDifference = 0;
        var fieldCache = WorldIterators.GridRect(world, position, size);
        foreach (GridPosition gridPosition in fieldCache)
        {
            sbyte tempChange = (*world.Field(gridPosition)).TemperatureChange;
            if (Mathf.Abs(tempChange) > Mathf.Abs(maxDifference))
            {
                maxDifference = tempChange;
            }
        }

        // The clamp keeps the result in 0..4, the range used to index PlantConditionAtTemperature.
        // Example: biome 4 with a +2 change yields 4, not 6.
        return (TemperatureType) Mathf.Clamp(biomeTemp + maxDifference, 0, 4);
    }

    #endregion

    #region Infection

    /// <summary>
    /// Replaces an infectable plant or building with a random occupant from its InfectionOccupants
    /// list at the same position. The seed, peer amount, collection flags and priority are carried
    /// over. Other occupant types, non-infectable occupants and occupants already in Delete state
    /// are left untouched.
    /// </summary>
    public static unsafe void InfectOccupant(this FieldOccupant occupant, World world, FieldOccupantID infectorId = default)
    {
        if (occupant.Type != OccupantType.Plant && occupant.Type != OccupantType.Building)
        {
            return;
        }

        if (!occupant.HasFunction(PlantFunction.Infectable) && !occupant.HasFunction(BuildingFunction.Infectable))
        {
            return;
        }

        if (occupant.State == FieldOccupantState.Delete)
        {
            return;
        }

        var infectableSettings = occupant.Type == OccupantType.Plant
            ? occupant.Settings.Plant.Infectable
            : occupant.Settings.Building.Infectable;

        if (infectableSettings.PlayParticleEffect)
        {
            var effect = LeanPool.Spawn(infectableSettings.EffectPrefab,
                WorldUtil.ToWorldPosition(occupant.CalculateCenterPosition()),
                Quaternion.identity);
            LeanPool.Despawn(effect, infectableSettings.EffectDuration);
        }

        // Captured before deletion, because the replacement gets a new ID and the selection must
        // move to it.
        bool selected = world.Input.SelectedEntity == occupant.ID;

        var settingToSpawn = infectableSettings.InfectionOccupants
            .RandomElement();

        // When no infector is found, only the victim's own flags and priority count below.
        bool hasInfector = WorldUtil.GetFieldOccupant(world, infectorId, out FieldOccupant infector);
        // The new occupant stays marked for collection if either the victim or the infector was
        // marked.
        var markedForCollection = occupant.Cold->MarkedForCollection ||
                                  (hasInfector && infector.Cold->MarkedForCollection);

        // Priority is kept only when the result is marked, then raised to the infector's priority
        // if that is higher. Examples: victim marked with 3 and infector with 5 gives 5; victim
        // unmarked with no infector gives 0.
        var priority = markedForCollection ? occupant.Cold->Priority : (byte) 0;
        priority = hasInfector ? (byte) Mathf.Max(infector.Cold->Priority, priority) : priority;

        FieldOccupantCreation occupantCreation = new FieldOccupantCreation
        {
            Settings = settingToSpawn,
            Position = occupant.Position,
            State = FieldOccupantState.Complete,
            SeedFromId = false,
            Seed = occupant.Seed,
            HasVariants = false,
            Variants = null,
            GrowthModifier = 0,
            MarkedForCollection = markedForCollection,
            CollectionJobTaken = markedForCollection && occupant.Cold->CollectionJobTaken,
            Priority = priority,
            PeerAmount = occupant.Cold->PeerAmount,
        };

        // The old occupant is deleted before its replacement is created at the same position.
        WorldUtil.DeleteOccupant(world, occupant);

        // A selected occupant is replaced through the instant path so its new ID is available
        // immediately for the selection; otherwise the regular creation path is used.
        if (selected)
        {
            var newOccupant = WorldUtil.CreateFieldOccupantInstantly(world, occupantCreation);
            world.Input.SelectedEntity = newOccupant.ID;
        }
        else
        {
            WorldUtil.CreateFieldOccupant(world, occupantCreation);
        }
    }

    #endregion

    #region Building

    /// <summary>
    /// Per-update building steps in fixed order: workers, state machine, climate control,
    /// scavenging.
    /// </summary>
    public static void UpdateBuilding(World world, FieldOccupant occupant)
    {
        UpdateBuildingWorkers(world, occupant);
        UpdateState_Building(world, occupant);
        UpdateBuildingClimateControl(world, occupant);
        UpdateScavenging(world, occupant);
    }

    #region State Transitions

    /// <summary>
    /// Per-update state machine for buildings: CleanConstructionSite → MaterialGather →
    /// Construction → Complete, and Deconstruction → Destroyed → deleted. UpdateError is reset at
    /// the start, so only errors raised in this update remain visible.
    /// </summary>
    public static unsafe void UpdateState_Building(World world, FieldOccupant occupant)
    {
        occupant.Cold->UpdateError = ErrorMessage.None;

        switch (occupant.State)
        {
            case FieldOccupantState.CleanConstructionSite:
                // The site waits until its region no longer holds animals or other blockers, as
                // judged by IsGridRegionFree with the FullAnimal region type.
                if (!WorldUtil.IsGridRegionFree(world, occupant.Position, occupant.Settings.Size,
                    AnimalRegionType.FullAnimal, true))
                {
                    break;
                }

                // Construction IDs are cleared and leftover work and tasks are cancelled before
                // the material slots are created on entering MaterialGather.
                WorldUtil.ClearConstructionIDInGridRegion(world, occupant.Position, occupant.Settings.Size);
                occupant.ClearWorkAndCancelTasks(world);
                ApplyState(world, occupant, FieldOccupantState.MaterialGather);
                break;
            case FieldOccupantState.MaterialGather:
                bool allSlotsFilled = true;
                // Construction starts only when every cost slot is full, meaning Amount has
                // reached Capacity; the first unfilled slot stops the scan. An empty cost list
                // moves straight to Construction.
                foreach (ResourceAmount cost in occupant.Settings.Building.ConstructionCost)
                {
                    var resourceSlot = world.ResourceSlot(cost.Resource.ResourceID, occupant.Position);
                    if (resourceSlot->Amount < resourceSlot->Capacity)
                    {
                        allSlotsFilled = false;
                        break;
                    }
                }

                if (!allSlotsFilled)
                {
                    break;
                }

                ApplyState(world, occupant, FieldOccupantState.Construction);
                break;
            case FieldOccupantState.Construction:
                // Stays in Construction until the construction or repair work has finished.
                if (!occupant.Cold->Work.Finished)
                {
                    break;
                }

                occupant.ClearWork();

                // No "constructed" notification for roads or for buildings finishing a repair.
                if (!occupant.HasFunction(BuildingFunction.Road) && occupant.Cold->WasDamaged == false)
                {
                    UISystem.ShowNotification(world, Game.Settings.Notifications.BuildingConstructed,
                        "BuildingName", UISystem.GetOccupantLink(occupant));
                }

                ApplyState(world, occupant, FieldOccupantState.Complete);
                break;
            case FieldOccupantState.Complete:
                // Finishing and starting are checked in order within the same update. If finishing
                // the current cycle leaves the work type at None, a new cycle can start
                // immediately.
                if (occupant.HasFunction(BuildingFunction.Production))
                {
                    if (occupant.Cold->Work.Type == WorkType.Production)
                    {
                        UpdateProductionWork(world, occupant);
                    }

                    if (occupant.Cold->Work.Type == WorkType.None)
                    {
                        StartProductionIfConditionsAreMet(world, occupant);
                    }
                }

                if (occupant.HasFunction(BuildingFunction.HornTower))
                {
                    // The horn sprite condition stays on for 5 time units after LastHornBlow.
                    if (occupant.Cold->LastHornBlow + 5 < world.Time.Time)
                    {
                        occupant.Hot->SpriteState.SetCustomCondition(ECustomCondition.HornBlow, false);
                    }
                    else
                    {
                        occupant.Hot->SpriteState.SetCustomCondition(ECustomCondition.HornBlow, true);
                    }
                }

                // Both mission-related sprite conditions are reset on every update and set again
                // below only while an animal mission is running.
                occupant.Hot->SpriteState.SetCustomCondition(ECustomCondition.CatapultThrow, false);
                occupant.Hot->SpriteState.SetCustomCondition(ECustomCondition.MissionInProgress, false);

                if (occupant.Cold->Work.Type == WorkType.AnimalMission)
                {
                    // AnimalMissionId indexes the global AnimalMissions list and was stored by
                    // SendWorkersOnAnimalMission.
                    AnimalMission animalMission = Game.Settings.AnimalMissions[occupant.Cold->AnimalMissionId];

                    // Missions with a world interaction other than the food throw show
                    // MissionInProgress while work has started and not finished. Food-throw
                    // missions and missions without an interaction take the catapult branch.
                    if (animalMission.HasWorldInteractionSetting &&
                        !(animalMission.InteractionSetting is OnbuFoodThrowSetting))
                    {
                        occupant.Hot->SpriteState.SetCustomCondition(ECustomCondition.MissionInProgress,
                            occupant.Cold->Work.Started && !occupant.Cold->Work.Finished);
                    }
                    else
                    {
                        // The catapult animation shows only while the food throw is running, the
                        // work has progress, and at least FoodThrowStartDelay has passed since
                        // FoodThrowTime.
                        bool searchPandaStillHasTime = occupant.Cold->Work.Percentage > 0
                                                       && world.Time.Time - world.Animal.FoodThrowTime >=
                                                       Game.Settings.AnimalStatSettings.FoodThrowStartDelay;
                        occupant.Hot->SpriteState.SetCustomCondition(ECustomCondition.CatapultThrow,
                            world.Animal.FoodThrowStarted && searchPandaStillHasTime);
                    }

                    if (animalMission.ShowAnimation)
                    {
                        // The animation is requested on every update whose work percentage falls
                        // in the window [trigger, trigger + 0.05). Example: trigger 0.5 covers
                        // progress from 0.50 up to, but not including, 0.55.
                        if (occupant.Cold->Work.Percentage >= animalMission.AnimationMissionProgressTrigger
                            && occupant.Cold->Work.Percentage < animalMission.AnimationMissionProgressTrigger + 0.05f)
                        {
                            AnimalSystem.RequestAnimalAnimation(world, animalMission.AnimationName);
                        }
                    }

                    if (occupant.Cold->Work.Finished)
                    {
                        CompleteAnimalMission(world, occupant);
                    }
                }

                if (occupant.Cold->Work.Type == WorkType.Mining)
                {
                    if (occupant.Cold->Work.Finished)
                    {
                        FieldOccupantUtil.CompleteMining(world, occupant);
                    }
                }

                if (occupant.HasFunction(BuildingFunction.Road))
                {
                    // Roads recompute their tile index on every update without touching
                    // neighbours.
                    occupant.Hot->RoadIndex = CalculateRoadTileIndex(world, occupant, false);
                }

                if (!occupant.HasFunction(BuildingFunction.Housing))
                {
                    break;
                }

                // Housing quality is recalculated on every update of a complete housing building.
                occupant.Cold->Housing.CalculatedQuality = FieldOccupantUtil.CalculateHousingQuality(occupant, world);

                break;
            case FieldOccupantState.Deconstruction:
                if (occupant.HasFunction(BuildingFunction.Road))
                {
                    // During deconstruction, roads recompute their index and call the method on
                    // road neighbours on every update.
                    occupant.Hot->RoadIndex = CalculateRoadTileIndex(world, occupant, true);
                }

                // Waits until all deconstruction work has been counted down to zero.
                if (occupant.Cold->Work.Required > 0)
                {
                    break;
                }

                occupant.ClearWork();
                ApplyState(world, occupant, FieldOccupantState.Destroyed);
                break;
            // The Destroyed entry actions have already run through ApplyState. This case only
            // clears leftover work and construction IDs and deletes the occupant.
            case FieldOccupantState.Destroyed:
                occupant.ClearWork();
                WorldUtil.ClearConstructionIDInGridRegion(world, occupant.Position, occupant.Settings.Size);
                WorldUtil.DeleteOccupant(world, occupant);
                break;
            case FieldOccupantState.Delete:
            case FieldOccupantState.Damaged:
                break;
            default:
                // Any state not listed is treated as invalid and throws.
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Clears all of the worker's tasks. If the worker has an employer, it schedules a walk to the
    /// building (unless InstantUnemployment is set) followed by an EndEmployment subtask with a
    /// random delay between 0.5 and 1, or 0 when instant. The worker is removed from the occupant's
    /// list in either case.
    /// </summary>
    private static void EndEmployment(World world, FieldOccupant occupant, Worker worker)
    {
        WorkerSystem.ClearAllTasks(worker, world);

        if (worker.Employer != FieldOccupantID.None)
        {
            bool instant = occupant.Settings.Building.InstantUnemployment;
            List<SubTask> unemploymentTasks = new List<SubTask>();
            if (!instant)
            {
                unemploymentTasks.Add(SubTask.Move(occupant));
            }

            unemploymentTasks.Add(SubTask.EndEmployment(occupant, instant ? 0 : Random.Range(0.5f, 1f), !instant));

            WorkerSystem.ScheduleTask(worker, world, unemploymentTasks.ToArray());
        }

        occupant.RemoveWorker(worker.ID);
    }

    /// <summary>
    /// One bit per neighbouring cell. The bits are combined into a byte that RoadIndex stores to
    /// select the road tile graphic.
    /// </summary>
    private enum RoadIndexMask : uint
    {
        NorthWest = 1 << 0,
        North = 1 << 1,
        NorthEast = 1 << 2,
        West = 1 << 3,
        East = 1 << 4,
        SouthWest = 1 << 5,
        South = 1 << 6,
        SouthEast = 1 << 7
    }

    private static unsafe void SetFlag(ref byte value, RoadIndexMask mask)
    {
        value |= (byte) mask;
    }

    /// <summary>
    /// True only when every bit of the mask is set in value.
    /// </summary>
    private static unsafe bool GetFlag(byte value, RoadIndexMask mask)
    {
        return (value & (byte) mask) == (byte) mask;
    }

    /// <summary>
    /// Builds the neighbour bitmask for a road. With checkNeighbours set, it first calls itself
    /// with checkNeighbours false on every road in the surrounding 3×3 block, including its own
    /// cell. The false flag stops the recursion after one level.
    /// </summary>
    private static unsafe byte CalculateRoadTileIndex(World world, FieldOccupant occupant,
        bool checkNeighbours = true)
    {
        int x = occupant.Position.X;
        int y = occupant.Position.Y;

        if (checkNeighbours)
        {
            for (int neighbourX = -1; neighbourX <= 1; ++neighbourX)
            {
                for (int neighbourY = -1; neighbourY <= 1; ++neighbourY)
                {
                    if (world.InBounds(new GridPosition(x + neighbourX, y + neighbourY)))
                    {
                        Field* field = world.Field(x + neighbourX, y + neighbourY);
                        if (WorldUtil.GetFieldOccupant(world, field->OccupantID, out FieldOccupant neighbour) &&
                            neighbour.HasFunction(BuildingFunction.Road))
                        {
                            CalculateRoadTileIndex(world, neighbour, false);
                        }
                    }
                }
            }
        }

        byte result = 0;
        // A neighbour counts as road when its MovementSpeed is above 1. Removed roads reset their
        // cell to 1.0, so plain ground never sets a bit. Each check is guarded so cells outside
        // the grid are not read.
        if (y < world.GridHeight - 1 && world.Field(x, y + 1)->MovementSpeed > 1)
        {
            SetFlag(ref result, RoadIndexMask.North);
        }

        if (y > 0 && world.Field(x, y - 1)->MovementSpeed > 1)
        {
            SetFlag(ref result, RoadIndexMask.South);
        }

        if (x < world.GridWidth - 1 && world.Field(x + 1, y)->MovementSpeed > 1)
        {
            SetFlag(ref result, RoadIndexMask.East);
        }

        if (x > 0 && world.Field(x - 1, y)->MovementSpeed > 1)
        {
            SetFlag(ref result, RoadIndexMask.West);
        }

        // A diagonal bit is set only when both adjacent orthogonal bits are set and the diagonal
        // cell is a road as well. Example: roads to the north, west and north-west give
        // North|West|NorthWest = 2 + 8 + 1 = 11. Roads north and north-west without west give just
        // 2.
        if (y < world.GridHeight - 1 && x > 0 &&
            GetFlag(result, RoadIndexMask.North) && GetFlag(result, RoadIndexMask.West) &&
            world.Field(x - 1, y + 1)->MovementSpeed > 1)
        {
            SetFlag(ref result, RoadIndexMask.NorthWest);
        }

        if (y < world.GridHeight - 1 && x < world.GridWidth - 1 &&
            GetFlag(result, RoadIndexMask.North) && GetFlag(result, RoadIndexMask.East) &&
            world.Field(x + 1, y + 1)->MovementSpeed > 1)
        {
            SetFlag(ref result, RoadIndexMask.NorthEast);
        }

        if (x > 0 && y > 0 &&
            GetFlag(result, RoadIndexMask.South) && GetFlag(result, RoadIndexMask.West) &&
            world.Field(x - 1, y - 1)->MovementSpeed > 1)
        {
            SetFlag(ref result, RoadIndexMask.SouthWest);
        }

        if (y > 0 && x < world.GridWidth - 1 &&
            GetFlag(result, RoadIndexMask.South) && GetFlag(result, RoadIndexMask.East) &&
            world.Field(x + 1, y - 1)->MovementSpeed > 1)
        {
            SetFlag(ref result, RoadIndexMask.SouthEast);
        }

        return result;
    }

    /// <summary>
    /// During MaterialGather, every resource slot becomes a high-priority input when enabled, or a
    /// no-priority output when disabled. In Complete, the slots are rebuilt with the state check
    /// bypassed. All other states do nothing.
    /// </summary>
    public static unsafe void EnableBuilding(World world, FieldOccupant occupant, bool enable)
    {
        switch (occupant.State)
        {
            case FieldOccupantState.CleanConstructionSite:
                break;
            case FieldOccupantState.MaterialGather:
                ResourceSystem.ForeachResources(world, occupant.Position, (World w, ResourceSlot* s) =>
                {
                    if (enable)
                    {
                        s->ChangeProperties(world, SlotType.Input, Priority.High);
                    }
                    else
                    {
                        s->ChangeProperties(world, SlotType.Output, Priority.No);
                    }
                });
                break;
            case FieldOccupantState.Construction:
                break;
            case FieldOccupantState.Complete:
                // The enable argument is not passed on here; UpdateBuildingResourceSlots reads
                // occupant.Disabled and WasDamaged itself.
                UpdateBuildingResourceSlots(world, occupant, true);
                break;
            case FieldOccupantState.Deconstruction:
                break;
            case FieldOccupantState.Destroyed:
                break;
            case FieldOccupantState.Delete:
                break;
            case FieldOccupantState.Damaged:
                break;
        }
    }

    /// <summary>
    /// Entry actions for a building entering a new state. occupant.State still holds the previous
    /// state here, and several branches depend on it.
    /// </summary>
    private static unsafe void ApplyState_Buildings(World world, FieldOccupant occupant, FieldOccupantState state)
    {
        switch (state)
        {
            case FieldOccupantState.CleanConstructionSite:
                // mark all of the occupants for deconstruction and when they are completely destroyed, we delete the ghost
                var occupants = WorldIterators.OccupantRect(world, occupant.Position, occupant.Settings.Size);

                // Set when any other occupant is found in the footprint; those occupants are
                // marked for collection and for destruction so the site can clear.
                bool foundCollidingEntity = false;
                foreach (var occ in occupants)
                {
                    if (occ.ID != occupant.ID)
                    {
                        MarkForCollection(world, occ, true);
                        MarkForDestruction(world, occ, true);
                        foundCollidingEntity = true;
                    }
                }

                // When nothing collides, the footprint is left with no occupant ID; MaterialGather
                // later writes this occupant's ID into it.
                if (!foundCollidingEntity)
                {
                    WorldUtil.SetOccupantIDInGridRegion(world, occupant.Position, occupant.Settings.Size,
                        FieldOccupantID.None);
                }

                break;
            case FieldOccupantState.MaterialGather:
                // The footprint is claimed for this building, and one high-priority input slot is
                // created per construction cost with cost.Amount. UpdateState_Building waits until
                // each slot's Amount reaches its Capacity.
                WorldUtil.ResetOccupantIDInGridRegionIfMatch(world, occupant.Position, occupant.Settings.Size,
                    occupant.ID);
                WorldUtil.SetOccupantIDInGridRegion(world, occupant.Position, occupant.Settings.Size, occupant.ID);

                foreach (ResourceAmount cost in occupant.Settings.Building.ConstructionCost)
                {
                    ResourceSystem.AddResourceSlot(world, occupant.Position, cost.Resource.ResourceID,
                        SlotType.Input, Priority.High, cost.Amount);
                }

                break;
            case FieldOccupantState.Construction:
                // Buildings whose settings give 0 construction workers get 3 by default.
                byte workerCount = occupant.Settings.Building.ConstructionSettings.ConstructionWorkerCount > 0
                    ? occupant.Settings.Building.ConstructionSettings.ConstructionWorkerCount
                    : (byte) 3;
                float constructionDuration = occupant.Settings.Building.ConstructionDuration;
                WorkType workType = WorkType.Construction;
                // A building that was damaged is repaired instead of rebuilt, using
                // RepairDuration.
                if (occupant.Cold->WasDamaged)
                {
                    workType = WorkType.Repairing;
                    constructionDuration = occupant.Settings.Building.RepairDuration;
                }

                occupant.AddContractWork(workType, constructionDuration, workerCount);
                occupant.Cold->Constructed = true;
                occupant.Cold->ConstructionCanceled = false;

                // On a repair (previous state Damaged), the existing resource slots are kept.
                // Otherwise the gathered construction slots are cleared once construction begins.
                if (occupant.State != FieldOccupantState.Damaged)
                {
                    ResourceSystem.ClearResourceSlots(world, occupant.Position);
                }

                break;
            case FieldOccupantState.Complete:
                occupant.Cold->Priority = 0;
                // Completion always re-enables the building; a disabled flag saved on damage is
                // restored further down.
                occupant.Hot->Disabled = false;
                if (!occupant.Settings.Building.CanBeDisabled)
                {
                    occupant.Hot->Disabled = false;
                }

                // Only a fresh build resets the production choice to the default; after a repair
                // the chosen recipe is kept. In both cases the work update type follows the
                // current production item.
                if (occupant.HasFunction(BuildingFunction.Production))
                {
                    if (!occupant.Cold->WasDamaged)
                    {
                        occupant.SetDefaultProductionIndex();
                    }

                    if (FieldOccupantUtil.GetCurrentProductionItem(occupant, out var prodItem))
                    {
                        occupant.Cold->Work.UpdateType = prodItem.UpdateType;
                    }
                }

                if (occupant.HasFunction(BuildingFunction.WorkerManagement) && !occupant.Cold->WasDamaged)
                {
                    occupant.Cold->WorkerJobType = occupant.Settings.Building.WorkerManagement.DefaultJobType;
                }

                // A completed road writes its movement speed into its cell and then recomputes its
                // own tile and its neighbours' tiles, since those tiles depend on MovementSpeed.
                if (occupant.HasFunction(BuildingFunction.Road))
                {
                    world.Field(occupant.Position)->MovementSpeed = occupant.Settings.Building.Road.MovementSpeed;
                    occupant.Hot->RoadIndex = CalculateRoadTileIndex(world, occupant, true);
                }

                // wasConstructed captures WasDamaged before it is reset, so it is true only when
                // this Complete entry ends a repair. The completion click sounds below are skipped
                // in that case.
                bool wasConstructed = occupant.Cold->WasDamaged;
                // After a repair, the damaged sprite is cleared, the disabled flag saved when the
                // damage happened is restored, and the slots are rebuilt.
                if (occupant.Cold->WasDamaged)
                {
                    occupant.Cold->WasDamaged = false;
                    occupant.Hot->SpriteState.SetDamaged(false);

                    occupant.Disabled = occupant.Cold->WasDisabled;
                    EnableBuilding(world, occupant, true);
                    UpdateBuildingResourceSlots(world, occupant, true);
                }
                else if (occupant.State != FieldOccupantState.Deconstruction)
                {
                    occupant.TargetWorkerCount = occupant.Settings.Building.DefaultWorkerCount;
                    occupant.Cold->PlantationEnabled = true;
                    occupant.Cold->CollectionEnabled = true;
                    occupant.Cold->ServiceEnabled = true;
                    occupant.Cold->GatheringEnabled = true;
                    occupant.Cold->MiningEnabled = true;
                    // Tool usage starts on only if the building uses a tool and that tool's
                    // resource has been discovered and collected.
                    occupant.Cold->ToolUsageEnabled = occupant.Settings.Building.Tool.UseTool &&
                                                      world.DiscoveredResources[occupant.Settings.Building.Tool.Tool.ID]
                                                          .Collected;
                    occupant.Cold->FoodThrowInitiated = false;
                    UpdateBuildingResourceSlots(world, occupant, true);
                }
                else
                {
                    UpdateBuildingResourceSlots(world, occupant, true);
                }

                // Beds are added to the world's housing total here and subtracted again on
                // Deconstruction, Destroyed and Damaged.
                if (occupant.HasFunction(BuildingFunction.Housing))
                {
                    int bedCount = occupant.Settings.Building.Housing.NoOfBeds;
                    occupant.Cold->Housing.Positions = (byte) bedCount;
                    world.Productivity.CalculateTotalHousing(world, bedCount);
                }

                // Leftover research work is dropped when no research is active.
                if (world.Research.CurrentResearch == null)
                {
                    if (occupant.Cold->Work.Type == WorkType.Research)
                    {
                        occupant.ClearWork();
                    }
                }

                if (occupant.HasFunction(BuildingFunction.Research))
                {
                    world.Research.ShouldShowPopup = true;
                }

                if (occupant.HasFunction(BuildingFunction.Scavenging))
                {
                    // -1 means no scavenging mission is assigned, the same value
                    // CompleteScavenging writes.
                    occupant.Cold->ScavengingMissionId = -1;
                }

                // Completion sounds play only on a first completion, and only for click sound
                // settings whose condition is state Complete.
                if (occupant.State != FieldOccupantState.Deconstruction && !wasConstructed)
                {
                    foreach (OccupantSoundEffectSetting setting in occupant.Settings.ClickSoundEffects)
                    {
                        if (setting.ConditionSetting.HasCondition(SpriteConditionType.State) &&
                            setting.ConditionSetting.State == SpriteConditionFieldOccupantState.Complete)
                        {
                            AudioSystem.PlayClickSoundEffect(setting.SoundEffect, occupant.Position.ToWorldPosition);
                        }
                    }
                }

                break;
            // Deconstruction uses the same worker fallback of 3. It sets the target worker count
            // to 0 and clears the disabled flag so the work can proceed.
            case FieldOccupantState.Deconstruction:
                workerCount = occupant.Settings.Building.ConstructionSettings.ConstructionWorkerCount > 0
                    ? occupant.Settings.Building.ConstructionSettings.ConstructionWorkerCount
                    : (byte) 3;
                occupant.AddContractWork(WorkType.Deconstruction,
                    occupant.Settings.Building.DeconstructionDuration, workerCount);
                occupant.TargetWorkerCount = 0;
                occupant.Disabled = false;

                if (occupant.HasFunction(BuildingFunction.Road))
                {
                    // The road keeps its movement speed while being deconstructed. It is reset to
                    // 1.0 only when Destroyed is applied.
                    world.Field(occupant.Position)->MovementSpeed = occupant.Settings.Building.Road.MovementSpeed;
                    occupant.Hot->RoadIndex = CalculateRoadTileIndex(world, occupant, true);
                }

                // Positions is zeroed after subtracting, so a later subtraction removes nothing.
                // Example: 4 beds entering Deconstruction subtracts 4, and the following Destroyed
                // subtracts 0.
                if (occupant.HasFunction(BuildingFunction.Housing))
                {
                    byte pos = occupant.Cold->Housing.Positions;
                    occupant.Cold->Housing.Positions = 0;
                    world.Productivity.CalculateTotalHousing(world, -pos);
                }

                break;
            case FieldOccupantState.Destroyed:
                // The cell's speed is reset only if the cell still belongs to this occupant, so a
                // road now owned by another occupant is left alone.
                if (world.Field(occupant.Position)->OccupantID == occupant.ID)
                {
                    if (occupant.HasFunction(BuildingFunction.Road))
                    {
                        world.Field(occupant.Position)->MovementSpeed = 1.0f;
                    }
                }

                // Recomputed after the speed reset so that adjacent roads drop their connection to
                // this cell.
                occupant.Hot->RoadIndex = CalculateRoadTileIndex(world, occupant, true);

                if (occupant.HasFunction(BuildingFunction.Housing))
                {
                    byte pos = occupant.Cold->Housing.Positions;
                    occupant.Cold->Housing.Positions = 0;
                    world.Productivity.CalculateTotalHousing(world, -pos);
                }

                occupant.TargetWorkerCount = 0;
                occupant.ClearWork();
                WorldUtil.ResetOccupantIDInGridRegionIfMatch(world, occupant.Position, occupant.Settings.Size,
                    occupant.ID);

                // CHECK IF WE CAN GIVE IT BACK
                if (occupant.Cold->Constructed || occupant.State == FieldOccupantState.MaterialGather)
                {
                    ResourceSystem.ForeachResources(world, occupant.Position, (World w, ResourceSlot* s) =>
                    {
                        WorldUtil.CreateResourceStacks(world,
                            new GridPosition(occupant.CalculateCenterPosition()), s->ResourceID,
                            s->Amount);
                    });
                }

                // Constructed buildings also refund their construction cost: half, rounded down
                // with a minimum of 1, or the full amount when construction was cancelled.
                // Example: cost 5 refunds 2, cost 1 refunds 1, and cost 5 with
                // ConstructionCanceled refunds 5.
                if (occupant.Cold->Constructed)
                {
                    foreach (ResourceAmount cost in occupant.Settings.Building.ConstructionCost)
                    {
                        int amount = Mathf.Max(1, cost.Amount / 2);
                        if (occupant.Cold->ConstructionCanceled)
                        {
                            amount = cost.Amount;
                        }

                        WorldUtil.CreateResourceStacks(world,
                            new GridPosition(
                                occupant.CalculateCenterPosition()), cost.Resource.ResourceID, amount);
                    }

                    // Cleared so the refund can happen only once.
                    occupant.Cold->Constructed = false;
                }

                // A site destroyed from CleanConstructionSite keeps its resource slots.
                if (occupant.State != FieldOccupantState.CleanConstructionSite)
                {
                    ResourceSystem.ClearResourceSlots(world, occupant.Position);
                }

                CleanMissionCooldown(occupant, world);
                break;
            // The current disabled flag is saved so completing the repair can restore it.
            // occupant.State is still the previous state, so a building damaged while Complete
            // goes through EnableBuilding's Complete branch, which rebuilds its slots. With
            // WasDamaged now set, that rebuild lowers every active slot to Manual priority.
            case FieldOccupantState.Damaged:
                occupant.Cold->WasDamaged = true;
                occupant.Cold->WasDisabled = occupant.Disabled;
                occupant.Disabled = false;
                occupant.Hot->SpriteState.SetDamaged(true);
                EnableBuilding(world, occupant, false);

                if (world.Field(occupant.Position)->OccupantID == occupant.ID)
                {
                    if (occupant.HasFunction(BuildingFunction.Road))
                    {
                        world.Field(occupant.Position)->MovementSpeed = 1.0f;
                    }
                }

                if (occupant.HasFunction(BuildingFunction.Housing))
                {
                    byte pos = occupant.Cold->Housing.Positions;
                    occupant.Cold->Housing.Positions = 0;
                    world.Productivity.CalculateTotalHousing(world, -pos);
                }

                CleanMissionCooldown(occupant, world);
                occupant.ClearWork();
                break;
            // Deletion only resets the road speed of a cell still owned by this occupant and
            // cleans up mission state; the grid and slots are handled by the deletion sweep.
            case FieldOccupantState.Delete:
                if (world.Field(occupant.Position)->OccupantID == occupant.ID)
                {
                    if (occupant.HasFunction(BuildingFunction.Road))
                    {
                        world.Field(occupant.Position)->MovementSpeed = 1.0f;
                    }
                }

                CleanMissionCooldown(occupant, world);
                break;
            default:
                // An unlisted state throws, naming the state.
                throw new ArgumentOutOfRangeException(nameof(state), state, null);
        }
    }

    /// <summary>
    /// For mission-giving buildings, each mission's cooldown registration is reset if this building
    /// requested it and it is delayed. The first world interaction tied to this building is cleaned
    /// up, and a food-throw interaction also clears FoodThrowStarted.
    /// </summary>
    public static void CleanMissionCooldown(FieldOccupant occupant, World world)
    {
        if (occupant.HasFunction(BuildingFunction.AnimalMissionGiver))
        {
            foreach (var mission in occupant.Settings.Building.Mission.Missions)
            {
                var registration = world.Animal.AnimalMissionCooldowns[mission.ID];
                if (registration.Requester == occupant.ID && registration.Delayed)
                {
                    registration.Delayed = false;
                    registration.StartTime = 0;
                    registration.Cooldown = 0;
                    registration.Requester = FieldOccupantID.None;
                }

                var interaction = world.Animal.AnimalWorldInteractions
                    .Where(i => i.OccupantId == occupant.ID)
                    .FirstOrDefault();

                if (interaction != null)
                {
                    if (interaction is OnbuFoodThrow)
                    {
                        world.Animal.FoodThrowStarted = false;
                    }

                    interaction.CleanUp();
                }
            }
        }
    }

    /// <summary>
    /// Each toggle writes one Cold flag and then rebuilds the slots. The rebuild returns early
    /// unless the building is Complete, so toggles made in other states take effect when the
    /// building completes.
    /// </summary>
    public static unsafe void TogglePlantation(World world, FieldOccupant occupant, bool activate)
    {
        occupant.Cold->PlantationEnabled = activate;
        UpdateBuildingResourceSlots(world, occupant);
    }

    /// <summary>
    /// Changing the seed changes which resource the plantation takes as input and which collected
    /// product is excluded from output.
    /// </summary>
    public static unsafe void SwitchSeed(World world, FieldOccupant occupant, byte newSeedIndex)
    {
        occupant.Cold->Plantation_SeedIndex = newSeedIndex;
        UpdateBuildingResourceSlots(world, occupant);
    }

    public static unsafe void ToggleCollection(World world, FieldOccupant occupant, bool activate)
    {
        occupant.Cold->CollectionEnabled = activate;
        UpdateBuildingResourceSlots(world, occupant);
    }

    public static unsafe void ToggleService(World world, FieldOccupant occupant, bool activate)
    {
        occupant.Cold->ServiceEnabled = activate;
        UpdateBuildingResourceSlots(world, occupant);
    }

    public static unsafe void ToggleToolUsage(World world, FieldOccupant occupant, bool activate)
    {
        occupant.Cold->ToolUsageEnabled = activate;
        UpdateBuildingResourceSlots(world, occupant);
    }

    /// <summary>
    /// The desired slot configuration for one resource, as computed by UpdateBuildingResourceSlots
    /// before it is compared with the real slot.
    /// </summary>
    private struct ResourceSlotPrototype
    {
        public SlotType Type;
        public Priority Priority;
    }

    /// <summary>
    /// Scratch table indexed by resource ID. It is sized from world.ResourceSlots.Length on first
    /// use and reused by every later call, so no allocation happens after the first.
    /// </summary>
    private static ResourceSlotPrototype[] _tmpSlots;

    /// <summary>
    /// Type bits are OR-ed, so a resource requested as Input by one function and as Output by
    /// another ends up with both bits; the priority is always set to Medium.
    /// </summary>
    private static void SetTmpSlot(ResourceSetting resource, SlotType type)
    {
        _tmpSlots[(int) resource.ID].Type |= type;
        _tmpSlots[(int) resource.ID].Priority = Priority.Medium;
    }

    /// <summary>
    /// Rebuilds a building's slots in three passes. First, the desired type and priority per
    /// resource are collected from each active function. Second, the disabled and damaged overrides
    /// are applied. Third, only the real slots that differ from the desired table are changed.
    /// Outside Complete it does nothing unless ignoreStateCheck is set.
    /// </summary>
    public static unsafe void UpdateBuildingResourceSlots(World world, FieldOccupant occupant,
        bool ignoreStateCheck = false)
    {
        if (occupant.State != FieldOccupantState.Complete && !ignoreStateCheck)
        {
            return;
        }

        if (_tmpSlots == null)
        {
            _tmpSlots = new ResourceSlotPrototype[world.ResourceSlots.Length];
        }

        // Cleared on every call so entries from the previously processed building do not leak into
        // this one.
        Utilities.ArrayUtil.Clear(_tmpSlots);

        var building = occupant.Settings.Building;
        // Collection buildings get an Output slot for each product of their collect targets.
        // isPlantsOwnSeed ends true when no plantation seed is set or the product differs from it,
        // so a product that is also the planted seed gets no Output slot here.
        if (occupant.HasFunction(BuildingFunction.Collection) && occupant.Cold->CollectionEnabled)
        {
            ResourceAmount plantCost = new ResourceAmount();
            if (occupant.HasFunction(BuildingFunction.Plantation) &&
                occupant.Cold->PlantationEnabled)
            {
                plantCost =
                    building.Plantation.PlantSettings[
                            occupant.Cold->Plantation_SeedIndex]
                        .Seed;
            }

            var plantsToCollectFrom = building.Collection.CollectTargets;
            for (int index = 0; index < plantsToCollectFrom.Length; index++)
            {
                if (plantsToCollectFrom[index].Plant.Function.Has(PlantFunction.Collectable))
                {
                    var plantSettings = plantsToCollectFrom[index].Plant;
                    foreach (var plantProduct in plantSettings.Collectable.Resources)
                    {
                        bool isPlantsOwnSeed = true;
                        if (plantCost.Resource != null)
                        {
                            isPlantsOwnSeed = plantCost.Resource.ID != plantProduct.Resource.ID;
                        }

                        if (isPlantsOwnSeed)
                        {
                            SetTmpSlot(plantProduct.Resource, SlotType.Output);
                        }
                    }
                }
            }
        }

        if (occupant.HasFunction(BuildingFunction.Gathering) && occupant.Cold->GatheringEnabled)
        {
            var gatherResources = building.Gathering.GatherResources;
            foreach (GatherResource gatherResource in gatherResources)
            {
                SetTmpSlot(gatherResource.Resource, SlotType.Output);
            }
        }

        // A plantation that needs seeds gets an Input slot for the selected seed's resource.
        if (occupant.HasFunction(BuildingFunction.Plantation) &&
            occupant.Cold->PlantationEnabled)
        {
            var plantSetting = building.Plantation.PlantSettings[
                occupant.Cold->Plantation_SeedIndex];

            if (plantSetting.RequireSeedResource)
            {
                SetTmpSlot(plantSetting.Seed.Resource, SlotType.Input);
            }
        }

        // An index of 255 skips this block. Otherwise the selected recipe's ingredients become
        // inputs, and its product becomes an output when it produces a resource.
        if (occupant.HasFunction(BuildingFunction.Production) &&
            occupant.Cold->Production_ProductionIndex != 255)
        {
            var productionItem = building.Production.Products[
                occupant.Cold->Production_ProductionIndex];

            for (int i = 0; i < productionItem.Ingredients.Length; i++)
            {
                var cost = productionItem.Ingredients[i];
                SetTmpSlot(cost.Resource, SlotType.Input);
            }

            if (productionItem.HasProductionType(BuildingProductionSettings.ProductionType.Resource))
            {
                SetTmpSlot(productionItem.Product, SlotType.Output);
            }
        }

        // Storage entries are assigned outright, replacing any bits set above. A slot flagged
        // DisableForStorage is made output-only so it can be emptied but not refilled.
        // OutputToEatOnly is written directly to the real slot.
        if (occupant.HasFunction(BuildingFunction.Storage))
        {
            ResourceSetting[] storedResources = building.Storage.StoreEverything
                ? Game.Settings.Resources
                : building.Storage.Resources;
            for (int i = 0; i < storedResources.Length; i++)
            {
                var slot = world.ResourceSlot(storedResources[i].ResourceID,
                    occupant.Position);
                slot->OutputToEatOnly = building.Storage.UseStoredRessourcesToEatOnly;
                if (slot->DisableForStorage)
                {
                    _tmpSlots[(int) storedResources[i].ID] = new ResourceSlotPrototype
                    {
                        Type = SlotType.Output,
                        Priority = Priority.Medium
                    };
                }
                else
                {
                    _tmpSlots[(int) storedResources[i].ID] = new ResourceSlotPrototype
                    {
                        Type = SlotType.InputOutput,
                        Priority = Priority.Medium
                    };
                }
            }
        }

        // Buildings with limited charges take their recharge resource as input, or every resource
        // belonging to the recharge resource group.
        if (occupant.HasLimitedCharges())
        {
            var workerRecharge = occupant.Settings.Building.WorkerRecharge;
            if (workerRecharge.Type == ResourceType.Resource)
            {
                SetTmpSlot(workerRecharge.Resource, SlotType.Input);
            }
            else
            {
                var resources = Game.Settings.Resources;
                for (int i = 0; i < resources.Length; i++)
                {
                    if (resources[i].IsInGroup(workerRecharge.ResourceGroup.ID))
                    {
                        SetTmpSlot(resources[i], SlotType.Input);
                    }
                }
            }
        }

        if (occupant.HasFunction(BuildingFunction.Mining) && occupant.Cold->MiningEnabled)
        {
            // Mining buildings output the resource of the occupant they mine, assigned outright.
            _tmpSlots[(int) occupant.Settings.Building.Mining.MiningOccupant.Plant.Mining.MiningResource.ResourceID] =
                new ResourceSlotPrototype
                {
                    Type = SlotType.Output,
                    Priority = Priority.Medium
                };
        }

        if (occupant.HasFunction(BuildingFunction.AnimalMissionGiver))
        {
            foreach (var animalMission in occupant.Settings.Building.Mission.Missions)
            {
                if (animalMission.RequiredResources != null)
                {
                    foreach (var cost in animalMission.RequiredResources)
                    {
                        SetTmpSlot(cost.Resource, SlotType.Input);
                    }
                }
            }
        }

        // The tool slot is assigned outright as a Manual-priority input.
        if (occupant.UsesTool())
        {
            _tmpSlots[(int) occupant.Settings.Building.Tool.Tool.ResourceID] =
                new ResourceSlotPrototype
                {
                    Type = SlotType.Input,
                    Priority = Priority.Manual
                };
        }

        // A disabled building turns every active entry into a no-priority output, so its stock is
        // cleared or handed out by the loop below. Stacks on its plot are raised to High priority,
        // presumably so they are picked up.
        if (occupant.Disabled)
        {
            for (int i = 0; i < _tmpSlots.Length; ++i)
            {
                if (_tmpSlots[i].Priority != Priority.No)
                {
                    _tmpSlots[i].Type = SlotType.Output;
                    _tmpSlots[i].Priority = Priority.No;
                }
            }

            if (occupant.Cold->HasPlot && occupant.HasFunction(BuildingFunction.Collection))
            {
                var field = WorldIterators.GridCircle(world, occupant.Position, occupant.Settings.Size,
                    occupant.Settings.Building.Radius);
                foreach (GridPosition position in field)
                {
                    if (world.Field(position)->PlotID == occupant.ID)
                    {
                        if (WorldUtil.GetFieldOccupant(world, position, out FieldOccupant fieldOccupant))
                        {
                            if (fieldOccupant.Type == OccupantType.ResourceStack)
                            {
                                var resSlot = ResourceSystem.GetResourceSlot(world, fieldOccupant.Position,
                                    fieldOccupant.Cold->StackedResource);
                                resSlot->SetPriority(world, Priority.High);
                            }
                        }
                    }
                }
            }
        }
        // A damaged building keeps its slot types but lowers every active slot to Manual priority.
        if(occupant.Cold->WasDamaged)
        {
             for (int i = 0; i < _tmpSlots.Length; ++i)
             {
                if (_tmpSlots[i].Priority != Priority.No)
                {
                    _tmpSlots[i].Priority = Priority.Manual;
                }
             }
        }
        // Only slots whose type or priority differs from the desired table are touched. Example: a
        // Medium input holding 4 units that becomes No priority is turned into a High-priority
        // output so the 4 units can leave; with 0 units it is cleared instead.
        for (int i = 0; i < world.ResourceSlots.Length; ++i)
        {
            var oldSlot = world.ResourceSlot(new ResourceID(i), occupant.Position);
            var newSlot = _tmpSlots[i];
            if (newSlot.Type != oldSlot->Type || newSlot.Priority != oldSlot->Priority)
            {
                if (newSlot.Priority == Priority.No)
                {
                    if (oldSlot->Amount == 0)
                    {
                        oldSlot->Clear(world);
                    }
                    else
                    {
                        oldSlot->ChangeToOutput(world, Priority.High);
                    }
                }
                else
                {
                    // Capacity comes from the building's ResourceSlotSize, except the tool slot,
                    // which uses ToolCapacity. The current amount is passed along so existing
                    // stock is kept.
                    int slotCapacity = building.ResourceSlotSize;
                    if (occupant.Settings.Building.Tool.Tool != null &&
                        i == (int) occupant.Settings.Building.Tool.Tool.ResourceID)
                    {
                        slotCapacity = occupant.Settings.Building.Tool.ToolCapacity;
                    }

                    oldSlot->ChangeProperties(world, newSlot.Type, newSlot.Priority, slotCapacity,
                        oldSlot->Amount);
                }
            }
        }
    }

    /// <summary>
    /// A Complete building is set to Damaged and then straight into Construction, which runs as
    /// repair work because WasDamaged is now set and keeps the slots because the previous state is
    /// Damaged. A building in Deconstruction is destroyed outright. Other states and non-buildings
    /// are ignored.
    /// </summary>
    public static void DamageBuilding(World world, FieldOccupant occupant,
        bool sendNotification = true)
    {
        if (occupant.Type == OccupantType.Building)
        {
            switch (occupant.State)
            {
                case FieldOccupantState.Complete:

                    ApplyState(world, occupant, FieldOccupantState.Damaged);

                    if (sendNotification)
                    {
                        UISystem.ShowNotification(world, Game.Settings.Notifications.BuildingCollapsed,
                            "BuildingName", occupant.Settings.Name.ToStringNoRTL());
                    }

                    ApplyState(world, occupant, FieldOccupantState.Construction);
                    break;
                case FieldOccupantState.Deconstruction:
                    ApplyState(world, occupant, FieldOccupantState.Destroyed);
                    break;
            }
        }
    }

    /// <summary>
    /// Sends Complete or Damaged buildings into Deconstruction; other states are ignored.
    /// </summary>
    public static void DestroyBuilding(World world, FieldOccupant occupant)
    {
        if (occupant.Type == OccupantType.Building)
        {
            switch (occupant.State)
            {
                case FieldOccupantState.Complete:
                    ApplyState(world, occupant, FieldOccupantState.Deconstruction);
                    break;
                case FieldOccupantState.Damaged:
                    ApplyState(world, occupant, FieldOccupantState.Deconstruction);
                    break;
            }
        }
    }

    /// <summary>
    /// Because &amp;&amp; binds tighter than ||, the value flag only gates the Deconstruction and
    /// Complete checks. Buildings in Construction, MaterialGather or CleanConstructionSite are
    /// cancelled whatever value is, and Damaged buildings are destroyed whatever value is. Example:
    /// value true on a Construction building calls CancelConstruction.
    /// </summary>
    public static void MarkForDestruction(World world, FieldOccupant occupant, bool value)
    {
        if (occupant.Type != OccupantType.Building)
        {
            return;
        }

        if (value == false && occupant.State == FieldOccupantState.Deconstruction ||
            occupant.State == FieldOccupantState.Construction ||
            occupant.State == FieldOccupantState.MaterialGather ||
            occupant.State == FieldOccupantState.CleanConstructionSite)
        {
            CancelConstruction(world, occupant);
        }
        else if (value && occupant.State == FieldOccupantState.Complete ||
                 occupant.State == FieldOccupantState.Damaged)
        {
            DestroyBuilding(world, occupant);
        }
    }

    /// <summary>
    /// Unwinds a building depending on how far it has got. A clean-up site is destroyed and its
    /// neighbours are unmarked. A gathering site is destroyed, and its delivered materials are
    /// refunded by the Destroyed entry. Construction either returns to a damaged building that is
    /// then deconstructed (on a repair) or is destroyed with a full refund. Deconstruction either
    /// resumes the repair or returns the building to Complete.
    /// </summary>
    public static unsafe void CancelConstruction(World world, FieldOccupant occupant)
    {
        if (occupant.State == FieldOccupantState.CleanConstructionSite)
        {
            occupant.ClearWorkAndCancelTasks(world);
            ApplyState(world, occupant, FieldOccupantState.Destroyed);

            var neigh = WorldIterators.OccupantRect(world, occupant.Position, occupant.Settings.Size);
            foreach (var neighbour in neigh)
            {
                if (neighbour.ID != occupant.ID)
                {
                    MarkForCollection(world, neighbour, false);
                    MarkForDestruction(world, neighbour, false);
                }
            }
        }
        else if (occupant.State == FieldOccupantState.MaterialGather)
        {
            occupant.ClearWorkAndCancelTasks(world);
            ApplyState(world, occupant, FieldOccupantState.Destroyed);
        }
        else if (occupant.State == FieldOccupantState.Construction)
        {
            occupant.ClearWorkAndCancelTasks(world);
            if (occupant.Cold->WasDamaged)
            {
                ApplyState(world, occupant, FieldOccupantState.Damaged);
                ApplyState(world, occupant, FieldOccupantState.Deconstruction);
            }
            else
            {
                // Set before Destroyed is applied, so the refund there returns the full
                // construction cost instead of half.
                occupant.Cold->ConstructionCanceled = true;
                ApplyState(world, occupant, FieldOccupantState.Destroyed);
            }
        }
        else if (occupant.State == FieldOccupantState.Deconstruction)
        {
            occupant.ClearWorkAndCancelTasks(world);
            if (occupant.Cold->WasDamaged)
            {
                ApplyState(world, occupant, FieldOccupantState.Damaged);
                ApplyState(world, occupant, FieldOccupantState.Construction);
            }
            else
            {
                // Workers are restored before Complete is applied. The Complete entry coming from
                // Deconstruction skips its default-worker setup.
                occupant.TargetWorkerCount = occupant.Settings.Building.DefaultWorkerCount;
                ApplyState(world, occupant, FieldOccupantState.Complete);
            }
        }
    }

    /// <summary>
    /// Applies only the change between the current and the previous climate setting to every cell
    /// in the radius, so repeated updates do not stack. Example: previous 0 and current 2 adds +2
    /// to each cell; changing to -1 later adds -3, for a net -1.
    /// </summary>
    public static unsafe void UpdateBuildingClimateControl(World world, FieldOccupant occupant)
    {
        if (occupant.Type != OccupantType.Building || !occupant.HasFunction(BuildingFunction.ClimateControl))
        {
            return;
        }

        if (occupant.Cold->ClimateControlTemperature != occupant.Cold->PreviousClimateControlTemperature)
        {
            var neighbourhood = WorldIterators.GridCircle(world, occupant.Position, occupant.Settings.Size,
                occupant.Settings.Building.Radius);
            foreach (GridPosition position in neighbourhood)
            {
                world.Field(position)->TemperatureChange += (sbyte) (occupant.Cold->ClimateControlTemperature -
                                                                     occupant.Cold->PreviousClimateControlTemperature);
            }

            occupant.Cold->PreviousClimateControlTemperature = occupant.Cold->ClimateControlTemperature;
        }
    }

    #endregion

    #region Animal Missions

    /// <summary>
    /// Returns the ID of the first occupant that passes filter and is ready for a mission, or None.
    /// </summary>
    public static FieldOccupantID GetAvailableAnimalMissionSquad(World world, AnimalMission mission,
        Func<FieldOccupant_Hot, bool> filter)
    {
        var iterator = world.FieldOccupants.GetIterator(filter);

        while (iterator.Next())
        {
            var current = iterator.Current;
            if (IsReadyForAnimalMission(world, current))
            {
                return current.ID;
            }
        }

        return FieldOccupantID.None;
    }

    /// <summary>
    /// Ready means complete, enabled and idle, with a positive worker target, at least
    /// MinWorkerCount workers (and at least one), all of them employed.
    /// </summary>
    public static unsafe bool IsReadyForAnimalMission(World world, FieldOccupant occupant)
    {
        if (occupant.State == FieldOccupantState.Complete
            && !occupant.Disabled
            && occupant.TargetWorkerCount > 0
            && occupant.Cold->Work.Type == WorkType.None
            && occupant.WorkerCount >= occupant.Settings.Building.MinWorkerCount
            && occupant.WorkerCount > 0
            && occupant.AreAllWorkersEmployed(world))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns -1 when the occupant is not running an animal mission.
    /// </summary>
    public static float GetAnimalMissionProgress(World world, FieldOccupantID occupantId)
    {
        return GetMissionProgress(world, occupantId, WorkType.AnimalMission);
    }

    /// <summary>
    /// Locks the current workers in by setting the target to their count and stores the mission ID.
    /// It starts employment work with a random duration, removes the mission's required resources
    /// from the building's slots, and then starts the food-throw or doctor-balloon interaction when
    /// the mission has one.
    /// </summary>
    public static unsafe void SendWorkersOnAnimalMission(World world, FieldOccupant occupant, AnimalMission mission)
    {
        if (!IsReadyForAnimalMission(world, occupant) || occupant.Disabled)
        {
            return;
        }

        occupant.TargetWorkerCount = occupant.WorkerCount;
        occupant.Cold->AnimalMissionId = mission.ID;
        occupant.AddEmploymentWork(WorkType.AnimalMission, mission.Duration.Random(), occupant.WorkerCount);

        //Consume Resources
        for (int i = 0; i < mission.RequiredResources.Length; i++)
        {
            ResourceAmount required = mission.RequiredResources[i];
            ResourceSystem.GetResourceSlot(world, occupant.Position, required.Resource.ResourceID)
                ->TryRemoveUnreservedResources(world, required.Amount);
        }

        //Start interaction
        if (mission.HasWorldInteractionSetting)
        {
            if (mission.InteractionSetting is OnbuFoodThrowSetting)
            {
                AnimalSystem.ThrowFood(world, occupant);
            }

            if (mission.InteractionSetting is OnbuDoctorBalloonSetting doctorBalloonSetting)
            {
                AnimalSystem.SendDoctorBalloon(world, doctorBalloonSetting.Location, mission.Duration.Random(),
                    occupant);
            }
        }
    }

    /// <summary>
    /// Clears the mission work and schedules the mission's global event.
    /// </summary>
    public static unsafe void CompleteAnimalMission(World world, FieldOccupant occupant)
    {
        AnimalMission mission = Game.Settings.AnimalMissions[occupant.Cold->AnimalMissionId];

        occupant.ClearWork();
        GlobalEventSystem.ScheduleEvent(world, mission);
    }

    #endregion

    #region Building Production

    /// <summary>
    /// Releases what ExecuteStartProduction reserved: output storage, using the version saved at
    /// reservation time, and each ingredient reservation, using the slot's current version. Then
    /// clears the work. It reads the current production index, so it must run before that index
    /// changes.
    /// </summary>
    public static unsafe void AbortProductionWork(World world, FieldOccupant occupant)
    {
        var item = occupant.Settings.Building.Production.Products[
            occupant.Cold->Production_ProductionIndex];

        if (item.HasProductionType(BuildingProductionSettings.ProductionType.Resource))
        {
            ResourceSystem
                .GetResourceSlot(world, occupant.Position, item.Product.ResourceID)
                ->TryRemoveStorageReservation(world, occupant.ID, item.ProductCount,
                    occupant.CurrentProductionReservationVersion);
        }

        for (int i = 0; i < item.Ingredients.Length; i++)
        {
            var cost = item.Ingredients[i];
            ResourceSlot* slot = ResourceSystem.GetResourceSlot(world, occupant.Position, cost.Resource.ResourceID);
            slot->TryRemoveResourceReservation(world, occupant.ID, cost.Amount, slot->Version);
        }

        occupant.ClearWork();
    }

    /// <summary>
    /// Rebuilds the slots if the output slot has fallen to No priority. When the work finishes, it
    /// delivers the result: a reserved resource, a new worker or stat changes. On success the
    /// reserved ingredients are consumed; otherwise only the reservations are released. Unfinished
    /// work with a zero multiplier reports LowProductivity.
    /// </summary>
    public static unsafe void UpdateProductionWork(World world, FieldOccupant occupant)
    {
        BuildingProductionSettings.ProductionItem item = occupant.Settings.Building.Production.Products[
            occupant.Cold->Production_ProductionIndex];

        if (item.HasProductionType(BuildingProductionSettings.ProductionType.Resource))
        {
            if (ResourceSystem
                    .GetResourceSlot(world, occupant.Position, item.Product.ResourceID)->Priority ==
                Priority.No)
            {
                UpdateBuildingResourceSlots(world, occupant);
            }
        }

        if (occupant.Cold->Work.Finished)
        {
            bool success = false;
            if (item.HasProductionType(BuildingProductionSettings.ProductionType.Resource))
            {
                // Success for a resource product depends on adding the product into the storage
                // reserved at start, matched by the saved reservation version.
                success = ResourceSystem
                    .GetResourceSlot(world, occupant.Position, item.Product.ResourceID)
                    ->TryAddReservedResources(world, occupant.ID, item.ProductCount,
                        occupant.CurrentProductionReservationVersion);
                // Produced food is counted in the food production statistics.
                if (item.Product.IsInGroup(Game.Settings.UpkeepSettings.FoodResource.ID))
                {
                    world.Statistics.FoodProductionStat.Add(item.ProductCount, world.Time.Time);
                }
            }

            if (item.HasProductionType(BuildingProductionSettings.ProductionType.Worker))
            {
                var worker = WorldUtil.CreateWorker(
                    world, item.Worker, occupant.Position.ToVector2, world.BiomeTrack.CurrentBiome);
                WorkerSystem.TryAssignRandomMoveTask(worker, world);
                success = true;
            }

            if (item.HasProductionType(BuildingProductionSettings.ProductionType.AnimalStatChange))
            {
                for (int i = 0; i < item.StatChanges.Length; i++)
                {
                    item.StatChanges[i].Apply(world);
                }

                success = true;
            }

            if (success)
            {
                for (int i = 0; i < item.Ingredients.Length; i++)
                {
                    var cost = item.Ingredients[i];
                    ResourceSlot* slot =
                        ResourceSystem.GetResourceSlot(world, occupant.Position, cost.Resource.ResourceID);
                    slot->TryRemoveReservedResources(world, occupant.ID, cost.Amount, slot->Version);
                    // Food consumed as an ingredient is subtracted from the same statistic.
                    if (cost.Resource.IsInGroup(Game.Settings.UpkeepSettings.FoodResource.ID))
                    {
                        world.Statistics.FoodProductionStat.Add(-cost.Amount, world.Time.Time);
                    }
                }
            }
            else
            {
                for (int i = 0; i < item.Ingredients.Length; i++)
                {
                    var cost = item.Ingredients[i];
                    ResourceSlot* slot =
                        ResourceSystem.GetResourceSlot(world, occupant.Position, cost.Resource.ResourceID);
                    slot->TryRemoveResourceReservation(world, occupant.ID, cost.Amount, slot->Version);
                    if (cost.Resource.IsInGroup(Game.Settings.UpkeepSettings.FoodResource.ID))
                    {
                        world.Statistics.FoodProductionStat.Add(-cost.Amount, world.Time.Time);
                    }
                }
            }

            occupant.ClearWork();
        }
        else
        {
            if (FieldOccupantUtil.GetProductionWorkSpeedMultiplier(occupant, world) <= 0)
            {
                occupant.Cold->UpdateError = ErrorMessage.LowProductivity;
            }
        }
    }

    /// <summary>
    /// The automatic path: no worker and no job creation. The error found, or None, is stored as
    /// the building's UpdateError.
    /// </summary>
    public static unsafe void StartProductionIfConditionsAreMet(World world, FieldOccupant occupant)
    {
        ErrorMessage errorMessage = ErrorMessage.None;
        ExecuteStartProduction(world, occupant, false, null, ref errorMessage);
        occupant.Cold->UpdateError = errorMessage;
    }

    /// <summary>
    /// The worker path: returns subtasks for the worker, or null when there is nothing to do.
    /// </summary>
    public static SubTask[] StartProductionOrCreateJob(World world, FieldOccupant occupant, Worker worker,
        ref ErrorMessage errorMessage)
    {
        return ExecuteStartProduction(world, occupant, true, worker, ref errorMessage);
    }

    /// <summary>
    /// Runs ordered checks, each of which can return early: a valid recipe, positive work speed,
    /// enabled state, recent heartbeat or poop events, no running work, room for the output and
    /// enough free ingredients. It then checks stat conditions, reserves ingredients and output
    /// space, applies any tool bonus and starts the work. With createJob set, shortfalls become
    /// haul or fetch tasks for the worker instead of failures.
    /// </summary>
    private static unsafe SubTask[] ExecuteStartProduction(World world, FieldOccupant occupant, bool createJob,
        Worker worker, ref ErrorMessage errorMessage)
    {
        if (!FieldOccupantUtil.GetCurrentProductionItem(occupant, out var prodItem))
        {
            return null;
        }

        if (FieldOccupantUtil.GetProductionWorkSpeedMultiplier(occupant, world) <= 0)
        {
            errorMessage = ErrorMessage.LowProductivity;
            return null;
        }

        var prodSettings = occupant.Settings.Building;
        // A disabled building can still start work whose update type is Time.
        if (occupant.Disabled && occupant.Cold->Work.UpdateType != WorkUpdateType.Time)
        {
            return null;
        }

        // Heartbeat- or poop-driven recipes start only if the last such event is within one
        // production duration. Example: duration 10 with the last heartbeat at 100 is refused at
        // time 111.
        if ((occupant.Cold->Work.UpdateType == WorkUpdateType.Heartbeat &&
             world.Time.Time > world.Animal.LastHeartbeatTime + prodItem.ProductionDuration) ||
            (occupant.Cold->Work.UpdateType == WorkUpdateType.Poop &&
             world.Time.Time > world.Animal.LastPoopTime + prodItem.ProductionDuration))
        {
            return null;
        }

        // Work already running: worker jobs join the existing employment work, while automated
        // work and the automatic path get nothing.
        if (occupant.Cold->Work.Type != WorkType.None)
        {
            if (!createJob || occupant.Cold->Work.EmploymentType == EmploymentType.Automated)
            {
                return null;
            }

            return new SubTask[]
            {
                SubTask.MoveHiddenIfNecessary(worker, occupant),
                SubTask.Work(occupant.ID, WorkType.Production)
            };
        }

        if (prodItem.HasProductionType(BuildingProductionSettings.ProductionType.Resource))
        {
            //Do we have enough room to be able to store the produced resource
            ResourceSlot* productSlot = ResourceSystem.GetResourceSlot(world, occupant.Position,
                prodItem.Product.ResourceID);
            // Not enough free storage for the product: the automatic path reports StorageFull, and
            // the worker path gets a task to carry the product out, or StorageFull when no such
            // task can be made.
            if (productSlot->FreeStorageAmount < prodItem.ProductCount)
            {
                if (!createJob)
                {
                    errorMessage = ErrorMessage.StorageFull;
                    return null;
                }

                var tasks = JobSystem.CreateRemoveResourceTask(
                    world, worker, productSlot, occupant.Position);
                if (tasks == null)
                {
                    errorMessage = ErrorMessage.StorageFull;
                }

                return tasks;
            }
        }

        var ingredients = prodItem.Ingredients;
        for (int i = 0; i < ingredients.Length; i++) //Do we have enough resources in our storage
        {
            var cost = ingredients[i];
            ResourceSlot* costSlot = ResourceSystem.GetResourceSlot(world, occupant.Position,
                cost.Resource.ResourceID);
            // FreeResourceAmount excludes reserved units. The worker path gets a fetch task when
            // short; the automatic path returns without setting an error.
            if (costSlot->FreeResourceAmount < cost.Amount)
            {
                if (!createJob)
                {
                    return null;
                }

                var tasks = JobSystem.CreateFetchResourceTask(
                    world, worker, costSlot, occupant.Position);
                if (tasks == null)
                {
                    errorMessage = ErrorMessage.NoResourceAvailable;
                }

                return tasks;
            }
        }

        //Conditional checks
        if (!ConditionHelper.AreValid(prodItem.StatConditions, world))
        {
            return null;
        }

        // Ingredients and output space are reserved before the work is added. The output slot's
        // Version is saved so finishing or aborting can address this reservation.
        for (int i = 0; i < ingredients.Length; i++) //Reserve resources
        {
            var cost = ingredients[i];
            ResourceSystem.GetResourceSlot(world, occupant.Position, cost.Resource.ResourceID)
                ->ReserveResources(world, occupant.ID, cost.Amount);
        }

        if (prodItem.HasProductionType(BuildingProductionSettings.ProductionType.Resource))
        {
            ResourceSlot* productSlot = ResourceSystem.GetResourceSlot(world, occupant.Position,
                prodItem.Product.ResourceID);
            productSlot->ReserveStorage(world, occupant.ID, prodItem.ProductCount);
            occupant.CurrentProductionReservationVersion = productSlot->Version;
        }

        var toolSetting = prodSettings.Tool;
        float toolProductivityGain = 0.0f;
        // A tool is consumed per action. If its use succeeds, the duration is shortened by
        // ToolProductivityGain. Example: duration 10 with gain 0.3 becomes 7.
        if (FieldOccupantUtil.UsesTool(occupant))
        {
            if (FieldOccupantUtil.UseTool(occupant, world, toolSetting.ToolConsumptionPerAction))
            {
                toolProductivityGain = toolSetting.ToolProductivityGain;
            }
        }

        float productionDuration = prodItem.ProductionDuration -
                                   (prodItem.ProductionDuration * toolProductivityGain);
        WorkUpdateType updateType = prodItem.UpdateType;

        // Work not measured in time is rounded down to whole units. Example: 7.6 becomes 7.
        if (updateType != WorkUpdateType.Time)
        {
            productionDuration = Mathf.FloorToInt(productionDuration);
        }

        // Automatic recipes add automated work that UpdateOccupant counts down. Other recipes add
        // employment work for up to MaxWorkerCount workers, and the worker path returns move and
        // work tasks.
        if (prodItem.ProductionAutomatic)
        {
            // NOTE: for now automated work doesn't need an assigned worker
            occupant.AddAutomatedWork(WorkType.Production, productionDuration, updateType);
        }
        else
        {
            occupant.AddEmploymentWork(
                WorkType.Production, productionDuration, prodSettings.MaxWorkerCount, updateType);
            if (!createJob)
            {
                return null;
            }

            return new SubTask[]
            {
                SubTask.MoveHiddenIfNecessary(worker, occupant),
                SubTask.Work(occupant.ID, WorkType.Production)
            };
        }

        return null;
    }

    /// <summary>
    /// A running production is aborted before the index changes, because AbortProductionWork reads
    /// the current index to release that recipe's reservations. The slots are then rebuilt for the
    /// new recipe.
    /// </summary>
    public static unsafe void SwitchProduction(World world, FieldOccupant occupant, byte newActiveProductionIndex)
    {
        if (occupant.Cold->Work.Type == WorkType.Production)
        {
            AbortProductionWork(world, occupant);
        }

        occupant.Cold->Production_ProductionIndex = newActiveProductionIndex;
        UpdateBuildingResourceSlots(world, occupant);
    }

    #endregion

    #region Scavenging

    /// <summary>
    /// Returns the ID of the first scavenging building that is ready, or None.
    /// </summary>
    public static FieldOccupantID GetAvailableScavengingSquad(World world, ScavengingMission mission)
    {
        var iterator = world.FieldOccupants.GetIterator(
            (o) => o.HasFunction(BuildingFunction.Scavenging));

        while (iterator.Next())
        {
            var current = iterator.Current;
            if (IsReadyToScavenge(world, current))
            {
                return current.ID;
            }
        }

        return FieldOccupantID.None;
    }

    /// <summary>
    /// Counts every scavenging building that is currently ready.
    /// </summary>
    public static int GetNumberOfAvailableScavengingSquads(World world, ScavengingMission mission)
    {
        int amount = 0;
        var iterator = world.FieldOccupants.GetIterator(
            (o) => o.HasFunction(BuildingFunction.Scavenging));

        while (iterator.Next())
        {
            var current = iterator.Current;
            if (IsReadyToScavenge(world, current))
            {
                amount++;
            }
        }

        return amount;
    }

    /// <summary>
    /// Ready means complete and idle, with at least MinWorkerCount workers, all of them employed.
    /// </summary>
    public static unsafe bool IsReadyToScavenge(World world, FieldOccupant occupant)
    {
        if (occupant.State == FieldOccupantState.Complete
            && occupant.Cold->Work.Type == WorkType.None
            && occupant.WorkerCount >= occupant.Settings.Building.MinWorkerCount
            && occupant.AreAllWorkersEmployed(world))
        {
            return true;
        }

        return false;
    }

    public static List<FieldOccupant> GetStorageBuildings(World world)
    {
        return GetBuildings(world, o => o.HasFunction(BuildingFunction.Storage));
    }

    public static List<FieldOccupant> GetScavengingBuildings(World world)
    {
        return world.GetBuildings(o => o.HasFunction(BuildingFunction.Scavenging));
    }

    public static int GetNumberOfScavengingBuildings(World world)
    {
        return GetNumberOfBuilding(world, o => o.HasFunction(BuildingFunction.Scavenging));
    }

    /// <summary>
    /// Counts every occupant the filter accepts; the filter receives the occupant's hot data.
    /// </summary>
    public static int GetNumberOfBuilding(World world, Func<FieldOccupant_Hot, bool> filter)
    {
        int result = 0;
        var iterator = world.FieldOccupants.GetIterator(filter);

        while (iterator.Next())
        {
            ++result;
        }

        return result;
    }

    public static List<FieldOccupant> GetBuildings(this World world, Func<FieldOccupant_Hot, bool> filter)
    {
        var result = new List<FieldOccupant>();
        var iterator = world.FieldOccupants.GetIterator(filter);

        while (iterator.Next())
        {
            var current = iterator.Current;
            result.Add(current);
        }

        return result;
    }

    /// <summary>
    /// Returns the work percentage when the occupant exists, is Complete and is running the given
    /// work type; otherwise returns -1.
    /// </summary>
    public static unsafe float GetMissionProgress(World world, FieldOccupantID occupantId, WorkType work)
    {
        if (WorldUtil.GetFieldOccupant(world, occupantId, out FieldOccupant occupant) &&
            occupant.State == FieldOccupantState.Complete &&
            occupant.Cold->Work.Type == work)
        {
            return occupant.Cold->Work.Percentage;
        }

        return -1;
    }

    public static float GetScavengingProgress(World world, FieldOccupantID occupantId)
    {
        return GetMissionProgress(world, occupantId, WorkType.Scavenging);
    }

    /// <summary>
    /// The distance from the player's world-map position is divided by ViewRadius and passed
    /// through the distance-factor curve, which scales the mission's own or the default duration.
    /// Example: distance 50 with radius 100 evaluates the curve at 0.5; a factor of 1.2 on a
    /// duration of 60 gives 72.
    /// </summary>
    public static float CalculateMissionDuration(World world, ScavengingMission mission, Vector3 locationPosition)
    {
        float distanceToWorldMapCenter = Vector3.Distance(locationPosition, world.WorldMap.PlayerPosition);
        float distanceModifier =
            Game.Settings.WorldMapSettings.MissionTimeDistanceFactor.Evaluate(distanceToWorldMapCenter /
                                                                              Game.Settings.WorldMapSettings
                                                                                  .ViewRadius);
        return (mission.CustomDuration
                   ? mission.Duration
                   : Game.Settings.WorldMapSettings.DefaultMissionDuration) * distanceModifier;
    }

    /// <summary>
    /// Returns false if the building is not ready. Otherwise it locks the current workers in,
    /// stores the mission ID and seed, and starts employment work of the given duration.
    /// </summary>
    public static unsafe bool SendWorkersOnScavengingMission(World world, FieldOccupant occupant,
        ScavengingMission mission, int seed, float duration)
    {
        if (!IsReadyToScavenge(world, occupant))
        {
            return false;
        }

        occupant.TargetWorkerCount = occupant.WorkerCount;
        occupant.Cold->ScavengingMissionId = mission.ID;
        occupant.Cold->ScavengingMissionSeed = seed;
        occupant.AddEmploymentWork(WorkType.Scavenging, duration, occupant.WorkerCount);

        return true;
    }

    /// <summary>
    /// Clears the work and resets the mission ID to -1 and the seed to 0.
    /// </summary>
    public static unsafe void CompleteScavenging(World world, FieldOccupant occupant)
    {
        occupant.ClearWork();
        occupant.Cold->ScavengingMissionId = -1;
        occupant.Cold->ScavengingMissionSeed = 0;
    }

    /// <summary>
    /// Looks up the active global event tied to this building. When the work finishes, a mission
    /// without a decision schedules its event and completes at once. A mission with a decision
    /// schedules its event only if none is active yet, using the stored seed, and the building
    /// completes once that event's decision has been made.
    /// </summary>
    private static unsafe void UpdateScavenging(World world, FieldOccupant occupant)
    {
        var evt = world.GlobalEvents.ActiveEvents.FirstOrDefault(e => e.ScavengingBuildingId == occupant.ID);

        if (occupant.Cold->Work.Type == WorkType.Scavenging && occupant.Cold->Work.Finished)
        {
            ScavengingMission scavengingMission = Game.Settings.ScavengingMissions[occupant.Cold->ScavengingMissionId];

            if (!scavengingMission.Outcome.Decision.Enabled)
            {
                GlobalEventSystem.ScheduleEvent(world, scavengingMission, occupant.ID);
                CompleteScavenging(world, occupant);
            }
            else if (evt == null)
            {
                GlobalEventSystem.ScheduleEvent(world, scavengingMission, occupant.ID,
                    (int) occupant.Cold->ScavengingMissionSeed);
            }
        }

        if (evt != null && evt.DecisionMade)
        {
            CompleteScavenging(world, occupant);
        }
    }

    #endregion

    #endregion

    #region Parasites

    /// <summary>
    /// Delegates to UpdateState_Parasite, whose switch has no cases, so a parasite's update adds
    /// nothing beyond the shared work, effects and custom behaviours in UpdateOccupant.
    /// </summary>
    public static void UpdateParasite(World world, FieldOccupant occupant)
    {
        UpdateState_Parasite(world, occupant);
    }

    public static void UpdateState_Parasite(World world, FieldOccupant occupant)
    {
        switch (occupant.State)
        {
        }
    }

    private static void ApplyState_Parasite(World world, FieldOccupant occupant, FieldOccupantState state)
    {
    }

    #endregion

    #region Plants

    #region General Plants

    /// <summary>
    /// Runs the handler for each function the plant has, in fixed order, and then the plant state
    /// machine.
    /// </summary>
    public static void UpdatePlant(World world, FieldOccupant occupant)
    {
        if (occupant.HasFunction(PlantFunction.LifeCycle))
        {
            UpdatePlantLifeCycle(world, occupant);
        }

        if (occupant.HasFunction(PlantFunction.Reproducible))
        {
            UpdatePlantReproduction(world, occupant);
        }

        if (occupant.HasFunction(PlantFunction.Collectable))
        {
            UpdatePlantCollection(world, occupant);
        }

        if (occupant.HasFunction(PlantFunction.Infector))
        {
            UpdatePlantInfection(world, occupant);
        }

        if (occupant.HasFunction(PlantFunction.MiningSpot))
        {
            UpdatePlantMining(world, occupant);
        }

        UpdateState_Plant(world, occupant);
    }

    #region State Transitions

    /// <summary>
    /// Planting work finishing in Construction moves the plant to Complete. Deconstruction with no
    /// work left moves it to Destroyed, and Destroyed deletes it. The other known states do
    /// nothing, and unknown ones throw.
    /// </summary>
    public static unsafe void UpdateState_Plant(World world, FieldOccupant occupant)
    {
        switch (occupant.State)
        {
            case FieldOccupantState.MaterialGather:
            case FieldOccupantState.Complete:
            case FieldOccupantState.Delete:
            case FieldOccupantState.CleanConstructionSite:
            case FieldOccupantState.Damaged:
                break;
            case FieldOccupantState.Construction:
                if (occupant.Cold->Work.Type == WorkType.Plantation &&
                    occupant.Cold->Work.Finished)
                {
                    occupant.ClearWork();
                    ApplyState(world, occupant, FieldOccupantState.Complete);
                }

                break;
            case FieldOccupantState.Deconstruction:
                if (occupant.Cold->Work.Required <= 0)
                {
                    ApplyState(world, occupant, FieldOccupantState.Destroyed);
                }

                break;
            case FieldOccupantState.Destroyed:
                WorldUtil.DeleteOccupant(world, occupant);
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Entering Complete resets priority and starts the work for the first matching function, in
    /// this order: life cycle, reproduction, mining spot, infector. A reproducing infector first
    /// tries to start infection and starts reproduction only if no infectable plant is in range.
    /// </summary>
    private static unsafe void ApplyState_Plants(World world, FieldOccupant occupant, FieldOccupantState state)
    {
        switch (state)
        {
            case FieldOccupantState.Complete:
                occupant.Cold->Priority = 0;

                if (occupant.HasFunction(PlantFunction.LifeCycle))
                {
                    StartPlantLifeCycle(world, occupant);
                }
                else if (occupant.HasFunction(PlantFunction.Reproducible))
                {
                    if (occupant.HasFunction(PlantFunction.Infector) &&
                        SwitchToInfection(world, occupant))
                    {
                        break;
                    }

                    float reproductionTime = GetPlantReproductionTime(world, occupant, out int peerAmount);
                    occupant.AddAutomatedWork(WorkType.Reproduction, reproductionTime);
                }
                else if (occupant.HasFunction(PlantFunction.MiningSpot))
                {
                    var miningSettings = occupant.Settings.Plant.Mining;
                    // A mining spot exposes its whole reserve as a Manual-priority output slot.
                    // When that slot runs empty, UpdatePlantMining removes the spot.
                    ResourceSystem.AddResourceSlot(world, occupant.Position, miningSettings.MiningResource.ResourceID,
                        SlotType.Output, Priority.Manual, miningSettings.TotalAmount, miningSettings.TotalAmount);
                }
                else if (occupant.HasFunction(PlantFunction.Infector))
                {
                    PlantInfectorSettings infectorSettings = occupant.Settings.Plant.Infector;
                    occupant.AddAutomatedWork(WorkType.Infection, infectorSettings.InfectionTime.Random());
                }

                break;
            case FieldOccupantState.Destroyed:
                // Destroyed clears work, resource slots and the grid cells still holding this
                // plant's ID.
                occupant.ClearWork();
                ResourceSystem.ClearResourceSlots(world, occupant.Position);
                WorldUtil.ResetOccupantIDInGridRegionIfMatch(world, occupant.Position, occupant.Settings.Size,
                    occupant.ID);
                break;
            case FieldOccupantState.MaterialGather:
            case FieldOccupantState.Construction:
            case FieldOccupantState.Deconstruction:
            case FieldOccupantState.Delete:
            case FieldOccupantState.CleanConstructionSite:
            case FieldOccupantState.Damaged:
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(state), state, null);
        }
    }

    #endregion

    /// <summary>
    /// Collection is modelled as the plant being in Deconstruction. Once its work reaches zero, the
    /// plant picks its follow-up occupant, replaces or deletes itself, drops its products as
    /// resource stacks, and plays the effect and event configured for collection.
    /// </summary>
    private static unsafe void UpdatePlantCollection(World world, FieldOccupant occupant)
    {
        if (occupant.State == FieldOccupantState.Deconstruction)
        {
            var plantSettings = occupant.Settings.Plant;
            if (occupant.Cold->Work.Required <= 0)
            {
                PlantCollectableNextOccupantSettings nextSetting = new PlantCollectableNextOccupantSettings();
                for (int i = 0; i < plantSettings.Collectable.NextOccupants.Length; ++i)
                {
                    PlantCollectableNextOccupantSettings settings = plantSettings.Collectable.NextOccupants[i];
                    // Entries without an employer condition match at once. Otherwise the first
                    // worker on the job decides: it matches when the entry lists no employers and
                    // the worker has no employer or one with WorkerManagement, or when the
                    // employer's settings are listed.
                    var shouldSpawnNext = !settings.HasEmployerCondition;
                    if (!shouldSpawnNext &&
                        WorldUtil.GetWorker(world, occupant.Cold->Work.Workers[0], out Worker worker))
                    {
                        bool hasEmployer = WorldUtil.GetFieldOccupant(world, worker.Employer, out FieldOccupant employer);
                        if ((!hasEmployer || employer.HasFunction(BuildingFunction.WorkerManagement)) &&
                            settings.Employers.Length == 0 ||
                            hasEmployer && settings.Employers.Contains(employer.Settings))
                        {
                            shouldSpawnNext = true;
                        }
                    }

                    if (shouldSpawnNext)
                    {
                        nextSetting = settings;
                        break;
                    }
                }

                // A default-valued struct means no entry matched, and the plant is simply removed.
                if (!Equals(nextSetting, new PlantCollectableNextOccupantSettings()))
                {
                    var creationData = new FieldOccupantCreation()
                    {
                        Settings = nextSetting.Occupant,
                        Position = occupant.Position,
                        State = FieldOccupantState.Complete,
                        SeedFromId = false,
                        Seed = occupant.Seed,
                        GrowthModifier = occupant.Cold->GrowthModifier,
                        Priority = occupant.Cold->Priority
                    };
                    // As in InfectOccupant, the old plant is deleted first. A selected plant is
                    // replaced instantly so the selection can follow the new ID.
                    WorldUtil.DeleteOccupant(world, occupant);
                    if (world.Input.SelectedEntity == occupant.ID)
                    {
                        var newOcc = WorldUtil.CreateFieldOccupantInstantly(world, creationData);
                        world.Input.SelectedEntity = newOcc.ID;
                    }
                    else
                    {
                        WorldUtil.CreateFieldOccupant(world, creationData);
                    }
                }
                else
                {
                    WorldUtil.DeleteOccupant(world, occupant);
                    WorldUtil.ResetOccupantIDInGridRegionIfMatch(world, occupant.Position, occupant.Settings.Size,
                        occupant.ID);
                }

                // Stacks from a plant marked for collection get High priority, others Manual; the
                // plant's own priority is passed along as well.
                var slotType = occupant.Cold->MarkedForCollection ? Priority.High : Priority.Manual;
                foreach (var output in plantSettings.Collectable.Resources)
                {
                    WorldUtil.CreateResourceStacks(world, new GridPosition(occupant.CalculateCenterPosition()),
                        output.Resource.ResourceID, output.GetAmount(occupant.Seed), slotType,
                        occupant.Cold->Priority);
                    if (output.Resource.IsInGroup(Game.Settings.UpkeepSettings.FoodResource.ID))
                    {
                        world.Statistics.FoodProductionStat.Add(output.GetAmount(occupant.Seed), world.Time.Time);
                    }
                }

                if (plantSettings.Collectable.PlayParticleEffectOnCollect)
                {
                    UnityEngine.Object.Destroy(UnityEngine.Object.Instantiate(
                            plantSettings.Collectable.EffectPrefab, WorldUtil.ToWorldPosition(occupant.CalculateCenterPosition()),
                            Quaternion.identity),
                        plantSettings.Collectable.EffectDuration);
                }

                if (plantSettings.Collectable.TriggerEventOnCollect)
                {
                    GlobalEventSystem.ScheduleEvent(world, plantSettings.Collectable.Event);
                }

                occupant.ClearWork();
            }
        }
    }

    /// <summary>
    /// Only a Complete collectable plant can start collecting. Its running work, such as growth, is
    /// saved so StopCollecting can restore it. The plant then enters Deconstruction with
    /// single-worker collection work and reserves a position for the worker. The modifier is
    /// clamped to 0..1. Example: 4 seconds with modifier 0.25 takes 3 seconds, and a modifier of
    /// 1.5 acts as 1 and takes 0.
    /// </summary>
    public static unsafe void StartCollecting(World world, FieldOccupant occupant, Worker worker,
        float productivtyModifier = 0.0f)
    {
        if (!occupant.HasFunction(PlantFunction.Collectable))
        {
            return;
        }

        if (occupant.State == FieldOccupantState.Complete)
        {
            if (occupant.Cold->Work.Type != WorkType.None)
            {
                occupant.Cold->PreviousWorkRequired = occupant.Cold->Work.Required;
                occupant.Cold->PreviousWorkTotal = occupant.Cold->Work.TotalWork;
            }
            else
            {
                occupant.Cold->PreviousWorkRequired = 0;
                occupant.Cold->PreviousWorkTotal = 0;
            }

            ApplyState(world, occupant, FieldOccupantState.Deconstruction);
            float workTime = occupant.Settings.Plant.Collectable.CollectDuration;
            productivtyModifier = Mathf.Clamp01(productivtyModifier);
            occupant.AddEmploymentWork(WorkType.Collect, workTime - (workTime * productivtyModifier), 1);
            occupant.Cold->Work.ReservePosition(worker.ID, out int index);
        }
    }

    /// <summary>
    /// A plant being collected clears its work and returns to Complete, which restarts its normal
    /// work; the saved progress is then written back. A Complete plant with cancelWorkerTask set
    /// removes the first found worker's current or next CollectPlant task that targets it.
    /// </summary>
    public static unsafe void StopCollecting(World world, FieldOccupant occupant, bool cancelWorkerTask = false)
    {
        if (!occupant.HasFunction(PlantFunction.Collectable))
        {
            return;
        }

        occupant.Cold->CollectionJobTaken = false;

        if (occupant.State == FieldOccupantState.Deconstruction)
        {
            if (cancelWorkerTask)
                occupant.ClearWorkAndCancelTasks(world);
            else
                occupant.ClearWork();
            ApplyState(world, occupant, FieldOccupantState.Complete);

            // Entering Complete may have started fresh work. When a saved Required exists, it
            // overwrites the new work's values so that progress resumes where it stopped.
            if (occupant.Cold->Work.Type != WorkType.None && occupant.Cold->PreviousWorkRequired > 0)
            {
                //Recover previously canceled work
                occupant.Cold->Work.Required = occupant.Cold->PreviousWorkRequired;
                occupant.Cold->Work.TotalWork = occupant.Cold->PreviousWorkTotal;
            }
            else
            {
                occupant.Cold->PreviousWorkRequired = 0;
                occupant.Cold->PreviousWorkTotal = 0;
            }
        }
        else if (occupant.State == FieldOccupantState.Complete && cancelWorkerTask)
        {
            //Clear tasks that are related to this plant corpse
            var active = (IEnumerable<Worker>) world.Workers.Values;
            foreach (Worker selWorker in active)
            {
                if (selWorker.HasTask(SubTaskType.CollectPlant))
                {
                    if (selWorker.Task.Any(t => t.Target == occupant.ID))
                    {
                        WorkerSystem.ClearCurrentTaskAndAssignNext(selWorker, world);
                        break;
                    }
                }

                if (selWorker.HasFutureTask(SubTaskType.CollectPlant))
                {
                    if (selWorker.NextTask.Any(t => t.Target == occupant.ID))
                    {
                        WorkerSystem.ClearNextTask(selWorker, world);
                        break;
                    }
                }
            }
        }
    }
    /// <summary>
    /// Marking succeeds only for a collectable plant that is not already marked and has no job
    /// taken. Unmarking applies to a marked Complete plant or a plant being collected: it resets
    /// the flags and priority and stops collecting, cancelling the workers' tasks.
    /// </summary>
    public static unsafe void MarkForCollection(World world, FieldOccupant occupant, bool mark)
    {
        if (mark && occupant.Cold->MarkedForCollection == false && occupant.Cold->CollectionJobTaken == false)
        {
            if (occupant.HasFunction(PlantFunction.Collectable))
            {
                occupant.Cold->MarkedForCollection = true;
            }
        }
        else if (!mark)
        {
            if (((occupant.Cold->MarkedForCollection && occupant.State == FieldOccupantState.Complete) ||
                 occupant.State == FieldOccupantState.Deconstruction))
            {
                occupant.Cold->MarkedForCollection = false;
                occupant.Cold->CollectionJobTaken = false;
                occupant.Cold->Priority = 0;
                StopCollecting(world, occupant, true);
            }
        }
    }
    
    /// <summary>
    /// Normal work applies when the plant is not temperature-dependent or has exactly one of growth
    /// and lifespan (the XOR), with growth preferred. A temperature-dependent plant with both
    /// decomposes when its current temperature is Deadly and grows otherwise.
    /// </summary>
    private static void StartPlantLifeCycle(World world, FieldOccupant occupant)
    {
        PlantLifeCycleSettings lifeCycle = occupant.Settings.Plant.LifeCycle;

        bool normalWork = !lifeCycle.TemperatureDependent
                          || (lifeCycle.HasGrowth ^ lifeCycle.HasLifespan);
        if (normalWork)
        {
            if (lifeCycle.HasGrowth)
            {
                float growTime = FieldOccupantUtil.GetGrowthDuration(occupant, out WorkUpdateType updateType);
                occupant.AddAutomatedWork(WorkType.Growth, growTime, updateType);
            }
            else if (lifeCycle.HasLifespan)
            {
                int lifespan = lifeCycle.Lifespan.Lifespan.Random();
                occupant.AddAutomatedWork(WorkType.Decomposition, lifespan);
            }
        }
        else
        {
            TemperatureType temp = GetOccupantTemperature(world, occupant.Position, occupant.Settings.Size);
            if (lifeCycle.PlantConditionAtTemperature[(int) temp] == PlantConditionType.Deadly)
            {
                int lifespan = lifeCycle.Lifespan.Lifespan.Random();
                occupant.AddAutomatedWork(WorkType.Decomposition, lifespan);
            }
            else
            {
                float growTime = FieldOccupantUtil.GetGrowthDuration(occupant, out WorkUpdateType updateType);
                occupant.AddAutomatedWork(WorkType.Growth, growTime, updateType);
            }
        }
    }

    /// <summary>
    /// Drives growth and decomposition for life-cycle plants. A deadly temperature turns growth
    /// into decomposition, storing the growth progress. A survivable temperature turns
    /// decomposition back into growth, restoring that progress. Finished growth replaces the plant
    /// with its next stage, and finished decomposition deletes it.
    /// </summary>
    private static unsafe void UpdatePlantLifeCycle(World world, FieldOccupant occupant)
    {
        var lifeCycle = occupant.Settings.Plant.LifeCycle;
        TemperatureType occupantTemp = GetOccupantTemperature(world, occupant.Position, occupant.Settings.Size);


        if (occupant.State == FieldOccupantState.Delete)
        {
            return;
        }

        if (occupant.Cold->Work.Type == WorkType.Growth)
        {
            if (occupant.State == FieldOccupantState.Construction ||
                occupant.State == FieldOccupantState.MaterialGather ||
                occupant.State == FieldOccupantState.CleanConstructionSite)
            {
                // A plant that is not yet planted stays invisible with scale 0.
                occupant.Hot->Scale = 0;
            }

            if (lifeCycle.TemperatureDependent && lifeCycle.HasLifespan &&
                lifeCycle.PlantConditionAtTemperature[(int) occupantTemp] == PlantConditionType.Deadly)
            {
                //Plant would die with current growth -> convert to decomposition
                occupant.Hot->Scale = 1 * lifeCycle.Growth.SizeChange.Lerp(occupant.Cold->Work.Percentage);
                // Growth progress is saved in the Previous fields so the switch back to growth can
                // restore it.
                occupant.Cold->PreviousWorkRequired = occupant.Cold->Work.Required;
                occupant.Cold->PreviousWorkTotal = occupant.Cold->Work.TotalWork;
                int lifespan = lifeCycle.Lifespan.Lifespan.Random();
                occupant.AddAutomatedWork(WorkType.Decomposition, lifespan);
                return;
            }

            // Grown: the plant is replaced by NextOccupant, carrying over its seed, growth
            // modifier, collection flags, priority and peer amount. With GrowIntoSpecificVariants,
            // the target variants come from the mapping whose source matches the current variant.
            if (occupant.Cold->Work.Finished)
            {
                GridPosition position = occupant.Position;
                ushort seed = occupant.Seed;

                if (lifeCycle.Growth.PlayParticleEffect)
                {
                    var effect = LeanPool.Spawn(
                        lifeCycle.Growth.EffectPrefab, WorldUtil.ToWorldPosition(occupant.CalculateCenterPosition()),
                        Quaternion.identity);
                    LeanPool.Despawn(effect, lifeCycle.Growth.EffectDuration);
                }

                if (lifeCycle.Growth.NextOccupant != null)
                {
                    ushort[] variants = null;
                    if (lifeCycle.Growth.GrowIntoSpecificVariants)
                    {
                        var variation = lifeCycle.Growth.VariantMappings.FirstOrDefault(v =>
                            v.SourceVariant == occupant.Hot->Variant);
                        variants = variation.TargetVariants;
                    }

                    bool selected = world.Input.SelectedEntity == occupant.ID;
                    float growthModifier = occupant.Cold->GrowthModifier;
                    var creationData = new FieldOccupantCreation
                    {
                        Settings = lifeCycle.Growth.NextOccupant,
                        Position = position,
                        State = FieldOccupantState.Complete,
                        SeedFromId = false,
                        Seed = seed,
                        HasVariants = lifeCycle.Growth.GrowIntoSpecificVariants,
                        Variants = variants,
                        GrowthModifier = growthModifier,
                        MarkedForCollection = occupant.Cold->MarkedForCollection,
                        CollectionJobTaken = occupant.Cold->CollectionJobTaken && occupant.Cold->MarkedForCollection,
                        Priority = occupant.Cold->Priority,
                        PeerAmount = occupant.Cold->PeerAmount,
                    };

                    WorldUtil.DeleteOccupant(world, occupant);


                    if (selected)
                    {
                        var newOcc = WorldUtil.CreateFieldOccupantInstantly(world, creationData);
                        world.Input.SelectedEntity = newOcc.ID;
                    }
                    else
                    {
                        WorldUtil.CreateFieldOccupant(world, creationData);
                    }
                }

                // Sets full size. A plant without a next stage stays in place at scale 1 with its
                // growth finished.
                occupant.Hot->Scale = 1;
            }
            else
            {
                // Scale follows growth progress through SizeChange. Example: at 40% progress the
                // scale is the SizeChange value interpolated at 0.4.
                occupant.Hot->Scale = 1 * lifeCycle.Growth.SizeChange.Lerp(occupant.Cold->Work.Percentage);
            }
        }
        else if (occupant.Cold->Work.Type == WorkType.Decomposition)
        {
            if (lifeCycle.HasGrowth)
            {
                // While decomposing, a growing plant keeps the size it had reached, taken from
                // PreviousWorkPercentage.
                occupant.Hot->Scale = lifeCycle.Growth.SizeChange.Lerp(occupant.Cold->PreviousWorkPercentage);
                if (lifeCycle.TemperatureDependent &&
                    lifeCycle.PlantConditionAtTemperature[(int) occupantTemp] != PlantConditionType.Deadly)
                {
                    //Plant Growth would not die anymore with current temperature -> convert to growth
                    float growTime = FieldOccupantUtil.GetGrowthDuration(occupant, out WorkUpdateType updateType);
                    occupant.AddAutomatedWork(WorkType.Growth, growTime, updateType);
                    // The saved growth values are restored only when some were stored, then
                    // cleared so they cannot be applied twice.
                    if (occupant.Cold->PreviousWorkRequired > 0)
                    {
                        occupant.Cold->Work.TotalWork = occupant.Cold->PreviousWorkTotal;
                        occupant.Cold->Work.Required = occupant.Cold->PreviousWorkRequired;
                        occupant.Cold->PreviousWorkRequired = 0;
                        occupant.Cold->PreviousWorkTotal = 0;
                    }

                    return;
                }
            }
            else
            {
                occupant.Hot->Scale = 1;
            }

            // When decay finishes, the configured effect is shown and the plant is deleted.
            if (occupant.Cold->Work.Finished)
            {
                if (lifeCycle.Lifespan.PlayParticleEffectOnDecay)
                {
                    UnityEngine.Object.Destroy(UnityEngine.Object.Instantiate(
                            lifeCycle.Lifespan.EffectPrefab, WorldUtil.ToWorldPosition(occupant.CalculateCenterPosition()),
                            Quaternion.identity),
                        lifeCycle.Lifespan.EffectDuration);
                }

                WorldUtil.DeleteOccupant(world, occupant);
            }
        }
    }

    /// <summary>
    /// Acts when Complete reproduction work finishes. An infector prefers infection. Otherwise a
    /// random offspring type is picked and a spot in range is searched for. Poison plants use their
    /// own search and infect an occupant found there, or spawn into an empty spot. Reproduction
    /// work restarts whether or not a spot was found.
    /// </summary>
    private static unsafe void UpdatePlantReproduction(World world, FieldOccupant occupant)
    {
        if (occupant.State == FieldOccupantState.Complete && occupant.Cold->Work.Finished)
        {
            if (occupant.HasFunction(PlantFunction.Infector))
            {
                // Finished infection work is handled by UpdatePlantInfection, so this method
                // leaves it alone.
                if (occupant.Cold->Work.Type == WorkType.Infection || SwitchToInfection(world, occupant))
                {
                    return;
                }
            }

            PlantSettings plantSettings = occupant.Settings.Plant;
            PlantReproducibleSettings plantReproduction = plantSettings.Reproducible;
            var occupantToSpawnSetting = plantReproduction.OffspringVarations.RandomElement();

            // Computed before any spawn. It also yields the peer amount handed to the offspring.
            float reproductionTime = GetPlantReproductionTime(world, occupant, out int peerAmount);

            if (plantSettings.HasFunction(PlantFilterType.Poison))
            {
                if (WorldUtil.FindRegionInRadiusForPoison(world,
                    occupant.Position, occupant.Settings.Size,
                    plantReproduction.Radius,
                    occupantToSpawnSetting.Size, occupantToSpawnSetting.Region, out GridPosition position))
                {
                    if (plantSettings.Reproducible.PlayParticleEffect)
                    {
                        var effect = LeanPool.Spawn(
                            plantSettings.Reproducible.EffectPrefab,
                            WorldUtil.ToWorldPosition(occupant.CalculateCenterPosition()),
                            Quaternion.identity);
                        LeanPool.Despawn(effect, plantSettings.Reproducible.EffectDuration);
                    }

                    if (WorldUtil.GetFieldOccupant(world, position, out FieldOccupant otherOccupant))
                    {
                        otherOccupant.InfectOccupant(world, occupant.ID);
                    }
                    else
                    {
                        var creationData = new FieldOccupantCreation
                        {
                            Settings = occupantToSpawnSetting,
                            Position = position,
                            State = FieldOccupantState.Complete,
                            SeedFromId = true,
                            Seed = 0,
                            HasVariants = false,
                            Variants = null,
                            GrowthModifier = 0,
                            MarkedForCollection =
                                occupant.Cold->MarkedForCollection && occupantToSpawnSetting.Plant.HasFunction(
                                    PlantFunction.Collectable),
                            CollectionJobTaken = false,
                            Priority = occupant.Cold->Priority,
                            PeerAmount = peerAmount
                        };
                        WorldUtil.CreateFieldOccupant(world, creationData);
                    }
                }
            }
            else
            {
                if (WorldUtil.FindRegionInRadius(
                    world, occupant.Position, occupant.Settings.Size,
                    plantReproduction.Radius,
                    occupantToSpawnSetting.Size, occupantToSpawnSetting.Region, out GridPosition position))
                {
                    if (plantSettings.Reproducible.PlayParticleEffect)
                    {
                        var effect = LeanPool.Spawn(
                            plantSettings.Reproducible.EffectPrefab,
                            WorldUtil.ToWorldPosition(occupant.CalculateCenterPosition()),
                            Quaternion.identity);
                        LeanPool.Despawn(effect, plantSettings.Reproducible.EffectDuration);
                    }

                    var creationData = new FieldOccupantCreation
                    {
                        Settings = occupantToSpawnSetting,
                        Position = position,
                        State = FieldOccupantState.Complete,
                        SeedFromId = true,
                        Seed = 0,
                        HasVariants = false,
                        Variants = null,
                        GrowthModifier = 0,
                        MarkedForCollection = occupant.Cold->MarkedForCollection && occupantToSpawnSetting.Plant
                            .HasFunction(PlantFunction.Collectable),
                        CollectionJobTaken = false,
                        Priority = occupant.Cold->Priority,
                        PeerAmount = peerAmount
                    };
                    WorldUtil.CreateFieldOccupant(world, creationData);
                }
            }

            // Reproduction restarts even when no free position was found.
            occupant.AddAutomatedWork(WorkType.Reproduction, reproductionTime);
        }
    }

    /// <summary>
    /// Non-adaptive plants use a random base duration, with peerAmount 0. Adaptive plants count
    /// matching Complete peers, subtract a baseline (minimum 1), and limit the drop from the stored
    /// PeerAmount to MaxReproductionSpeedIncrease. The result is stored. Time = base × d^p / p^d,
    /// with p = max(1, log2 peers) and d the speed-decrease setting. Example: with d = 2, p = 1
    /// gives 2 × base, and 8 peers (p = 3) give 8/9 × base.
    /// </summary>
    private static unsafe float GetPlantReproductionTime(World world, FieldOccupant occupant, out int peerAmount)
    {
        //Calculate real spawn time
        peerAmount = 0;
        // Anything that is not a reproducing plant gets 0 and a peer amount of 0.
        if ((occupant.Type != OccupantType.Plant) || !occupant.HasFunction(PlantFunction.Reproducible))
        {
            return 0;
        }

        PlantReproducibleSettings reproduction =
            occupant.Settings.Plant.Reproducible;

        if (!reproduction.AdaptiveReproductionDuration)
        {
            return reproduction.ReproductionDuration.Random();
        }

        peerAmount = reproduction.SameOccupant
            ? WorldUtil.GetFieldOccupantCount(world,
                o => o.Settings == occupant.Settings && o.State == FieldOccupantState.Complete)
            : WorldUtil.GetFieldOccupantCount(world,
                o => o.Settings.Plant.HasFunction(reproduction.FilterType) &&
                     o.State == FieldOccupantState.Complete);
        float baseTime;
        float reproductionDecrease;
        if (reproduction.IsPoisonPlant)
        {
            // Poison plants take their baseline, increase limit, base time and decrease from the
            // shared environment settings instead of their own.
            peerAmount = Mathf.Clamp(peerAmount - Game.Settings.Environment.Baseline, 1, Int32.MaxValue);

            // Example: stored 20, limit 5 and a new count of 10 raise peerAmount to 15, so a
            // sudden loss of peers changes the result only gradually.
            if (peerAmount < occupant.Cold->PeerAmount - Game.Settings.Environment.MaxReproductionSpeedIncrease)
            {
                peerAmount = occupant.Cold->PeerAmount - Game.Settings.Environment.MaxReproductionSpeedIncrease;
            }

            baseTime = Game.Settings.Environment.BasePoisonPlantReproductionTime.Random();
            reproductionDecrease = Game.Settings.Environment.ReproductionSpeedDecrease;
        }
        else
        {
            peerAmount = Mathf.Clamp(peerAmount - reproduction.Baseline, 1, Int32.MaxValue);

            if (peerAmount < occupant.Cold->PeerAmount - reproduction.MaxReproductionSpeedIncrease)
            {
                peerAmount = occupant.Cold->PeerAmount - reproduction.MaxReproductionSpeedIncrease;
            }

            baseTime = reproduction.ReproductionDuration.Random();
            reproductionDecrease = reproduction.ReproductionSpeedDecrease;
        }

        occupant.Cold->PeerAmount = peerAmount;

        float power = Mathf.Log(peerAmount, 2);
        power = Mathf.Clamp(power, 1, Int32.MaxValue);
        float reproductionTime = baseTime *
                                 (Mathf.Pow(reproductionDecrease, power) / Mathf.Pow(power, reproductionDecrease));
        return reproductionTime;
    }

    /// <summary>
    /// Starts infection work and returns true if any plant with the Infectable function lies within
    /// InfectionRadius; otherwise returns false without changing the work.
    /// </summary>
    private static bool SwitchToInfection(World world, FieldOccupant occupant)
    {
        PlantInfectorSettings infectorSettings = occupant.Settings.Plant.Infector;
        var infectionCache = WorldIterators.PlantCircle(world, occupant.Position, occupant.Settings.Size,
            infectorSettings.InfectionRadius);

        bool foundInfectPossibility = false;
        foreach (FieldOccupant neighbour in infectionCache)
        {
            if (neighbour.HasFunction(PlantFunction.Infectable))
            {
                occupant.AddAutomatedWork(WorkType.Infection, infectorSettings.InfectionTime.Random());
                foundInfectPossibility = true;
                break;
            }
        }

        return foundInfectPossibility;
    }

    /// <summary>
    /// Acts when a Complete plant's infection work finishes. It picks an infectable neighbouring
    /// plant, weighted by susceptibility and seeded with this plant's seed, infects it and restarts
    /// infection. A reproducing plant with no infectable neighbour goes back to reproduction,
    /// unless SwitchToInfection starts a new infection.
    /// </summary>
    private static unsafe void UpdatePlantInfection(World world, FieldOccupant occupant)
    {
        if (occupant.State != FieldOccupantState.Complete)
        {
            return;
        }

        if ((occupant.Cold->Work.Type == WorkType.Infection) && occupant.Cold->Work.Finished)
        {
            var infectorSettings = occupant.Settings.Plant.Infector;
            var neighbourhood = WorldIterators.OccupantCircle(world, occupant.Position, occupant.Settings.Size,
                infectorSettings.InfectionRadius);

            List<FieldOccupant> infectableNeighbours = new List<FieldOccupant>();
            foreach (FieldOccupant neighbour in neighbourhood)
            {
                if (neighbour.Type == OccupantType.Plant && neighbour.HasFunction(PlantFunction.Infectable))
                {
                    infectableNeighbours.Add(neighbour);
                }
            }

            if (infectableNeighbours.Count > 0)
            {
                var infectable = infectableNeighbours.RandomItemProbability(
                    o => o.Settings.Plant.Infectable.Susceptibility, occupant.Seed);
                infectable.InfectOccupant(world, occupant.ID);
            }
            else if (occupant.HasFunction(PlantFunction.Reproducible))
            {
                if (!SwitchToInfection(world, occupant))
                {
                    float reproductionTime = GetPlantReproductionTime(world, occupant, out int peerAmount);
                    occupant.AddAutomatedWork(WorkType.Reproduction, reproductionTime);
                }

                return;
            }

            // Non-reproducing infectors simply restart their infection timer whether or not a
            // target was found.
            occupant.AddAutomatedWork(WorkType.Infection, infectorSettings.InfectionTime.Random());
        }
    }

    /// <summary>
    /// A Complete mining spot whose resource slot has run empty clears its work and slots, deletes
    /// itself and frees its grid cells.
    /// </summary>
    public static unsafe void UpdatePlantMining(World world, FieldOccupant occupant)
    {
        if ((occupant.Type != OccupantType.Plant) || !occupant.HasFunction(PlantFunction.MiningSpot))
        {
            return;
        }

        if (occupant.State == FieldOccupantState.Complete)
        {
            var resSlot =
                ResourceSystem.GetResourceSlot(world, occupant.Position,
                    occupant.Settings.Plant.Mining.MiningResource.ResourceID);
            if (resSlot->Amount <= 0)
            {
                occupant.ClearWork();
                ResourceSystem.ClearResourceSlots(world, occupant.Position);
                WorldUtil.DeleteOccupant(world, occupant);
                WorldUtil.ResetOccupantIDInGridRegionIfMatch(world, occupant.Position, occupant.Settings.Size,
                    occupant.ID);
            }
        }
    }

    #endregion

    #region ResourceStack

    public static void UpdateResourceStack(World world, FieldOccupant occupant)
    {
        UpdateState_ResourceStack(world, occupant);
    }

    /// <summary>
    /// A Complete stack is deleted once all of its slots are empty. A stack lying outside any plot
    /// is kept at High priority. Every 20 time units since its last state change or priority
    /// refresh, its slot is raised to High again and the timer is reset.
    /// </summary>
    public static unsafe void UpdateState_ResourceStack(World world, FieldOccupant occupant)
    {
        if (occupant.State == FieldOccupantState.Complete)
        {
            if (ResourceSystem.AllResources(world, occupant.Position, s => s.Amount <= 0))
            {
                WorldUtil.DeleteOccupant(world, occupant);
            }

            bool plotMissing = world.Field(occupant.Position)->PlotID == FieldOccupantID.None;
            if (plotMissing)
            {
                ResourceSlot* slot = ResourceSystem.GetResourceSlot(world, occupant.Position,
                    occupant.Cold->StackedResource);
                if (slot->Priority != Priority.High)
                {
                    slot->SetPriority(world, Priority.High);
                }
            }

            if (world.Time.Time - occupant.Cold->LastStateChangeTime > 20)
            {
                ResourceSystem.GetResourceSlot(world, occupant.Position, occupant.Cold->StackedResource)
                    ->SetPriority(world, Priority.High);
                occupant.Cold->LastStateChangeTime = world.Time.Time;
            }
        }
    }

    /// <summary>
    /// Complete creates the stack's single output slot with its stored priority, passing
    /// InitialResourceStackAmount for both size arguments. Delete and Destroyed clear the slots at
    /// its position.
    /// </summary>
    private static unsafe void ApplyState_ResourceStack(World world, FieldOccupant occupant, FieldOccupantState state)
    {
        if (state == FieldOccupantState.Complete)
        {
            ResourceSystem.AddResourceSlot(world, occupant.Position,
                occupant.Cold->StackedResource, SlotType.Output, occupant.Cold->ResourceStackPriority,
                occupant.Cold->InitialResourceStackAmount, occupant.Cold->InitialResourceStackAmount);
        }

        if (state == FieldOccupantState.Delete || state == FieldOccupantState.Destroyed)
        {
            ResourceSystem.ClearResourceSlots(world, occupant.Position);
        }
    }

    #endregion

    #endregion
}
