/*
 * Extends the UI button with hover, pressed and toggled overlay images, a hover scale tween, and
 * an input-action shortcut whose device-specific glyph is shown and tinted along with the button.
 * Clicks, submits and shortcut triggers are latched into flags, and callers poll them through
 * Pressed, which returns true once and then resets them. Every frame, Update rechecks the
 * shortcut: it resolves the action lazily once settings and player input exist, and it refreshes
 * the glyph when the input device type changes. Navigators can force hover and pressed visuals
 * through ForceHover and ForcePressed, which remember the previous selection state so it can be
 * restored.
 */
using Assets.Scripts.HelperStructs;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class ExposedButton : Button
{
    /// <summary>
    /// Set by a submit or a left click, and cleared only by Pressed or OnEnable.
    /// </summary>
    private bool _pressed;
    private bool _toggled;
    private bool _hover;
    public GameObject HoverImage;
    public GameObject PressedImage;
    public GameObject ToggledImage;
    public Image InputImage;
    public Image ModifierImage;
    public Image CombinationImage;
    public bool UseSpecificNavigation;
    public bool Mute;
    public Graphic[] AdditionalTargetGraphics;
    public GameObject ScaleGameObject;
    public float ScaleOnHover = 1.1f;
    public InputActionReference InputAction;
    private InputAction _inputAction;
    private float _scaleOnStart = 1;
    /// <summary>
    /// Cleared at the start of each Update, so a shortcut trigger or a TriggerAction call is lost
    /// unless Pressed reads it before this button's next Update.
    /// </summary>
    private bool _actionTriggered;
    /// <summary>
    /// The device type the current glyph was chosen for; when it differs from the current one,
    /// CheckButton refreshes the glyph.
    /// </summary>
    private InputDeviceType _activescheme;
    private Tween _tween;
    /// <summary>
    /// While true, OnPointerExit leaves alone the hover that a navigator forced.
    /// </summary>
    private bool _inForcedHover;
    /// <summary>
    /// These hold the state saved when a forced hover or press begins, and ending the force
    /// restores it; if the force never began, the enum default, Normal, is used.
    /// </summary>
    private SelectionState previousHoverState;
    private SelectionState previousPressedState;

    protected override void Awake()
    {
        // Unless UseSpecificNavigation is set, automatic navigation is switched off, so
        // directional input does not move selection away from this button on its own.
        if (!UseSpecificNavigation)
        {
            // Navigation is a struct, so it is copied, changed and assigned back for the change to
            // take effect.
            Navigation navigation = this.navigation;
            navigation.mode = Navigation.Mode.None;
            this.navigation = navigation;
        }

        if (InputAction != null)
        {
            var tooltip = GetTooltip();
            if (tooltip != null)
            {
                tooltip.SetTooltipShortcut(InputAction);
            }
        }

        if (ScaleGameObject != null)
        {
            // Only the x scale is recorded and then used as a uniform base; for example, a start
            // scale of 0.8 with ScaleOnHover 1.1 tweens to 0.88 on hover.
            _scaleOnStart = ScaleGameObject.transform.localScale.x;
        }
    }

    protected void Update()
    {
        CheckButton();
    }

    private void CheckButton()
    {
        _actionTriggered = false;
        if (_inputAction == null)
        {
            // Resolution waits until play mode, loaded settings and player input are all present;
            // until then this check repeats every frame.
            if (InputAction != null && Application.isPlaying && Game.Settings != null && Game.Settings.PlayerInput != null)
            {
                _inputAction = InputAction.action;
                SetCurrentActionImage();
            }
            else
            {
                _inputAction = null;
            }
        }

        if (_inputAction != null)
        {
            if (UISystem.GetCurrentInputDeviceType() != _activescheme)
            {
                SetCurrentActionImage();
            }

            // A shortcut counts only if the action fired this frame, is enabled, and the button is
            // interactable.
            if (_inputAction.triggered && _inputAction.enabled && IsInteractable())
            {
                _actionTriggered = true;
            }
        }
    }

    public UITooltip GetTooltip()
    {
        return gameObject.GetComponent<UITooltip>();
    }

    /// <summary>
    /// Builds a slash-separated hierarchy path by walking up the parents, for example
    /// Canvas/Menu/OkButton.
    /// </summary>
    private static string GetGameObjectPath(Transform transform)
    {
        string path = transform.name;
        while (transform.parent != null)
        {
            transform = transform.parent;
            path = transform.name + "/" + path;
        }

        return path;
    }

    public UITooltip GetOrAddTooltip()
    {
        return gameObject.GetOrAddComponent<UITooltip>();
    }

    /// <summary>
    /// Picks the first binding in the binding group named after the current device type and shows
    /// its glyph. For a composite, the following binding's sprite goes to InputImage and the
    /// matched part's sprite goes to ModifierImage.
    /// </summary>
    private void SetCurrentActionImage()
    {
        bool shortcutSet = false;
        if (InputImage != null)
        {
            _activescheme = UISystem.GetCurrentInputDeviceType();
            // GetBindingIndex returns -1 when no binding matches the mask, and then the input
            // image is hidden.
            int bindingIndex = _inputAction.GetBindingIndex(InputBinding.MaskByGroup(_activescheme.ToString()));
            if (bindingIndex >= 0)
            {
                InputBinding inputBinding = _inputAction.bindings[bindingIndex];
                // ModifierImage and CombinationImage are used here without checks, so they must be
                // assigned on buttons whose shortcut is a composite; if either glyph is missing,
                // both images are hidden.
                if (inputBinding.isPartOfComposite)
                {
                    // If the matched part is the last binding, no glyph is set and the modifier
                    // and combination images keep their previous visibility.
                    if (_inputAction.bindings.Count > bindingIndex + 1)
                    {
                        InputBinding modifierbinding = _inputAction.bindings[bindingIndex + 1];
                        Sprite modifierSprite = UISystem.GetDeivceInputSprite(modifierbinding.path);
                        Sprite followbackSprite = UISystem.GetDeivceInputSprite(inputBinding.path);
                        if (modifierSprite != null && followbackSprite != null)
                        {
                            shortcutSet = true;
                            InputImage.sprite = modifierSprite;
                            InputImage.SetNativeSize();
                            ModifierImage.sprite = followbackSprite;
                            ModifierImage.SetNativeSize();
                        }

                        ModifierImage.gameObject.SetActive(shortcutSet);
                        CombinationImage.gameObject.SetActive(shortcutSet);
                    }
                }
                else
                {
                    Sprite inputSprite = UISystem.GetDeivceInputSprite(inputBinding.path);
                    if (inputSprite != null)
                    {
                        InputImage.sprite = inputSprite;
                        InputImage.SetNativeSize();
                        shortcutSet = true;
                    }
                }
            }

            InputImage.gameObject.SetActive(shortcutSet);
            if (shortcutSet)
            {
                // Reapplies the tint instantly so that a newly swapped glyph matches the button's
                // current state.
                DoStateTransition(currentSelectionState, true);
            }
        }
    }

    /// <summary>
    /// Shows the pressed visual and latches the trigger for Pressed; the pressed look stays until
    /// ForcePressed(false) or another state transition.
    /// </summary>
    public void TriggerAction()
    {
        if (IsInteractable())
        {
            ForcePressed(true);
            _actionTriggered = true;
        }
    }

    public void PlaySoundEffect()
    {
        if (Mute)
        {
            return;
        }

        AudioSystem.PlaySoundEffect(Game.Settings.AudioSettings.DefaultButtonSound, Vector3.zero);
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // Re-enabling resets the toggle and press flags, and the hover image appears only if this
        // button is already the selected object.
        _toggled = false;
        _pressed = false;
        if (PressedImage != null)
        {
            PressedImage.gameObject.SetActive(false);
        }

        if (HoverImage != null)
        {
            HoverImage.gameObject.SetActive(EventSystem.current != null && (EventSystem.current.currentSelectedGameObject == gameObject));
        }

        if (ToggledImage != null)
        {
            ToggledImage.gameObject.SetActive(false);
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        _hover = false;
        if (ScaleGameObject != null)
        {
            // Stops any running scale tween before snapping the scale to (1,1,1), so a tween that
            // finishes later cannot overwrite the reset.
            _tween?.Kill();
            ScaleGameObject.transform.localScale = Vector3.one;
        }

        if (PressedImage != null)
        {
            PressedImage.gameObject.SetActive(false);
        }

        if (HoverImage != null)
        {
            HoverImage.gameObject.SetActive(false);
        }

        if (ToggledImage != null)
        {
            ToggledImage.gameObject.SetActive(false);
        }
    }

    public override void OnSubmit(BaseEventData eventData)
    {
        // The base call fires onClick before the interactable check, so the sound and the latch
        // apply only to interactable buttons.
        base.OnSubmit(eventData);
        if (!interactable)
        {
            return;
        }
        PlaySoundEffect();
        _pressed = true;
    }

    public override void OnPointerClick(PointerEventData eventData)
    {
        base.OnPointerClick(eventData);
        if (!interactable)
        {
            return;
        }

        // Only a left click plays the sound and latches a press; other mouse buttons still pass
        // through the base handler.
        if (eventData.button != PointerEventData.InputButton.Left)
        {
            return;
        }

        PlaySoundEffect();
        _pressed = true;
    }

    public override void OnPointerDown(PointerEventData eventData)
    {
        base.OnPointerDown(eventData);
        if (!interactable)
        {
            return;
        }

        // The pressed image is visible only while the pointer is held down; OnPointerUp hides it
        // again.
        if (PressedImage != null)
        {
            PressedImage.SetActive(true);
        }
    }

    public override void OnPointerUp(PointerEventData eventData)
    {
        base.OnPointerUp(eventData);
        if (!interactable)
        {
            return;
        }

        if (PressedImage != null)
        {
            PressedImage.SetActive(false);
        }
    }

    public override void OnPointerEnter(PointerEventData eventData)
    {
        base.OnPointerEnter(eventData);
        Hover(true);
    }

    public void ForceHover(bool hover)
    {
        if (!interactable)
        {
            return;
        }

        // A forced hover saves the current selection state and shows Highlighted; ending it
        // restores the saved state and clears the hover visuals.
        _inForcedHover = hover;
        if (hover)
        {
            previousHoverState = this.currentSelectionState;
        }
        DoStateTransition(hover ? SelectionState.Highlighted : previousHoverState, false);
        Hover(hover);
    }

    public void ForcePressed(bool pressed)
    {
        if (!interactable)
        {
            return;
        }

        if (pressed)
        {
            previousPressedState = this.currentSelectionState;
        }

        DoStateTransition(pressed ? SelectionState.Pressed : previousPressedState, false);
    }

    public bool IsHover()
    {
        return _hover;
    }

    /// <summary>
    /// When the button is not interactable, any call clears the hover and tweens back to the base
    /// scale, whatever value is passed in.
    /// </summary>
    private void Hover(bool hover)
    {
        if (!interactable)
        {
            if (HoverImage != null)
            {
                HoverImage.SetActive(false);
            }

            if (ScaleGameObject != null)
            {
                _tween = ScaleGameObject.transform.DOScale(_scaleOnStart, 0.1f);
            }

            _hover = false;
            return;
        }

        _hover = hover;

        if (HoverImage != null)
        {
            HoverImage.SetActive(hover);
        }

        if (ScaleGameObject != null)
        {
            // The scale tweens over 0.1 seconds to ScaleOnHover times the start scale, or back to
            // the start scale.
            _tween = ScaleGameObject.transform.DOScale(hover ? ScaleOnHover * _scaleOnStart : _scaleOnStart, 0.1f);
        }
    }

    public override void OnPointerExit(PointerEventData eventData)
    {
        base.OnPointerExit(eventData);
        // A pointer leaving the button does not undo a hover that a navigator forced.
        if (!_inForcedHover)
        {
            Hover(false);
        }
    }

    public override void OnSelect(BaseEventData eventData)
    {
        base.OnSelect(eventData);
        Hover(true);
    }

    public override void OnDeselect(BaseEventData eventData)
    {
        base.OnDeselect(eventData);
        Hover(false);
    }

    public void Toggle(bool toggle)
    {
        if (!interactable)
        {
            return;
        }

        _toggled = toggle;
        if (ToggledImage != null)
        {
            ToggledImage.SetActive(toggle);
        }
    }

    public void Toggle()
    {
        if (!interactable)
        {
            return;
        }

        _toggled = !_toggled;
        if (ToggledImage != null)
        {
            ToggledImage.SetActive(_toggled);
        }
    }

    public bool IsToggled()
    {
        return _toggled;
    }

    /// <summary>
    /// Consumes the latched press: it returns true once for a click, a submit or a shortcut
    /// trigger, then reads false until the next one.
    /// </summary>
    public bool Pressed()
    {
        bool pressed = _pressed || _actionTriggered;
        _pressed = false;
        _actionTriggered = false;
        return pressed;
    }

    /// <summary>
    /// Acts only when the active state actually changes, and clears the hover flag so a reactivated
    /// button does not report a stale hover.
    /// </summary>
    public void SetActive(bool value)
    {
        if (gameObject.activeSelf != value)
        {
            _hover = false;
            gameObject.SetActive(value);
        }
    }

    protected override void DoStateTransition(SelectionState state, bool instant)
    {
        base.DoStateTransition(state, instant);

        // As state property is not accessible we have to override everything here and use the parameter instead.
        if (transition == Transition.ColorTint)
        {
            if (AdditionalTargetGraphics != null || InputAction != null)
            {
                // Any state not listed below keeps the white tint.
                Color targetColor = Color.white;
                switch (state)
                {
                    case SelectionState.Disabled:
                        targetColor = colors.disabledColor;
                        break;
                    case SelectionState.Highlighted:
                        targetColor = colors.highlightedColor;
                        break;
                    case SelectionState.Normal:
                        targetColor = colors.normalColor;
                        break;
                    case SelectionState.Pressed:
                        targetColor = colors.pressedColor;
                        break;
                    case SelectionState.Selected:
                        targetColor = colors.selectedColor;
                        break;
                }

                if (InputImage != null)
                {
                    // An instant transition uses zero fade time; otherwise the fade follows the
                    // button's ColorBlock fade duration and ignores the time scale.
                    InputImage.CrossFadeColor(targetColor, instant ? 0f : colors.fadeDuration, ignoreTimeScale: true, useAlpha: true);
                }

                if (CombinationImage != null)
                {
                    CombinationImage.CrossFadeColor(targetColor, instant ? 0f : colors.fadeDuration, ignoreTimeScale: true, useAlpha: true);
                }

                if (ModifierImage != null)
                {
                    ModifierImage.CrossFadeColor(targetColor, instant ? 0f : colors.fadeDuration, ignoreTimeScale: true, useAlpha: true);
                }

                for (int i = 0; i < AdditionalTargetGraphics.Length; i++)
                {
                    if (AdditionalTargetGraphics[i] != null)
                    {
                        AdditionalTargetGraphics[i].CrossFadeColor(targetColor, instant ? 0f : colors.fadeDuration, ignoreTimeScale: true, useAlpha: true);
                    }
                    else
                    {
                        // A null entry is skipped and logs a warning on every transition.
                        Debug.LogWarning(this + " Target Graphic not correctly set");
                    }
                }
            }
        }
    }
}
