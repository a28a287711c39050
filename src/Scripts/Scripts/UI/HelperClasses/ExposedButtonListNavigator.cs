/*
 * Drives a list of ExposedButton children for controller use. Selecting a child forces its hover
 * look, deselecting removes it, and triggering fires the button's action the same way a shortcut
 * does. HighlightBackground is shown while the navigator is enabled. On disable, the event-system
 * selection is cleared if it sits on the selected child.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ExposedButtonListNavigator : SelectableNavigator
{
    public override void Init()
    {
        base.Init();
        // The background follows whether the navigator is enabled at the time Init runs.
        if (enabled)
        {
            if (HighlightBackground != null)
            {
                HighlightBackground.SetActive(true);
            }
        }
        else
        {
            if (HighlightBackground != null)
            {
                HighlightBackground.SetActive(false);
            }
        }
    }

    protected override void OnSelectable(Selectable toSelect)
    {
        base.OnSelectable(toSelect);
        // Every child must be an ExposedButton; any other Selectable makes this cast throw.
        ExposedButton exposedButton = (ExposedButton)toSelect;
        exposedButton.ForceHover(true);
    }

    protected override void OnDeselected(Selectable todeselect)
    {
        // The base call first clears the event-system selection if it holds this child, and then
        // the forced hover is removed.
        base.OnDeselected(todeselect);
        ExposedButton exposedButton = (ExposedButton)todeselect;
        exposedButton.ForceHover(false);
    }

    protected override void OnTrigger(Selectable toTrigger)
    {
        base.OnTrigger(toTrigger);
        ExposedButton exposedButton = (ExposedButton)toTrigger;
        exposedButton.TriggerAction();
    }

    private void OnDisable()
    {
        if (HighlightBackground != null)
        {
            HighlightBackground.SetActive(false);
        }

        if (Children.Count > 0)
        {
            // A negative index means no child is selected, so the selection is left untouched.
            if (GetSelectedIndex() is var selectedIndex && selectedIndex >= 0)
            {
                Selectable child = Children[selectedIndex];
                if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject == child.gameObject)
                {
                    EventSystem.current.SetSelectedGameObject(null);
                }
            }
        }
    }

    private void OnEnable()
    {
        if (HighlightBackground != null)
        {
            HighlightBackground.SetActive(true);
        }

        // Each enable re-runs selection, so reopening the list puts focus back on a child.
        Select();
    }
}
