/*
 * Two buttons put the game into plot placement mode for this building: one to add plot cells, and
 * one, with NegationActive set, to remove them. Pressing a button that is already toggled returns
 * to Standard mode and keeps the building selected. The toggle states are recomputed each frame
 * from the current interaction mode and NegationActive. With a gamepad, some presses set
 * world.Input.IsUsingUI, and the section clears it again 0.2 s later.
 */
using UnityEngine;

public class PlotSection : DetailDisplaySectionOccupant
{
    public ExposedButton AssignPlotButton;
    public ExposedButton RemovePlotButton;
    /// <summary>
    /// Unscaled time after which the IsUsingUI flag set here is cleared, so the delay is
    /// independent of the game's time scale.
    /// </summary>
    private float _deactivateUsingUiTime;
    /// <summary>
    /// True only while this section has a pending IsUsingUI reset, so it clears just the flag it
    /// set itself.
    /// </summary>
    private bool _waitForActivation;

    public override void UpdateUi(World world, FieldOccupant occupant)
    {
        if (AssignPlotButton.Pressed())
        {
            if (!AssignPlotButton.IsToggled())
            {
                world.Input.Reset();
                world.Input.SelectedEntity = occupant.ID;
                world.StateManager.ChangeInteractionMode(world, InteractionMode.PlacePlot);

                if (UISystem.GetCurrentInputDeviceType() == InputDeviceType.Gamepad)
                {
                    world.Input.IsUsingUI = true;
                    _waitForActivation = true;
                    _deactivateUsingUiTime = Time.unscaledTime + 0.2f;
                }
            }
            else
            {
                world.Input.Reset();
                world.StateManager.ChangeInteractionMode(world, InteractionMode.Standard);
                world.Input.SelectedEntity = occupant.ID;
            }
        }

        if (RemovePlotButton.Pressed())
        {
            if (!RemovePlotButton.IsToggled())
            {
                world.Input.Reset();
                world.Input.SelectedEntity = occupant.ID;
                world.StateManager.ChangeInteractionMode(world, InteractionMode.PlacePlot);
                // Set after the mode change to mark the placement as removal; the Remove button's
                // toggle state is read from this flag.
                world.Input.NegationActive = true;
            }
            else
            {
                world.Input.Reset();
                world.StateManager.ChangeInteractionMode(world, InteractionMode.Standard);
                world.Input.SelectedEntity = occupant.ID;

                if (UISystem.GetCurrentInputDeviceType() == InputDeviceType.Gamepad)
                {
                    world.Input.IsUsingUI = true;
                    _waitForActivation = true;
                    _deactivateUsingUiTime = Time.unscaledTime + 0.2f;
                }
            }
        }

        AssignPlotButton.Toggle(world.StateManager.GetCurrentMode() == InteractionMode.PlacePlot
            && !world.Input.NegationActive);
        
        RemovePlotButton.Toggle(world.StateManager.GetCurrentMode() == InteractionMode.PlacePlot
                                && world.Input.NegationActive);

        // Example: pressed at unscaledTime 10.0, the flag is cleared on the first frame after
        // 10.2, provided it is still set.
        if (_waitForActivation && world.Input.IsUsingUI && Time.unscaledTime > _deactivateUsingUiTime)
        {
            world.Input.IsUsingUI = false;
            _waitForActivation = false;
        }

    }

    public override bool ShouldBeVisible(World world, FieldOccupant occupant)
    {
        if (occupant.Settings.Type != OccupantType.Building)
        {
            return false;
        }
        
        if (occupant.State != FieldOccupantState.Complete)
        {
            return false;
        }
        
        if (!occupant.Settings.Building.HasCustomizablePlot)
        {
            return false;
        }
            
        return true;
    }
}
