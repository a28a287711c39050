/*
 * Builds and updates a set of ResourceBox instances under this transform, either from an
 * occupant's slots or collectable yields, or from a cost list. Every Init clears the previous
 * boxes first, and the update methods then go through the tracked list to refresh amounts,
 * comparisons or warning colours.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ResourceGrid : MonoBehaviour
{

    public ResourceBox ResourceBoxPrefab;
    
    /// <summary>
    /// Holds the boxes this grid created, and derived grids rely on it through Clear and the update
    /// methods.
    /// </summary>
    protected List<ResourceBox> _resourceBoxes;

    public void InitFromOccupant(World world, FieldOccupant occupant, bool showCollectableResources = false)
    {
        _resourceBoxes ??= new List<ResourceBox>();

        Clear();

        if (showCollectableResources)
        {
            // ToArray sorts a copy, so the settings list keeps its own order.
            var resources = occupant.Settings.Plant.Collectable.Resources.ToArray();
            //sorted at ResourceSetting.cs level
            Array.Sort( resources, (i, o) => i.Resource.SortOrder.CompareTo(o.Resource.SortOrder));

            for (int i = 0; i < resources.Length; i++)
            {
                var resource = resources[i].Resource;
                var resourceBox = Instantiate(ResourceBoxPrefab, transform);
                // Random yields show their min-max range; fixed yields show their exact amount.
                if (resources[i].Random)
                {
                    resourceBox.InitCustomMinMax(world, resource.ResourceID, resources[i].RandomRange.Min, resources[i].RandomRange.Max);
                }
                else
                {
                    resourceBox.InitCustomAmount(world, resource.ResourceID, resources[i].Amount);
                }
                _resourceBoxes.Add(resourceBox);
            }
        }
        else
        {
            var resources = Game.Settings.Resources.ToArray();
            //sorted at ResourceSetting.cs level
            Array.Sort( resources, (i, o) => i.SortOrder.CompareTo(o.SortOrder));

            for (int i = 0; i < resources.Length; i++)
            {
                var resourceBox = Instantiate(ResourceBoxPrefab, transform);
                // One box is made for every resource type, and each later hides itself in
                // UpdateUiOccupant if its slot is unused or empty.
                resourceBox.InitFromResourceSlot(world, resources[i].ResourceID, occupant.Position);
                _resourceBoxes.Add(resourceBox);
            }
        }
    }

    public void InitFromCost(World world, ResourceAmount[] costs)
    {
        _resourceBoxes ??= new List<ResourceBox>();

        Clear();
        
        //sorted at ResourceSetting.cs level
        Array.Sort(costs, (i, o) => i.Resource.SortOrder.CompareTo(o.Resource.SortOrder));
        // The sort above reorders the caller's costs array in place, so boxes appear in SortOrder.
        foreach (var r in costs)
        {
            var resourceBox = Instantiate(ResourceBoxPrefab, transform);
            resourceBox.InitCustomAmount(world, r.Resource.ResourceID, r.Amount);
            _resourceBoxes.Add(resourceBox);
        }
    }


    /// <summary>
    /// With nothing tracked, every ResourceBox child is destroyed, including inactive ones, so
    /// boxes left from an earlier instance don't stay on screen.
    /// </summary>
    protected virtual void Clear()
    {
        //this happens when child classes are not initialized yet or when they got destroyed;
        if (_resourceBoxes is null || _resourceBoxes.Count == 0)
        {
            //Delete any leftover elements in there
            var elements = this.GetComponentsInChildren<ResourceBox>(true);
            foreach (var box in elements)
            {
                Destroy(box.gameObject);
            }
        }
        else
        {
            foreach (var box in _resourceBoxes)
            {
                Destroy(box.gameObject);
            }
            // The list is kept and emptied so later Inits reuse it.
            _resourceBoxes.Clear();
        }
    }


    public void UpdateUiFromCostComparison(ResourceAggregator compare)
    {
        if (_resourceBoxes is not null && compare is not null)
        {
            foreach (var box in _resourceBoxes)
            {
                var resourceId = box.getResourceId();
                // First throws if compare has no entry for a box's resource, so the aggregator
                // must cover every resource shown.
                box.UpdateUiComparison(compare.Resources.First(r => r.Id == resourceId).Amount);
            }
        };        
    }

    public void UpdateUiResourceAmount(World world, ResourceID[] notValid)
    {
        if (_resourceBoxes is not null)
        {
            foreach (var box in _resourceBoxes)
            {
                var resourceId = box.getResourceId();
                // Boxes whose resource is in notValid turn to the warning colour; all others
                // return to normal.
                box.UpdateCustomAmount(notValid.Contains(resourceId));
            }
        };
    }
    public void UpdateUi(World world, bool showCapacity, Func<ResourceSlot, bool> showEvenIfEmptyFunc)
    {
        if (_resourceBoxes is not null)
        {
            foreach (var box in _resourceBoxes)
            {
                // Boxes with custom amounts return early inside UpdateUiOccupant, so only slot
                // boxes change here.
                box.UpdateUiOccupant(world, showCapacity, showEvenIfEmptyFunc);
            }
        };
    }

    public bool IsEmpty()
    {
        // The list is created only by an Init call, so call this only after one.
        if (_resourceBoxes.Count == 0)
        {
            return true;
        }

        // True when no box is active itself, e.g. when every slot box has hidden itself as empty.
        return !_resourceBoxes.Any(box => box.gameObject.activeSelf);
    }
}
