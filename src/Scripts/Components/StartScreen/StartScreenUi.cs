/*
 * Runs the start menu. On startup it sets up and hides the start-game, load, settings and credits
 * panels and decides which welcome or agreement screens to show. Update then polls every menu
 * button each frame to open panels, load the last save, open external pages or quit. The class is
 * also the panels' IParentUi, through which they call RefreshUi. Gamepad focus depends on
 * _lastPressedButton and _lastDeviceInputType, which SelectNavigationObject uses to pick the
 * button that gets focus.
 */
using Assets.Scripts.UI.Audio;
using Assets.Scripts.UI.Components.StartScreen;
using Assets.Scripts.Util;
using I2.Loc;
using System;
using Assets.Scripts.Logging;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using Object = UnityEngine.Object;

namespace Assets.Scripts.Components.StartScreen
{
    public class StartScreenUi : MonoBehaviour, IParentUi
    {
        #region Start Buttons
        public ExposedButton ResumeButton;
        public ExposedButton ForumButton;
        public ExposedButton DiscordButton;
        public ExposedButton CreditsButton;
        public ExposedButton SettingsButton;
        public ExposedButton StartGameButton;
        public ExposedButton QuitGameButton;
        public ExposedButton LoadGameButton;
        public ExposedButton FollowButton;

        public ExposedButton ConfirmNdaButton;
        public ExposedButton ConfirmStreamerNdaButton;

        public TextMeshProUGUI VersionLabel;

        //UI screens

        public GameObject NdaScreen;
        public GameObject StreamerNdaScreen;

        public GameObject LoadingScreen;

        public StartGamePanel StartGamePanel;

        public SettingsPanel SettingsPanel;

        public LoadGamePanel LoadGamePanel;

        public BackersPanel CreditsPanel;

        public DemoWelcomeScreen DemoWelcomeScreen;
        #endregion

        /// <summary>
        /// Lets gamepad focus return to the button that opened a panel. Cleared whenever the input
        /// device type changes.
        /// </summary>
        private ExposedButton _lastPressedButton;
        /// <summary>
        /// Compared with the current device type in Update to detect a switch, for example from
        /// mouse to gamepad.
        /// </summary>
        private InputDeviceType _lastDeviceInputType;

        #region Initialize

        public void Awake()
        {
            // Compound AND: the flag stays true only if it was already true and there are no save
            // files. It is never turned from false to true here.
            Game.Data.FirstTimePlaying &= SaveSystem.GetSaveFileCount() <= 0;

            UISystem.LoadInputActionMaps();
            UISystem.SetMenuInputActionMaps();

            LoadGamePanel.Init(this, true);
            StartGamePanel.Init(this);
            SettingsPanel.Init(this);
            CreditsPanel.Init(this);
            DemoWelcomeScreen.Init(this);

            // Every panel starts hidden so only the main buttons are visible.
            StartGamePanel.Show(false);
            LoadGamePanel.Show(false);
            SettingsPanel.Show(false);
            CreditsPanel.Show(false);

            // The welcome screen takes precedence; when it is shown, the NDA screen's active state
            // is left as it is in the scene.
            if(Game.Settings.ActiveDemoSettings.ShowWelcomeScreen && Game.Data.FirstSessionStart)
                DemoWelcomeScreen.Show(true);
            else
            {
                NdaScreen.SetActive(Game.Settings.ActiveDemoSettings.ShowNdaPanel && !GameSettings.Instance.NdaConfirmed);
            }

            
            var now = DateTime.UtcNow;
            
            // The streamer agreement screen can appear only before a fixed UTC moment and only if
            // no agreement was confirmed. After that moment it is always hidden.
            if (now <= new DateTime(2022, 9, 10, 16, 0, 0, DateTimeKind.Utc))
            {
                StreamerNdaScreen.SetActive(Game.Settings.ActiveDemoSettings.ShowStreamerNdaPanel && !GameSettings.Instance.NdaConfirmed);
            }
            else
            {
                StreamerNdaScreen.SetActive(false);
            }

            // If the survey address in the demo settings changed, the stored survey-clicked state
            // is cleared.
            if (Game.Settings.ActiveDemoSettings.ActiveSurveyURL != GameSettings.Instance.SurveyUrl)
            {
                GameSettings.Instance.ApplySurveyClicked(false, "");
            }

            Game.Settings.SetCursorDeviceSpecific(InteractionMode.Standard, false, false);
            
            RefreshUi();
            // timeScale is global and carries across scene loads, so it is set back to normal
            // speed when the menu starts.
            Time.timeScale = 1;
        }
        #endregion

        #region Input Event Listener
        /// <summary>
        /// Subscribing here and unsubscribing in OnDisable keeps the static event from calling into
        /// a disabled or destroyed menu.
        /// </summary>
        public void OnEnable()
        {
            UnityEngine.InputSystem.InputSystem.onDeviceChange += OnDeviceChange;
        }

        public void OnDisable()
        {
            UnityEngine.InputSystem.InputSystem.onDeviceChange -= OnDeviceChange;
        }

        private void OnDeviceChange(InputDevice inputDevice, InputDeviceChange inputDeviceChange)
        {
            switch (inputDeviceChange)
            {
                case InputDeviceChange.Disconnected:
                    //put cursor from gamepad in standard mode
                    if (Gamepad.current == null && !LoadGamePanel.IsShown() && !StartGamePanel.IsShown())
                    {
                        EventSystem.current.SetSelectedGameObject(null);
                    }

                    break;
                case InputDeviceChange.Reconnected:
                    //put cursor from standard mode in gamepad
                    if (Gamepad.current != null && EventSystem.current.currentSelectedGameObject == null)
                    {
                        StartGamePanel.Show(false);
                        LoadGamePanel.Show(false);
                        SelectNavigationObject();
                    }

                    break;
                default:
                    break;
            }

            // Runs for every device change, including the kinds not handled above.
            Game.Settings.SetCursorDeviceSpecific(InteractionMode.Standard, false, false);
        }
        #endregion

        public void RefreshUi()
        {
            // Load is offered whenever saves exist, but Resume only when the newest save passes
            // the compatibility check.
            if (SaveSystem.GetAllSaveFiles().Count > 0)
            {
                LoadGameButton.gameObject.SetActive(true);

                SaveFileInformation lastSaveFile = SaveSystem.GetNewestSaveFile();
                bool isCompatible = SaveSystem.IsCompatible(lastSaveFile);
                ResumeButton.gameObject.SetActive(isCompatible);
            }
            else
            {
                // If focus sits on a button that is about to be deactivated, it moves to Start
                // Game first, so a gamepad user keeps a selection.
                if (EventSystem.current.currentSelectedGameObject == LoadGameButton.gameObject ||
                    EventSystem.current.currentSelectedGameObject == ResumeButton.gameObject)
                {
                    EventSystem.current.SetSelectedGameObject(StartGameButton.gameObject);
                }

                LoadGameButton.gameObject.SetActive(false);
                ResumeButton.gameObject.SetActive(false);
            }

            // Records the device type, which SelectNavigationObject reads and Update compares
            // against.
            _lastDeviceInputType = UISystem.GetCurrentInputDeviceType();
        }

        public void ShowLoadingScreen()
        {
            LoadingScreen.gameObject.SetActive(true);
        }

        #region Input Loop
        public void Update()
        {
            #region NDA Logic

            // Both agreement buttons set the same NdaConfirmed flag. Awake checks that flag for
            // both screens, so confirming either one keeps both hidden on later starts.
            if (ConfirmNdaButton.Pressed())
            {
                NdaScreen.SetActive(false);
                GameSettings.Instance.NdaConfirmed = true;

                if (UISystem.GetCurrentInputDeviceType() == InputDeviceType.Gamepad)
                {
                    SelectNavigationObject();
                }
            }
            
            if (ConfirmStreamerNdaButton.Pressed())
            {
                StreamerNdaScreen.SetActive(false);
                GameSettings.Instance.NdaConfirmed = true;

                if (UISystem.GetCurrentInputDeviceType() == InputDeviceType.Gamepad)
                {
                    SelectNavigationObject();
                }
            }

            #endregion

            // Rebuilt every frame: the VersionNumber parameter of the localized text is filled
            // with Application.version, and the text is adjusted for right-to-left languages if
            // needed.
            string version = LocalizationManager.GetTranslation("StartScene/VersionNumber");
            LocalizationManager.ApplyLocalizationParams(ref version, "VersionNumber", Application.version);
            version = LocalizationManager.FixRTL_IfNeeded(version);
            HelperMethods.SetLocalizedString(VersionLabel, version);

            // Updated every frame with a null world, whether they are shown or not.
            CreditsPanel.UpdateUi(null);
            DemoWelcomeScreen.UpdateUi(null);

            if (ResumeButton.Pressed())
            {
                ShowLoadingScreen();
                SaveSystem.LoadLastSave();
            }

            // The start-game panel is forced to update every frame, which keeps its video canvas
            // running even after the panel is closed.
            CheckButtonPressedAndUiLoaded(StartGameButton, StartGamePanel, true);
            CheckButtonPressedAndUiLoaded(LoadGameButton, LoadGamePanel);
            CheckButtonPressedAndUiLoaded(CreditsButton, CreditsPanel);
            CheckButtonPressedAndUiLoaded(SettingsButton, SettingsPanel);

            if (ForumButton.Pressed())
            {
                Application.OpenURL("https://community.example/forum/");
            }

            if (DiscordButton.Pressed())
            {
                Application.OpenURL("https://community.example/chat");
            }

            if (FollowButton.Pressed())
            {
                SteamworkManager.ShowDeveloperPage();
            }

            if (QuitGameButton.Pressed())
            {
                Application.Quit();
            }

            // On a device switch the remembered button is dropped, so SelectNavigationObject falls
            // back to its default choices. Focus is moved only when no panel is open.
            InputDeviceType currentDeviceInputType = UISystem.GetCurrentInputDeviceType();
            if (_lastDeviceInputType != currentDeviceInputType)
            {
                _lastPressedButton = null;
                _lastDeviceInputType = currentDeviceInputType;
                Game.Settings.SetCursorDeviceSpecific(InteractionMode.Standard, false, false);

                if (!StartGamePanel.IsShown() && !LoadGamePanel.IsShown() && !SettingsPanel.IsShown())
                {
                    //if a panel is shown, don't select the start button
                    SelectNavigationObject();
                }
            }
        }

        /// <summary>
        /// A press opens the panel and remembers the button for gamepad focus. The panel is updated
        /// in that same frame, and on later frames only while it is shown or when forceUpdate is
        /// set.
        /// </summary>
        private void CheckButtonPressedAndUiLoaded(ExposedButton button, PanelBase panel, bool forceUpdate = false)
        {
            if (button.Pressed())
            {
                panel.Show(true);
                _lastPressedButton = button;
            }
            if (panel.IsShown() || forceUpdate)
            {
                panel.UpdateUi(null);
            }
        }
        #endregion

        public void SelectNavigationObject()
        {
            // For any device other than a gamepad nothing is selected. Otherwise the order is:
            // first the button that last opened a panel, if it is still active in the hierarchy.
            // Next comes the first button under the NDA screen, when that screen is enabled and
            // visible. After that comes Resume if it is active itself, and Start Game if not.
            if (_lastDeviceInputType == InputDeviceType.Gamepad)
            {
                if (_lastPressedButton != null && _lastPressedButton.gameObject.activeInHierarchy)
                {
                    _lastPressedButton.Select();
                }
                else
                {
                    if (Game.Settings.ActiveDemoSettings.ShowNdaPanel && NdaScreen.activeInHierarchy)
                    {
                        var ndaButtons = NdaScreen.GetComponentsInChildren<ExposedButton>();
                        if (ndaButtons.Length > 0)
                        {
                            ndaButtons[0].Select();
                        }
                    }
                    else
                    {
                        if (ResumeButton.gameObject.activeSelf)
                        {
                            ResumeButton.Select();
                        }
                        else
                        {
                            StartGameButton.Select();
                        }
                    }
                }
            }
        }
    }
}
