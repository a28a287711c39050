/*
 * Drives the ring menu that builds the harvest selection filter. Three slots toggle crop, tree and
 * stone filters, one toggles negation and one toggles a fully-grown restriction. The top slot
 * clears everything. Only the fully-grown choice survives Init, because it is loaded from and
 * saved to GameSettings.
 */
using UnityEngine;

public class HarvestFilterActions : RingmenuActions
{
    public HarvestFilterActions(RingMenuSetting setting) : base(setting, true) { }

    /// <summary>
    /// Each flag records whether this menu has added its filter, so that a second press removes
    /// exactly what the first one added.
    /// </summary>
    bool _trees;
    bool _stone;
    bool _edible;
    bool _fullyGrown;

    /// <summary>
    /// There is one entry per slot, in the order Top, TopLeft, Left, BottomLeft, Bottom,
    /// BottomRight, Right and TopRight; the false entries match the empty handlers.
    /// </summary>
    bool[] _impementedStrategySlots = { true, true, true, true, true, false, true, false };

    public override void Init(World world)
    {
        world.StateManager.ResetFilter(world);
        _trees = false;
        _stone = false;
        _edible = false;
        // This value is read from saved settings rather than cleared, so the choice carries over
        // between menu openings.
        _fullyGrown = GameSettings.Instance.FilterOnlyFullyGrownPlantsEnabled;
    }

    public override void RingTop(World world, CameraMode mode) 
    {
        Init(world);
    }
    public override bool IsToggledRingTop(World world) 
    {
        // The top slot is highlighted only while no category filter is active, for example right
        // after Init.
        return !_trees && !_stone && !_edible;
    }
    
    public override void RingTopLeft(World world, CameraMode mode) 
    {
        if (_edible)
            world.StateManager.RemoveFilter(CollectionFilter.HarverstCropPlant);
        else
            world.StateManager.AddOrFilter(CollectionFilter.HarverstCropPlant);
        // The flag flips after the call, so the remove-or-add choice depends on the state before
        // this press.
        _edible = !_edible;
    }
    public override bool IsToggledRingTopLeft(World world) 
    {
        return _edible;
    }
    
    public override void RingLeft(World world, CameraMode mode) 
    {
        if (_trees)
            world.StateManager.RemoveFilter(CollectionFilter.HarverstTreePlant);
        else
            world.StateManager.AddOrFilter(CollectionFilter.HarverstTreePlant);
        _trees = !_trees;
    }
    public override bool IsToggledRingLeft(World world) 
    {
        return _trees;
    }

    public override void RingBottomLeft(World world, CameraMode mode) 
    {
        if (_stone)
            world.StateManager.RemoveFilter(CollectionFilter.HarverstStonePlant);
        else
            world.StateManager.AddOrFilter(CollectionFilter.HarverstStonePlant);
        _stone = !_stone;
    }
    public override bool IsToggledRingBottomLeft(World world) 
    {
        return _stone;
    }

    public override void RingBottom(World world, CameraMode mode) 
    {
        world.StateManager.ToggleNegateFilter(world);
    }
    public override bool IsToggledRingBottom(World world) 
    {
        return world.Input.NegationActive;
    }
    
    public override void RingBottomRight(World world, CameraMode mode) { }

    public override void RingRight(World world, CameraMode mode) 
    {
        // Unlike the category slots, this filter is added with AddAndFilter instead of
        // AddOrFilter.
        if (_fullyGrown)
            world.StateManager.RemoveFilter(CollectionFilter.HarverstFullyGrownPlant);
        else
            world.StateManager.AddAndFilter(CollectionFilter.HarverstFullyGrownPlant);
        _fullyGrown = !_fullyGrown;
        GameSettings.Instance.FilterOnlyFullyGrownPlantsEnabled = _fullyGrown;
        // The setting is saved on every press so that the next Init restores it.
        GameSettings.Instance.SaveSettings();
    }
    public override bool IsToggledRingRight(World world) 
    {
        return _fullyGrown;
    }
    
    public override void RingTopRight(World world, CameraMode mode) { }

    public override bool[] GetImplementedSlots(World world) 
    {
        if(world.CameraMovement.CameraMode != CameraMode.Strategy)
            return new bool[8];
        
        return _impementedStrategySlots;
    }
}
