/*
 * Drives the new-game screen, where the player names the save, picks one of the difficulty modes
 * from the game settings, optionally sets the no-save and no-death options, and starts. Show(true)
 * rebuilds the mode buttons and resets every choice. The single _selectedMode field holds the
 * picked mode: SelectMode sets it and IsModeSelected compares against it. UpdateUi, called by the
 * parent each frame, enables Start and Difficulty from that state and switches between the mode
 * panel and the difficulty panel. StartNewGame turns the current choices into a new save file and
 * loads the main scene.
 */
using Assets.Scripts.Systems;
using Assets.Scripts.UI.Components.StartScreen;
using Assets.Scripts.UI.Components.Tips;
using I2.Loc;
using Steamworks;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Assets.Scripts.Components.StartScreen
{
    public class StartGamePanel : PanelBase
    {
        public ExposedButton BackButton;

        public ExposedButton DifficultyButton;

        public ExposedButton StartButton;

        public TMP_InputField NameInputField;
        
        public Transform DifficultyModesParent;

        public DifficultyModeButton ModeButtonPrefab;

        public GameObject GameModePanel;
        public GameObject DifficultyPanel;

        public ExposedButton DifficultyBackButton;

        public Toggle NoSavesToggle;
        public Toggle NoVillagerDeathToggle;
        public Toggle NoOnbuDeathToggle;
        
        public VideoPanel VideoCanvas;

        /// <summary>
        /// Null until SelectMode is called. Show(true) and InitChoices clear it, so Start stays
        /// disabled until a new pick is made.
        /// </summary>
        private DifficultyModeSetting _selectedMode;

        private List<DifficultyModeButton> _modeButtons;

        /// <summary>
        /// Empty: this panel uses no world state.
        /// </summary>
        public override void Init(World world)
        {
        }

        public override void Init(IParentUi startScreenUi)
        {
            base.Init(startScreenUi);

            _parentUi = startScreenUi;
            // The video canvas gets this panel and is updated at the top of every UpdateUi call,
            // even while the panel is hidden.
            VideoCanvas.Init(startScreenUi, this);
            
            HelperMethods.SetLocalizedString(NameInputField, LocalizationManager.GetTermTranslation("MainScene/SaveGamePanel/NewSave"));

            FirstSelected = NameInputField.gameObject;
        }

        private void InitChoices()
        {
            // Unity's Destroy takes effect at the end of the frame, so the old buttons linger
            // until then. The list itself is rebuilt from scratch each time the panel opens.
            foreach (Transform child in DifficultyModesParent.transform)
            {
                Destroy(child.gameObject);
            }

            _modeButtons = new List<DifficultyModeButton>();

            _selectedMode = null;
            foreach (var mode in Game.Settings.DifficultyModeSettings)
            {
                var button = Instantiate(ModeButtonPrefab, DifficultyModesParent);
                button.Init(this, mode);
                _modeButtons.Add(button);
            }
        }

        public override void UpdateUi(World world)
        {
            VideoCanvas.UpdateUi(world);
            
            if (IsShown())
            {
                if (GameModePanel.activeInHierarchy)
                {
                    // Start needs a selected mode, and Difficulty also needs that mode to have
                    // difficulty settings. The name check below then sets Start again.
                    StartButton.interactable = _selectedMode != null;
                    DifficultyButton.interactable = _selectedMode != null && _selectedMode.HasDifficultySettings;

                    if (_modeButtons != null)
                    {
                        foreach (var button in _modeButtons)
                        {
                            button.UpdateUi();
                        }
                    }

                    // A blank or whitespace-only name always disables Start.
                    if (string.IsNullOrWhiteSpace(NameInputField.text))
                    {
                        StartButton.interactable = false;
                        
                        if (UISystem.GetCurrentInputDeviceType() == InputDeviceType.Gamepad)
                        {
                            NameInputField.text = "XboxTestBuild";
                        }
                    }
                    else
                    {
                        StartButton.interactable = _selectedMode != null;
                    }

                    if (BackButton.Pressed())
                    {
                        Show(false);
                    }

                    if (StartButton.Pressed())
                    {
                        // Start only opens the intro video here; the save file and the scene load
                        // are done in StartNewGame.
                        VideoCanvas.ShowIntro();
                    }

                    // The mode panel and the difficulty panel are kept mutually exclusive: one is
                    // activated as the other is deactivated.
                    if (DifficultyButton.Pressed())
                    {
                        GameModePanel.SetActive(false);
                        DifficultyPanel.SetActive(true);
                    }
                }

                // Checked after the block above, so in the frame Difficulty is pressed this block
                // already runs.
                if (DifficultyPanel.activeInHierarchy)
                {
                    if (DifficultyBackButton.Pressed())
                    {
                        GameModePanel.SetActive(true);
                        DifficultyPanel.SetActive(false);
                    }
                }
            }
        }

        public override void Show(bool show)
        {
            base.Show(show);
            if (show)
            {
                InitChoices();
                GameModePanel.SetActive(true);
                DifficultyPanel.SetActive(false);

                // All three options start off on every opening, so choices from an earlier visit
                // do not carry over.
                NoOnbuDeathToggle.isOn = false;
                NoVillagerDeathToggle.isOn = false;
                NoSavesToggle.isOn = false;
                
                _selectedMode = null;

                HelperMethods.SetLocalizedString(NameInputField, LocalizationManager.GetTermTranslation("MainScene/SaveGamePanel/NewSave"));
                // Selects and activates the name field so typing goes straight into it.
                NameInputField.Select();
                NameInputField.ActivateInputField();
            }
        }

        public void SelectMode(DifficultyModeSetting mode)
        {
            _selectedMode = mode;
        }

        public bool IsModeSelected(DifficultyModeSetting mode)
        {
            return _selectedMode == mode;
        }

        /// <summary>
        /// Needs a selected mode, because HasDifficultySettings is read from it. For a mode without
        /// difficulty settings, all three options are stored as false whatever the toggles show;
        /// otherwise each option takes its toggle's state. The main scene is then loaded by path.
        /// </summary>
        public void StartNewGame()
        {
            Game.CurrentSaveFile = SaveFileInformation.GenerateNew(NameInputField.text, true,
                _selectedMode,
                new DifficultySettings()
                {
                    NoOnbuDeath = _selectedMode.HasDifficultySettings ? NoOnbuDeathToggle.isOn : false,
                    NoSaves = _selectedMode.HasDifficultySettings ? NoSavesToggle.isOn : false,
                    NoVillagerDeath = _selectedMode.HasDifficultySettings ? NoVillagerDeathToggle.isOn : false
                });
            SceneManager.LoadScene("Scenes/Main");
        }
    }
}
