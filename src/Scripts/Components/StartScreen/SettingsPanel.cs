/*
 * Runs the settings screen: a set of category sub-panels, only one of them visible at a time, with
 * tab buttons to switch between them and Apply, Default and Back buttons. While the screen is
 * shown, UpdateUi turns button presses into ShowPanel calls and applies, reverts or resets the
 * sub-panels' changes. It then passes the frame on to the active sub-panel. ActivePanel is the
 * shared state: ShowPanel sets it, and the Default, Back and per-frame logic read it. ShowPanel
 * must therefore run before the first UpdateUi, and both Init and Show(true) make sure it does.
 */
using System.Collections.Generic;
using Assets.Scripts.UI.Components.SettingsDisplay;
using Assets.Scripts.UI.Components.StartScreen;
using I2.Loc;
using TMPro;
using UnityEngine;

namespace Assets.Scripts.Components.StartScreen
{
    public class SettingsPanel : PanelBase
    {
        public ExposedButton BackButton;

        public ExposedButton ApplyButton;
        public ExposedButton DefaultButton;

        public ExposedButton GeneralButton;
        public ExposedButton AudioButton;
        public ExposedButton GraphicsButton;
        public ExposedButton ControlsButton;
        public ExposedButton TwitchButton;

        public ConfirmationDialog ConfirmationDialog;

        public ExposedButtonListNavigator navigator;

        /// <summary>
        /// Each entry is matched to a tab by its SettingsCategory. The Controls entry is cast to
        /// ControlSettingsPanel in UpdateUi, so it must be of that type.
        /// </summary>
        public List<SubSettingsPanel> SubSettingPanels;

        [HideInInspector]
        public SubSettingsPanel ActivePanel { get; private set; }

        public override void Init(IParentUi startScreenUi)
        {
            base.Init(startScreenUi);

            foreach (var panel in SubSettingPanels)
            {
                panel.Init();
            }

            // Selects a tab right away so ActivePanel is non-null, because UpdateUi reads
            // ActivePanel.SettingsCategory without a null check.
            ShowPanel(ESettingsCategory.General);

            navigator?.Init();
        }

        public override void Init(World world)
        {
            foreach (var panel in SubSettingPanels)
            {
                panel.Init(world);
            }
        }

        /// <summary>
        /// Shows every sub-panel whose category matches and hides the rest. If two panels share a
        /// category, both become visible and the later one in the list becomes ActivePanel. If none
        /// matches, all are hidden and ActivePanel keeps its previous value.
        /// </summary>
        public void ShowPanel(ESettingsCategory category)
        {
            foreach (var panel in SubSettingPanels)
            {
                if (panel.SettingsCategory == category)
                {
                    panel.Show(true);
                    ActivePanel = panel;
                }
                else
                {
                    panel.Show(false);
                }
            }
            
            // Highlights only the tab for the given category; for a category outside these five,
            // no tab is highlighted.
            GeneralButton.Toggle(category == ESettingsCategory.General);
            GraphicsButton.Toggle(category == ESettingsCategory.Graphics);
            ControlsButton.Toggle(category == ESettingsCategory.Controls);
            TwitchButton.Toggle(category == ESettingsCategory.Twitch);
            AudioButton.Toggle(category == ESettingsCategory.Audio);
        }

        public override void UpdateUi(World world)
        {
            if (IsShown())
            {
                navigator.UpdateUI();

                // Tab presses are checked in this order, so if several land in one frame, the last
                // one checked wins and Audio is checked last.
                if (GeneralButton.Pressed())
                {
                    ShowPanel(ESettingsCategory.General);
                }
                
                if (GraphicsButton.Pressed())
                {
                    ShowPanel(ESettingsCategory.Graphics);
                }
                
                if (ControlsButton.Pressed())
                {
                    ShowPanel(ESettingsCategory.Controls);
                }

                if (TwitchButton.Pressed())
                {
                    ShowPanel(ESettingsCategory.Twitch);
                }
                
                if (AudioButton.Pressed())
                {
                    ShowPanel(ESettingsCategory.Audio);
                }

                // The reset runs inside the dialog callback and only on the currently active
                // sub-panel, not on all of them. The callback calls SetInteractable(true) whatever
                // the answer.
                if (DefaultButton.Pressed())
                {
                    ConfirmationDialog.Show(LocalizationManager.GetTermTranslation("StartScene/Settings/RevertToDefault"),
                        LocalizationManager.GetTermTranslation("StartScene/Settings/RevertToDefaultWarning"),
                        yes =>
                        {
                            SetInteractable(true);
                            
                            if (yes)
                            {
                                ActivePanel.ResetToDefaultSettings();
                            }
                        });
                }
                
                // Only sub-panels that report a change are applied and have their change flag
                // cleared. The screen then closes and asks the parent to refresh, with no
                // confirmation.
                if (ApplyButton.Pressed())
                {
                    foreach (var settingsPanel in SubSettingPanels)
                    {
                        if (settingsPanel.WasChanged())
                        {
                            settingsPanel.ApplySettings();
                            settingsPanel.ResetWasChanged();
                        }
                    }
                    Show(false);
                    _parentUi.RefreshUi();
                }
                
                // Stays above zero while the controls panel's PromptDelay is positive, which
                // blocks the Back check below. Example: with PromptDelay at 2 and the binding
                // prompt closed, this frame reads 2 and blocks, the next reads 1 and blocks, and
                // the one after reads 0 and lets Back through.
                int promptDelay = 0;
                if (ActivePanel.SettingsCategory == ESettingsCategory.Controls)
                {
                    //Workaround: the ControlSettings startSelection has input action triggers
                    //where the button gets pressed a few frames later. So we add a delay so the
                    //panel doesn't close instantly
                    
                    ControlSettingsPanel controlsPanel = (ControlSettingsPanel) ActivePanel;
                    
                    if (controlsPanel.PromptDelay > 0)
                    {
                        promptDelay = controlsPanel.PromptDelay;
                    }

                    if (!controlsPanel.BindingPrompt.gameObject.activeInHierarchy)
                    {
                        // Counts down only while the binding prompt is not active in the
                        // hierarchy, so the wait starts after the prompt closes. It keeps going
                        // below zero afterwards, which the greater-than-zero check above ignores.
                        controlsPanel.PromptDelay--;
                    }
                }
                
                // Back is also ignored while the confirmation dialog is showing, so it cannot open
                // the dialog again on top of itself.
                if (BackButton.Pressed() && promptDelay <= 0 && !ConfirmationDialog.IsShown())
                {
                    bool wasChanged = false;
                    
                    foreach (var settingsPanel in SubSettingPanels)
                    {
                        if (settingsPanel.WasChanged())
                        {
                            wasChanged = true;
                        }
                    }

                    // With unsaved changes, answering yes applies them. Answering no reverts each
                    // changed panel and then applies the reverted values. Both answers clear the
                    // change flags and close the screen.
                    if (wasChanged)
                    {
                        ConfirmationDialog.Show(LocalizationManager.GetTermTranslation("StartScene/Settings/UnsavedChanges"),
                            LocalizationManager.GetTermTranslation("StartScene/Settings/ApplyChanges"),
                            yes =>
                            {
                                SetInteractable(true);
                                
                                foreach (var settingsPanel in SubSettingPanels)
                                {
                                    if (settingsPanel.WasChanged())
                                    {
                                        if (!yes)
                                        {
                                            settingsPanel.RevertSettings();
                                        }
                                        
                                        settingsPanel.ApplySettings();
                                        settingsPanel.ResetWasChanged();
                                    }
                                }

                                Show(false);
                            });
                    }
                    else
                    {
                        Show(false);
                        _parentUi.RefreshUi();
                    }
                }

                // Runs after the Back and Apply handling, so the active sub-panel is still updated
                // in the frame the screen closes.
                ActivePanel?.UpdateUi(world);
            }
        }

        public override void Show(bool show)
        {
            base.Show(show);
            
            // Every opening starts on the General tab, whichever tab was open before.
            if (show)
            {
                ShowPanel(ESettingsCategory.General);
            }
        }
    }
}
