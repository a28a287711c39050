/*
 * A slider whose pressed and highlighted looks can be forced from outside. Each force-on saves the
 * current selection state and the matching force-off restores it, falling back to Normal if the
 * force was never turned on.
 */
using UnityEngine.UI;

public class ExposedSlider : Slider
{
    private SelectionState previousPressedState;
    private SelectionState previousHoverState;

    public void ForcePressedState(bool pressed)
    {
        if (pressed)
        {
            previousPressedState = this.currentSelectionState;
        }
        DoStateTransition(pressed ? SelectionState.Pressed : previousPressedState,false);
    }

    public void ForceHoverState(bool hover)
    {
        if (hover)
        {
            previousHoverState = this.currentSelectionState;
        }
        DoStateTransition(hover ? SelectionState.Highlighted : previousHoverState, false);
    }
}
