/*
 * Shows one control-settings row, the localized action name plus its primary and secondary
 * bindings, and handles the player's edits to it. Right-clicking a slot clears it. Pressing a slot
 * opens the parent's BindingPrompt for that slot. Each edit marks the parent as changed. Init must
 * be called first, because UpdateUI does nothing while KeyBind is null.
 */
using Assets.Scripts.UI.Components.SettingsDisplay;
using I2.Loc;
using TMPro;
using UnityEngine;

public class BindingsContainer : MonoBehaviour
{
    public ExposedButton OverrideButtonPrimary, OverrideButtonSecondary;
    public TextMeshProUGUI PrimaryBinding, SecondaryBinding, Action;
    internal Keybind KeyBind;
    private ControlSettingsPanel _parent;

    public void Init(Keybind keyBind, ControlSettingsPanel parent)
    {
        Action.SetLocalizedString(LocalizationManager.GetTermTranslation(keyBind.TranslationKey));
        KeyBind = keyBind;
        _parent = parent;
    }

    public void RevertBinding()
    {
        KeyBind.RevertBinding();
    }

    public void ResetBinding(bool primary)
    {
        // An empty key string is what clears a slot.
        KeyBind.ApplyBinding("", primary);
    }

    public void SetBinding(bool primary, string key)
    {
        KeyBind.ApplyBinding(key, primary);
    }

    public void UpdateUI()
    {
        if (KeyBind == null)
        {
            return;
        }

        // The right-click trigger is read once, so both slot checks in this call use the same
        // value.
        var rightClick = Game.Settings.GameActionSettings.RightClickAction.action.triggered;

        if (OverrideButtonPrimary.IsHover() & rightClick)
        {
            ResetBinding(true);
            PrimaryBinding.text = "";
            _parent.SetWasChanged(true);
        }

        if (OverrideButtonSecondary.IsHover() & rightClick)
        {
            ResetBinding(false);
            SecondaryBinding.text = "";
            _parent.SetWasChanged(true);
        }

        if (OverrideButtonPrimary.Pressed())
        {
            _parent.BindingPrompt.ShowAndSet(true, true, this);
        }

        if (OverrideButtonSecondary.Pressed())
        {
            _parent.BindingPrompt.ShowAndSet(true, false, this);
        }

        // The display names are re-read from the keybind on every update, so the text set just
        // above only lasts until this point.
        PrimaryBinding.SetLocalizedString(KeyBind.PrimaryDisplayName);
        SecondaryBinding.SetLocalizedString(KeyBind.SecondaryDisplayName);
    }
}
