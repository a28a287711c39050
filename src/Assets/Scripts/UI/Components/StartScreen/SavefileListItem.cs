/*
 * List item for one save file, shared by the load and save panels through ISavefileList. It shows
 * the save's name, last-played date and an incompatibility marker, and each Update mirrors whether
 * the parent has this save selected.
 */
using TMPro;

using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.UI.Components.StartScreen
{
    public class SavefileListItem : MonoBehaviour, ISelectHandler
    {
        public TextMeshProUGUI NameLabel;
        public TextMeshProUGUI DateLabel;
        public GameObject IncompatibleMarker;
        public ExposedButton Button;
        private ISavefileList _parentPanel;

        [System.NonSerialized]
        public RectTransform RectTransform;
        [System.NonSerialized]
        public SaveFileInformation Save;

        public void Init(SaveFileInformation save, ISavefileList parentPanel)
        {
            Save = save;
            _parentPanel = parentPanel;
            NameLabel.text = save.GetDisplayName();
            // "g" is the general short date and time pattern of the current culture.
            DateLabel.text = save.LastPlayedDate.ToString("g");
            Button.Toggle(_parentPanel.SelectedSave == Save);
            RectTransform = GetComponent<RectTransform>();
            IncompatibleMarker.SetActive(!SaveSystem.IsCompatible(save));
        }

        public void Update()
        {
            if (Button.Pressed())
            {
                _parentPanel.SetSelectedSave(RectTransform, Save, false);
            }
            Button.Toggle(_parentPanel.SelectedSave == Save);
        }

        /// <summary>
        /// Pointer selection sets the save without scrolling; keyboard or gamepad navigation also
        /// scrolls it to the center. Other event data types change nothing.
        /// </summary>
        public void OnSelect(BaseEventData eventData)
        {
            if (eventData is PointerEventData)
                _parentPanel.SetSelectedSave(RectTransform, Save, false);
            else if (eventData is AxisEventData)
                _parentPanel.SetSelectedSave(RectTransform, Save, true);
        }
    }
}
