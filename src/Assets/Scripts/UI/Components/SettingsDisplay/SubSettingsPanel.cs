/*
 * Base for settings sub-panels: each subclass supplies setup, apply, revert, reset-to-default and
 * change tracking, and showing a panel first calls the parameterless Init so its controls are
 * rebuilt from current settings.
 */
using TMPro;
using UnityEngine;

namespace Assets.Scripts.UI.Components.SettingsDisplay
{
    public abstract class SubSettingsPanel : PanelBase
    {
        public ESettingsCategory SettingsCategory;

        public abstract void Init();

        public abstract void ApplySettings();

        public abstract void RevertSettings();

        public abstract void ResetToDefaultSettings();

        public abstract bool WasChanged();

        public abstract void ResetWasChanged();

        public override void Init(World world)
        {
        }

        public override void Show(bool show)
        {
            if(show) Init();
            base.Show(show);
        }
    }
}
