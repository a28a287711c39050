/*
 * Runs the "press a key" prompt that rebinds one control slot of a settings row. ShowAndSet
 * remembers the row and the primary/secondary slot and disables that row's action while the prompt
 * is open. UpdateUI is then polled while the panel is active: it reads freshly pressed keyboard
 * keys and mouse buttons and asks the owning ControlSettingsPanel whether the key collides with
 * another binding. It either applies the key at once or shows Cancel/Overwrite buttons. Every exit
 * goes through Close, which re-enables the action before clearing the stored state.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.UI.Components.SettingsDisplay;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

public class BindingPromptPanel : MonoBehaviour
{
    public Transform Buttons;
    public TextMeshProUGUI Title;
    public ExposedButton CancelButton, OverwriteButton;
    
    /// <summary>
    /// _toOverwrite is the row that already uses the captured key; it is filled by HasCollision and
    /// consumed when Overwrite is pressed.
    /// </summary>
    private BindingsContainer _currentBinding, _toOverwrite;
    private string _key;
    private ControlSettingsPanel _parent;
    private bool _primary;

    public void Start()
    {
        Buttons.gameObject.SetActive(false);
    }

    public void Init(ControlSettingsPanel parent)
    {
        _parent = parent;
    }

    /// <summary>
    /// Hides the Cancel/Overwrite buttons first, so each new prompt starts in the capture state.
    /// The caller must have called Init, because _parent is used here.
    /// </summary>
    public void ShowAndSet(bool show, bool primary, BindingsContainer binding)
    {
        Buttons.gameObject.SetActive(false);
        gameObject.SetActive(show);
        _parent.PromptDelay = 50;
        _primary = primary;
        _currentBinding = binding;
        // Disabling the action keeps the key the player presses now from also firing that action.
        // Close turns it back on.
        _currentBinding.KeyBind.DisableAction();
    }

    public void Show(bool show)
    {
        gameObject.SetActive(show);
    }

    public void UpdateUI()
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        // Until a key has been captured, the title is set back to the "press any key" text on
        // every poll.
        if (string.IsNullOrEmpty(_key))
        {
            Title.text = LocalizationManager.GetTermTranslation("StartScene/Settings/Controls/PressAnyKey");
        }

        // Cancel and Overwrite only count while the button group is visible, which only happens
        // after a collision or an unbindable key.
        if (CancelButton.Pressed() && Buttons.gameObject.activeInHierarchy)
        {
            Close();
        }

        if (OverwriteButton.Pressed() && Buttons.gameObject.activeInHierarchy)
        {
            // Clears the key from the colliding row before assigning it here, so the key ends up
            // bound in only one place.
            _parent.ClearCollisionBinding(_toOverwrite, _key);
            _parent.SetNewBinding(_currentBinding, _primary, _key);
            _parent.SetWasChanged(true);
            Close();
        }

        // Escape always cancels, even in the middle of a collision choice, and it is never
        // captured as a binding.
        if (Keyboard.current != null && Keyboard.current.escapeKey.isPressed)
        {
            Close();
            return;
        }

        if (Keyboard.current != null && Mouse.current != null && (Keyboard.current.anyKey.isPressed || Mouse.current.wasUpdatedThisFrame))
        {
            if (!Buttons.gameObject.activeInHierarchy)
            {
                // The mouse list leaves out left, right and the generic press control, so clicks
                // used to work the UI (including the Cancel/Overwrite buttons) are never taken as
                // the new binding.
                var keyboardButtons = Keyboard.current.allKeys.Where(k => k.wasPressedThisFrame);
                var mouseButtons = Mouse.current.allControls.OfType<ButtonControl>().Where(k => k.wasPressedThisFrame)
                    .ToList();
                mouseButtons.Remove(Mouse.current.leftButton);
                mouseButtons.Remove(Mouse.current.rightButton);
                mouseButtons.Remove(Mouse.current.press);

                List<ButtonControl> controls = new List<ButtonControl>();
                controls.AddRange(keyboardButtons);
                controls.AddRange(mouseButtons);

                foreach (ButtonControl button in controls)
                {
                    // The control's path is the string stored as the binding. A control with no
                    // path can't be bound, so the error title and buttons are shown and the scan
                    // stops.
                    if (!string.IsNullOrEmpty(button.path))
                    {
                        _key = button.path;
                    }
                    else
                    {
                        Title.SetLocalizedString(LocalizationManager.GetTermTranslation("StartScene/Settings/Controls/CannotBindKey"));
                        Buttons.gameObject.SetActive(true);
                        return;
                    }

                    // On a collision the title names the conflicting action and the loop goes on
                    // to the next pressed control. With no collision the key is applied and the
                    // loop ends.
                    if (_parent.HasCollision(button, _currentBinding, _primary, out _toOverwrite))
                    {
                        string text = LocalizationManager.GetTermTranslation("StartScene/Settings/Controls/Overwrite", false);
                        LocalizationManager.ApplyLocalizationParams(ref text, "Action", _toOverwrite.Action.text);
                        text = LocalizationManager.FixRTL_IfNeeded(text);
                        Title.SetLocalizedString(text);
                        Buttons.gameObject.SetActive(true);
                    }
                    else
                    {
                        _parent.SetNewBinding(_currentBinding, _primary, _key);
                        _parent.SetWasChanged(true);
                        Close();
                        break;
                    }
                }
            }
            else
            {
                return;
            }
        }
    }

    private void CleanUp()
    {
        _key = "";
        _toOverwrite = null;
        _currentBinding = null;
    }

    /// <summary>
    /// EnableAction has to run before CleanUp, because CleanUp nulls _currentBinding.
    /// </summary>
    private void Close()
    {
        _currentBinding.KeyBind.EnableAction();
        CleanUp();
        Show(false);
    }
}
