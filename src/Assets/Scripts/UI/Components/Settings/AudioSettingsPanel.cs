/*
 * Binds five volume sliders to the volume values in GameSettings and writes them back. Init loads
 * each slider with a 0 to 1 range and the stored value, then links the sliders into a navigation
 * chain. UpdateUi refreshes the sliders and pushes their values into GameSettings on every call,
 * so the volume follows the sliders as they move. Revert restores each slider's old value and
 * re-applies it, reset loads the defaults, and both clear the per-slider change flags that
 * WasChanged reads.
 */
using Assets.Scripts.UI.Components;

namespace Assets.Scripts.UI.Components.SettingsDisplay
{
    public class AudioSettingsPanel : SubSettingsPanel
    {
        public ValueSlider MainVolumeSlider;
        public ValueSlider MusicVolumeSlider;
        public ValueSlider AmbientVolumeSlider;
        public ValueSlider SfxVolumeSlider;
        public ValueSlider UiVolumeSlider;

        public override void Init()
        {
            MainVolumeSlider.Init("StartScene/Settings/Audio/MasterVolume", 0f, 1f, GameSettings.Instance.MasterVolume, true);
            MusicVolumeSlider.Init("StartScene/Settings/Audio/MusicVolume", 0f, 1f, GameSettings.Instance.MusicVolume, true);
            AmbientVolumeSlider.Init("StartScene/Settings/Audio/AmbientVolume", 0f, 1f, GameSettings.Instance.EnvironmentVolume, true);
            SfxVolumeSlider.Init("StartScene/Settings/Audio/EffectsVolume", 0f, 1f, GameSettings.Instance.SfxVolume, true);
            UiVolumeSlider.Init("StartScene/Settings/Audio/UIVolume", 0f, 1f, GameSettings.Instance.UIVolume, true);
            // Navigation is wired once every slider is initialised, and the main slider becomes
            // the first selected control.
            SetupNavigation();
            FirstSelected = MainVolumeSlider.gameObject;
        }

        protected override void SetupNavigation()
        {
            // Each call links a slider to the one before it (third argument) and the one after it
            // (fifth argument). The chain runs main, music, ambient, effects, UI, with nothing
            // beyond either end.
            SetNavigation(MainVolumeSlider.gameObject, null, null, null, MusicVolumeSlider.gameObject);

            SetNavigation(MusicVolumeSlider.gameObject, null, MainVolumeSlider.gameObject, null, AmbientVolumeSlider.gameObject);

            SetNavigation(AmbientVolumeSlider.gameObject, null, MusicVolumeSlider.gameObject, null, SfxVolumeSlider.gameObject);

            SetNavigation(SfxVolumeSlider.gameObject, null, AmbientVolumeSlider.gameObject, null, UiVolumeSlider.gameObject);

            SetNavigation(UiVolumeSlider.gameObject, null, SfxVolumeSlider.gameObject, null, null);
        }

        public override void Init(World world)
        {
        }

        public override void UpdateUi(World world)
        {
            MainVolumeSlider.UpdateUi();
            MusicVolumeSlider.UpdateUi();
            AmbientVolumeSlider.UpdateUi();
            SfxVolumeSlider.UpdateUi();
            UiVolumeSlider.UpdateUi();
            // Applying from UpdateUi makes each slider movement audible at once.
            ApplySettings();
        }

        public override void ApplySettings()
        {
            GameSettings.Instance.MasterVolume = MainVolumeSlider.GetValue();
            GameSettings.Instance.MusicVolume = MusicVolumeSlider.GetValue();
            GameSettings.Instance.EnvironmentVolume = AmbientVolumeSlider.GetValue();
            GameSettings.Instance.SfxVolume = SfxVolumeSlider.GetValue();
            GameSettings.Instance.UIVolume = UiVolumeSlider.GetValue();
            // All five fields are assigned before ApplySoundSettings runs, so it sees the complete
            // new set.
            GameSettings.Instance.ApplySoundSettings();
        }

        public override void RevertSettings()
        {
            MainVolumeSlider.SetValue(MainVolumeSlider.GetOldValue());
            MusicVolumeSlider.SetValue(MusicVolumeSlider.GetOldValue());
            AmbientVolumeSlider.SetValue(AmbientVolumeSlider.GetOldValue());
            SfxVolumeSlider.SetValue(SfxVolumeSlider.GetOldValue());
            UiVolumeSlider.SetValue(UiVolumeSlider.GetOldValue());
            // Re-applying after the restore makes the audible volume match the old values at once.
            // The flags are cleared last so the restore itself does not count as a change.
            ApplySettings();
            ResetWasChanged();
        }

        public override void ResetToDefaultSettings()
        {
            DefaultSettings def = GameSettings.Instance.Default;

            MainVolumeSlider.SetValue(def.MasterVolume);
            MusicVolumeSlider.SetValue(def.MusicVolume);
            AmbientVolumeSlider.SetValue(def.EnvironmentVolume);
            SfxVolumeSlider.SetValue(def.SfxVolume);
            UiVolumeSlider.SetValue(def.UIVolume);
            // Only the slider values change here; they reach GameSettings the next time UpdateUi
            // calls ApplySettings.
            ResetWasChanged();
        }

        public override bool WasChanged()
        {
            return MainVolumeSlider.WasChanged() || 
                MusicVolumeSlider.WasChanged() || 
                AmbientVolumeSlider.WasChanged() || 
                SfxVolumeSlider.WasChanged() || 
                UiVolumeSlider.WasChanged();
        }

        public override void ResetWasChanged()
        {
            MainVolumeSlider.ResetChanged();
            MusicVolumeSlider.ResetChanged();
            AmbientVolumeSlider.ResetChanged();
            SfxVolumeSlider.ResetChanged();
            UiVolumeSlider.ResetChanged();
        }
    }
}
