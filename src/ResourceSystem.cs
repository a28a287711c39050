/*
 * Keeps per-resource slots over the world grid, grouped into 8 by 8 cell buckets for each
 * resource. The three Find searches share a two-phase pattern. First a cheap pass over bucket
 * summaries finds the nearest bucket holding the wanted amount; then a pass over the slots of
 * every bucket close enough to it picks the nearest qualifying slot. Init and Update keep the
 * Collected and Discovered flags in world.DiscoveredResources, Update through a rolling window
 * held in static state between calls. UnlockResources marks resources that an occupant's settings
 * produce, consume or yield, and the remaining helpers fetch, configure or test the slots at one
 * grid position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MSLib.Collections;
using UnityEngine;
using Utilities;
using static MSLib.Linq.FastLinq;
using Assets.Scripts.Gameplay.Scanner;
using Assets.Scripts.Settings;

public static class ResourceSystem
{
    /// <summary>
    /// Because of the Conditional attribute, calls to this method only take effect in builds that
    /// define the symbol FALSE.
    /// </summary>
    [System.Diagnostics.Conditional("FALSE")]
    public static void AssertResourceInvariants(World world)
    {
        for (var resourceID = 0; resourceID < world.GlobalResources.Length; resourceID++)
        {
            var bucketStorageAmount = 0;
            var bucketResourceAmount = 0;
            unsafe
            {
                // Walking this pointer GridCount times relies on each resource's slots being one
                // contiguous block covering every grid cell.
                var slot = &world.ResourceSlots[resourceID][0]; //pointer to the first resource in region
                for (var index = 0; index < world.GridCount; index++)
                {
                    bucketStorageAmount += slot->BucketStorageAmount;
                    bucketResourceAmount += slot->BucketResourceAmount;
                    slot++;
                }
            }
        }

        // Second pass: for every bucket of every resource, totals the same two fields over its 8
        // by 8 cells.
        for (var resourceID = 0; resourceID < world.ResourceBuckets.Length; resourceID++)
        {
            foreach (var resourceBucket in world.ResourceBuckets[resourceID])
            {
                var bucket = resourceBucket;
                var storageSum = 0;
                var resourceSum = 0;

                //calculate bucket resource slots sums
                for (var x = 0; x < 8; x++)
                for (var y = 0; y < 8; y++)
                {
                    unsafe
                    {
                        var position = new GridPosition(x + bucket.StartCorner.X, y + bucket.StartCorner.Y);
                        // Buckets on the right or top edge of the map can extend past the grid, so
                        // cells outside it are skipped rather than read.
                        if (!world.InBounds(position)) continue;
                        var slot = world.ResourceSlot(new ResourceID(resourceID), position);
                        storageSum += slot->BucketStorageAmount;
                        resourceSum += slot->BucketResourceAmount;
                    }
                }
            }
        }
    }

    /// <summary>
    /// How many entries of GlobalResources one Update call walks before handing over to the next
    /// call.
    /// </summary>
    private static readonly int _step = 15;
    /// <summary>
    /// Start of the next Update window; it persists between calls and is reset to zero by Init.
    /// </summary>
    private static int _nextIndex;

    /// <summary>
    /// Walks a window that starts at _nextIndex and stops where the advanced cursor points. With 40
    /// resources the calls cover 0 to 14, 15 to 29, then 30 to 39 plus 0 to 4. With 10 resources
    /// the cursor moves 0 to 5 to 0, so each call covers five. If the length is a multiple of 15,
    /// one call covers every entry. An empty GlobalResources array makes the modulo throw.
    /// </summary>
    public static void Update(World world)
    {
        var index = _nextIndex;
        _nextIndex = (_nextIndex + _step) % world.GlobalResources.Length;
        do
        {
            /* update undiscovered resources */
            var id = Game.Settings.Resources[index].ResourceID.ID;
            // Only resources not yet marked Collected are rechecked, so once set, Collected stays
            // true here.
            if (!world.DiscoveredResources[id].Collected)
            {
                // A resource counts as collected as soon as any free, future or reserved amount of
                // it exists anywhere in the world.
                var collected = world.GlobalResources[index].FreeResourceAmount > 0 ||
                                world.GlobalResources[index].FutureResourceAmount > 0 ||
                                world.GlobalResources[index].ReservedResourceAmount > 0;

                world.DiscoveredResources[id].Collected = collected;
                // The OR makes Discovered only ever rise to true in this method; a resource
                // discovered some other way stays discovered.
                world.DiscoveredResources[id].Discovered |= collected;
            }

            index = (index + 1) % world.GlobalResources.Length;
        } while (index != _nextIndex);
    }

    /// <summary>
    /// Gathers the resource IDs tied to one occupant's settings and sets Discovered for each. For a
    /// building that means its production, tool, plantation and worker-recharge resources; for a
    /// collectable plant, what it yields. Occupants of any other kind mark nothing.
    /// </summary>
    public static void UnlockResources(World world, OccupantSettings occupant)
    {
        var lst = new List<short>();
        if (occupant.Type == OccupantType.Building)
        {
            if (occupant.Building.HasFunction(BuildingFunction.Production))
            {
                // Only resource-type products count, and only when they need no research or their
                // research is already unlocked; both the ingredients and the output are unlocked.
                var resourceProductionItems = occupant.Building.Production.Products
                    .Where(p => p.Type == BuildingProductionSettings.ProductionType.Resource &&
                                (!p.NeedsResearch || world.Research.IsUnlocked(p.RequiredResearch))).ToArray();

                foreach (var resourceProduction in resourceProductionItems)
                {
                    lst.AddRange(resourceProduction.Ingredients.Select(r => r.Resource.ID).ToArray());
                    lst.Add(resourceProduction.Product.ID);
                }
            }

            if (occupant.Building.CanUseTool())
            {
                if (occupant.Building.Tool.UseTool)
                {
                    lst.Add(occupant.Building.Tool.Tool.ID);
                }
            }

            if (occupant.Building.HasFunction(BuildingFunction.Plantation))
            {
                // Every plant occupant that can be collected, across all settings, not only those
                // tied to this building.
                var seedlings = Game.Settings.OccupantSettings.Where(o =>
                        o.Type == OccupantType.Plant && o.Plant.HasFunction(PlantFunction.Collectable))
                    .ToArray();

                // The plants this plantation can grow from seed and that are currently available
                // through research; their seed resources are unlocked directly.
                var plants = occupant.Building.Plantation.PlantSettings.Where(p =>
                        p.RequireSeedResource && (!p.NeedsResearch || world.Research.IsUnlocked(p.RequiredResearch)))
                    .ToArray();

                lst.AddRange(plants.Select(p => p.Seed.Resource.ID).ToArray());

                // Picks the collectable plant occupants that this plantation plants.
                var mature = seedlings.Where(po => plants.Any(p => p.Occupant.ID == po.ID)).ToArray();
                // Picks the collectable plants that one of those planted occupants turns into
                // through its life-cycle growth step, so the yield of the next growth stage is
                // what gets unlocked.
                var young = seedlings.Where(po => mature.Any(s =>
                        s.Plant.HasFunction(PlantFunction.LifeCycle) && s.Plant.LifeCycle.HasGrowth &&
                        s.Plant.LifeCycle.Growth.NextOccupant.ID == po.ID))
                    .ToArray();

                lst.AddRange(young.SelectMany(po => po.Plant.Collectable.Resources).Select(r => r.Resource.ID));
            }

            if (occupant.Building.WorkerRecharge.UseRecharge)
                switch (occupant.Building.WorkerRecharge.Type)
                {
                    case ResourceType.Resource:
                        lst.Add(occupant.Building.WorkerRecharge.Resource.ID);
                        break;
                    // For a group, resources are gathered from each child group and, recursively,
                    // from the children's descendants.
                    case ResourceType.ResourceGroup:
                        var resourceGroup = occupant.Building.WorkerRecharge.ResourceGroup;
                        foreach (var group in resourceGroup.ChildGroups)
                            lst.AddRange(GetResourceGroupChildIds(world, group));

                        break;
                }
        }
        else if (occupant.Type == OccupantType.Plant && occupant.Plant.HasFunction(PlantFunction.Collectable))
        {
            lst.AddRange(occupant.Plant.Collectable.Resources.Select(r => r.Resource.ID).ToArray());
        }

        lst.Distinct();
        // Setting Discovered again for a repeated ID has the same effect as setting it once.
        foreach (var lkey in lst) world.DiscoveredResources[lkey].Discovered = true;
    }

    /// <summary>
    /// Returns the IDs of resources whose group is exactly the given group, plus, recursively,
    /// those of every descendant group, with duplicates removed.
    /// </summary>
    private static IEnumerable<short> GetResourceGroupChildIds(World world, ResourceGroupSetting resourceGroup)
    {
        var lst = Game.Settings.Resources.Where(r => r.Group != null && r.Group.ID == resourceGroup.ID).Select(r => r.ID)
            .ToList();
        foreach (var group in resourceGroup.ChildGroups) lst.AddRange(GetResourceGroupChildIds(world, group));

        return lst.Distinct();
    }

    /// <summary>
    /// Picks a food resource from the given group for a worker and reports its slot and grid
    /// position. Eat-only storages are searched first; a storage wins outright when it lies within
    /// 5 units, or when the worker is within that storage's radius. Otherwise the field search runs
    /// food by food in preference order, and a storage found earlier wins over any field slot
    /// farther away. Returns false only when neither search finds anything.
    /// </summary>
    public static unsafe bool FindNearestFoodResources(this World world, Worker worker,
        Vector2 workerStartPosition, short resourceGroupId, out ResourceID id, out ResourceSlot* slot,
        out GridPosition position)
    {
        id = default(ResourceID);
        slot = null;
        position = default(GridPosition);

        // Each food's count of appearances in the worker's recent meals, used below as a
        // tie-breaker.
        var foodSettings = Game.Settings.Resources.Where(r => r.IsInGroup(resourceGroupId)).ToList();
        var foodsDict = new Dictionary<ResourceID, int>();
        foreach (var setting in foodSettings)
            foodsDict.Add(setting.ResourceID, worker.LastFoodsEaten.Count(f => f == setting.ResourceID));
        // Foods are tried by group search order first, then least-eaten first. For example, with
        // equal search order, a food eaten once recently comes before one eaten three times.
        var orderedFoods = foodSettings.OrderBy(r => r.Group.SearchOrder).ThenBy(r => foodsDict[r.ResourceID])
            .ToList();

        var edibleStoragesIterator = world.FieldOccupants.GetIterator(o =>
            o.HasFunction(BuildingFunction.Storage) && o.Settings.Building.Storage.UseStoredRessourcesToEatOnly);
        var minStorageDistance = float.MaxValue;
        var storageRadius = 0.0f;

        var foundStorage = false;
        while (edibleStoragesIterator.Next())
        {
            var edibleStorage = edibleStoragesIterator.Current;
            // The distance is the same for every food in one storage, and replacement needs a
            // strictly smaller distance. So each storage can only contribute its first food in
            // preference order that has a free amount.
            foreach (var foodSetting in orderedFoods)
            {
                var rslot = world.GetResourceSlot(edibleStorage.Position, foodSetting.ResourceID);
                if (rslot->FreeResourceAmount <= 0)
                    continue;
                var distance = Vector2.Distance(workerStartPosition, edibleStorage.Position.ToVector2);
                if (minStorageDistance > distance)
                {
                    slot = rslot;
                    id = foodSetting.ResourceID;
                    position = edibleStorage.Position;
                    foundStorage = true;
                    minStorageDistance = distance;
                    storageRadius = edibleStorage.Settings.Building.Radius;
                }

                // Returns at once for a storage closer than 5 units. The out values still hold the
                // nearest storage recorded so far, which may be an earlier, even closer one.
                if (distance < 5) return true;
            }
        }

        // A worker already standing within the nearest storage's radius uses it without searching
        // the field.
        if (foundStorage && minStorageDistance <= storageRadius)
            return true;

        foreach (var foodSetting in orderedFoods)
        {
            // Foods are tried in preference order, and the first food with any reachable slot ends
            // the loop; later foods are never compared by distance.
            if (!world.FindNearestResources(new GridPosition(workerStartPosition), foodSetting.ResourceID,
                    out var rslot, out var rposition, true)) continue;
            // If that field slot is farther than the best storage, the method returns with the out
            // values still describing the storage.
            if (foundStorage)
            {
                var distance = Vector2.Distance(rposition.ToVector2, workerStartPosition);
                if (distance > minStorageDistance)
                    return true;
            }
            id = foodSetting.ResourceID;
            slot = rslot;
            position = rposition;
            return true;
        }

        return foundStorage;
    }

    /// <summary>
    /// Finds the nearest output slot, other than the one at center, with free amount of the
    /// resource. The first pass gets the squared distance d² to the nearest bucket center with free
    /// amount. The second scans every bucket whose center lies within d plus one bucket diagonal,
    /// accepting a slot first within d plus half a diagonal and then within the best distance
    /// found. The center slot is returned only when no free amount exists outside it and
    /// centerAllowed is set.
    /// </summary>
    public static unsafe bool FindNearestResources(this World world, GridPosition center,
        ResourceID resourceID,
        out ResourceSlot* slot, out GridPosition position, bool centerAllowed = false)
    {
        unsafe
        {
            var centerSlot = world.ResourceSlot(resourceID, center); //get center slot
            slot = null;
            position = default(GridPosition);
            // Free amount beyond what the center slot itself adds to its bucket means some must
            // lie elsewhere; otherwise the center slot is the only candidate.
            if (world.GlobalResources[resourceID.ID].FreeResourceAmount > centerSlot->BucketResourceAmount)
                //if we have free resource not in our current bucket
            {
                var centerSlotBucket =
                    centerSlot->BucketIndex; // get current bucket index to exclude it from further search
                var centerPosition = center.ToVector2;
                var minDistanceSqr = float.MaxValue;
                var resourceBuckets =
                    world.ResourceBuckets[resourceID.ID];

                //find closes bucket with free resource

                for (var index = 0; index < resourceBuckets.Length; index++)
                {
                    if (resourceBuckets[index].FreeResourceAmount <= 0) continue;
                    // The center's own bucket is skipped when its free amount is no more than the
                    // center slot's share, since the center slot is excluded from results.
                    if (centerSlotBucket == index &&
                        resourceBuckets[index].FreeResourceAmount <= centerSlot->BucketResourceAmount) continue;

                    var distance = (resourceBuckets[index].Center - centerPosition).sqrMagnitude;
                    if (distance < minDistanceSqr) minDistanceSqr = distance;
                }

                //find all other buckets that close enough to the min distance

                var minDistanceBucket = MathUtil.Sqr(Mathf.Sqrt(minDistanceSqr) + World.BucketDiagonal);
                // Starting the slot search at the nearest bucket distance plus half a diagonal
                // lets a slot in a farther bucket win when it is closer than anything near the
                // nearest bucket's center. For example, nearest bucket 20 away with diagonal D:
                // buckets within 20 plus D are scanned, and slots must first be within 20 plus
                // D/2.
                minDistanceSqr = MathUtil.Sqr(Mathf.Sqrt(minDistanceSqr) + World.BucketDiagonal / 2);


                for (var index = 0; index < resourceBuckets.Length; index++)
                {
                    if (resourceBuckets[index].FreeResourceAmount <= 0) continue;
                    if ((resourceBuckets[index].Center - centerPosition).sqrMagnitude >= minDistanceBucket) continue;

                    var startCorner = resourceBuckets[index].StartCorner;
                    var xMax = Mathf.Min(startCorner.X + 8, world.GridWidth);
                    var yMax = Mathf.Min(startCorner.Y + 8, world.GridHeight);

                    for (var bucketX = startCorner.X; bucketX < xMax; bucketX++)
                    {
                        // For a fixed x, this pointer is advanced one slot per y step below, which
                        // relies on slots of the same column lying next to each other in memory.
                        var tSlot = world.ResourceSlot(resourceID, bucketX, (int)startCorner.Y);

                        for (var bucketY = startCorner.Y; bucketY < yMax; bucketY++)
                        {
                            // A slot qualifies only with priority Medium or higher, free amount,
                            // the Output flag set, and when it is not the center slot.
                            if (tSlot->Priority >= Priority.Medium && tSlot->FreeResourceAmount > 0 &&
                                tSlot->Output
                                && tSlot != centerSlot)
                            {
                                var sqrDistance =
                                    (center - new GridPosition(bucketX, bucketY)).SqrDistance;
                                // The 0.1 tolerance makes a near-equal later slot in scan order
                                // replace the current best, so ties go to the last one found.
                                if (sqrDistance <= minDistanceSqr ||
                                    Mathf.Abs(sqrDistance - minDistanceSqr) < 0.1f)
                                {
                                    minDistanceSqr = sqrDistance;
                                    slot = tSlot;
                                    position = new GridPosition(bucketX, bucketY);
                                }
                            }

                            tSlot++;
                        }
                    }
                }

                // Once this branch is taken, the center slot is never returned; a failed scan
                // returns false even when centerAllowed is set.
                if (slot == null)
                    return false;

                return true;
            }

            if (centerSlot->BucketResourceAmount > 0 & centerAllowed)
            {
                slot = centerSlot;
                position = center;
                return true;
            }

            slot = null;
            return false;
        }
    }

    /// <summary>
    /// Same two-phase search as FindNearestResources, but driven by requested amounts. Slots need
    /// the Input flag and priority High or higher, and there is no fallback to the center slot.
    /// </summary>
    public static unsafe bool FindRequestedResourceSlot(this World world, GridPosition center, ResourceID resourceID,
        out ResourceSlot* slot, out GridPosition position)
    {
        unsafe
        {
            slot = null;
            position = default(GridPosition);

            var centerSlot = world.ResourceSlot(resourceID, center); //get center slot
            // The test compares the global requested amount with the center slot's bucket storage
            // share, not with its requested share.
            if (world.GlobalResources[resourceID.ID].RequestedResourceAmount > centerSlot->BucketStorageAmount)
                //if we have free storage not in our current bucket
            {
                var centerSlotBucket =
                    centerSlot->BucketIndex; // get current bucket index to exclude it from further search
                var centerPosition = center.ToVector2;
                var minDistanceSqr = float.MaxValue;
                var resourceBuckets =
                    world.ResourceBuckets[resourceID.ID];

                //find closes bucket with free storage
                for (var index = 0; index < resourceBuckets.Length; index++)
                {
                    if (resourceBuckets[index].RequestedResourceAmount <= 0) continue;
                    if (centerSlotBucket == index &&
                        resourceBuckets[index].RequestedResourceAmount <= centerSlot->BucketStorageAmount) continue;

                    var distance = (resourceBuckets[index].Center - centerPosition).sqrMagnitude;
                    if (distance < minDistanceSqr) minDistanceSqr = distance;
                }

                //find all other buckets that close enough to the min distance

                var minDistanceBucket = MathUtil.Sqr(Mathf.Sqrt(minDistanceSqr) + World.BucketDiagonal);
                minDistanceSqr = MathUtil.Sqr(Mathf.Sqrt(minDistanceSqr) + World.BucketDiagonal / 2);

                for (var index = 0; index < resourceBuckets.Length; index++)
                {
                    if (resourceBuckets[index].RequestedResourceAmount <= 0) continue;
                    if ((resourceBuckets[index].Center - centerPosition).sqrMagnitude >= minDistanceBucket) continue;

                    var startCorner = resourceBuckets[index].StartCorner;
                    var xMax = Mathf.Min(startCorner.X + 8, world.GridWidth);
                    var yMax = Mathf.Min(startCorner.Y + 8, world.GridHeight);

                    for (var bucketX = startCorner.X; bucketX < xMax; bucketX++)
                    {
                        var tSlot = world.ResourceSlot(resourceID, bucketX, (int)startCorner.Y);

                        for (var bucketY = startCorner.Y; bucketY < yMax; bucketY++)
                        {
                            // Candidates are judged by their bucket requested amount rather than
                            // their free amount, so a slot counts when its bucket still asks for
                            // the resource.
                            if (tSlot->Priority >= Priority.High && tSlot->BucketRequestedResourceAmount > 0 &&
                                tSlot->Input
                                && tSlot != centerSlot)
                            {
                                var sqrDistance =
                                    (center - new GridPosition(bucketX, bucketY)).SqrDistance;
                                if (sqrDistance <= minDistanceSqr ||
                                    Mathf.Abs(sqrDistance - minDistanceSqr) < 0.1f)
                                {
                                    minDistanceSqr = sqrDistance;
                                    slot = tSlot;
                                    position = new GridPosition(bucketX, bucketY);
                                }
                            }

                            tSlot++;
                        }
                    }
                }

                if (slot == null)
                    return false;

                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Same two-phase search as FindNearestResources, but for free storage space. It only looks at
    /// input slots with priority Medium or higher, and never falls back to the center.
    /// </summary>
    public static unsafe bool FindNearestResourceStorage(this World world, GridPosition center,
        ResourceID resourceID,
        out ResourceSlot* slot, out GridPosition position)
    {
        unsafe
        {
            slot = null;
            position = default(GridPosition);

            var centerSlot = world.ResourceSlot(resourceID, center); //get center slot
            if (world.GlobalResources[resourceID.ID].FreeStorageAmount > centerSlot->BucketStorageAmount)
                //if we have free storage not in our current bucket
            {
                var centerSlotBucket =
                    centerSlot->BucketIndex; // get current bucket index to exclude it from further search
                var centerPosition = center.ToVector2;
                var minDistanceSqr = float.MaxValue;
                var resourceBuckets =
                    world.ResourceBuckets[resourceID.ID];

                //find closes bucket with free storage
                for (var index = 0; index < resourceBuckets.Length; index++)
                {
                    if (resourceBuckets[index].FreeStorageAmount <= 0) continue;
                    if (centerSlotBucket == index &&
                        resourceBuckets[index].FreeStorageAmount <= centerSlot->BucketStorageAmount) continue;

                    var distance = (resourceBuckets[index].Center - centerPosition).sqrMagnitude;
                    if (distance < minDistanceSqr) minDistanceSqr = distance;
                }

                //find all other buckets that close enough to the min distance

                var minDistanceBucket = MathUtil.Sqr(Mathf.Sqrt(minDistanceSqr) + World.BucketDiagonal);
                minDistanceSqr = MathUtil.Sqr(Mathf.Sqrt(minDistanceSqr) + World.BucketDiagonal / 2);

                for (var index = 0; index < resourceBuckets.Length; index++)
                {
                    if (resourceBuckets[index].FreeStorageAmount <= 0) continue;
                    if ((resourceBuckets[index].Center - centerPosition).sqrMagnitude >= minDistanceBucket) continue;

                    var startCorner = resourceBuckets[index].StartCorner;
                    var xMax = Mathf.Min(startCorner.X + 8, world.GridWidth);
                    var yMax = Mathf.Min(startCorner.Y + 8, world.GridHeight);

                    for (var bucketX = startCorner.X; bucketX < xMax; bucketX++)
                    {
                        var tSlot = world.ResourceSlot(resourceID, bucketX, (int)startCorner.Y);

                        for (var bucketY = startCorner.Y; bucketY < yMax; bucketY++)
                        {
                            // A slot must have its own free storage and accept input; output-only
                            // slots are ignored even when empty.
                            if (tSlot->Priority >= Priority.Medium && tSlot->FreeStorageAmount > 0 &&
                                tSlot->Input
                                && tSlot != centerSlot)
                            {
                                var sqrDistance =
                                    (center - new GridPosition(bucketX, bucketY)).SqrDistance;
                                if (sqrDistance <= minDistanceSqr ||
                                    Mathf.Abs(sqrDistance - minDistanceSqr) < 0.1f)
                                {
                                    minDistanceSqr = sqrDistance;
                                    slot = tSlot;
                                    position = new GridPosition(bucketX, bucketY);
                                }
                            }

                            tSlot++;
                        }
                    }
                }

                if (slot == null)
                    return false;

                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Reconfigures, in place through the pointer, the slot for this resource at the given
    /// position; there is one slot per resource per cell, so nothing new is allocated.
    /// </summary>
    public static unsafe void AddResourceSlot(this World world, GridPosition position,
        ResourceID resourceID,
        SlotType type, Priority priority, int capacity, int amount = 0)
    {
        unsafe
        {
            var slot = world.ResourceSlot(resourceID, position);
            slot->ChangeProperties(world, type, priority, capacity, amount);
        }
    }

    /// <summary>
    /// Clears the slot of every resource type at the cell, one per entry in world.ResourceSlots.
    /// </summary>
    public static unsafe void ClearResourceSlots(this World world, GridPosition position)
    {
        for (var i = 0; i < world.ResourceSlots.Length; i++)
        {
            unsafe
            {
                var slot = world.ResourceSlot(new ResourceID(i), position);
                slot->Clear(world);
            }
        }
    }

    /// <summary>
    /// The slot pointer is returned even when the result is false; false only means the slot's
    /// priority is Disabled.
    /// </summary>
    public static unsafe bool TryGetResourceSlot(this World world, GridPosition position,
        ResourceID resourceID,
        out ResourceSlot* slot)
    {
        unsafe
        {
            slot = world.ResourceSlot(resourceID, position);
            return slot->Priority != Priority.Disabled;
        }
    }

    /// <summary>
    /// Unlike TryGetResourceSlot, this returns the slot without checking whether it is disabled.
    /// </summary>
    public static unsafe ResourceSlot* GetResourceSlot(this World world, GridPosition position,
        ResourceID resourceID)
    {
        return world.ResourceSlot(resourceID, position);
    }

    /// <summary>
    /// Callback used by ForeachResources, receiving a pointer so it can change the stored slot.
    /// </summary>
    public unsafe delegate void ResourceAction(World world, ResourceSlot* slot);

    /// <summary>
    /// Tests the slot of every resource type at the cell, disabled ones included, and returns true
    /// when there are no resource types. Each slot is passed to match by value as a struct, so
    /// changes made inside match are not stored.
    /// </summary>
    public static unsafe bool AllResources(this World world, GridPosition position, Func<ResourceSlot, bool> match)
    {
        for (var resource = 0; resource < world.ResourceSlots.Length; resource++)
        {
            if (!match(*world.ResourceSlot(new ResourceID(resource), position))) return false;
        }

        return true;
    }

    /// <summary>
    /// Returns true at the first slot at the cell that matches, disabled slots included, and false
    /// when none match or there are no resource types.
    /// </summary>
    public static bool AnyResources(this World world, GridPosition position, Func<ResourceSlot, bool> match)
    {
        unsafe
        {
            for (var resource = 0; resource < world.ResourceSlots.Length; resource++)
            {
                if (match(*world.ResourceSlot(new ResourceID(resource), position))) return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns a pointer to the first matching slot at the cell in resource ID order, or null with
    /// false when none match.
    /// </summary>
    public static unsafe bool FirstResource(this World world, GridPosition position, Func<ResourceSlot, bool> match,
        out ResourceSlot* slot)
    {
        unsafe
        {
            for (var resource = 0; resource < world.ResourceSlots.Length; resource++)
            {
                var resourceID = new ResourceID(resource);
                slot = world.ResourceSlot(resourceID, position);
                if (match(*slot))
                    return true;
            }
        }

        slot = null;
        return false;
    }

    /// <summary>
    /// Unlike All, Any and First, this skips slots whose priority is Disabled.
    /// </summary>
    public static unsafe void ForeachResources(this World world, GridPosition position, ResourceAction action)
    {
        for (var resource = 0; resource < world.ResourceSlots.Length; resource++)
        {
            var slot = world.ResourceSlot(new ResourceID(resource), position);
            if (slot->Priority != Priority.Disabled)
                action(world, slot);
        }
    }

    /// <summary>
    /// Reports the future amount of the resource, not its free amount.
    /// </summary>
    public static int GetAvailableResourceAmount(this World world, ResourceID resource)
    {
        return world.GlobalResources[(int)resource].FutureResourceAmount;
    }

    public static int GetReservedResourceAmount(this World world, ResourceID resource)
    {
        return world.GlobalResources[(int)resource].ReservedResourceAmount;
    }

    /// <summary>
    /// Adds up the future amounts of every resource whose settings place it in the group.
    /// </summary>
    public static int GetAvailableResourceGroupAmount(this World world, short resourceGroupId)
    {
        var resourceSettings = Game.Settings.Resources.Where(r => r.IsInGroup(resourceGroupId)).ToList();

        var groupSum = 0;

        foreach (var f in resourceSettings)
        {
            groupSum += world.GetAvailableResourceAmount(f.ResourceID);
        }

        return groupSum;
    }

    /// <summary>
    /// Rebuilds the discovery state for a world. It resets the Update cursor, sets Collected and
    /// Discovered from current free stock, then unlocks resources for unlocked research. Finally it
    /// unlocks every buildable building that no research unlocks. The flags are overwritten before
    /// unlocking, so the unlocks have to come after them or they would be lost.
    /// </summary>
    public static void Init(World world)
    {
        _nextIndex = 0;

        for (var i = 0; i < world.GlobalResources.Length; i++)
        {
            var id = Game.Settings.Resources[i].ResourceID.ID;
            world.DiscoveredResources[id].Collected = world.GlobalResources[i].FreeResourceAmount > 0;
            // Here Discovered is overwritten, not OR-ed, so a resource with no free stock starts
            // undiscovered until an unlock below marks it.
            world.DiscoveredResources[id].Discovered = world.DiscoveredResources[id].Collected;
        }

        var buildingResearches = new List<short>();
        // ResearchUnlockStatus and Game.Settings.ResearchSettings are read with the same index, so
        // entry i of each describes the same research.
        for (var i = 0; i < world.Research.ResearchUnlockStatus.Length; i++)
        {
            if (Game.Settings.ResearchSettings[i].IsBuildingResearch)
                buildingResearches.Add(Game.Settings.ResearchSettings[i].Occupant.ID);

            // An unlocked research unlocks its occupant's resources; occupants that are neither
            // buildings nor collectable plants mark nothing.
            if (world.Research.ResearchUnlockStatus[i])
                UnlockResources(world, Game.Settings.ResearchSettings[i].Occupant);
        }

        foreach (var occupant in Game.Settings.OccupantSettings.Where(o =>
                     o.Type == OccupantType.Building && o.Building.BuildCategory != BuildingCategory.None).ToArray())
        {
            // Buildings unlocked by some research were handled in the loop above, so only
            // buildable ones with no research are unlocked here.
            if (!buildingResearches.Contains(occupant.ID))
                UnlockResources(world, occupant);
        }
    }
}
