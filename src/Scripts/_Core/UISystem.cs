/*
 * Static bridge between game logic and the UI root held in scene references: it caches the input
 * action maps, builds the rich-text link tags that text panels parse, sends notifications to both
 * the world's list and the log panel, opens and closes panels, and drives the loading-screen fade.
 * Action maps are loaded by making each map name current on the player input in turn and reading
 * the current map back, so LoadInputActionMaps must run before any method that enables or disables
 * maps. The current control scheme string decides the input device type. A change of type moves
 * the cursor and selection between mouse and gamepad modes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using I2.Loc;
using MSLib.Extensions;
using MSLib.Linq;
using Poem;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Utilities;

public static class UISystem
{
    /// <summary>
    /// Cached maps filled by LoadInputActionMaps; they stay null until it runs, and every
    /// Enable/Disable call below dereferences them.
    /// </summary>
    private static InputActionMap Strategy;
    private static InputActionMap Animal;
    private static InputActionMap WorldOverview;
    private static InputActionMap Settings;
    private static InputActionMap General;
    private static InputActionMap UI;
    /// <summary>
    /// Not assigned in the shown code, so EnableFocus looks the FocusDetails action up by name on
    /// each call while these are null.
    /// </summary>
    private static InputAction StrategyFocusDetails;
    private static InputAction WorldFocusDetails;
    /// <summary>
    /// Last device type seen by GetCurrentInputDeviceType, starting at the enum default; each new
    /// reading is compared against it so cursor adaptation runs only when the type changes.
    /// </summary>
    private static InputDeviceType _currentDeviceType;

    /// <summary>
    /// Making six maps current in turn leaves "UI" as the player input's current map, so callers
    /// that need a particular set of active maps must enable them afterwards, as Init does.
    /// </summary>
    public static void LoadInputActionMaps()
    {
        Strategy = SetInputActionAfterName("StrategyView");
        Animal = SetInputActionAfterName("AnimalView");
        WorldOverview = SetInputActionAfterName("WorldView");
        General = SetInputActionAfterName("General");
        Settings = SetInputActionAfterName("SettingsView");
        UI = SetInputActionAfterName("UI");
    }

    /// <summary>
    /// Order matters: the maps must be cached before the UI root initialises and before the
    /// camera-mode map set is applied, since that step enables and disables the cached maps.
    /// </summary>
    public static void Init(World world)
    {
        LoadInputActionMaps();

        Game.SceneReferences.UIRoot.Init(world);

        SetSpecificGeneralInputActionMap(world.CameraMovement.CameraMode);
    }

    /// <summary>
    /// Gets the map by making it current, so the name must match a map in the player input's action
    /// asset.
    /// </summary>
    private static InputActionMap SetInputActionAfterName(string mapName)
    {
        Game.Settings.PlayerInput.SwitchCurrentActionMap(mapName);

        return Game.Settings.PlayerInput.currentActionMap;
    }

    public static void Update(World world)
    {
        Game.SceneReferences.UIRoot.UpdateUi(world);
    }

    /// <summary>
    /// Builds a rich-text link tag with the "oc:" prefix and the occupant's numeric ID, so a click
    /// handler can recover the occupant. For right-to-left languages the name is passed through
    /// ToStringNoRTL and a trailing space is added after the tag.
    /// </summary>
    public static string GetOccupantLink(FieldOccupant occupant)
    {
        if (LocalizationManager.IsRight2Left)
        {
            return $"<link=oc:{occupant.ID.ID}>{occupant.Settings.Name.ToStringNoRTL()}</link> ";
        }

        return $"<link=oc:{occupant.ID.ID}>{occupant.Settings.Name}</link>";
    }

    /// <summary>
    /// Uses the same scheme with the "wk:" prefix. In right-to-left mode the name is not converted;
    /// instead a space is added inside the tag before it and another after the tag.
    /// </summary>
    public static string GetWorkerLink(Worker worker)
    {
        if (LocalizationManager.IsRight2Left)
        {
            return $"<link=wk:{worker.ID.ID}> {worker.Name}</link> ";
        }

        return $"<link=wk:{worker.ID.ID}>{worker.Name}</link>";
    }

    /// <summary>
    /// The "glr:" prefix carries the resource setting ID, e.g. ID 7 gives
    /// &lt;link=glr:7&gt;Name&lt;/link&gt; in left-to-right mode.
    /// </summary>
    public static string CreateGlossaryResourceLink(ResourceSetting resource)
    {
        if (LocalizationManager.IsRight2Left)
        {
            return $"<link=glr:{resource.ID}>{resource.Name.ToStringNoRTL()}</link> ";
        }

        return $"<link=glr:{resource.ID}>{resource.Name}</link>";
    }

    /// <summary>
    /// The "glo:" prefix points at an occupant-settings glossary page; right-to-left handling
    /// matches the other typed links.
    /// </summary>
    public static string CreateGlossaryOccupantLink(OccupantSettings occupant)
    {
        if (LocalizationManager.IsRight2Left)
        {
            return $"<link=glo:{occupant.ID}>{occupant.Name.ToStringNoRTL()}</link> ";
        }

        return $"<link=glo:{occupant.ID}>{occupant.Name}</link>";
    }

    /// <summary>
    /// Builders that take plain strings have no right-to-left branch; the caller supplies the
    /// finished link text.
    /// </summary>
    public static string CreateGlossaryLink(string pageName, string linkText)
    {
        return "<link=gl:" + pageName + ">" + linkText + "</link>";
    }

    public static string CreateWebsiteLink(string website, string linkText)
    {
        return "<link=url:" + website + ">" + linkText + "</link>";
    }

    public static string CreateWishlistLink(int appId, string linkText)
    {
        return "<link=wishlist>" + linkText + "</link>";
    }

    /// <summary>
    /// Convenience overload that wraps a single placeholder/text pair in a one-entry dictionary.
    /// </summary>
    public static NotificationData ShowNotification(World world, NotificationSetting setting, string paramPlaceholder, string paramText)
    {
        return ShowNotification(world, setting, new Dictionary<string, string>
        {
            { paramPlaceholder, paramText }
        });
    }

    /// <summary>
    /// Stamps the notification with the current world time, stores it in the world's notification
    /// list and then pushes it to the log panel. It returns the same instance so callers can later
    /// pass it to RemoveNotification. locaParams defaults to null.
    /// </summary>
    public static NotificationData ShowNotification(World world, NotificationSetting setting, Dictionary<string, string> locaParams = null)
    {
        var data = new NotificationData
        {
            Time = world.Time.Time,
            Setting = setting,
            LocaParams = locaParams
        };
        world.Notifications.AddNotification(data, false);

        Game.SceneReferences.UIRoot.LogPanel.AddNotification(world, data);

        return data;
    }

    /// <summary>
    /// Only removes the notification from the world's list, forwarding resetUi unchanged; the log
    /// panel is not called here.
    /// </summary>
    public static void RemoveNotification(World world, NotificationData data, bool resetUi = false)
    {
        world.Notifications.RemoveNotification(data, resetUi);
    }

    /// <summary>
    /// Linear search by asset name. When no icon matches it logs a warning and returns null, so
    /// callers get a null sprite.
    /// </summary>
    public static Sprite GetNotificationSprite(string spriteName)
    {
        var sprite = Game.Settings.NotificationIcons.FirstOrDefault(s => s.name == spriteName);

        if (sprite == null) Debug.LogWarning("Notification Sprite " + spriteName + " not found");

        return sprite;
    }

    /// <summary>
    /// Runs on the UI root's coroutine host, so the call returns at once while the popup sequence
    /// continues across frames.
    /// </summary>
    public static void ShowErrorPopup(string title, string description, Action confirmAction)
    {
        Game.SceneReferences.UIRoot.StartCoroutine(ShowErrorPopupCoroutine(title, description, confirmAction));
    }

    private static IEnumerator ShowErrorPopupCoroutine(string title, string description, Action confirmAction)
    {
        // If the loading screen is up, it is hidden instantly so the popup can be seen. It is
        // shown again instantly after the popup's Show enumerator finishes, and confirmAction runs
        // last, after the loading screen is back.
        var wasInLoadingScreen = false;
        if (Game.SceneReferences.UIRoot.LoadingScreenCanvas.gameObject.activeInHierarchy)
        {
            wasInLoadingScreen = true;
            yield return ShowLoadingScreen(false, true);
        }

        yield return Game.SceneReferences.UIRoot.ErrorPopup.Show(title, description);

        if (wasInLoadingScreen) yield return ShowLoadingScreen(true, true);

        confirmAction();
    }

    /// <summary>
    /// Instant mode toggles the canvas and sets its alpha in the same call. An animated show
    /// activates the canvas first so the fade can be seen. An animated hide fades first and
    /// deactivates only after the 0.5 s wait, then resets the load screen. Real-time waits keep the
    /// timing independent of Time.timeScale.
    /// </summary>
    public static IEnumerator ShowLoadingScreen(bool show = true, bool instantly = false)
    {
        if (instantly)
        {
            Game.SceneReferences.UIRoot.LoadingScreenCanvas.gameObject.SetActive(show);
            Game.SceneReferences.UIRoot.LoadingScreenCanvas.alpha = show ? 1 : 0;
        }
        else if (show)
        {
            Game.SceneReferences.UIRoot.LoadingScreenCanvas.gameObject.SetActive(true);
            Game.SceneReferences.UIRoot.LoadingScreenCanvas.DOFade(1, 0.5f);

            // Wait for animation to finish
            yield return new WaitForSecondsRealtime(0.5f);
        }
        else
        {
            Game.SceneReferences.UIRoot.LoadingScreenCanvas.DOFade(0, 0.5f);

            // Wait for animation to finish
            yield return new WaitForSecondsRealtime(0.5f);

            Game.SceneReferences.UIRoot.LoadingScreenCanvas.gameObject.SetActive(false);
            Game.SceneReferences.UIRoot.LoadScreen.Reset();
        }
    }

    /// <summary>
    /// Extension method: reports false while the camera is being dragged with the mouse, so a drag
    /// passing over a panel does not count as hovering it.
    /// </summary>
    public static bool IsHover(this Component component, World world)
    {
        if (world.CameraMovement.IsDraggingWithMouse) return false;

        return InputSystem.IsOverUIElement(world, component);
    }

    /// <summary>
    /// Each raycaster's GameObject needs a CanvasGroup. Turning blocksRaycasts off stops pointer
    /// hits on that canvas while leaving it visible.
    /// </summary>
    public static void EnableMouseInteraction(World world, bool enable)
    {
        foreach (var raycaster in Game.SceneReferences.UIRoot.GraphicRaycasters)
        {
            raycaster.gameObject.GetComponent<CanvasGroup>().blocksRaycasts = enable;
        }
    }

    public static void SetExclusiveToolTip(bool onoff)
    {
        Game.SceneReferences.UIRoot.SetExclusiveToolTip(onoff);
    }

    public static void SetToolTip(string text)
    {
        Game.SceneReferences.UIRoot.SetToolTipText(text);
    }

    public static void SetToolTip(string text, string shortcut)
    {
        Game.SceneReferences.UIRoot.SetToolTipText(text, shortcut);
    }

    public static void SetToolTip(string text, Sprite shortcut)
    {
        Game.SceneReferences.UIRoot.SetToolTipText(text, shortcut);
    }

    /// <summary>
    /// The pop-up sound plays only when showing, at Vector3.zero.
    /// </summary>
    public static void ShowTechTree(World world, bool show = true)
    {
        Game.SceneReferences.UIRoot.ResearchWindow.Show(world, show);
        if (show) AudioSystem.PlaySoundEffect(Game.Settings.AudioSettings.ResearchPopUpSound, Vector3.zero);
    }

    public static void ShowDeadOnbuPanel(World world, bool show)
    {
        Game.SceneReferences.UIRoot.DeadOnbuPanel.Show(world, show);
    }

    public static void ShowGameEndPanel(World world, bool show)
    {
        Game.SceneReferences.UIRoot.GameEndPanel.Show(world, show);
    }

    public static void ShowGlossary(World world, bool show)
    {
        Game.SceneReferences.UIRoot.Glossary.Show(world, show);
    }

    public static void ShowResearchPopup(World world, bool show)
    {
        Game.SceneReferences.UIRoot.ResearchPopup.Show(world, show);
        if (show) AudioSystem.PlaySoundEffect(Game.Settings.AudioSettings.ResearchPopUpSound, Vector3.zero);
    }

    public static void ShowDecisionPanel(World world, GlobalEventData data)
    {
        Game.SceneReferences.UIRoot.DecisionPopup.InitDecisionDisplay(world, data);
    }

    /// <summary>
    /// Opening the building panel also enables the settings map. Closing it asks
    /// EnableSettingsActionMaps to disable that map, which is skipped while another menu or popup
    /// is still open.
    /// </summary>
    public static void ShowBuildingPanel(World world, bool show)
    {
        Game.SceneReferences.UIRoot.BuildingDisplay.Show(world, show);

        EnableSettingsActionMaps(world, show);
    }

    internal static bool IsTwitchPollRuning()
    {
        return Game.SceneReferences.UIRoot.TwitchPollPopup.IsShown();
    }

    /// <summary>
    /// With no stayOpen, every popup is asked to close. With a popup as stayOpen, only the other
    /// popups close, and any other stayOpen leaves popups alone. The building display is then
    /// hidden, and the detail display is dismissed by clearing the selected entity, each unless it
    /// is the component to keep.
    /// </summary>
    public static void CloseAllOtherWindows(CloseableUIComponent stayOpen = null, World world = null)
    {
        if (stayOpen == null)
        {
            PopUpComponent.TryCloseAllPopUps(world);
        }
        else
        {
            if (stayOpen is PopUpComponent popUp)
            {
                popUp.TryCloseOtherPopUps(world);
            }
        }

        if (Game.SceneReferences.UIRoot.BuildingDisplay != stayOpen && Game.SceneReferences.UIRoot.BuildingDisplay.IsShown())
        {
            Game.SceneReferences.UIRoot.BuildingDisplay.Show(world, false);
        }

        if (Game.SceneReferences.UIRoot.DetailDisplay != stayOpen && Game.SceneReferences.UIRoot.DetailDisplay.IsVisible(world))
        {
            world.Input.SelectedEntity = EntityID.None;
        }
    }

    /// <summary>
    /// The building and detail displays count only in strategy camera mode, while an open popup
    /// counts in any mode. Passing null as currentMenu, as EnableSettingsActionMaps does, means
    /// neither display is excluded.
    /// </summary>
    public static bool IsAnotherMenuOpen(CloseableUIComponent currentMenu, World world)
    {
        return (world.CameraMovement.CameraMode == CameraMode.Strategy && Game.SceneReferences.UIRoot.BuildingDisplay != currentMenu && Game.SceneReferences.UIRoot.BuildingDisplay.IsShown()) ||
               (world.CameraMovement.CameraMode == CameraMode.Strategy && Game.SceneReferences.UIRoot.DetailDisplay != currentMenu && Game.SceneReferences.UIRoot.DetailDisplay.IsVisible(world)) ||
               PopUpComponent.AnyPopUpOpen();
    }

    /// <summary>
    /// Zoom is allowed exactly when the zoom action is enabled.
    /// </summary>
    public static bool IsCameraZoomingAllowed()
    {
        return Game.Settings.GameActionSettings.ZoomAction.action.enabled;
    }

    /// <summary>
    /// Disables all six cached maps; SetSpecificGeneralInputActionMap or SetMenuInputActionMaps
    /// turn them back on.
    /// </summary>
    public static void DisableInputForDevConsole()
    {
        Strategy.Disable();
        Animal.Disable();
        WorldOverview.Disable();
        Settings.Disable();
        General.Disable();
        UI.Disable();
    }

    public static void EnableSettingsActionMaps(World world, bool enable)
    {
        // Disabling is refused while another menu is open, so closing one panel does not remove
        // settings input from another panel still on screen. Enabling always goes through.
        if (IsAnotherMenuOpen(null, world) && !enable) return;

        if (enable) Settings.Enable();
        else Settings.Disable();
    }

    public static bool RightClickTriggered()
    {
        return Game.Settings.GameActionSettings.RightClickAction.action.triggered;
    }

    public static void EnableFocusStrategy(bool enable)
    {
        EnableFocus(StrategyFocusDetails, Strategy, enable);
    }

    public static void EnableFocusOverview(bool enable)
    {
        EnableFocus(WorldFocusDetails, WorldOverview, enable);
    }

    /// <summary>
    /// When no action is passed, looks up FocusDetails on the given map without throwing if it is
    /// absent. It then toggles the action only when its state differs, and a map without that
    /// action makes the call a no-op.
    /// </summary>
    private static void EnableFocus(InputAction action, InputActionMap map, bool enable)
    {
        action ??= map.FindAction("FocusDetails", false);

        if (action != null)
        {
            if (enable)
            {
                if(!action.enabled) action.Enable();
            }
            else
            {
                if(action.enabled)action.Disable();
            }
        }
    }

    /// <summary>
    /// Menu mode turns the UI and settings maps on and the gameplay and general maps off. The
    /// gamepad cursor is hidden while the current scheme is a gamepad.
    /// </summary>
    public static void SetMenuInputActionMaps()
    {
        if (GetCurrentInputDeviceType() == InputDeviceType.Gamepad)
        {
            Game.SceneReferences.UIRoot.GamepadCursor.gameObject.SetActive(false);
        }

        UI.Enable();
        Settings.Enable();
        Animal.Disable();
        WorldOverview.Disable();
        Strategy.Disable();
        General.Disable();
    }

    /// <summary>
    /// The UI and general maps are always enabled. The switch then enables exactly one
    /// camera-specific map, and settings input stays on only in animal mode. Any other mode value
    /// leaves the camera maps as they were.
    /// </summary>
    public static void SetSpecificGeneralInputActionMap(CameraMode mode)
    {
        if (GetCurrentInputDeviceType() == InputDeviceType.Gamepad)
        {
            Game.SceneReferences.UIRoot.GamepadCursor.gameObject.SetActive(true);
        }
        UI.Enable();
        General.Enable();

        switch (mode)
        {
            case CameraMode.Strategy:
                Strategy.Enable();
                Animal.Disable();
                WorldOverview.Disable();
                Settings.Disable();
                break;
            case CameraMode.Animal:
                Strategy.Disable();
                Animal.Enable();
                WorldOverview.Disable();
                Settings.Enable();
                break;
            case CameraMode.Overview:
                Strategy.Disable();
                Animal.Disable();
                WorldOverview.Enable();
                Settings.Disable();
                break;
        }
    }

    /// <summary>
    /// Returns null when settings or player input are missing, or when the control scheme name
    /// contains "keyboard" in any letter case, so keyboard bindings get no sprite. Otherwise the
    /// gamepad image set is used.
    /// </summary>
    public static Sprite GetDeivceInputSprite(string pathstring)
    {
        if (Game.Settings == null || Game.Settings.PlayerInput == null)
        {
            return null;
        }

        var currentDevice = Game.Settings.PlayerInput.currentControlScheme;

        var inputSettings = currentDevice.IndexOf("keyboard", StringComparison.OrdinalIgnoreCase) >= 0 ? null : Game.Settings.InputImageSettings.Xbox;
        if (inputSettings == null)
        {
            return null;
        }

        // Example: a binding path "<Gamepad>/buttonSouth" reduces to "buttonSouth", parses
        // case-insensitively to ButtonSouth and returns that sprite. A name with no matching case
        // falls through to the final null.
        var path = GetControlPath(pathstring, currentDevice);

        switch (path)
        {
            case ControlPath.ButtonSouth:
                return inputSettings.ButtonSouth;
            case ControlPath.ButtonNorth:
                return inputSettings.ButtonNorth;
            case ControlPath.ButtonEast:
                return inputSettings.ButtonEast;
            case ControlPath.ButtonWest:
                return inputSettings.ButtonWest;
            case ControlPath.StartButton:
                return inputSettings.StartButton;
            case ControlPath.SelectButton:
                return inputSettings.SelectButton;
            case ControlPath.LeftTrigger:
                return inputSettings.LeftTrigger;
            case ControlPath.RightTrigger:
                return inputSettings.RightTrigger;
            case ControlPath.LeftShoulder:
                return inputSettings.LeftShoulder;
            case ControlPath.RightShoulder:
                return inputSettings.RightShoulder;
            case ControlPath.Dpad:
                return inputSettings.Dpad;
            case ControlPath.Up:
                return inputSettings.DpadUp;
            case ControlPath.Down:
                return inputSettings.DpadDown;
            case ControlPath.Left:
                return inputSettings.DpadLeft;
            case ControlPath.Right:
                return inputSettings.DpadRight;
            case ControlPath.LeftStick:
                return inputSettings.LeftStick;
            case ControlPath.RightStick:
                return inputSettings.RightStick;
            case ControlPath.LeftStickPress:
                return inputSettings.LeftStickPress;
            case ControlPath.RightStickPress:
                return inputSettings.RightStickPress;
        }

        return null;
    }

    /// <summary>
    /// Enum.TryParse ignores case here. On failure it sets path to the enum's default value, zero.
    /// </summary>
    private static ControlPath GetControlPath(string pathstring, string controllerScheme)
    {
        var path = ControlPath.None;
        var split = SplitControlPath(pathstring, controllerScheme);
        if (!string.IsNullOrEmpty(split))
        {
            Enum.TryParse(split, true, out path);
        }

        return path;
    }

    /// <summary>
    /// Takes the segment after the last '/'. A segment in braces, such as "{Submit}", is a usage
    /// rather than a control name. With a gamepad active it is resolved through Gamepad.current's
    /// indexer to a concrete control, and that control's path is split again, so the result names a
    /// real control.
    /// </summary>
    private static string SplitControlPath(string pathstring, string controllerScheme)
    {
        var split = pathstring.Split('/');
        if (split.Length >= 0)
        {
            var last = split[split.Length - 1];
            if (last.Contains("{") && GetCurrentInputDeviceType() == InputDeviceType.Gamepad && Gamepad.current != null)
            {
                var control = Gamepad.current[last];
                if (control != null)
                {
                    last = SplitControlPath(control.path, controllerScheme);
                }
            }

            return last;
        }

        return string.Empty;
    }

    /// <summary>
    /// Gamepad mode centres and hides the system cursor and shows the gamepad cursor with its
    /// sprite cleared. Mouse mode shows the system cursor, deselects a selected ExposedButton so it
    /// no longer stays highlighted by navigation, and hides the gamepad cursor. Scene references
    /// may be absent, so those steps are guarded.
    /// </summary>
    private static void AdaptCursorAndSelection(InputDeviceType type)
    {
        if (type == InputDeviceType.Gamepad)
        {
            var centerOfScreen = new Vector2(Screen.width / 2f, Screen.height / 2f);
            Mouse.current.WarpCursorPosition(centerOfScreen);
            Cursor.visible = false;

            if (Game.SceneReferences != null)
            {
                Game.SceneReferences.UIRoot.GamepadCursor.gameObject.SetActive(true);
                Game.SceneReferences.UIRoot.GamepadCursor.sprite = null;
            }
        }
        else
        {
            Cursor.visible = true;
            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject != null && EventSystem.current.currentSelectedGameObject.GetComponent<ExposedButton>() != null)
            {
                EventSystem.current.SetSelectedGameObject(null);
            }

            if (Game.SceneReferences != null)
            {
                Game.SceneReferences.UIRoot.GamepadCursor.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Matches the scheme name exactly and case-sensitively; any other name returns None without
    /// touching the cached type. Cursor adaptation happens as a side effect of this getter, so it
    /// runs on the first call that sees a switch, wherever that call comes from.
    /// </summary>
    public static InputDeviceType GetCurrentInputDeviceType()
    {
        if (Game.Settings == null || Game.Settings.PlayerInput == null)
        {
            return InputDeviceType.None;
        }

        var InputDev = InputDeviceType.None;
        // switch case with string instead of enum
        switch (Game.Settings.PlayerInput.currentControlScheme)
        {
            case "Gamepad":
                InputDev = InputDeviceType.Gamepad;
                break;
            case "KeyboardMouse":
                InputDev = InputDeviceType.KeyboardMouse;
                break;
            default:
                return InputDeviceType.None;
        }

        if (_currentDeviceType != InputDev)
        {
            _currentDeviceType = InputDev;
            AdaptCursorAndSelection(InputDev);
        }

        return InputDev;
    }
}
