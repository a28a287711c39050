/*
 * Helpers that read and write the world's occupant table, worker map and grid cells, which all
 * hang on the IDs stored in each cell: OccupantID, ConstructionSiteID and PlotID. Creation
 * reserves an ID and stamps it into the cells before or while the occupant is made. Instant
 * deletion clears only the cells that still carry that ID. Every placement and free-cell test
 * builds on IsUsableField plus those stamped IDs, so an ID that is reserved but still queued
 * already blocks its cells. The road tile table is built once, when the class is first used.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Gameplay.Scanner;
using Assets.Scripts.Settings;
using UnityEngine;

/// <summary>
/// Access to the world's occupants, workers and grid: lookup, creation and deletion, region tests for placement,
/// and the rules of the interaction tools. Extension methods, so both WorldUtil.X(world, ...) and world.X(...) work.
/// Occupants are created deferred (CreateFieldOccupant: the ID is reserved and written into the grid at once, the
/// occupant itself appears in FieldOccupantSystem.CreateAndDeleteFieldOccupants) or instantly; deleting sets the state
/// Delete, the entry is removed at the next CreateAndDeleteFieldOccupants.
/// </summary>
public static unsafe class WorldUtil
{
    #region Lookup

    /// <summary>
    /// Looks the ID up in the occupant table; the out value is only meaningful when true is
    /// returned.
    /// </summary>
    public static bool GetFieldOccupant(this World world, FieldOccupantID id, out FieldOccupant occupant)
    {
        return world.FieldOccupants.TryGet(id, out occupant);
    }

    public static bool GetFieldOccupant(this World world, EntityID id, out FieldOccupant occupant)
    {
        // An EntityID that names some other entity kind yields false at once, without touching the
        // occupant table.
        if (id.Type != EntityType.FieldOccupant)
        {
            occupant = default;
            return false;
        }

        return world.FieldOccupants.TryGet(new FieldOccupantID(id), out occupant);
    }

    public static bool GetFieldOccupant(this World world, GridPosition position, out FieldOccupant occupant)
    {
        // world.Field hands back a pointer into the grid, so the position is bounds-checked before
        // it is dereferenced.
        if (!world.InBounds(position))
        {
            occupant = default;
            return false;
        }

        // A cell may hold an ID that CreateFieldOccupant reserved before its occupant exists, so
        // false here does not mean the cell is free; IsFieldFree tests the stored ID itself.
        return world.FieldOccupants.TryGet(world.Field(position)->OccupantID, out occupant);
    }

    public static bool GetWorker(this World world, ushort id, out Worker worker)
    {
        // Workers are keyed by their plain ushort ID, which is what the WorkerID and EntityID
        // overloads unwrap to.
        return world.Workers.TryGetValue(id, out worker);
    }

    public static bool GetWorker(this World world, WorkerID id, out Worker worker)
    {
        return world.Workers.TryGetValue(id.ID, out worker);
    }

    public static bool GetWorker(this World world, EntityID id, out Worker worker)
    {
        if (id.Type != EntityType.Worker)
        {
            worker = null;
            return false;
        }

        // The EntityID's ID is used directly as the worker key once its type has been checked.
        return world.Workers.TryGetValue(id.ID, out worker);
    }

    public static byte GetPriority(this World world, FieldOccupantID id)
    {
        // A missing occupant reads as priority 0, the same as an existing one whose priority is 0.
        return world.GetFieldOccupant(id, out var occupant) ? occupant.Cold->Priority : (byte)0;
    }

    public static int GetFieldOccupantCount(this World world, Func<FieldOccupant_Hot, bool> filter)
    {
        // Counts by stepping the filtered iterator, so the cost grows with the number of occupants
        // whatever the filter matches.
        int count = 0;
        var iterator = world.FieldOccupants.GetIterator(filter);
        while (iterator.Next())
            count++;
        return count;
    }

    public static bool HasCompleteOccupant(this World world, OccupantSettings settings)
    {
        // Settings are compared with ==, and only occupants in state Complete count; queued or
        // constructing ones do not.
        return world.GetFieldOccupantCount(o => o.Settings == settings && o.State == FieldOccupantState.Complete) > 0;
    }

    /// <summary>
    /// Whether a building with the function exists; active: complete, enabled and staffed; finished: complete.
    /// </summary>
    public static bool HasOccupant(this World world, BuildingFunction function, out bool active, out bool finished)
    {
        // Both out flags start false, so they stay false when no matching occupant exists or none
        // is complete.
        active = false;
        finished = false;
        bool exists = false;
        // Occupants already marked Delete are skipped, so a building awaiting removal neither
        // counts as existing nor sets either flag.
        var iterator = world.FieldOccupants.GetIterator(o => o.HasFunction(function) && o.State != FieldOccupantState.Delete);
        while (iterator.Next())
        {
            var occupant = iterator.Current;
            exists = true;
            if (occupant.State == FieldOccupantState.Complete)
            {
                finished = true;
                // One complete, enabled occupant with at least one worker is enough for active.
                // Example: of two complete bakeries, one disabled and one with WorkerCount 2,
                // exists, finished and active all become true.
                if (!occupant.Disabled && occupant.WorkerCount > 0)
                    active = true;
            }
        }

        return exists;
    }

    public static bool HasActiveOccupantWithWorkers(this World world, BuildingFunction function, out FieldOccupant occupant)
    {
        // Only complete, enabled occupants are walked; the first one whose workers pass the two
        // checks below is returned.
        var iterator = world.FieldOccupants.GetIterator(o => o.HasFunction(function) && o.State == FieldOccupantState.Complete && !o.Disabled);
        while (iterator.Next())
        {
            // Requires every worker slot to be filled, per AreAllWorkersEmployed, and at least one
            // slot to exist, so a building with zero slots never qualifies.
            if (iterator.Current.AreAllWorkersEmployed(world) && iterator.Current.WorkerCount > 0)
            {
                occupant = iterator.Current;
                return true;
            }
        }

        occupant = default;
        return false;
    }

    public static bool CheckOccupant(this World world, GridPosition position, Func<FieldOccupant, bool> check)
    {
        // The check delegate runs only when the cell is in bounds and its occupant is found, so it
        // never receives a default occupant.
        return world.GetFieldOccupant(position, out var occupant) && check(occupant);
    }

    #endregion

    #region Creation and deletion

    /// <summary>
    /// Queues an occupant: its ID is reserved (unless the creation brings one) and written into the grid now,
    /// the occupant is made in FieldOccupantSystem.CreateAndDeleteFieldOccupants.
    /// </summary>
    public static FieldOccupantID CreateFieldOccupant(this World world, FieldOccupantCreation creation)
    {
        // An ID of 0 means the creation carries no ID, so a fresh one is reserved; a nonzero ID is
        // used as given.
        if (creation.ID.ID == 0)
            creation.ID = world.FieldOccupants.ReserveEntityID();

        // The cells are stamped now, before the occupant exists, so placement and free-cell tests
        // made before the queue is processed already see them as taken.
        SetOccupantIDInGridRegion(world, creation.Position, creation.Settings.Size, creation.ID);
        world.CreateFieldOccupantQueue.Add(creation);
        return creation.ID;
    }

    public static FieldOccupantID CreateFieldOccupant(this World world, OccupantSettings settings, GridPosition position,
        FieldOccupantState state, bool seedFromId, int seed)
    {
        // The seed is cast to ushort and wraps: a seed of 70000 becomes 4464.
        return world.CreateFieldOccupant(new FieldOccupantCreation
        {
            Settings = settings,
            Position = position,
            State = state,
            SeedFromId = seedFromId,
            Seed = (ushort)seed
        });
    }

    public static FieldOccupant CreateFieldOccupantInstantly(this World world, FieldOccupantCreation creation)
    {
        // Unlike the queued path, the grid is stamped inside CreateReservedFieldOccupant, together
        // with the rest of the occupant's data.
        if (creation.ID.ID == 0)
            creation.ID = world.FieldOccupants.ReserveEntityID();
        return world.CreateReservedFieldOccupant(creation);
    }

    public static FieldOccupant CreateFieldOccupantInstantly(this World world, OccupantSettings settings, GridPosition position,
        FieldOccupantState state, float growthModifier = 0)
    {
        // This shorthand always seeds from the ID and leaves priority, resource and collection
        // fields at their defaults.
        return world.CreateFieldOccupantInstantly(new FieldOccupantCreation
        {
            Settings = settings,
            Position = position,
            State = state,
            SeedFromId = true,
            GrowthModifier = growthModifier
        });
    }

    /// <summary>
    /// Makes the occupant of a creation whose ID is already reserved: fills its data, claims its cells and applies its state.
    /// </summary>
    public static FieldOccupant CreateReservedFieldOccupant(this World world, FieldOccupantCreation creation)
    {
        var settings = creation.Settings;
        // The entity is created under the already reserved ID, so any grid stamp made earlier by
        // CreateFieldOccupant stays valid.
        var occupant = world.FieldOccupants.CreateEntity(creation.ID);
        var hot = occupant.Hot;
        var cold = occupant.Cold;

        hot->SettingsId = settings.ID;
        hot->Position = creation.Position;
        hot->Type = settings.Type;
        hot->Scale = 1;
        hot->OutlineColor = new Color32(255, 255, 255, 255);
        // Seeding from the ID makes the variant repeat for the same ID; otherwise the creation's
        // own seed is used.
        hot->Seed = creation.SeedFromId ? occupant.ID.ID : creation.Seed;
        // The variant has to be chosen before SpriteState.SetVariant reads it.
        hot->Variant = ChooseVariant(settings, creation, hot->Seed);
        hot->SpriteState.SetVariant(hot->Variant);
        // The field type is only read for in-bounds positions; out-of-bounds occupants keep the
        // sprite's default field.
        if (world.InBounds(creation.Position))
            hot->SpriteState.SetField(world.Field(creation.Position)->Type);

        cold->Priority = creation.Priority;
        cold->MarkedForCollection = creation.MarkedForCollection;
        cold->CollectionJobTaken = creation.CollectionJobTaken;
        cold->PeerAmount = creation.PeerAmount;
        cold->GrowthModifier = creation.GrowthModifier;
        cold->StackedResource = new ResourceID(creation.ResourceId);
        cold->InitialResourceStackAmount = creation.ResourceAmount;
        cold->ResourceStackPriority = creation.ResourcePriority;
        cold->Production_ProductionIndex = byte.MaxValue;
        cold->ScavengingMissionId = -1;
        cold->CurrentToolDurability = 1;
        // Both timestamps start at the current world time, so time-based updates measure from
        // creation.
        cold->LastUpdate = world.Time.Time;
        cold->LastStateChangeTime = world.Time.Time;

        // A site still clearing its cells does not claim OccupantID. CreateConstructionSite has
        // stamped ConstructionSiteID instead, so the occupants standing there keep their cells
        // until they are cleared.
        if (creation.State != FieldOccupantState.CleanConstructionSite)
            SetOccupantIDInGridRegion(world, creation.Position, settings.Size, occupant.ID);

        // The state is applied last, once every hot and cold field and the grid stamp are in
        // place.
        FieldOccupantSystem.ApplyState(world, occupant, creation.State);
        return occupant;
    }

    private static ushort ChooseVariant(OccupantSettings settings, FieldOccupantCreation creation, ushort seed)
    {
        // A Random seeded with the occupant's seed picks the same variant for the same seed each
        // time.
        var random = new System.Random(seed);
        // An explicit variant list wins when present and non-empty; its entries are returned as
        // they are, not as indices.
        if (creation.HasVariants && creation.Variants != null && creation.Variants.Length > 0)
            return creation.Variants[random.Next(creation.Variants.Length)];

        // Math.Max(1, …) keeps Next's bound positive: a VariantCount of 0 yields variant 0, and a
        // count of 4 yields 0 to 3.
        return (ushort)random.Next(Math.Max(1, (int)settings.VariantCount));
    }

    /// <summary>
    /// Places a building to be constructed: the site marks its cells as construction site; it clears the cells
    /// (CleanConstructionSite), then gathers materials, then is built.
    /// </summary>
    public static FieldOccupant CreateConstructionSite(this World world, OccupantSettings settings, GridPosition position)
    {
        // The ID goes into ConstructionSiteID rather than OccupantID, which is why
        // CreateReservedFieldOccupant skips the occupant stamp for state CleanConstructionSite.
        var id = world.FieldOccupants.ReserveEntityID();
        SetConstructionIDInGridRegion(world, position, settings.Size, id);
        return world.CreateReservedFieldOccupant(new FieldOccupantCreation
        {
            ID = id,
            Settings = settings,
            Position = position,
            State = FieldOccupantState.CleanConstructionSite,
            SeedFromId = true
        });
    }

    public static void DeleteOccupant(this World world, FieldOccupant occupant)
    {
        // Deleting twice does nothing, so the Delete state is applied only once.
        if (occupant.State == FieldOccupantState.Delete)
            return;

        FieldOccupantSystem.ApplyState(world, occupant, FieldOccupantState.Delete);
    }

    /// <summary>
    /// Removes an occupant at once (world generation); handles to other occupants may move.
    /// </summary>
    public static void DeleteOccupantInstantly(this World world, FieldOccupant occupant)
    {
        // ID, position and settings are read before the state change and removal and then used for
        // the grid clean-up afterwards.
        var id = occupant.ID;
        var position = occupant.Position;
        var settings = occupant.Settings;
        if (occupant.State != FieldOccupantState.Delete)
            FieldOccupantSystem.ApplyState(world, occupant, FieldOccupantState.Delete);

        // The IfMatch forms clear only cells still holding this ID, so cells already taken over by
        // another occupant or site keep their own IDs.
        ResetOccupantIDInGridRegionIfMatch(world, position, settings.Size, id);
        ClearConstructionIDInGridRegionIfMatch(world, position, settings.Size, id);
        // Plot IDs are cleared over the building's radius, not just its footprint, and only when
        // the cold data says it has a plot.
        if (occupant.Cold->HasPlot)
            ResetPlotIDInGridRadiusIfMatch(world, position, settings.Size, settings.Building.Radius, id);
        world.RemoveOccupantParticles(id);
        // The table entry is removed last, after the grid, plot and particles no longer refer to
        // the ID.
        world.FieldOccupants.DeleteEntity(id);
    }

    public static Worker CreateWorker(this World world, WorkerSetting setting, Vector2 position, BiomeSetting biome, float? skinTone = null)
    {
        // Position is clamped into the world. Skin colour is taken from the biome's gradient, or
        // from the level's start gradient when biome is null, at skinTone or at a random point
        // when none is given.
        var worker = new Worker
        {
            ID = WorkerID.AllocateNewID(world),
            Setting = setting,
            Name = NameSystem.GetRandomName(world),
            Position = world.ClampIntoBounds(position),
            SkinColor = (biome != null ? biome.SkinColors : Game.Settings.Level.StartWorkerSkinColors).Evaluate(skinTone ?? UnityEngine.Random.value),
            LastFoodsEaten = new ResourceID[Worker.LastFoodsEatenAmount],
            PoisonResistance = Game.Settings.UpkeepSettings.PoisonResistanceRange.Random(),
            LastUpkeepTime = world.Time.Time,
            LastEatingTime = world.Time.Time
        };

        // The worker is stored under the ushort inside its freshly allocated WorkerID, the same
        // key that GetWorker looks up.
        world.Workers.Add(worker.ID.ID, worker);
        return worker;
    }

    public static FieldOccupantID CreateResourceStack(this World world, GridPosition position, ResourceID resource, int amount)
    {
        // Passing FieldOccupantID.None as the reserved ID leaves the choice of ID to
        // CreateFieldOccupant.
        return world.CreateResourceStack(position, resource, amount, FieldOccupantID.None);
    }

    /// <summary>
    /// Queues a stack of one resource on a cell; reservedId is an ID reserved for this stack (or None).
    /// </summary>
    public static FieldOccupantID CreateResourceStack(this World world, GridPosition position, ResourceID resource, int amount,
        FieldOccupantID reservedId, Priority slotPriority = Priority.High, byte priority = 0)
    {
        // A stack is queued directly in state Complete, using the resource's own stack occupant
        // settings, and its amount and slot priority go into the cold data on creation.
        return world.CreateFieldOccupant(new FieldOccupantCreation
        {
            ID = reservedId,
            Settings = resource.Setting.ResourceStackOccupant,
            Position = position,
            State = FieldOccupantState.Complete,
            SeedFromId = true,
            ResourceId = resource.ID,
            ResourceAmount = amount,
            ResourcePriority = slotPriority,
            Priority = priority
        });
    }

    /// <summary>
    /// Drops an amount of a resource as stacks of at most MaxStackSize on the free cells nearest to position.
    /// </summary>
    public static void CreateResourceStacks(this World world, GridPosition position, ResourceID resource, int amount,
        Priority slotPriority = Priority.High, byte priority = 0)
    {
        // Math.Max(1, …) keeps a MaxStackSize of 0 from looping forever. Example: amount 25 with
        // MaxStackSize 10 queues stacks of 10, 10 and 5.
        int maxStack = Math.Max(1, resource.Setting.MaxStackSize);
        while (amount > 0)
        {
            // Each search starts from the same position; it moves outward only because the
            // previous stack's cells were stamped when it was queued.
            if (!world.FindNearestFreeField(position, out var free, false))
            {
                // Stacks already queued stay in place; only the remainder is dropped, with a
                // warning.
                Debug.LogWarning("No free field for a resource stack of " + resource);
                return;
            }

            int stack = Math.Min(maxStack, amount);
            world.CreateResourceStack(free, resource, stack, FieldOccupantID.None, slotPriority, priority);
            amount -= stack;
        }
    }

    /// <summary>
    /// Puts an amount of a resource as stacks on random free cells of an animal region.
    /// </summary>
    public static bool TryCreateResourceStack(this World world, AnimalRegionType region, ResourceID resource, int amount,
        Priority slotPriority, bool markedForCollection)
    {
        // An animal region with no positions places nothing and reports false.
        var positions = world.AnimalRegions[(int)region].Positions;
        if (positions == null || positions.Length == 0)
            return false;

        int maxStack = Math.Max(1, resource.Setting.MaxStackSize);
        while (amount > 0)
        {
            // Each stack searches outward from a new random position of the region, spreading
            // stacks over the region.
            var start = positions[UnityEngine.Random.Range(0, positions.Length)];
            // False can come after some stacks are already queued; those stay in place.
            if (!world.FindNearestField(start, p => IsFieldFree(world, p) && world.AnimalRegions[(int)region].Mask[p.X, p.Y], out var free))
                return false;

            int stack = Math.Min(maxStack, amount);
            world.CreateResourceStack(free, resource, stack, FieldOccupantID.None, slotPriority, 0);
            amount -= stack;
        }

        return true;
    }

    /// <summary>
    /// Takes an amount of a resource out of any slots that hold it freely; returns false if not all of it was there.
    /// </summary>
    public static bool TryRemoveResourceGlobally(this World world, ResourceID resource, int amount)
    {
        // The slot pointer starts at the resource's first slot and advances one slot per grid
        // cell, visiting GridCount slots.
        var slot = world.ResourceSlots[resource.ID];
        for (int i = 0; i < world.GridCount && amount > 0; i++, slot++)
        {
            // Only free, unreserved amounts are taken, and amount drops only when the removal
            // succeeds. Amounts already taken are not put back when false is returned.
            int take = Math.Min(slot->FreeResourceAmount, amount);
            if (take > 0 && slot->TryRemoveUnreservedResources(world, take))
                amount -= take;
        }

        return amount <= 0;
    }

    #endregion

    #region Grid regions

    /// <summary>
    /// Yields the cells of the rectangle column by column, skipping those outside the grid, so
    /// callers can write to a partly out-of-bounds region.
    /// </summary>
    private static IEnumerable<GridPosition> Cells(World world, GridPosition start, GridPosition size)
    {
        for (int x = start.X; x < start.X + size.X; x++)
            for (int y = start.Y; y < start.Y + size.Y; y++)
            {
                var position = new GridPosition(x, y);
                if (world.InBounds(position))
                    yield return position;
            }
    }

    public static void SetOccupantIDInGridRegion(this World world, GridPosition start, GridPosition size, FieldOccupantID id)
    {
        // Overwrites whatever ID the cells held, without checking what was there.
        foreach (var position in Cells(world, start, size))
            world.Field(position)->OccupantID = id;
    }

    public static void ResetOccupantIDInGridRegionIfMatch(this World world, GridPosition start, GridPosition size, FieldOccupantID id)
    {
        // Only cells still carrying this ID are reset, so a neighbour that has already claimed a
        // cell keeps it.
        foreach (var position in Cells(world, start, size))
            if (world.Field(position)->OccupantID.ID == id.ID)
                world.Field(position)->OccupantID = FieldOccupantID.None;
    }

    public static void SetConstructionIDInGridRegion(this World world, GridPosition start, GridPosition size, FieldOccupantID id)
    {
        foreach (var position in Cells(world, start, size))
            world.Field(position)->ConstructionSiteID = id;
    }

    /// <summary>
    /// Clears every in-bounds cell of the region whatever site ID it held, unlike the IfMatch form
    /// below.
    /// </summary>
    public static void ClearConstructionIDInGridRegion(this World world, GridPosition start, GridPosition size)
    {
        foreach (var position in Cells(world, start, size))
            world.Field(position)->ConstructionSiteID = FieldOccupantID.None;
    }

    public static void ClearConstructionIDInGridRegionIfMatch(this World world, GridPosition start, GridPosition size, FieldOccupantID id)
    {
        foreach (var position in Cells(world, start, size))
            if (world.Field(position)->ConstructionSiteID.ID == id.ID)
                world.Field(position)->ConstructionSiteID = FieldOccupantID.None;
    }

    public static void ClearPlotIDInGridRegion(this World world, GridPosition start, GridPosition size)
    {
        foreach (var position in Cells(world, start, size))
            world.Field(position)->PlotID = FieldOccupantID.None;
    }

    public static void ResetPlotIDInGridRadiusIfMatch(this World world, GridPosition position, GridPosition size, int radius, FieldOccupantID id)
    {
        // Walks the building's footprint plus its radius, the area its plot can cover, and frees
        // only the cells this ID owns.
        foreach (var cell in new GridCircleIterator(world, position, size, radius, false))
            if (world.Field(cell)->PlotID.ID == id.ID)
                world.Field(cell)->PlotID = FieldOccupantID.None;
    }

    #endregion

    #region Free fields and regions

    private static bool IsUsableField(World world, GridPosition position, bool[,] regionMask)
    {
        // A null mask means no region restriction; otherwise the cell must also be set in the
        // mask.
        if (!world.InBounds(position))
            return false;
        var field = world.Field(position);
        return field->Enabled && !field->Blocked && (regionMask == null || regionMask[position.X, position.Y]);
    }

    private static bool[,] RegionMask(World world, AnimalRegionType region)
    {
        // FullAnimal maps to a null mask, that is to the whole grid.
        return region == AnimalRegionType.FullAnimal ? null : world.AnimalRegions[(int)region].Mask;
    }

    /// <summary>
    /// A usable cell with no occupant (nor a reserved one) and, unless allowed, no construction site.
    /// </summary>
    public static bool IsFieldFree(this World world, GridPosition position, bool allowConstructionSite = false)
    {
        // Reserved but still queued occupants already have their ID in the grid, so their cells
        // count as taken here.
        return IsUsableField(world, position, null)
            && world.Field(position)->OccupantID.ID == 0
            && (allowConstructionSite || world.Field(position)->ConstructionSiteID.ID == 0);
    }

    public static bool IsFieldFree(this World world, GridPosition position, bool[,] regionMask)
    {
        // IsFieldFree applies no mask, so the second call adds the region test.
        return IsFieldFree(world, position) && IsUsableField(world, position, regionMask);
    }

    /// <summary>
    /// A usable cell a building may be placed on: free, or holding an occupant that gives way to buildings.
    /// </summary>
    public static bool IsFieldFreeForBuildingPlacement(this World world, GridPosition position, bool[,] regionMask)
    {
        // A construction site blocks placement even if its cells hold nothing else.
        if (!IsUsableField(world, position, regionMask) || world.Field(position)->ConstructionSiteID.ID != 0)
            return false;

        var id = world.Field(position)->OccupantID;
        if (id.ID == 0)
            return true;

        // An ID that is in the grid but not yet in the table, one that is still queued, blocks
        // placement. Other buildings always block; other occupants give way only when their
        // settings allow removal.
        return world.GetFieldOccupant(id, out var occupant)
            && occupant.Type != OccupantType.Building
            && occupant.Settings.RemoveWhenPlacingBuildingOnTop;
    }

    public static bool IsFieldFreeForBuildingPlacement(this World world, GridPosition position, AnimalRegionType region)
    {
        return world.IsFieldFreeForBuildingPlacement(position, RegionMask(world, region));
    }

    public static bool IsGridRegionFree(this World world, GridPosition start, GridPosition size, AnimalRegionType region,
        bool allowConstructionSite = false)
    {
        // Any cell of the rectangle outside the grid makes the region not free, because these
        // loops do not clip the way Cells does.
        var mask = RegionMask(world, region);
        for (int x = start.X; x < start.X + size.X; x++)
            for (int y = start.Y; y < start.Y + size.Y; y++)
            {
                var position = new GridPosition(x, y);
                // The usable check adds the region mask, which IsFieldFree alone does not apply.
                if (!IsUsableField(world, position, mask) || !world.IsFieldFree(position, allowConstructionSite))
                    return false;
            }

        return true;
    }

    public static bool IsGridRegionFreeAndNoPlot(this World world, GridPosition start, GridPosition size, AnimalRegionType region,
        bool allowConstructionSite = false)
    {
        if (!world.IsGridRegionFree(start, size, region, allowConstructionSite))
            return false;

        // Cells can be used here because the rectangle is already known to be fully in bounds.
        foreach (var position in Cells(world, start, size))
            if (world.Field(position)->PlotID.ID != 0)
                return false;
        return true;
    }

    /// <summary>
    /// Poison may spread onto free cells and onto occupants it can infect.
    /// </summary>
    public static bool IsGridRegionFreeForPoison(this World world, GridPosition start, GridPosition size, AnimalRegionType region)
    {
        // Same rectangle walk as IsGridRegionFree, but occupants are allowed when infectable.
        var mask = RegionMask(world, region);
        for (int x = start.X; x < start.X + size.X; x++)
            for (int y = start.Y; y < start.Y + size.Y; y++)
            {
                var position = new GridPosition(x, y);
                if (!IsUsableField(world, position, mask) || world.Field(position)->ConstructionSiteID.ID != 0)
                    return false;

                var id = world.Field(position)->OccupantID;
                if (id.ID == 0)
                    continue;
                // A cell whose ID is not yet in the table fails, as does any occupant with neither
                // infectable function, plant or building.
                if (!world.GetFieldOccupant(id, out var occupant)
                    || !(occupant.HasFunction(PlantFunction.Infectable) || occupant.HasFunction(BuildingFunction.Infectable)))
                    return false;
            }

        return true;
    }

    public static bool IsGridRegionFreeForBuildingPlacement(this World world, GridPosition start, GridPosition size, AnimalRegionType region)
    {
        // The mask is built once and reused for every cell of the rectangle.
        var mask = RegionMask(world, region);
        for (int x = start.X; x < start.X + size.X; x++)
            for (int y = start.Y; y < start.Y + size.Y; y++)
                if (!world.IsFieldFreeForBuildingPlacement(new GridPosition(x, y), mask))
                    return false;
        return true;
    }

    /// <summary>
    /// For buildings that must stand next to an occupant (mines next to their mining spot).
    /// </summary>
    public static bool IsGridRegionFreeForBuildingPlacement(this World world, GridPosition position, OccupantSettings neighborOccupant)
    {
        // Checks the single cell at position against a neighbour mask freshly built from every
        // matching occupant, so each call walks all occupants.
        return world.IsFieldFreeForBuildingPlacement(position, CreateNeighborMask(world, neighborOccupant));
    }

    /// <summary>
    /// Cells that touch (also diagonally) an occupant with the given settings, without being part of it.
    /// </summary>
    public static bool[,] CreateNeighborMask(this World world, OccupantSettings settings)
    {
        // Two passes. The first sets each matching occupant's footprint grown by one cell on every
        // side; the second clears every footprint. Example: a 2×2 occupant at (5,5) marks (4,4) to
        // (7,7), then clears (5,5) to (6,6), leaving a ring of 12 cells.
        var mask = new bool[world.GridWidth, world.GridHeight];
        var iterator = world.FieldOccupants.GetIterator(o => o.Settings == settings && o.State != FieldOccupantState.Delete);
        while (iterator.Next())
        {
            var occupant = iterator.Current;
            var start = occupant.Position;
            // The size comes from the given settings, which every occupant that passed the filter
            // shares.
            var size = settings.Size;
            foreach (var cell in Cells(world, start - new GridPosition(1, 1), size + new GridPosition(2, 2)))
                mask[cell.X, cell.Y] = true;
        }

        // Clearing runs only after all rings are set, so one occupant's ring lying over another's
        // body is cleared too.
        iterator.Reset();
        while (iterator.Next())
            foreach (var cell in Cells(world, iterator.Current.Position, settings.Size))
                mask[cell.X, cell.Y] = false;

        return mask;
    }

    public static bool FindNearestField(this World world, GridPosition position, Func<GridPosition, bool> match, out GridPosition result)
    {
        // Returns the first cell in GridCircleIterator's order that matches, searching up to the
        // larger grid dimension as the radius.
        foreach (var cell in new GridCircleIterator(world, position, new GridPosition(1, 1), Math.Max(world.GridWidth, world.GridHeight), false))
        {
            if (match(cell))
            {
                result = cell;
                return true;
            }
        }

        result = default;
        return false;
    }

    public static bool FindNearestFreeField(this World world, GridPosition position, out GridPosition result, bool allowConstructionSite)
    {
        // The construction-site flag is passed through to IsFieldFree for every candidate.
        return world.FindNearestField(position, p => world.IsFieldFree(p, allowConstructionSite), out result);
    }

    private static bool FindRandomRegionInRadius(World world, GridPosition position, GridPosition size, int radius,
        Func<GridPosition, bool> fits, out GridPosition result)
    {
        // Every candidate in the radius is tested and collected before one is picked, so the
        // result is uniformly random among fitting cells rather than the nearest.
        var candidates = new List<GridPosition>();
        foreach (var cell in new GridCircleIterator(world, position, size, radius, false))
            if (fits(cell))
                candidates.Add(cell);

        if (candidates.Count == 0)
        {
            result = default;
            return false;
        }

        result = candidates[UnityEngine.Random.Range(0, candidates.Count)];
        return true;
    }

    public static bool FindRegionInRadius(this World world, GridPosition position, GridPosition size, int radius,
        GridPosition regionSize, AnimalRegionType region, out GridPosition result)
    {
        // Candidate regions must also carry no plot ID in any cell.
        return FindRandomRegionInRadius(world, position, size, radius,
            p => world.IsGridRegionFreeAndNoPlot(p, regionSize, region), out result);
    }

    public static bool FindRegionInRadiusForPoison(this World world, GridPosition position, GridPosition size, int radius,
        GridPosition regionSize, AnimalRegionType region, out GridPosition result)
    {
        return FindRandomRegionInRadius(world, position, size, radius,
            p => world.IsGridRegionFreeForPoison(p, regionSize, region), out result);
    }

    /// <summary>
    /// The nearest free region of the given size whose cells all belong to the occupant's plot: its own where it has a
    /// customizable plot, else the cells in its radius that are no other building's plot.
    /// </summary>
    public static bool FindRegionInPlot(this World world, FieldOccupant occupant, GridPosition regionSize, AnimalRegionType region,
        out GridPosition result)
    {
        // Without a customizable plot the owner is treated as None, so only cells carrying no plot
        // ID count and other buildings' plots are excluded.
        var id = occupant.Settings.Building.HasCustomizablePlot ? occupant.ID : FieldOccupantID.None;
        foreach (var cell in new GridCircleIterator(world, occupant.Position, occupant.Settings.Size, occupant.Settings.Building.Radius, false))
        {
            // The start cell's plot is checked first as a cheap filter before the whole region is
            // tested.
            if (world.Field(cell)->PlotID.ID != id.ID || !world.IsGridRegionFree(cell, regionSize, region))
                continue;

            bool inPlot = true;
            foreach (var regionCell in Cells(world, cell, regionSize))
                inPlot &= world.Field(regionCell)->PlotID.ID == id.ID;
            if (inPlot)
            {
                result = cell;
                return true;
            }
        }

        result = default;
        return false;
    }

    public static bool FindActiveOccupantInPlot(this World world, FieldOccupant occupant, Func<FieldOccupant, bool> match,
        out FieldOccupant result)
    {
        // Passes the match delegate itself as the argument, so the generic overload does the
        // search.
        return world.FindActiveOccupantInPlot(occupant, match, (m, o) => m(o), out result);
    }

    /// <summary>
    /// The nearest occupant (not being deleted) on the occupant's plot that matches.
    /// </summary>
    public static bool FindActiveOccupantInPlot<TArg>(this World world, FieldOccupant occupant, TArg argument,
        Func<TArg, FieldOccupant, bool> match, out FieldOccupant result)
    {
        // The plot owner is chosen as in FindRegionInPlot, own ID or None.
        var id = occupant.Settings.Building.HasCustomizablePlot ? occupant.ID : FieldOccupantID.None;
        foreach (var cell in new GridCircleIterator(world, occupant.Position, occupant.Settings.Size, occupant.Settings.Building.Radius, false))
        {
            if (world.Field(cell)->PlotID.ID != id.ID || !world.GetFieldOccupant(cell, out var candidate))
                continue;
            // The plot's own building and occupants marked Delete are never returned.
            if (candidate.ID.ID == occupant.ID.ID || candidate.State == FieldOccupantState.Delete)
                continue;
            if (match(argument, candidate))
            {
                result = candidate;
                return true;
            }
        }

        result = default;
        return false;
    }

    public static bool IsConstructionSiteUnderOccupant(this World world, FieldOccupant occupant, out FieldOccupantID constructionSiteID)
    {
        // Returns the first site ID under the footprint that is nonzero and differs from the
        // occupant's own ID.
        foreach (var cell in Cells(world, occupant.Position, occupant.Settings.Size))
        {
            var id = world.Field(cell)->ConstructionSiteID;
            if (id.ID != 0 && id.ID != occupant.ID.ID)
            {
                constructionSiteID = id;
                return true;
            }
        }

        constructionSiteID = FieldOccupantID.None;
        return false;
    }

    /// <summary>
    /// Idle walks go to cells without buildings.
    /// </summary>
    public static bool ShouldWalkOnField(this World world, GridPosition position)
    {
        // Cells with no occupant found count as walkable, including out-of-bounds cells and cells
        // holding a still queued ID.
        return !world.GetFieldOccupant(position, out var occupant) || occupant.Type != OccupantType.Building;
    }

    /// <summary>
    /// An idle worker moves away when standing on a building or within the distance of another worker.
    /// </summary>
    public static bool ShouldMoveAway(this World world, Worker worker, float distance)
    {
        // The worker's float position is converted to its grid cell before testing.
        if (!world.ShouldWalkOnField(new GridPosition(worker.Position)))
            return true;

        foreach (var other in world.Workers.Values)
        {
            // Dead and hidden workers are ignored, and the distance must be strictly smaller, so a
            // worker at exactly that distance does not push this one away.
            if (other != worker && !other.IsDead && !other.Hidden && Vector2.Distance(other.Position, worker.Position) < distance)
                return true;
        }

        return false;
    }

    #endregion

    #region Tool rules

    /// <summary>
    /// Construction sites, buildings being deconstructed and anything marked for collection can be cancelled.
    /// </summary>
    public static bool CanBeCancelled(FieldOccupant occupant)
    {
        // Occupants already being deleted can never be cancelled.
        if (occupant.State == FieldOccupantState.Delete)
            return false;

        if (occupant.Type == OccupantType.Building)
        {
            var state = occupant.State;
            // These four building states allow cancelling; any other building state falls through
            // to the collection mark.
            if (state == FieldOccupantState.CleanConstructionSite || state == FieldOccupantState.MaterialGather
                || state == FieldOccupantState.Construction || state == FieldOccupantState.Deconstruction)
                return true;
        }

        return occupant.Cold->MarkedForCollection;
    }

    public static bool CanBeHarvested(FieldOccupant occupant)
    {
        // Only collectable plants in Complete or Deconstruction can be harvested.
        return occupant.Type == OccupantType.Plant && occupant.HasFunction(PlantFunction.Collectable)
            && (occupant.State == FieldOccupantState.Complete || occupant.State == FieldOccupantState.Deconstruction);
    }

    public static bool CanBeDeconstructed(FieldOccupant occupant)
    {
        // Any building except a destroyed or deleted one can be deconstructed, including one still
        // under construction.
        return occupant.Type == OccupantType.Building
            && occupant.State != FieldOccupantState.Destroyed && occupant.State != FieldOccupantState.Delete;
    }

    #endregion

    #region Workers

    public static int GetTotalWorkerCount(this World world)
    {
        int count = 0;
        foreach (var worker in world.Workers.Values)
            if (!worker.IsDead)
                count++;
        return count;
    }

    public static int GetUnemployedWorkerCount(this World world)
    {
        int count = 0;
        foreach (var worker in world.Workers.Values)
            if (!worker.IsDead && worker.Setting.CanBeEmployed && worker.Employer.ID == 0)
                count++;
        return count;
    }

    public static int GetIdleFreeWorkerCount(this World world)
    {
        int count = 0;
        foreach (var worker in world.Workers.Values)
            if (!worker.IsDead && worker.Employer.ID == 0 && (worker.Task == null || worker.IdleTask))
                count++;
        return count;
    }

    /// <summary>
    /// The living worker of the given kind (null: any) nearest to position that matches.
    /// </summary>
    public static bool TryGetSuitableWorker(this World world, WorkerSetting setting, Vector2 position, Func<Worker, bool> match,
        out Worker result)
    {
        result = null;
        // Starts at float.MaxValue so the first qualifying worker always replaces it.
        float best = float.MaxValue;
        foreach (var worker in world.Workers.Values)
        {
            if (worker.IsDead || (setting != null && worker.Setting != setting) || !match(worker))
                continue;
            // Squared distances give the same ordering as true distances without a square root; on
            // ties the first worker found is kept.
            float distance = (worker.Position - position).sqrMagnitude;
            if (distance < best)
            {
                best = distance;
                result = worker;
            }
        }

        return result != null;
    }

    public static NeedFulfillmentDictionary GetCurrentNeedDictionary(this World world)
    {
        var levels = Game.Settings.UpkeepSettings.NeedLevels;
        // No configured need levels yields null, which callers must handle.
        if (levels == null || levels.Length == 0)
            return null;
        // The population level is clamped into the table: level 7 with 5 levels reads index 4, and
        // a negative level reads index 0.
        return levels[Mathf.Clamp(world.LastPopulationLevel, 0, levels.Length - 1)].Needs;
    }

    #endregion

    #region Resources

    /// <summary>
    /// The resources of a cost of which the village does not have enough available.
    /// </summary>
    public static ResourceID[] GetMissingResourceIDs(this World world, ResourceAmount[] cost)
    {
        var missing = new List<ResourceID>();
        // Each cost entry is compared on its own, so duplicate entries for one resource are not
        // summed and may add that resource twice.
        foreach (var amount in cost)
        {
            var id = amount.Resource.ResourceID;
            if (ResourceSystem.GetAvailableResourceAmount(world, id) < amount.Amount)
                missing.Add(id);
        }

        return missing.ToArray();
    }

    /// <summary>
    /// Share of the cells around a gathering building that hold matching occupants; positions gets those cells.
    /// </summary>
    public static float GetGatheringEfficiencyInRadius(this World world, FieldOccupant occupant, int radius,
        Func<FieldOccupant, bool> match, out List<GridPosition> positions)
    {
        positions = new List<GridPosition>();
        int total = 0;
        // Every cell the iterator yields counts toward the total, occupied or not.
        foreach (var cell in new GridCircleIterator(world, occupant.Position, occupant.Settings.Size, radius, false))
        {
            total++;
            // The gathering building itself is never counted as a match. Example: 3 matches among
            // 12 cells gives 0.25.
            if (world.GetFieldOccupant(cell, out var other) && other.ID.ID != occupant.ID.ID && match(other))
                positions.Add(cell);
        }

        return total == 0 ? 0 : positions.Count / (float)total;
    }

    public static float GetPlainGatheringEfficiencyInRadius(this World world, GridPosition position, OccupantSettings settings,
        int radius, Func<FieldOccupant, bool> match)
    {
        int total = 0;
        int found = 0;
        // Unlike the version above, no occupant is excluded, so this also works for a position
        // where nothing stands yet.
        foreach (var cell in new GridCircleIterator(world, position, settings.Size, radius, false))
        {
            total++;
            if (world.GetFieldOccupant(cell, out var other) && match(other))
                found++;
        }

        return total == 0 ? 0 : found / (float)total;
    }

    #endregion

    #region Misc

    public static Color GetFieldColour(this World world, GridPosition position)
    {
        // There is no bounds check: the position must lie inside the grid.
        return Game.Settings.Fields[world.Field(position)->Type].TextureColor;
    }

    /// <summary>
    /// Index into the 47 tiles of a road tile set from the 8 neighbour bits (NW, N, NE, W, E, SW, S, SE = bits 0..7);
    /// corners count only where both adjacent sides are set (the 47-tile blob order: sorted distinct masks).
    /// </summary>
    public static uint CalculateRoadSpriteIndex(byte neighbours)
    {
        // A plain table lookup; all 256 neighbour bytes have an entry.
        return _roadIndices[neighbours];
    }

    /// <summary>
    /// Built once when the class is first initialised.
    /// </summary>
    private static readonly uint[] _roadIndices = CreateRoadIndices();

    private static uint[] CreateRoadIndices()
    {
        // A SortedSet keeps the reduced masks distinct and ascending, and that order sets the tile
        // index.
        var canonical = new SortedSet<int>();
        var reduced = new int[256];
        for (int mask = 0; mask < 256; mask++)
        {
            int m = mask;
            // The side bits N, W, E and S are read from the original mask, so they are never
            // cleared.
            bool n = (m & 2) != 0, w = (m & 8) != 0, e = (m & 16) != 0, s = (m & 64) != 0;
            // Each corner bit is dropped unless both of its neighbouring sides are set: a mask
            // with only NW set reduces to 0.
            if (!(n && w)) m &= ~1;
            if (!(n && e)) m &= ~4;
            if (!(s && w)) m &= ~32;
            if (!(s && e)) m &= ~128;
            reduced[mask] = m;
            canonical.Add(m);
        }

        // Each mask's index is its reduced mask's position in the sorted list. Example: 0 maps to
        // index 0 and 255, the largest, maps to the last index, 46.
        var order = new List<int>(canonical);
        var indices = new uint[256];
        for (int mask = 0; mask < 256; mask++)
            indices[mask] = (uint)order.IndexOf(reduced[mask]);
        return indices;
    }

    /// <summary>
    /// Maps the 2D x,y onto the 3D x,z plane with height 0.
    /// </summary>
    public static Vector3 ToWorldPosition(this Vector2 position) => new Vector3(position.x, 0, position.y);

    /// <summary>
    /// Forwards to the GridPosition's own ToWorldPosition property.
    /// </summary>
    public static Vector3 ToWorldPosition(GridPosition position) => position.ToWorldPosition;

    #endregion
}
