/*
 * One selectable difficulty mode entry: Init shows the mode's name, description and image, and
 * UpdateUi reports presses to the parent panel and mirrors whether that panel has this mode
 * selected.
 */
using Assets.Scripts.Components.StartScreen;

using TMPro;

using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Components.StartScreen
{
    public class DifficultyModeButton : MonoBehaviour
    {
        public TextMeshProUGUI NameLabel;
        public TextMeshProUGUI DescriptionLabel;
        [Space]
        public Image ModeImage;
        public ExposedButton Button;

        private StartGamePanel _parent;
        private DifficultyModeSetting _mode;

        public void Init(StartGamePanel parentPanel, DifficultyModeSetting mode)
        {
            _parent = parentPanel;
            _mode = mode;
            HelperMethods.SetLocalizedString(NameLabel, mode.Name.ToString());
            HelperMethods.SetLocalizedString(DescriptionLabel, mode.Description.ToString());
            ModeImage.sprite = mode.Image;
        }

        /// <summary>
        /// The press is handled before the toggle update, so a new selection shows in the same
        /// call.
        /// </summary>
        public void UpdateUi()
        {
            if (Button.Pressed()) _parent.SelectMode(_mode);
            Button.Toggle(_parent.IsModeSelected(_mode));
        }
    }
}
