/*
 * Extends the resource grid with stat and movement condition boxes: InitFromConditions rebuilds
 * every box from resources, stat conditions and allowed movement states, and UpdateConditions
 * refreshes the resource comparison and each condition box against the current world.
 */
using System.Collections.Generic;
using UnityEngine;

public class ConditionGrid : ResourceGrid
{
    public AnimalStateConditionBox AnimalStateBox;
    public AnimalMovementStateBox AnimalMovementBox;

    private List<AnimalStateConditionBox> _animalStats;
    private List<AnimalMovementStateBox> _animalMovements;

    public void InitFromConditions(World world, ResourceAmount[] resources, AnimalStatCondition[] stateConditions, AnimalMovementState[] allowedStates)
    {
        // Removes every earlier box, including the inherited resource boxes, before anything new
        // is created.
        Clear();

        if (resources != null && resources.Length != 0)
        {
            // InitFromCost runs Clear again through this override, so resource boxes must be built
            // before the condition boxes or those would be destroyed.
            InitFromCost(world, resources);
        }

        if (stateConditions != null && stateConditions.Length != 0)
        {
            // Lists are created lazily and reused; Clear empties them between rebuilds.
            _animalStats ??= new List<AnimalStateConditionBox>();

            foreach (var c in stateConditions)
            {
                var animalStateBox = Instantiate(AnimalStateBox, transform);
                animalStateBox.InitFromAnimalStateCondition(world, c);
                _animalStats.Add(animalStateBox);
            }
        }

        if (allowedStates != null && allowedStates.Length != 0)
        {
            _animalMovements ??= new List<AnimalMovementStateBox>();
            foreach (var state in allowedStates)
            {
                var animalStateBox = Instantiate(AnimalMovementBox, transform);
                // Each movement box gets the full allowed array, so all of them test the same
                // combined condition and show or hide together.
                animalStateBox.InitFromMovementCondition(world, allowedStates, state);
                _animalMovements.Add(animalStateBox);
            }
        }
    }


    /// <summary>
    /// Destroys the condition boxes on top of the resource boxes handled by the base class; null
    /// lists mean none were ever created.
    /// </summary>
    protected override void Clear()
    {
        base.Clear();
        if (_animalStats != null)
        {
            foreach (var box in _animalStats)
            {
                Destroy(box.gameObject);
            }
            _animalStats.Clear();
        }

        if (_animalMovements != null)
        {
            foreach (var box in _animalMovements)
            {
                Destroy(box.gameObject);
            }

            _animalMovements.Clear();
        }
    }


    public void UpdateConditions(World world, ResourceAggregator currentValues)
    {
        // Resource boxes compare against currentValues first; the condition boxes then read the
        // world directly.
        UpdateUiFromCostComparison(currentValues);

        if (_animalStats != null)
        {
            foreach (var box in _animalStats)
            {
                box.UpdateCondition(world);
            }
        }

        if (_animalMovements != null)
        {
            foreach (var box in _animalMovements)
            {
                box.UpdateCondition(world);
            }
        }
    }
}
