/*
 * Central UI controller: holds references to the HUD panels and popups, calls Init on each with
 * the world and, on each UpdateUi call, refreshes them and handles the global keys for hiding the
 * HUD, the ring menu and the pause menu. It also fades a border when the pause state changes and
 * runs a hover tooltip. The tooltip is a per-call exchange: UpdateTooltip clears the text unless
 * it is exclusive, sends ShowTooltip to the UI under the mouse, and any SetToolTipText call made
 * during that pass supplies the text it then lays out and places beside the cursor.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using System;
using Assets.Scripts.HelperStructs;
using TMPro;
using DG.Tweening;
using UnityEngine.EventSystems;

public class UIRoot : MonoBehaviour
{
    #region References
    
    /// <summary>
    /// Each of the three HUD layers pairs a CanvasGroup with its GraphicRaycaster, so the Set*Alpha
    /// methods can switch visibility and input together.
    /// </summary>
    public CanvasGroup StrategyUiCanvasGroup;
    public GraphicRaycaster StrategyUiRaycaster;

    public CanvasGroup AnimalUiCanvasGroup;
    public GraphicRaycaster AnimalUiRaycaster;

    public CanvasGroup WorldMapUiCanvasGroup;
    public GraphicRaycaster WorldMapUiRaycaster;

    public GraphicRaycaster LogCanvasRaycaster;
    /// <summary>
    /// Raycasters that UpdateTooltip queries for tooltip targets; disabled ones are skipped, so a
    /// layer faded below the interaction threshold shows no tooltips.
    /// </summary>
    [Space]
    public GraphicRaycaster[] GraphicRaycasters;

    [Space]
    public CanvasGroup PauseBorder;

    [Space]
    public Image GamepadCursor;

    /// <summary>
    /// Duration and easing passed to the pause-border fade started in UpdateUi.
    /// </summary>
    public float PauseBorderFadeTime;
    public AnimationCurve PauseBorderFadeCurve;

    public PauseMenu PauseMenu;

    public CanvasGroup LoadingScreenCanvas;
    public LoadScreen LoadScreen;

    public RectTransform ToolTipRoot;
    public CanvasGroup ToolTipCanvas;

    public RectTransform TooltipContainer;
    public TextMeshProUGUI ToolTip;
    public Image ToolTipShortcutImage;
    public TextMeshProUGUI ToolTipShortCut;

    public AnimalStatusDisplay AnimalStatusDisplay;
    public AnimalInteractionDisplay AnimalInteractionDisplay;

    public ResourceDisplay ResourceDisplay;
    public BuildingDisplay BuildingDisplay;
    public ErrorPopUp ErrorPopup;
    public GameOverScreen GameOverScreen;
    public NotificationLogPanel LogPanel;
    public DetailDisplay DetailDisplay;
    public TopBarDisplay TopBarDisplay;
    public WorldMapLocationDisplay WorldMapLocationDisplay;
    public WorldMapScavengingPartyDisplay WorldMapScavengingPartyDisplay;
    public ResearchWindow ResearchWindow;
    public DeadOnbuPanel DeadOnbuPanel;
    public GameEndPanel GameEndPanel;
    public NewResearchPopup ResearchPopup;
    public GlossaryDisplay Glossary;

    public TutorialDisplay TutorialDisplay;

    public SideDisplayHolder SideInformationHolder;

    public RingMenuDisplay RingMenu;
    public DebugInfoUi DebugInfo;
    public ScavengingDecisionDisplay DecisionPopup;
    public InputPopup GlobalInputPopup;
    public TwitchPollPopup TwitchPollPopup;
    public UserReportPanel UserReportPanel;
    #endregion
    private DateTime _lastSaved;

    /// <summary>
    /// Tooltip state written by SetToolTipText and read by UpdateTooltip; _previousToolTipText and
    /// _toolTipTime track how long the same text has stayed under the cursor.
    /// </summary>
    private string _newToolTipText;
    /// <summary>
    /// When true, UpdateTooltip keeps the last text instead of clearing it, so a tooltip can stay
    /// up without anything under the mouse calling SetToolTipText.
    /// </summary>
    private bool _exclusiveToolTipText;
    private string _newToolTipShortcut;
    private Sprite _newToolTipShortcutSprite;
    private string _previousToolTipText;
    private float _toolTipTime;

    private bool _wasPaused;
    /// <summary>
    /// The running border fade, kept so a new pause change can stop it before the opposite fade
    /// starts.
    /// </summary>
    private Coroutine _pauseFadeCoroutine;

    /// <summary>
    /// True while HideHUD has hidden the HUD; the hide key toggles against it.
    /// </summary>
    public bool UIHidden;

    /// <summary>
    /// Sets the layer's alpha and allows input only above 0.9; at 0.5, for example, the layer is
    /// half visible but blocks no raycasts and its raycaster is off.
    /// </summary>
    public void SetStategyUiAlpha(float alpha)
    {
        StrategyUiCanvasGroup.alpha = alpha;
        var interactable = alpha > 0.9f;
        StrategyUiCanvasGroup.blocksRaycasts = interactable;
        StrategyUiCanvasGroup.interactable = interactable;
        StrategyUiRaycaster.enabled = interactable;
    }

    /// <summary>
    /// Same 0.9 rule as SetStategyUiAlpha, for the animal layer.
    /// </summary>
    public void SetAnimalUIAlpha(float alpha)
    {
        AnimalUiCanvasGroup.alpha = alpha;
        var interactable = alpha > 0.9f;
        AnimalUiCanvasGroup.blocksRaycasts = interactable;
        AnimalUiCanvasGroup.interactable = interactable;
        AnimalUiRaycaster.enabled = interactable;
    }

    /// <summary>
    /// Same 0.9 rule, for the world-map layer.
    /// </summary>
    public void SetWorldMapUIAlpha(float alpha)
    {
        WorldMapUiCanvasGroup.alpha = alpha;
        var interactable = alpha > 0.9f;
        WorldMapUiCanvasGroup.blocksRaycasts = interactable;
        WorldMapUiCanvasGroup.interactable = interactable;
        WorldMapUiRaycaster.enabled = interactable;
    }

    public void Init(World world)
    {
        // Empties the static popup and key registries first, so entries from an earlier world are
        // dropped before the Init calls below register popups again.
        PopUpComponent.ClearPopUpsAndActions();
        PauseMenu.Init(world);
        UserReportPanel.Init(world);
        ResourceDisplay.Init(world);
        BuildingDisplay.Init(world);
        DetailDisplay.Init(world);
        TopBarDisplay.Init(world);
        AnimalStatusDisplay.Init(world);
        AnimalInteractionDisplay.Init(world);
        WorldMapLocationDisplay.Init(world);
        WorldMapScavengingPartyDisplay.Init(world);
        GameOverScreen.Init(world);
        Glossary.Init(world);
        TutorialDisplay.Init(world);
        SideInformationHolder.Init(world);
        RingMenu.Init(world);
        DebugInfo.Init(world);

        ResearchWindow.Init(world);
        ResearchPopup.Init(world);
        LogPanel.Init(world);

        DecisionPopup.Init(world);
        GlobalInputPopup.Init(world);
        TwitchPollPopup.Init(world);
        DeadOnbuPanel.Init(world);
        GameEndPanel.Init(world);


        // Resets tooltip timing and starts with the pause border invisible.
        _toolTipTime = 0;
        PauseBorder.alpha = 0;
        _lastSaved = DateTime.UtcNow;
    }

    public void UpdateUi(World world)
    {
        // Runs only when the pause state changes, not on every call.
        if (world.Time.IsPaused != _wasPaused)
        {
            if (_pauseFadeCoroutine != null)
            {
                // Stopped first so two fades never fight over the border's alpha.
                StopCoroutine(_pauseFadeCoroutine);
            }
            // !_wasPaused still negates the old state, which equals the new pause state because
            // the two just differed.
            _pauseFadeCoroutine = StartCoroutine(PauseBorder.Fade(world, !_wasPaused, PauseBorderFadeTime, PauseBorderFadeCurve));
            _wasPaused = world.Time.IsPaused;
        }

        // The hide key toggles: it hides a shown HUD and restores a hidden one.
        if (Game.Settings.GameActionSettings.HideHUDAction.action.triggered)
        {
            HideHUD(world, !UIHidden);
        }        

        TopBarDisplay.UpdateUi(world);
        AnimalStatusDisplay.UpdateUi(world);
        ResourceDisplay.UpdateUi(world);
        BuildingDisplay.UpdateUi(world);
        DetailDisplay.UpdateUi(world);
        AnimalInteractionDisplay.UpdateUi(world);
        WorldMapLocationDisplay.UpdateUi(world);
        WorldMapScavengingPartyDisplay.UpdateUi(world);
        GameOverScreen.UpdateUi(world);
        Glossary.UpdateUi(world);
        TutorialDisplay.UpdateUi(world);
        SideInformationHolder.UpdateUi(world);
        DecisionPopup.UpdateUi(world);
        DebugInfo.UpdateUi(world);

        PauseMenu.UpdateUi(world);
        UserReportPanel.UpdateUi(world);
        ResearchWindow.UpdateUi(world);
        ResearchPopup.UpdateUi(world);
        LogPanel.UpdateUi(world);
        GlobalInputPopup.UpdateUi(world);
        TwitchPollPopup.UpdateUi(world);
        DeadOnbuPanel.UpdateUi(world);
        GameEndPanel.UpdateUi(world);        
        // Handles each registered popup's own toggle key after every panel has updated.
        PopUpComponent.UpdatePopUpKeys(world);

        // In a tutorial mode the choice panel opens once loading has finished and the player has
        // not decided yet; without one, a shown tutorial panel is closed.
        if (world.DifficultyMode.HasTutorial)
        {
            if (!world.Tutorial.TutorialDecided && !TutorialDisplay.IsShown() && Game.Data.FinishedLoading)
            {
                TutorialDisplay.Show(world, true);
            }
        }
        else if (TutorialDisplay.IsShown())
        {
            TutorialDisplay.Show(world, false);
        }       

        // The ring-menu key toggles the menu, which is only updated while shown.
        if (!RingMenu.IsShown() && Game.Settings.GameActionSettings.OpenRingMenu.action.triggered)
        {
            RingMenu.Show(world, true);
        }
        else if (RingMenu.IsShown() && Game.Settings.GameActionSettings.OpenRingMenu.action.triggered)
        {
            RingMenu.Show(world, false);
        }
        if (RingMenu.IsShown())
        {
            RingMenu.UpdateUi(world);
        }

        // The settings key works when the world's input allows the pause menu, and always on a
        // gamepad.
        if (world.Input.CanShowPauseMenu || UISystem.GetCurrentInputDeviceType() == InputDeviceType.Gamepad)
        {
            if (Game.Settings.GameActionSettings.SelectSettingsAction.action.triggered)
            {
                if (RingMenu.IsShown())
                {
                    RingMenu.Show(world, false);
                }

                // While the settings panel is shown the key does nothing here; otherwise it
                // toggles the pause menu and brings a hidden HUD back.
                if (!PauseMenu.SettingsPanel.IsShown())
                {
                    PauseMenu.Toggle(world);
                    HideHUD(world, false);
                }
            }
        }
        
        UpdateTooltip(world);
    }

    /// <summary>
    /// Hiding closes other windows, drops all three layers to alpha 0 and hides the cursor. Showing
    /// restores each layer's alpha from the camera-zoom transparency curves, so the result depends
    /// on the current zoom; the animal layer reuses the strategy curve.
    /// </summary>
    private void HideHUD(World world, bool hide)
    {
        if (hide)
        {
            UISystem.CloseAllOtherWindows(null, world);
            
            SetStategyUiAlpha(0);
            SetAnimalUIAlpha(0);
            SetWorldMapUIAlpha(0);
        }
        else
        {
            SetStategyUiAlpha(Game.Settings.CameraSettings.StrategyUITransparencyCurve.Evaluate(world.CameraMovement.Zoom));
            SetAnimalUIAlpha(Game.Settings.CameraSettings.StrategyUITransparencyCurve.Evaluate(world.CameraMovement.Zoom));
            SetWorldMapUIAlpha(Game.Settings.CameraSettings.WorldMapUITransparencyCurve.Evaluate(world.CameraMovement.Zoom));
        }

        // These panels are also switched off as objects, not just made transparent.
        LogPanel.gameObject.SetActive(!hide);
        TopBarDisplay.gameObject.SetActive(!hide);
        ResourceDisplay.gameObject.SetActive(!hide);
        AnimalStatusDisplay.gameObject.SetActive(!hide);
        SideInformationHolder.gameObject.SetActive(!hide);


        Cursor.visible = !hide;
        UIHidden = hide;
    }

    /// <summary>
    /// Shows a tooltip once the same non-blank text has been set on consecutive calls for more than
    /// 0.1 s of unscaled time, and fades it in after CursorSettings.ToolTipShowDelay. Example: when
    /// text "A" first appears, the previous text differs, so the last branch resets the timer and
    /// stores "A"; on later calls the timer grows until it passes 0.1 and the tooltip is laid out.
    /// </summary>
    private void UpdateTooltip(World world)
    {
        // Cleared on each call unless exclusive, so text survives only if something sets it again
        // during the ShowTooltip pass below.
        if (!_exclusiveToolTipText)
        {
            _newToolTipText = "";
        }

        var eventData = new PointerEventData(null);
        eventData.position = Input.mousePosition;
        var results = new System.Collections.Generic.List<RaycastResult>();

        

        foreach (var graphicRaycaster in Game.SceneReferences.UIRoot.GraphicRaycasters)
        {
            if (!graphicRaycaster.enabled)
            {
                continue;
            }
            var representationResults = new System.Collections.Generic.List<RaycastResult>();
            graphicRaycaster.Raycast(eventData, representationResults);
            if (representationResults.Count > 0)
            {
                // Each raycaster's hits are reversed before being appended; because the last
                // SetToolTipText call wins, the hit that Raycast returned first has the final say
                // within a raycaster, and later raycasters in the array override earlier ones.
                representationResults.Reverse();
                results.AddRange(representationResults);
            }
        }

        foreach(var result in results)
        {
            // Any component on a hit object that has a ShowTooltip method runs it; objects without
            // one are ignored.
            result.gameObject.SendMessage("ShowTooltip", SendMessageOptions.DontRequireReceiver);
        }
        if (!string.IsNullOrWhiteSpace(_newToolTipText) && _previousToolTipText == _newToolTipText)
        {
            _toolTipTime += world.Time.UnscaledDeltaTime;
            if (_toolTipTime > 0.1f)
            {
                // The fade starts only from fully transparent, so it is not restarted while
                // already fading in or shown.
                if (_toolTipTime > Game.Settings.CursorSettings.ToolTipShowDelay && ToolTipCanvas.alpha <= 0)
                {
                    ToolTipCanvas.DOFade(1, Game.Settings.CursorSettings.ToolTipFadeTime);
                }
                ToolTipRoot.gameObject.SetActive(true);
                _previousToolTipText = _newToolTipText;

                var width = 0f;
                // The layout group's spacing is added once for each visible shortcut element when
                // the container is sized.
                var spacing = TooltipContainer.GetComponent<HorizontalLayoutGroup>().spacing;

                if (!string.IsNullOrWhiteSpace(_newToolTipShortcut))
                {
                    ToolTipShortCut.gameObject.SetActive(true);                    
                    ToolTipShortCut.text = _newToolTipShortcut;
                    ToolTipShortCut.rectTransform.sizeDelta = new Vector2(
                        ToolTipShortCut.preferredWidth,
                        ToolTipShortCut.preferredHeight
                    );
                    width += spacing;
                }
                else
                {
                    ToolTipShortCut.gameObject.SetActive(false);
                }

                Vector2 shortcutSpriteSize = Vector2.zero;
                if (_newToolTipShortcutSprite != null)
                {
                    ToolTipShortcutImage.gameObject.SetActive(true);
                    ToolTipShortcutImage.sprite = _newToolTipShortcutSprite;
                    ToolTipShortcutImage.SetNativeSize();
                    shortcutSpriteSize = ToolTipShortcutImage.rectTransform.sizeDelta;
                    width += spacing;
                }
                else
                {
                    ToolTipShortcutImage.gameObject.SetActive(false);
                }

                HelperMethods.SetLocalizedString(ToolTip, _newToolTipText);
                // Container size is the sum of the text, shortcut-text and sprite sizes in each
                // direction, with the spacing added to the width.
                TooltipContainer.sizeDelta = new Vector2(
                    width + ToolTip.preferredWidth + ToolTipShortCut.preferredWidth + shortcutSpriteSize.x,
                    ToolTip.preferredHeight + ToolTipShortCut.preferredHeight + shortcutSpriteSize.y
                    );
                ToolTip.rectTransform.sizeDelta = new Vector2(
                    ToolTip.preferredWidth,
                    ToolTip.preferredHeight
                    );
                ToolTipShortCut.rectTransform.sizeDelta = new Vector2(
                    ToolTipShortCut.preferredWidth,
                    ToolTipShortCut.preferredHeight
                    );

                // Picks the screen quadrant holding the mouse and sets the pivot to the matching
                // corner, so the tooltip extends toward the screen centre.
                var leftSide = Input.mousePosition.x < Screen.width * .5f;
                var bottomSide = Input.mousePosition.y < Screen.height * .5f;
                Vector2 pos = Input.mousePosition;
                Vector2 offsetPivot;
                if (bottomSide && leftSide)
                {
                    offsetPivot = Game.Settings.CursorSettings.BottomLeftOffset * 2;
                    ToolTipRoot.pivot = new Vector2(0, 0);
                }
                else if (bottomSide)
                {
                    offsetPivot = Game.Settings.CursorSettings.BottomRightOffset * 2;
                    ToolTipRoot.pivot = new Vector2(1, 0);
                }
                else if (leftSide)
                {
                    offsetPivot = Game.Settings.CursorSettings.TopLeftOffset * 2;
                    ToolTipRoot.pivot = new Vector2(0, 1);
                }
                else
                {
                    offsetPivot = Game.Settings.CursorSettings.TopRightOffset * 2;
                    ToolTipRoot.pivot = new Vector2(1, 1);
                    
                }
                ToolTipRoot.anchoredPosition = Vector2.zero;

                // Offsets are doubled and scaled against a 1080-pixel reference height. Example: a
                // (10, 10) offset on a 1440-high screen gives 20 × 1.333 ≈ 26.7 pixels each way.
                var scaleFactor = Screen.height / 1080f;
                var pixelsX = offsetPivot.x * scaleFactor;
                var pixelsY = offsetPivot.y * scaleFactor;

                pos += new Vector2(
                    pixelsX,
                    pixelsY
                    );

                ToolTipRoot.transform.position = pos;
            }
            else
            {
                // Same text but not yet past 0.1 s: the tooltip is kept hidden and any running
                // fade is killed.
                ToolTipCanvas.alpha = 0;
                ToolTipRoot.gameObject.SetActive(false);
                ToolTipCanvas.alpha = 0;
                ToolTipCanvas.DOKill();
            }
        }
        else
        {
            // No text, or new text: restart the timer and remember the text so the next call can
            // compare against it.
            _toolTipTime = 0;
            _previousToolTipText = _newToolTipText;
            ToolTipRoot.gameObject.SetActive(false);
            ToolTipCanvas.alpha = 0;
            ToolTipCanvas.DOKill();
        }
    }

    /// <summary>
    /// Turns the keep-last-text behaviour in UpdateTooltip on or off.
    /// </summary>
    public void SetExclusiveToolTip(bool onoff)
    {
        _exclusiveToolTipText = onoff;
    }

    /// <summary>
    /// Each overload resets the shortcut fields it does not take, so a shortcut from an earlier
    /// call never lingers.
    /// </summary>
    public void SetToolTipText(string text)
    {
        _newToolTipText = text;
        _newToolTipShortcut = string.Empty;
        _newToolTipShortcutSprite = null;
    }

    public void SetToolTipText(string text, string shortcut)
    {
        _newToolTipText = text;
        _newToolTipShortcut = shortcut;
        _newToolTipShortcutSprite = null;
    }

    public void SetToolTipText(string text, Sprite shortcut)
    {
        _newToolTipText = text;
        _newToolTipShortcut = string.Empty;
        _newToolTipShortcutSprite = shortcut;
    }

    /// <summary>
    /// Unity calls this on quit; it autosaves to the current save file.
    /// </summary>
    public void OnApplicationQuit()
    {
        SaveSystem.AutoSave(Game.CurrentSaveFile);
    }
}
