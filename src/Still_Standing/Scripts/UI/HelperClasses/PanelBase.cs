/*
 * Base for closeable panels under a parent UI. Show switches the object on or off: on show it
 * gives gamepad users focus on FirstSelected, and on hide it hands navigation focus back to the
 * parent. Subclasses wire explicit directional navigation through SetNavigation, which accepts
 * objects holding a Selectable on themselves or on a child. Init must run first for focus to
 * return to the parent on hide.
 */
using Assets.Scripts.UI.Components.StartScreen;
using UnityEngine;
using UnityEngine.UI;

public abstract class PanelBase : CloseableUIComponent
{
    public GameObject FirstSelected;
    protected IParentUi _parentUi;

    /// <summary>
    /// Stored for subclasses to read; SetInteractable only records the value and changes nothing on
    /// screen.
    /// </summary>
    protected bool interactable = true;

    public virtual void Init(IParentUi startScreenUi)
    {
        _parentUi = startScreenUi;
    }

    protected virtual void SetupNavigation() { }

    public override void Show(bool show)
    {
        base.Show(show);
        gameObject.SetActive(show);

        if (show)
        {
            SelectFirst();
        }
        else if (_parentUi != null)
        {
            _parentUi.SelectNavigationObject();
        }
    }

    protected void SelectFirst()
    {
        // Focus is preset only for gamepad input; mouse users start with nothing selected.
        if (FirstSelected != null && UISystem.GetCurrentInputDeviceType() == InputDeviceType.Gamepad)
        {
            Selectable selectable = GetSelectable(FirstSelected);
            if (selectable != null)
            {
                selectable.Select();
            }
        }
    }

    public void SetInteractable(bool interactive)
    {
        interactable = interactive;
    }

    protected void SetNavigation(GameObject toAdapt, GameObject left, GameObject up, GameObject right, GameObject down)
    {
        Selectable selectable = GetSelectable(toAdapt);
        if (selectable != null)
        {
            Navigation navigation = selectable.navigation;
            // Explicit mode uses exactly the four neighbours given, and a null neighbour leaves
            // that direction with no target.
            navigation.mode = Navigation.Mode.Explicit;
            navigation.selectOnLeft = GetSelectable(left);
            navigation.selectOnUp = GetSelectable(up);
            navigation.selectOnRight = GetSelectable(right);
            navigation.selectOnDown = GetSelectable(down);
            selectable.navigation = navigation;
        }
    }

    private Selectable GetSelectable(GameObject obj)
    {
        Selectable selectable = null;
        if (obj != null)
        {
            // A Selectable on the object itself wins; otherwise the first one found among its
            // children is used.
            selectable = obj.GetComponent<Selectable>();
            if (selectable == null)
            {
                selectable = obj.GetComponentInChildren<Selectable>();
            }
        }

        return selectable;
    }
}
