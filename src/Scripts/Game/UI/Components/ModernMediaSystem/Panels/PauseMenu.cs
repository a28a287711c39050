using Assets.Scripts.Components.StartScreen;
using Assets.Scripts.UI.Components.StartScreen;
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Objects;
using I2.Loc;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Assets.Scripts.Gameplay.Plants;

/// <summary>
/// Container of the pause menu in the userinterface.
/// </summary>
public class PauseMenu : PopUpComponent, IParentUi
{
    /// <summary>
    /// ExposedButton to resume the simulation and close the menu.
    /// </summary>
    public ExposedButton ResumeButton;

    /// <summary>
    /// ExposedButton to open the load game panel.
    /// </summary>
    public ExposedButton LoadGameButton;

    /// <summary>
    /// ExposedButton to open the save game panel.
    /// </summary>
    public ExposedButton SaveGameButton;

    /// <summary>
    /// ExposedButton to go back to the main menu. The current state of the simulation will be saved.
    /// </summary>
    public ExposedButton ExitToMainMenuButton;

    /// <summary>
    /// ExposedButton to open the settings menu.
    /// </summary>
    public ExposedButton SettingsButton;

    /// <summary>
    /// ExposedButton to show the bug report panel.
    /// </summary>
    public ExposedButton FeedbackButton;

    /// <summary>
    /// Unity Button to navigate to our discord server.
    /// </summary>
    public ExposedButton DiscordButton;

    /// <summary>
    /// SettingsPanel ui component.
    /// </summary>
    public SettingsPanel SettingsPanel;

    /// <summary>
    /// LoadPanel ui component.
    /// </summary>
    public LoadGamePanel LoadGamePanel;

    /// <summary>
    /// SavePanel ui component.
    /// </summary>
    public SaveGamePanel SaveGamePanel;

    public PlaytestPanel PlaytestPanel;

    /// <summary>
    /// Used to ensure the keypress of “Escape” doesn’t close this window when it was just opened by a separate input.
    /// </summary>
    private float _lastShowTime;

    /// <summary>
    /// Used to select the correct navigation in the menu.
    /// </summary>
    private InputDeviceType _lastDeviceInputType;

    /// <summary>
    /// Used to re-select correct button in the pause menu.
    /// </summary>
    private ExposedButton _lastPressedButton;

    /// <summary>
    ///     Initializes the pause menu.
    /// </summary>
    public override void Init(World world)
    {
        InitPopUp(null, PopUpWindowOption.Parent | PopUpWindowOption.AutoPause | PopUpWindowOption.AllClosed | PopUpWindowOption.LockAllKeys);
        base.Init(world);

        // The list is cleared and refilled, so calling Init again does not duplicate children.
        if (Children == null)
            Children = new List<CloseableUIComponent>();

        Children.Clear();
        Children.Add(SettingsPanel);
        Children.Add(LoadGamePanel);
        Children.Add(SaveGamePanel);
        Children.Add(PlaytestPanel);

        Show(world, false);

        //Only init once
        LoadGamePanel.Init(this,true);
        LoadGamePanel.Show(false);

        //Only init once
        SaveGamePanel.Init(this, true);
        SaveGamePanel.Show(false);

        //Only init once
        SettingsPanel.Init(this);
        // SettingsPanel gets two Init calls, one with this menu as parent and one with the world.
        SettingsPanel.Init(world);
        SettingsPanel.Show(false);

        PlaytestPanel.Show(false);
    }

    /// <summary>
    ///     Updated the user interface of the pause menu.
    /// </summary>
    public override void UpdateUi(World world)
    {
        // The base update runs even while the menu is hidden.
        base.UpdateUi(world);
        if (!IsShown())
            return;

        //Passive button states.
        SaveGameButton.interactable = !world.Difficulty.NoSaves;
        LoadGameButton.interactable = !world.Difficulty.NoSaves;
        
        // Exit to main menu without saving.
        if (ExitToMainMenuButton.Pressed())
        {
            // A failed autosave is logged and does not stop leaving the game.
            try
            {
                SaveSystem.AutoSave(Game.CurrentSaveFile);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            // While the survey pop-up is enabled and not yet clicked, the playtest panel opens
            // instead of the start screen.
            if (Game.Settings.ActiveDemoSettings.ShowPopupSurvey && !GameSettings.Instance.SurveyClicked)
            {
                PlaytestPanel.Show(true);
            }
            else
            {
                Game.Data.FirstTimePlaying = false;
                Game.Data.FirstSessionStart = false;
                SceneManager.LoadScene("Scenes/Startscreen");
            }
        }

        if (PlaytestPanel.IsShown())
        {
            PlaytestPanel.UpdateUi(world);
        }

        // Load also needs at least one save file. The &= keeps it disabled when NoSaves is on.
        LoadGameButton.interactable &= SaveSystem.GetSaveFileCount() > 0;

        //Open Discord in browser
        if (DiscordButton.Pressed())
        {
            Application.OpenURL("https://community.example/discord");
        }

        // Check if one of the main buttons of the pause menu is pressed.
        if (CanClose())
        {
            // The main buttons are read only while CanClose() returns true.
            if (ResumeButton.Pressed())
            //if the mouse was clicked, we do an additional check to ensure the user hasn’t just opened the window…
            {
                // Resume by closing the pause menu.
                if (Time.unscaledTime - _lastShowTime > 0)
                {
                    // unscaledTime stays the same within a frame. A press in the same frame that
                    // opened the menu therefore gives 0 and is ignored.
                    Show(world, false);
                }
            }

            if (LoadGameButton.Pressed())
            {
                LoadGamePanel.Show(true);
                // SelectNavigationObject uses this to put gamepad focus back on the same button.
                _lastPressedButton = LoadGameButton;
            }

            if (SaveGameButton.Pressed())
            {
                SaveGamePanel.Show(true);
                _lastPressedButton = SaveGameButton;
            }

            if (SettingsButton.Pressed())
            {
                SettingsPanel.Show(true);
                _lastPressedButton = SettingsButton;
            }

            var report = Game.SceneReferences.UIRoot.UserReportPanel;
            // While a report is being submitted, the feedback button is disabled with a sending
            // tooltip, and it is restored afterwards. The IsInteractable checks make each change
            // happen once per transition.
            if (report.IsSubmitting() && FeedbackButton.IsInteractable())
            {
                FeedbackButton.interactable = false;
                var tooltip = FeedbackButton.GetTooltip();
                if (tooltip != null)
                {
                    tooltip.ShowShortcut = false;
                    tooltip.SetTooltip(LocalizationManager.GetTermTranslation("MainScene/UserReportPanel/Sending"));
                }
            }
            else if (!report.IsSubmitting() && !FeedbackButton.IsInteractable())
            {
                FeedbackButton.interactable = true;
                var tooltip = FeedbackButton.GetTooltip();
                if (tooltip != null)
                {
                    tooltip.ShowShortcut = false;
                    tooltip.SetTooltip(string.Empty);
                }
            }

            if (FeedbackButton.Pressed())
            {
                Game.SceneReferences.UIRoot.UserReportPanel.ShowFeedbackForm(world);
            }
        }

        //Update subcomponents. (These child objects are not disabled, but need update of the mouse position.)
        if (LoadGamePanel.IsShown())
        {
            // Child panels get their update from here while they are shown.
            LoadGamePanel.UpdateUi(world);
        }

        if (SaveGamePanel.IsShown())
        {
            SaveGamePanel.UpdateUi(world);
        }

        if (SettingsPanel.IsShown())
        {
            SettingsPanel.UpdateUi(world);
        }
        
        InputDeviceType currentInputDevice = UISystem.GetCurrentInputDeviceType();
        // On a device change the remembered button is dropped. Selection is reset only when no
        // child panel is open.
        if (currentInputDevice != _lastDeviceInputType)
        {
            _lastPressedButton = null;
            _lastDeviceInputType = currentInputDevice;
            if (!AnyChildOpen())
            {
                SelectNavigationObject();
            }
        }

        // The gamepad navigator is updated only on gamepad and only when it exists.
        if (currentInputDevice == InputDeviceType.Gamepad && Navigator != null)
        {
            Navigator.UpdateUI();
        }
    }

    /// <summary>
    ///     Shows/hides the pause menu depending on the given boolean value.
    /// </summary>
    /// <param name="world">The world.</param>
    /// <param name="show">True to show the pause menu; false to hide.</param>
    public override void Show(World world, bool show)
    {
        // Requests for the current state are ignored, so _lastShowTime and the child panels are
        // not touched again.
        if (show == IsShown()) return;

        base.Show(world, show);
        
        if (show && CanShow())
        {
            // Timestamp for the same-frame check on ResumeButton.
            _lastShowTime = Time.unscaledTime;
            gameObject.SetActive(true);
            SelectNavigationObject();
        }
        else if(CanClose())
        {
            gameObject.SetActive(false);
            // Closing the menu also hides the load, save and settings panels.
            LoadGamePanel.Show(false);
            SaveGamePanel.Show(false);
            SettingsPanel.Show(false);
        }
    }

    /// <summary>
    ///     Toggles the pause menu.
    /// </summary>
    /// <param name="world">The world.</param>
    public void Toggle(World world)
    {
        Show(world, !IsShown());
    }

    public void RefreshUi()
    {
        // Sets Load from the save count alone. While the menu is shown, UpdateUi reapplies the
        // NoSaves rule every frame.
        LoadGameButton.interactable = SaveSystem.GetSaveFileCount() > 0;
    }

    public void ShowLoadingScreen()
    {
        StartCoroutine(UISystem.ShowLoadingScreen());
    }

    public void SelectNavigationObject()
    {
        if (_lastDeviceInputType == InputDeviceType.Gamepad)
        {
            // activeSelf is checked so focus is not put on a hidden button. Otherwise it falls
            // back to Resume.
            if (_lastPressedButton != null && _lastPressedButton.gameObject.activeSelf)
            {
                _lastPressedButton.Select();
            }
            else
            {
                ResumeButton.Select();
            }
        }
        else if (EventSystem.current != null)
        {
            // With mouse or keyboard the selection is cleared, so no button stays shown as
            // selected.
            EventSystem.current.SetSelectedGameObject(null);
        }
    }
}
