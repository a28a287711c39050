/*
 * Base class for popup windows that share two static registries: every initialized popup and every
 * popup's toggle key. PopUpWindowOption flags passed to InitPopUp decide whether a popup may open
 * beside others and whether it closes them, and what it does to interaction mode, input maps, keys
 * and pause when it opens or closes. Opening and closing fade a CanvasGroup in a coroutine, and a
 * popup that is fading out already reports as not shown. After any close, a shared 0.2 s cooldown
 * blocks further closes and still counts as a popup being open. InitPopUp must run before Init for
 * the popup's key to be registered.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Assets.Scripts.Gameplay.Plants;

public abstract class PopUpComponent : CloseableUIComponent
{
    private static readonly List<PopUpComponent> PopUps = new List<PopUpComponent>();
    private static readonly List<InputActionReference> InputActions = new List<InputActionReference>();

    public float FadeInTime = .15f;
    public float FadeOutTime = .3f;

    /// <summary>
    /// Cooldown in unscaled seconds after any popup closes; during it CanClose refuses, and
    /// AnyPopUpOpen and AnyOtherPopUpOpen report true.
    /// </summary>
    private static readonly float _timeToCloseNext = .2f;

    /// <summary>
    /// Set only when a popup paused the game itself, so closing unpauses only a pause that a popup
    /// caused; it is static and shared by all popups.
    /// </summary>
    private static bool _unPauseOnClose;
    private static float _lastTimePopUpClosed;

    protected PopUpWindowOption Options;
    protected List<CloseableUIComponent> Children;

    private InputActionReference _action;

    public VerticalNavigator Navigator;
    protected CanvasGroup _canvasGroup;
    /// <summary>
    /// _blending is true while a fade coroutine runs; _blendIn tells whether that fade is a
    /// fade-in.
    /// </summary>
    private bool _blending;
    private bool _blendIn;


    public void InitPopUp(InputActionReference action, PopUpWindowOption options)
    {
        Options = options;
        _action = action;
    }

    public override bool IsShown()
    {
        // A popup fading out counts as closed; one fading in counts as shown.
        return base.IsShown() && ((_blending && _blendIn) || !_blending);
    }

    public override void Init(World world)
    {
        // Does nothing when world is null. The CanvasGroup may sit on this object or on a child;
        // without one, the popup opens and closes with no fade.
        if (world != null)
        {
            var canvasGroup = gameObject.GetComponent<CanvasGroup>();
            if (canvasGroup == null)
            {
                canvasGroup = gameObject.GetComponentInChildren<CanvasGroup>();
            }
            if (canvasGroup != null)
            {
                _canvasGroup = canvasGroup;
            }

            // Guards against duplicate entries when Init runs again on the same popup.
            if (!PopUps.Contains(this))
            {
                PopUps.Add(this);
            }

            if (_action != null && !InputActions.Contains(_action))
            {
                InputActions.Add(_action);
            }

            if (Navigator != null)
            {
                Navigator.Init();
            }
        }
    }

    public override void UpdateUi(World world)
    {
        if (UISystem.GetCurrentInputDeviceType() == InputDeviceType.Gamepad && Navigator != null)
        {
            Navigator.UpdateUI();
        }

        // Right-click closes the popup when closing is allowed.
        if (UISystem.RightClickTriggered() && CanClose())
        {
            Show(world, false);
        }
    }

    public bool CanClose()
    {
        // Example: a popup closed at 10.0 s; at 10.15 s the test 10.2 < 10.15 is false, so nothing
        // can close until after 10.2 s. A shown stackable popup, or a shown child of a Parent
        // popup, also blocks closing.
        return _lastTimePopUpClosed + _timeToCloseNext < Time.unscaledTime &&
               !AnyStackableOpen() &&
               (!Options.HasFlag(PopUpWindowOption.Parent) || !AnyChildOpen());
    }

    public bool CanShow()
    {
        // Stackable popups may always open. Others may open when no other popup is shown;
        // otherwise only with AutoCloseOther and no Unclosable popup open. With neither
        // AutoCloseOther nor AllClosed set, canShow stays false.
        var canShow = Options.HasFlag(PopUpWindowOption.Stackable);
        if (!canShow)
        {
            var otherPops = GetOtherOpePopUps();
            if (otherPops != null && otherPops.Count() > 0)
            {
                if (Options.HasFlag(PopUpWindowOption.AutoCloseOther))
                {
                    canShow = !otherPops.Any(p => p.Options.HasFlag(PopUpWindowOption.Unclosable));
                }
                else if (Options.HasFlag(PopUpWindowOption.AllClosed))
                {
                    canShow = false;
                }
            }
            else
            {
                canShow = true;
            }
        }

        return canShow;
    }

    protected IEnumerator BlendInOrOut(bool show)
    {
        _blending = true;
        _blendIn = show;

        // Progress advances by 1/FadeInTime or 1/FadeOutTime per unscaled second, so the default
        // fade-out of 0.3 takes about 0.3 s; Lerp clamps progress above 1 to the target, which
        // ends the loop.
        var startAlpha = show ? 0 : 1;
        var targetAlpha = show ? 1 : 0;
        _canvasGroup.alpha = startAlpha;
        var alphaProgress = 0f;
        while (show ? _canvasGroup.alpha < targetAlpha :
            _canvasGroup.alpha > targetAlpha && gameObject != null)
        {
            _canvasGroup.alpha = Mathf.Lerp(startAlpha, targetAlpha, alphaProgress);
            alphaProgress += Time.unscaledDeltaTime * (1f / (show ? FadeInTime : FadeOutTime));
            yield return true;
        }
        _blending = false;
        // Deactivated only at the end of a fade-out, so a closing popup stays visible while it
        // fades.
        gameObject.SetActive(show);
    }

    public override void Show(World world, bool show)
    {
        // Opening checks CanShow and, with AutoCloseOther, stops if any other popup refuses to
        // close, all before touching interaction mode, input maps, keys or pause.
        if (show)
        {
            if (!CanShow())
            {
                return;
            }
            else if (Options.HasFlag(PopUpWindowOption.AutoCloseOther) &&
                !TryCloseOtherPopUps(world))
            {
                return;
            }

            if (!Options.HasFlag(PopUpWindowOption.KeepInteractionMode))
            {
                world.StateManager.ChangeInteractionMode(world, InteractionMode.Standard);
            }

            if (Options.HasFlag(PopUpWindowOption.Unclosable))
            {
                UISystem.EnableMouseInteraction(world, true);
            }

            UISystem.SetMenuInputActionMaps();

            if (!Options.HasFlag(PopUpWindowOption.LockAllKeys))
            {
                EnablePopUpKeys();
            }

            if (Options.HasFlag(PopUpWindowOption.AutoPause) && !world.Time.IsPaused)
            {
                // Pauses only if the game is not already paused, and records this in the shared
                // flag.
                _unPauseOnClose = true;
                TimeSystem.Pause(world, true, false);
            }

            base.Show(world, show);

            // Starts a fade-in unless one is already running; a running fade-out is stopped first.
            if (_canvasGroup != null && gameObject.activeSelf
                && (!_blending || (_blending && !_blendIn)))
            {
                if (_blending)
                {
                    StopAllCoroutines();
                }
                StartCoroutine(BlendInOrOut(true));
            }
        }
        else
        {
            if (!CanClose())
            {
                return;
            }

            // Input maps and pause are restored only when no other popup is open, the cooldown
            // included; otherwise a LockAllKeys popup enables the popup keys, which it left
            // untouched when opening.
            if (!AnyOtherPopUpOpen())
            {
                UISystem.SetSpecificGeneralInputActionMap(world.CameraMovement.CameraMode);

                if (Options.HasFlag(PopUpWindowOption.AutoPause) && _unPauseOnClose)
                {
                    TimeSystem.Pause(world, false, false);
                    _unPauseOnClose = false;
                }
            }
            else if (Options.HasFlag(PopUpWindowOption.LockAllKeys))
            {
                EnablePopUpKeys();
            }

            if (_canvasGroup != null && gameObject.activeSelf)
            {
                // A running fade-in is stopped and replaced by a fade-out; if a fade-out is
                // already running, base.Show is called directly.
                if (!_blending || (_blending && _blendIn))
                {
                    if (_blending)
                    {
                        StopAllCoroutines();
                    }
                    StartCoroutine(BlendInOrOut(false));
                }
                else
                {
                    base.Show(world, show);
                }
            }
            else
            {
                base.Show(world, show);
            }

            // Starts the shared cooldown. Because of it, when TryCloseOtherPopUps closes several
            // popups in one pass, each one after the first fails CanClose and counts as a failure
            // unless it is already fading out.
            _lastTimePopUpClosed = Time.unscaledTime;
        }
    }

    protected bool AnyChildOpen()
    {
        if (Children != null && Children.Count > 0)
        {
            return Children.Any(c => c.IsShown());
        }
        return false;
    }

    protected bool AnyOtherPopUpOpen()
    {
        return PopUps.Any(p => p != this && p.IsShown())
            || _lastTimePopUpClosed + _timeToCloseNext > Time.unscaledTime;
    }

    protected bool AnyStackableOpen()
    {
        return PopUps.Any(p => p != this && p.IsShown() && p.Options.HasFlag(PopUpWindowOption.Stackable));
    }

    protected IEnumerable<PopUpComponent> GetOtherOpePopUps()
    {
        return PopUps.Where(p => p != this && p.IsShown());
    }

    public bool TryCloseOtherPopUps(World world)
    {
        var success = true;
        foreach (var popUp in PopUps)
        {
            // Compares game objects, so any popup component on this popup's own object is skipped
            // as well.
            if (popUp.gameObject != gameObject && popUp.IsShown())
            {
                // A popup that cannot close makes the attempt fail unless it is already fading
                // out.
                if (!popUp.Options.HasFlag(PopUpWindowOption.Unclosable) && popUp.CanClose())
                {
                    popUp.Show(world, false);
                }
                else if (!popUp._blending ||
                                (popUp._blending && popUp._blendIn))
                {
                    success = false;
                }
            }
        }
        return success;
    }

    protected void EnablePopUpKeys()
    {
        // Enables every registered popup key, not only this popup's own.
        InputActions.ForEach(ia => ia.action.Enable());
    }

    // A popup's own key (InitPopUp's action) shows it, or closes it when it is shown.
    public static void UpdatePopUpKeys(World world)
    {
        foreach (var popUp in PopUps)
        {
            if (popUp._action != null && popUp._action.action.triggered)
            {
                popUp.Show(world, !popUp.IsShown());
            }
        }
    }

    public void OnDestroy()
    {
        // Removes the destroyed popup and its key from the shared registries.
        PopUps.Remove(this);
        if (_action != null)
        {
            InputActions.Remove(_action);
        }
    }

    public static bool TryCloseAllPopUps(World world)
    {
        var success = true;
        foreach (var popUp in PopUps)
        {
            // A popup counts as closed once its fade-out has started, since IsShown is then false;
            // an Unclosable popup, or one that Show(false) left shown, makes the result false.
            if (popUp.IsShown())
            {
                if (!popUp.Options.HasFlag(PopUpWindowOption.Unclosable))
                {
                    popUp.Show(world, false);
                    if (popUp.IsShown())
                    {
                        success = false;
                    }
                }
                else
                {
                    success = false;
                }
            }
        }
        return success;
    }

    public static bool AnyPopUpOpen()
    {
        // Destroyed entries compare equal to null under Unity's equality and are skipped; the
        // cooldown also counts as a popup being open.
        return PopUps.Any(p => p != null && p.IsShown())
            || _lastTimePopUpClosed + _timeToCloseNext > Time.unscaledTime;
    }

    public static void ClearPopUpsAndActions()
    {
        // UIRoot.Init calls this before the panels register again.
        PopUps.Clear();
        InputActions.Clear();
    }
}
