/*
 * Navigates Selectable children. A child can be chosen only when it is active, enabled and
 * interactable. Selecting calls Select on the child, deselecting clears the event system's
 * selection if it holds that child, and triggering does nothing. Enabling shows
 * HighlightBackground and selects a child, while disabling hides the background and drops the
 * selection of the current child.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SelectableNavigator : TNavigator<Selectable>
{
    public GameObject HighlightBackground;

    public override bool CanSelectChild(Selectable child)
    {
        return child.isActiveAndEnabled && child.interactable;
    }

    protected override void OnDeselected(Selectable todeselect)
    {
        // Requires an event system to exist when a child is deselected.
        if (EventSystem.current.currentSelectedGameObject == todeselect.gameObject)
        {
            EventSystem.current.SetSelectedGameObject(null);
        }
    }

    private void OnEnable()
    {
        if (HighlightBackground != null)
        {
            HighlightBackground.SetActive(true);
        }

        Select();
    }

    private void OnDisable()
    {
        if (HighlightBackground != null)
        {
            HighlightBackground.SetActive(false);
        }

        if (Children.Count > 0)
        {
            // A negative index means nothing is selected, and then the event system is left alone.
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

    protected override void OnSelectable(Selectable toSelect)
    {
        toSelect.Select();
    }

    protected override void OnTrigger(Selectable toTrigger) { }
}
