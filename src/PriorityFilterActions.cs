/*
 * Drives the ring menu that sets the positive priority in world.Input. Three slots pick levels 1,
 * 2 and 3, and the bottom slot toggles negation through the state manager. Choosing a level also
 * clears negation. Each slot's highlight is read back from world.Input rather than stored here.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.InputSystem;

public class PriorityFilterActions : RingmenuActions
{
    public PriorityFilterActions(RingMenuSetting setting) : base(setting, true) { }

    byte _highest = 3;
    byte _higher = 2;
    /// <summary>
    /// Init and the TopLeft slot both start from this lowest level.
    /// </summary>
    byte _high = 1;

    bool[] _impementedStrategySlots = { false, true, true, true, true, false, false, false };

    public override void Init(World world)
    {
        SetPrio(world, _high);
    }

    void SetPrio(World world, byte prio)
    {
        // Negation is cleared first so that choosing any priority always leaves negated mode.
        world.Input.NegationActive = false;
        world.Input.PositivePriority = prio;
    }

    public override void RingTop(World world, CameraMode mode) 
    {
    }
    
    public override void RingTopLeft(World world, CameraMode mode) 
    {
        SetPrio(world, _high);
    }
    public override bool IsToggledRingTopLeft(World world) 
    {
        // Only the slot whose level equals the stored priority shows as toggled.
        return world.Input.PositivePriority == _high;
    }
    
    public override void RingLeft(World world, CameraMode mode) 
    {
        SetPrio(world, _higher);
    }
    public override bool IsToggledRingLeft(World world)
    {
        return world.Input.PositivePriority == _higher;
    }

    public override void RingBottomLeft(World world, CameraMode mode) 
    {
        SetPrio(world, _highest);
    }
    public override bool IsToggledRingBottomLeft(World world) 
    {
        return world.Input.PositivePriority == _highest;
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
    }
    
    public override void RingTopRight(World world, CameraMode mode) { }

    public override bool[] GetImplementedSlots(World world) 
    {
        // Outside strategy mode, a fresh all-false array means no slot is offered.
        if(world.CameraMovement.CameraMode != CameraMode.Strategy)
            return new bool[8];
        
        return _impementedStrategySlots;
    }
}
