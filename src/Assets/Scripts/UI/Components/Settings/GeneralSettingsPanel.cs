/*
 * Edits the scroll, mouse-button, language and tutorial options and writes them to GameSettings
 * and to the running world. Init loads each control from GameSettings and remembers the old scroll
 * direction, language and tutorial value, because revert reads those fields rather than the
 * choosers. The tutorial chooser is set up only when a world exists and its difficulty has a
 * tutorial; otherwise it is hidden. ApplySettings copies every control into GameSettings, applies
 * them, and sets the tutorial flag on the world only while that chooser is visible.
 * LanguageSetting pairs a localisation code with its display name and formats right-to-left names
 * for display.
 */
using System.Collections.Generic;

using Assets.Scripts.UI.Components;
using I2.Loc;

using MSLib.Linq;

namespace Assets.Scripts.UI.Components.SettingsDisplay
{

    public class GeneralSettingsPanel : SubSettingsPanel
    {
        public ValueSlider ScrollSensitivitySlider;
        public ValueChooser ScrollDirectionChooser;
        public ValueChooser SwitchMouseButtons;
        public ValueChooser LanguageChooser;
        public ValueChooser TutorialChooser;

        private EScrollDirection _oldScrollDirection;
        private LanguageSetting _oldLanguage;
        private bool _oldTutorial;

        public override void Init()
        {
            ScrollSensitivitySlider.Init("StartScene/Settings/General/ScrollSensitivity", 0f, 1f, 0.5f, GameSettings.Instance.ScrollSensitivity);
            ScrollDirectionChooser.Init("StartScene/Settings/General/ScrollDirection", new List<EScrollDirection>()
            {
                EScrollDirection.Normal,
                EScrollDirection.Inverted
            });
            SwitchMouseButtons.Init("StartScene/Settings/General/SwitchMouseButtons", new List<bool> { true, false });
            SwitchMouseButtons.SetSelectedValue(GameSettings.Instance.SwitchMouseButtons);
            ScrollDirectionChooser.SetSelectedValue(GameSettings.Instance.ScrollDir);
            // Kept for RevertSettings, which restores the chooser from this field.
            _oldScrollDirection = GameSettings.Instance.ScrollDir;

            List<LanguageSetting> allLanguages = GetAllLanguages();

            LanguageChooser.Init("StartScene/Settings/General/Language", allLanguages);

            // With no saved code, the first available language is used.
            if (string.IsNullOrEmpty(GameSettings.Instance.LanguageCode))
            {
                _oldLanguage = allLanguages.First();
            }
            else
            {
                _oldLanguage = LanguageSetting.FromCode(GameSettings.Instance.LanguageCode);
            }

            // A saved code whose lookup gives an empty name also falls back to the first language
            // in the list.
            if (string.IsNullOrEmpty(_oldLanguage.Name))
            {
                _oldLanguage = allLanguages.First();
            }

            LanguageChooser.SetSelectedValue(_oldLanguage);

            // Without a loaded world there is no tutorial state to edit, so the chooser is hidden.
            if(Game.Data.World != null)
            {
                Init(Game.Data.World);
            }
            else
            {
                TutorialChooser.gameObject.SetActive(false);
            }

            SetupNavigation();
            FirstSelected = ScrollSensitivitySlider.gameObject;
        }

        /// <summary>
        /// Offers false and true, selects the world's current tutorial value and stores it for
        /// revert. Returns early with the chooser hidden when the difficulty has no tutorial.
        /// </summary>
        public override void Init(World world)
        {
            if (!world.DifficultyMode.HasTutorial)
            {
                TutorialChooser.gameObject.SetActive(false);
                return;
            }

            TutorialChooser.Init("StartScene/Settings/General/TutorialActive", new List<bool> { false, true });
            TutorialChooser.SetSelectedValue(world.Tutorial.TutorialEnabled);
            _oldTutorial = world.Tutorial.TutorialEnabled;
            TutorialChooser.gameObject.SetActive(true);
        }

        protected override void SetupNavigation()
        {
            SetNavigation(ScrollSensitivitySlider.gameObject, null, null, null, ScrollDirectionChooser.gameObject);

            SetNavigation(ScrollDirectionChooser.gameObject, null, ScrollSensitivitySlider.gameObject, null, SwitchMouseButtons.gameObject);

            SetNavigation(SwitchMouseButtons.gameObject, null, ScrollDirectionChooser.gameObject, null, TutorialChooser.gameObject);

            SetNavigation(TutorialChooser.gameObject, null, SwitchMouseButtons.gameObject, null, LanguageChooser.gameObject);

            SetNavigation(LanguageChooser.gameObject, null, TutorialChooser.gameObject, null, null);
        }

        public override void UpdateUi(World world)
        {
            ScrollSensitivitySlider.UpdateUi();
            ScrollDirectionChooser.UpdateUi();
            LanguageChooser.UpdateUi();
            TutorialChooser.UpdateUi();
            SwitchMouseButtons.UpdateUi();
        }

        public override void ApplySettings()
        {
            GameSettings.Instance.ScrollSensitivity = ScrollSensitivitySlider.GetValue();
            GameSettings.Instance.ScrollDir = ScrollDirectionChooser.GetSelectedValue<EScrollDirection>();
            GameSettings.Instance.SwitchMouseButtons = SwitchMouseButtons.GetSelectedValue<bool>();
            // Only the code of the chosen language is stored, not its display name.
            GameSettings.Instance.LanguageCode = LanguageChooser.GetSelectedValue<LanguageSetting>().Code;
            GameSettings.Instance.ApplyGeneralSettings();

            // The tutorial flag lives on the world rather than in GameSettings, so it is written
            // only when a world is loaded and the chooser is visible.
            if (Game.Data.World != null && TutorialChooser.gameObject.activeSelf)
            {
                Game.Data.World.Tutorial.TutorialEnabled = TutorialChooser.GetSelectedValue<bool>();
            }
        }

        public override void RevertSettings()
        {
            ScrollSensitivitySlider.SetValue(ScrollSensitivitySlider.GetOldValue());
            ScrollDirectionChooser.SetSelectedValue(_oldScrollDirection);
            LanguageChooser.SetSelectedValue(_oldLanguage);
            // Mouse buttons are restored from the value currently in GameSettings rather than from
            // a stored old value.
            SwitchMouseButtons.SetSelectedValue(GameSettings.Instance.SwitchMouseButtons);
            if (TutorialChooser.gameObject.activeSelf)
            {
                TutorialChooser.SetSelectedValue(_oldTutorial);
            }
            // Applies the restored values, then clears the change flags so the revert itself does
            // not count as a change.
            ApplySettings();
            ResetWasChanged();
        }

        public override void ResetToDefaultSettings()
        {
            DefaultSettings def = GameSettings.Instance.Default;

            // The mouse-button and tutorial defaults are fixed here. The language chooser is set
            // from the code currently in GameSettings rather than from the defaults.
            SwitchMouseButtons.SetSelectedValue(false);
            ScrollSensitivitySlider.SetValue(def.ScrollSensitivity);
            ScrollDirectionChooser.SetSelectedValue(def.ScrollDirection);
            LanguageChooser.SetSelectedValue(LanguageSetting.FromCode(GameSettings.Instance.LanguageCode));
            if (TutorialChooser.gameObject.activeSelf)
            {
                TutorialChooser.SetSelectedValue(true);
            }
            ApplySettings();
            ResetWasChanged();
        }

        public override bool WasChanged()
        {
            return ScrollSensitivitySlider.WasChanged() || 
                ScrollDirectionChooser.WasChanged() || 
                LanguageChooser.WasChanged() || 
                SwitchMouseButtons.WasChanged() ||
                TutorialChooser.WasChanged();
        }

        public override void ResetWasChanged()
        {
            ScrollSensitivitySlider.ResetChanged();
            ScrollDirectionChooser.ResetChanged();
            LanguageChooser.ResetChanged();
            TutorialChooser.ResetChanged();
            SwitchMouseButtons.ResetChanged();
        }

        /// <summary>
        /// Gives one entry per language the localisation manager reports, in the order it reports
        /// them.
        /// </summary>
        private List<LanguageSetting> GetAllLanguages()
        {
            List<LanguageSetting> languages = new List<LanguageSetting>();

            foreach (string language in LocalizationManager.GetAllLanguages())
            {
                languages.Add(LanguageSetting.FromLanguage(language));
            }

            return languages;
        }

    }

    public struct LanguageSetting
    {
        public string Code;
        public string Name;

        /// <summary>
        /// Right-to-left names pass through the localisation manager's RTL fix before display; all
        /// other names are returned unchanged.
        /// </summary>
        public override string ToString()
        {
            if (LocalizationManager.IsRTL(Code))
            {
                return LocalizationManager.ApplyRTLfix(Name);
            }
            return Name;
        }

        /// <summary>
        /// Name comes from looking up the code, and Init treats an empty Name as an unrecognised
        /// code.
        /// </summary>
        public static LanguageSetting FromCode(string code)
        {
            return new LanguageSetting() { Code = code, Name = LocalizationManager.GetLanguageFromCode(code) };
        }

        /// <summary>
        /// Does the reverse mapping and is used to build the chooser list from language names.
        /// </summary>
        public static LanguageSetting FromLanguage(string lang)
        {
            return new LanguageSetting() { Code = LocalizationManager.GetLanguageCode(lang), Name = lang };
        }
    }
}
