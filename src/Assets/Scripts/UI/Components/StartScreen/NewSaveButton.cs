/*
 * List entry that stands for creating a new save: it represents a null save, so it shows as
 * selected whenever the parent panel's SelectedSave is null.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.UI.Components.StartScreen
{
    public class NewSaveButton : MonoBehaviour
    {
        public ExposedButton Button;
        private SaveFileInformation _save;
        private ISavefileList _parentPanel;

        private RectTransform _rectTransform;

        public void Init(ISavefileList parentPanel)
        {
            _save = null;
            _parentPanel = parentPanel;
            Button.Toggle(_parentPanel.SelectedSave == _save);
            _rectTransform = GetComponent<RectTransform>();
            Button.UseSpecificNavigation = true;
        }

        public void Update()
        {
            // && binds tighter than ||: the entry selects itself on a press, or when a gamepad is
            // in use and the EventSystem has it focused; this selection never scrolls.
            if (Button.Pressed() || UISystem.GetCurrentInputDeviceType() == InputDeviceType.Gamepad
                && EventSystem.current?.currentSelectedGameObject == gameObject)
            {
                if (_parentPanel.SelectedSave != _save)
                    _parentPanel.SetSelectedSave(_rectTransform, _save, false);
            }
            Button.Toggle(_parentPanel.SelectedSave == _save);
        }
    }
}
