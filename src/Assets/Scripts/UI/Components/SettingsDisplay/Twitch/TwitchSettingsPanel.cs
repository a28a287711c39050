/*
 * Settings panel for two Twitch on/off options, a button that starts Twitch authentication and a
 * label showing the connection state. Init fills both choosers from GameSettings and remembers
 * those values as the revert point; ApplySettings writes the choices back and calls
 * ApplyTwitchSettings. UpdateUi handles the button and, once TwitchManager reports authentication,
 * replaces the status text with a localized message containing the broadcaster's display name.
 */
using System.Collections.Generic;

using TMPro;

using UnityEngine;

namespace Assets.Scripts.UI.Components.SettingsDisplay.Twitch
{
    public class TwitchSettingsPanel : SubSettingsPanel
    {
        public ValueChooser ViewerNamesEnabled;
        public ValueChooser OnbuDecisionsEnabled;
        public TextMeshProUGUI ConnectionStatus;
        public ExposedButton ConnectToTwitchButton;

        /// <summary>
        /// Values from GameSettings when Init last ran; RevertSettings restores these, not whatever
        /// was last applied.
        /// </summary>
        private bool _oldViewerNameEnabled;
        private bool _oldOnbuDecsionsEnabled;

        public override void Init()
        {
            ViewerNamesEnabled.Init("StartScene/Settings/Twitch/ViewerNames", new List<bool> { false, true });
            ViewerNamesEnabled.SetSelectedValue(GameSettings.Instance.TwitchViewerNames);
            _oldViewerNameEnabled = GameSettings.Instance.TwitchViewerNames;

            OnbuDecisionsEnabled.Init("StartScene/Settings/Twitch/OnbuDecisions", new List<bool> { false, true });
            OnbuDecisionsEnabled.SetSelectedValue(GameSettings.Instance.TwitchOnbuDecisions);
            _oldOnbuDecsionsEnabled = GameSettings.Instance.TwitchOnbuDecisions;
            SetupNavigation();
            FirstSelected = ConnectToTwitchButton.gameObject;
            // The status starts as not connected on every Init; UpdateUi overwrites it once
            // authentication is reported.
            HelperMethods.SetLocalizedString(ConnectionStatus,
                I2.Loc.LocalizationManager.GetTermTranslation("StartScene/Settings/Twitch/NotConnected"));
        }

        /// <summary>
        /// Empty: setup happens in the parameterless Init that Show calls.
        /// </summary>
        public override void Init(World world)
        {
        }

        /// <summary>
        /// Links the connect button, the viewer-names chooser and the decisions chooser in that
        /// order as previous and next neighbors.
        /// </summary>
        protected override void SetupNavigation()
        {
            SetNavigation(ConnectToTwitchButton.gameObject, null, null, null, ViewerNamesEnabled.gameObject);
            SetNavigation(ViewerNamesEnabled.gameObject, null, ConnectToTwitchButton.gameObject, null, OnbuDecisionsEnabled.gameObject);
            SetNavigation(OnbuDecisionsEnabled.gameObject, null, ViewerNamesEnabled.gameObject, null, null);
        }

        public override void UpdateUi(World world)
        {
            ViewerNamesEnabled.UpdateUi();
            OnbuDecisionsEnabled.UpdateUi();
            if (ConnectToTwitchButton.Pressed())
            {
                TwitchManager.Instance.InitiateTwitchAuth();
            }
            // Rebuilt on every call while authenticated: the translated text gets its username
            // parameter filled in and then goes through right-to-left fixing before it is shown.
            if (TwitchManager.Instance.IsAuthenticated())
            {
                string name = TwitchManager.Instance.GetBroadcasterInfo().display_name;
                string translation = I2.Loc.LocalizationManager.GetTranslation("StartScene/Settings/Twitch/Connected");
                I2.Loc.LocalizationManager.ApplyLocalizationParams(ref translation, "username", name);
                translation = I2.Loc.LocalizationManager.FixRTL_IfNeeded(translation);
                HelperMethods.SetLocalizedString(ConnectionStatus, translation);
            }
        }

        public override void ApplySettings()
        {
            GameSettings.Instance.TwitchViewerNames = ViewerNamesEnabled.GetSelectedValue<bool>();
            GameSettings.Instance.TwitchOnbuDecisions = OnbuDecisionsEnabled.GetSelectedValue<bool>();
            GameSettings.Instance.ApplyTwitchSettings();
        }

        /// <summary>
        /// Restores the open-time values and applies them at once, so a revert also undoes an
        /// ApplySettings made while the panel was open.
        /// </summary>
        public override void RevertSettings()
        {
            ViewerNamesEnabled.SetSelectedValue(_oldViewerNameEnabled);
            OnbuDecisionsEnabled.SetSelectedValue(_oldOnbuDecsionsEnabled);
            ApplySettings();
            ResetWasChanged();
        }

        /// <summary>
        /// Both options default to enabled; like RevertSettings, this applies immediately.
        /// </summary>
        public override void ResetToDefaultSettings()
        {
            ViewerNamesEnabled.SetSelectedValue(true);
            OnbuDecisionsEnabled.SetSelectedValue(true);
            ApplySettings();
            ResetWasChanged();
        }

        public override bool WasChanged()
        {
            return ViewerNamesEnabled.WasChanged() || OnbuDecisionsEnabled.WasChanged();
        }

        public override void ResetWasChanged()
        {
            ViewerNamesEnabled.ResetChanged();
            OnbuDecisionsEnabled.ResetChanged();
        }
    }
}
