/*
 * Panel that picks which buildings the deconstruction tool affects, with one category at most at a
 * time. Its static predicates are also used by `DeconstructionFilterActions`.
 */
using Assets.Scripts.Systems.InteractionStates;
using UnityEngine;
using UnityEngine.EventSystems;

public class DeconstructionFilter : CloseableUIComponent
{
    public ExposedButton All;
    public ExposedButton Negate;
    public ExposedButton Constructions;
    public ExposedButton Houses;
    public ExposedButton Roads;

    private bool _constructions;
    private bool _houses;
    private bool _roads;


    public override void Init(World world)
    {
    }

    // filter
    public static bool DeconstructConstructions(FieldOccupant occupant)
    {
        // An occupant counts as a construction in any of four states: under construction, site
        // cleanup, damaged or gathering material.
        return occupant.State == FieldOccupantState.Construction || occupant.State == FieldOccupantState.CleanConstructionSite ||
               occupant.State == FieldOccupantState.Damaged || occupant.State == FieldOccupantState.MaterialGather;
    }

    public static bool DeconstructHouses(FieldOccupant occupant)
    {
        return occupant.Settings.Building.HasFunction(BuildingFunction.Housing);
    }

    public static bool DeconstructRoads(FieldOccupant occupant)
    {
        return occupant.Settings.Building.HasFunction(BuildingFunction.Road);
    }

    /// <summary>
    /// Clears the category flags each time the panel opens.
    /// </summary>
    public override void Show(bool show)
    {
        gameObject.SetActive(show);
        if (show)
        {
            _constructions = false;
            _roads = false;
            _houses = false;
        }
    }
    

    public override void UpdateUi(World world)
    {
        if (!IsShown()) return;
        if (All.Pressed())
        {
            ResetFilters(world);
            
        }else if (Negate.Pressed())
        {
            world.StateManager.ToggleNegateFilter(world);
        }else if (Constructions.Pressed())
        {
            Toggle(world, ref _constructions, DeconstructConstructions);
            _roads = false;
            _houses = false;
        }
        else if (Houses.Pressed())
        {
            Toggle(world, ref _houses, DeconstructHouses);
            _constructions = false;
            _roads = false;
        }
        else if (Roads.Pressed())
        {
            Toggle(world, ref _roads, DeconstructRoads);
            _constructions = false;
            _houses = false;
        }

        // `All` lights when no category is selected.
        All.Toggle(!_constructions && !_roads && !_houses);
        Constructions.Toggle(_constructions);
        Roads.Toggle(_roads);
        Houses.Toggle(_houses);
        Negate.Toggle(world.Input.NegationActive);
    }
    
    private void ResetFilters(World world)
    {
        world.StateManager.ResetFilter(world);
        _constructions = false;
        _roads = false;
        _houses = false;
    }

    private void Toggle(World world, ref bool toggle, System.Func<FieldOccupant, bool> func)
    {
        // Clearing all filters before adding makes categories exclusive; pressing the active one
        // again leaves no filter.
        world.StateManager.ResetFilter(world);
        toggle = !toggle;
        if (toggle)
        {
            world.StateManager.AddOrFilter(func);
        }
    }
}
