/*
 * Panel that chooses which plants the collection tool affects. At most one category of trees,
 * crops or stone is active at a time, as an OR filter. The fully-grown rule is an AND filter that
 * is saved in the game settings and added again after every reset. `UpdateUi` polls the buttons
 * each frame, handles at most one press, and then brings every button's toggle look in line with
 * the local flags.
 */
using Assets.Scripts.Systems.InteractionStates;
using UnityEngine;
using UnityEngine.EventSystems;
using Object = UnityEngine.Object;
using Assets.Scripts.Settings;

public class CollectionFilter : CloseableUIComponent
{
    public ExposedButton FullyGrown;
    public ExposedButton All;
    public ExposedButton Negate;
    public ExposedButton Trees;
    public ExposedButton Edible;
    public ExposedButton Stone;

    private bool _fullyGrownEnabled;
    private bool _trees;
    private bool _crops;
    private bool _stone;


    /// <summary>
    /// Plants without a life cycle always pass. Others need growth or a lifespan and a scale of at
    /// least 1, so a plant at scale 0.8 is skipped.
    /// </summary>
    public static unsafe bool HarverstFullyGrownPlant(FieldOccupant occupant)
    {
        if (!occupant.HasFunction(PlantFunction.LifeCycle)) return true;
        return occupant.HasFunction(PlantFunction.LifeCycle) && (occupant.Settings.Plant.LifeCycle.HasGrowth || occupant.Settings.Plant.LifeCycle.HasLifespan) && occupant.Hot->Scale >= 1 ;
    }

    public static bool HarverstCropPlant(FieldOccupant occupant)
    {
        return occupant.Settings.Plant.PlantType == PlantFilterType.Crop;
    }

    public static bool HarverstStonePlant(FieldOccupant occupant)
    {
        return occupant.Settings.Plant.PlantType == PlantFilterType.Stone;
    }

    public static bool HarverstTreePlant(FieldOccupant occupant)
    {
        return occupant.Settings.Plant.PlantType == PlantFilterType.Tree;
    }

    public override void Show(World world, bool show)
    {
        gameObject.SetActive(show);
        if (show)
        {
            // Applies the saved fully-grown choice and clears the local category flags.
            UpdateFullyGrown(world);
            _trees = false;
            _crops = false;
            _stone = false;
        }
    }

    public override void Init(World world)
    {
        _fullyGrownEnabled = GameSettings.Instance.FilterOnlyFullyGrownPlantsEnabled;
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
        }else if (FullyGrown.Pressed())
        {
            _fullyGrownEnabled = !_fullyGrownEnabled;
            // Saved at once, so the choice carries over to later sessions.
            GameSettings.Instance.FilterOnlyFullyGrownPlantsEnabled = _fullyGrownEnabled;
            GameSettings.Instance.SaveSettings();
            UpdateFullyGrown(world);
        }else if (Stone.Pressed())
        {
            Toggle(world, ref _stone, HarverstStonePlant);
            _trees = false;
            _crops = false;
        }
        else if (Trees.Pressed())
        {
            Toggle(world, ref _trees, HarverstTreePlant);
            _stone = false;
            _crops = false;
        }
        else if (Edible.Pressed())
        {
            Toggle(world, ref _crops, HarverstCropPlant);
            _stone = false;
            _trees = false;
        }

        // `All` lights when no category is selected.
        All.Toggle(!_crops && !_stone && !_trees);
        Trees.Toggle(_trees);
        Edible.Toggle(_crops);
        Stone.Toggle(_stone);
        Negate.Toggle(world.Input.NegationActive);
        FullyGrown.Toggle(_fullyGrownEnabled);
    }

    private void UpdateFullyGrown(World world)
    {
        if (_fullyGrownEnabled)
        {
            world.StateManager.AddAndFilter(HarverstFullyGrownPlant);
            
        }
        else
        {
            world.StateManager.RemoveFilter(HarverstFullyGrownPlant);
        }
    }

    private void ResetFilters(World world)
    {
        world.StateManager.ResetFilter(world);
        UpdateFullyGrown(world);
        _trees = false;
        _crops = false;
        _stone = false;
    }

    private void Toggle(World world, ref bool toggle, System.Func<FieldOccupant, bool> func)
    {
        // Clearing first makes categories exclusive, and the fully-grown filter is added back
        // because the reset removes it. Turning the active category off leaves only the
        // fully-grown filter.
        world.StateManager.ResetFilter(world);
        UpdateFullyGrown(world);
        toggle = !toggle;
        if (toggle)
        {
            world.StateManager.AddOrFilter(func);
        }
    }
}
