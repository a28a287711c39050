/*
 * Maps ring-menu slots to deconstruction filters. Three slots each add or remove one predicate
 * from the interaction state's OR filter set. The top slot clears all filters and the bottom slot
 * toggles negation. The local flags mirror which predicates are currently added, and `Init` resets
 * the flags and the filters together so the two stay in step.
 */
using static DeconstructionFilter;

public class DeconstructionFilterActions : RingmenuActions
{
    private bool _roads;
    private bool _houses;
    private bool _construction;

    /// <summary>
    /// The five true entries line up with the five slots that have handler bodies, from top through
    /// bottom.
    /// </summary>
    private bool[] _impementedStrategySlots =
    {
        true,
        true,
        true,
        true,
        true,
        false,
        false,
        false
    };
    public DeconstructionFilterActions(RingMenuSetting setting) : base(setting, true)
    {
    }

    public override void Init(World world)
    {
        world.StateManager.ResetFilter(world);
        _roads = false;
        _houses = false;
        _construction = false;
    }

    public override void RingTop(World world, CameraMode mode)
    {
        Init(world);
    }

    /// <summary>
    /// The top slot shows as toggled exactly when no category filter is active.
    /// </summary>
    public override bool IsToggledRingTop(World world)
    {
        return !_roads && !_houses && !_construction;
    }

    public override void RingTopLeft(World world, CameraMode mode)
    {
        // Unlike the panel's `Toggle`, this leaves other filters in place, so several categories
        // can be active at once.
        if (_construction) world.StateManager.RemoveFilter(DeconstructConstructions);
        else world.StateManager.AddOrFilter(DeconstructConstructions);
        _construction = !_construction;
    }

    public override bool IsToggledRingTopLeft(World world)
    {
        return _construction;
    }

    public override void RingLeft(World world, CameraMode mode)
    {
        if (_houses) world.StateManager.RemoveFilter(DeconstructHouses);
        else world.StateManager.AddOrFilter(DeconstructHouses);
        _houses = !_houses;
    }

    public override bool IsToggledRingLeft(World world)
    {
        return _houses;
    }

    public override void RingBottomLeft(World world, CameraMode mode)
    {
        if (_roads)
            world.StateManager.RemoveFilter(DeconstructRoads);
        else world.StateManager.AddOrFilter(DeconstructRoads);
        _roads = !_roads;
    }

    public override bool IsToggledRingBottomLeft(World world)
    {
        return _roads;
    }

    public override void RingBottom(World world, CameraMode mode)
    {
        // The negation state lives on `world.Input`, so it is not tracked here.
        world.StateManager.ToggleNegateFilter(world);
    }

    public override bool IsToggledRingBottom(World world)
    {
        return world.Input.NegationActive;
    }

    public override void RingBottomRight(World world, CameraMode mode)
    {
    }

    public override void RingRight(World world, CameraMode mode)
    {
    }

    public override void RingTopRight(World world, CameraMode mode)
    {
    }

    public override bool[] GetImplementedSlots(World world)
    {
        // Outside the strategy camera, every slot is reported as unimplemented.
        return world.CameraMovement.CameraMode != CameraMode.Strategy ? new bool[] { false, false, false, false, false, false, false, false } : _impementedStrategySlots;
    }
}
