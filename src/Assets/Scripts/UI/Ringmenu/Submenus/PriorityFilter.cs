/*
 * Panel that chooses the priority the priority tool applies: 1 low, 2 middle, 3 high. `Init`
 * starts at low, and `UpdateUi` handles one press per frame, then lights the button matching
 * `SelectedPriority`.
 */
using Assets.Scripts.Systems.InteractionStates;
using UnityEngine;
using UnityEngine.EventSystems;

public class PriorityFilter : CloseableUIComponent
{
    public ExposedButton PrioHigh;
    public ExposedButton PrioMiddle;
    public ExposedButton PrioLow;
    public ExposedButton Negate;


    public override void Init(World world)
    {
        SetPriority(world, 1);
    }

    public override void Show(bool show)
    {
        gameObject.SetActive(show);
    }

    public override void UpdateUi(World world)
    {
        if (!IsShown()) return;
        if (Negate.Pressed())
        {
            world.StateManager.ToggleNegateFilter(world);
        }else if (PrioHigh.Pressed())
        {
            SetPriority(world, 3);
        }else if (PrioMiddle.Pressed())
        {
            SetPriority(world, 2);
        }else if (PrioLow.Pressed())
        {
            SetPriority(world, 1);
        }
        
        Negate.Toggle(world.Input.NegationActive);
        
        PrioHigh.Toggle(world.Input.SelectedPriority == 3);
        PrioMiddle.Toggle(world.Input.SelectedPriority == 2);
        PrioLow.Toggle(world.Input.SelectedPriority == 1);
    }


    private void SetPriority(World world, byte prio)
    {
        // Picking a priority also turns negation off, so the chosen value is applied rather than
        // removed.
        world.Input.NegationActive = false;
        world.Input.PositivePriority = prio;
    }
}
