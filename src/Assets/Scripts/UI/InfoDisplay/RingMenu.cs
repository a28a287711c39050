/*
 * Shows an eight-slot radial menu whose contents come from the action set that the state manager
 * returns for the current mode. Show opens or closes the menu and then reloads the slots, sprites
 * and descriptions, but only when the action set's mode or the camera mode has changed since the
 * last load. Each UpdateUi turns the navigation stick direction into one selected slot. It also
 * handles a hold-and-release gesture on the open-menu action that triggers the selected slot. When
 * a slot button is pressed or the reset action fires, it closes the menu and then runs that slot's
 * action with the world and the camera mode.
 */
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Assets.Scripts.Gameplay.Plants;

public class RingMenuDisplay : PopUpComponent
{
    public ExposedButton RingTop;
    public ExposedButton RingTopLeft;
    public ExposedButton RingLeft;
    public ExposedButton RingBottomLeft;
    public ExposedButton RingBottom;
    public ExposedButton RingBottomRight;
    public ExposedButton RingRight;
    public ExposedButton RingTopRight;
    [Space]
    public Image SpriteTop;
    public Image SpriteTopLeft;
    public Image SpriteLeft;
    public Image SpriteBottomLeft;
    public Image SpriteBottom;
    public Image SpriteBottomRight;
    public Image SpriteRight;
    public Image SpriteTopRight;
    [Space]
    public TextMeshProUGUI InfoText;
    public Image InfoImage;

    public InputActionReference NavigationAction;
    public InputActionReference ResetAction;

    /// <summary>
    /// Reference points for GetSectorOfPoint; their coordinates set where one sector ends and the
    /// next begins.
    /// </summary>
    private Vector2 A = new Vector2(0.92f, 0.38f);
    private Vector2 B = new Vector2(0.38f, 0.92f);

    
    TranslationTerm DescriptionTop;
    TranslationTerm DescriptionTopLeft;
    TranslationTerm DescriptionLeft;
    TranslationTerm DescriptionBottomLeft;
    TranslationTerm DescriptionBottom;
    TranslationTerm DescriptionBottomRight;
    TranslationTerm DescriptionRight;
    TranslationTerm DescriptionTopRight;

    /// <summary>
    /// Slot currently selected by the stick; null when nothing is selected or the stick points at
    /// an inactive slot.
    /// </summary>
    private ExposedButton _selected;
    private RingmenuActions _ringmenuAction;

    /// <summary>
    /// fastmode is set while the open-menu action is held with a slot selected. fastmodelost blocks
    /// that for the rest of the opening, once the stick was already pushed when the menu opened or
    /// once the action was released.
    /// </summary>
    bool fastmode;
    bool fastmodelost;

    /// <summary>
    /// Camera mode the slots were last loaded for; a change forces a reload.
    /// </summary>
    CameraMode _initMode;

    public override void Init(World world)
    {
        this.InitPopUp(null, PopUpWindowOption.AutoPause | PopUpWindowOption.AutoCloseOther | PopUpWindowOption.KeepInteractionMode);
        base.Init(world);
        _initMode = world.CameraMovement.CameraMode;
    }

    private void InitActionsAndImages(World world)
    {      
        RingmenuActions actions = world.StateManager.GetActionSet();

        // Skips the reload when the same mode's action set is shown in the same camera mode, so
        // the text and sprites stay as they are. The first call always loads, because no action
        // set is stored yet.
        if (this._ringmenuAction != null && actions.Setting.Mode == this._ringmenuAction.Setting.Mode && _initMode == world.CameraMovement.CameraMode)
        {
            return;
        }
        InfoText.text = string.Empty;

        this._ringmenuAction = actions;
        _initMode = world.CameraMovement.CameraMode;

        this._ringmenuAction.Init(world);

        // Indexed counter-clockwise from the top: 0 top, 1 top-left, 2 left, 3 bottom-left, 4
        // bottom, 5 bottom-right, 6 right, 7 top-right. The array needs at least eight entries.
        bool[] implementedSlot = _ringmenuAction.GetImplementedSlots(world);

        RingTop.SetActive(implementedSlot[0]);
        DescriptionTop = _ringmenuAction.Setting.DescriptionTop;
        SpriteTop.sprite = _ringmenuAction.Setting.SpriteRingTop;

        RingTopLeft.SetActive(implementedSlot[1]);
        DescriptionTopLeft = _ringmenuAction.Setting.DescriptionTopLeft;
        SpriteTopLeft.sprite = _ringmenuAction.Setting.SpriteRingTopLeft;

        RingLeft.SetActive(implementedSlot[2]);
        DescriptionLeft = _ringmenuAction.Setting.DescriptionLeft;
        SpriteLeft.sprite = _ringmenuAction.Setting.SpriteRingLeft;

        RingBottomLeft.SetActive(implementedSlot[3]);
        DescriptionBottomLeft = _ringmenuAction.Setting.DescriptionBottomLeft;
        SpriteBottomLeft.sprite = _ringmenuAction.Setting.SpriteRingBottomLeft;

        RingBottom.SetActive(implementedSlot[4]);
        DescriptionBottom = _ringmenuAction.Setting.DescriptionBottom;
        SpriteBottom.sprite = _ringmenuAction.Setting.SpriteRingBottom;

        RingBottomRight.SetActive(implementedSlot[5]);
        DescriptionBottomRight = _ringmenuAction.Setting.DescriptionBottomRight;
        SpriteBottomRight.sprite = _ringmenuAction.Setting.SpriteRingBottomRight;

        RingRight.SetActive(implementedSlot[6]);
        DescriptionRight = _ringmenuAction.Setting.DescriptionRight;
        SpriteRight.sprite = _ringmenuAction.Setting.SpriteRingRight;

        RingTopRight.SetActive(implementedSlot[7]);
        DescriptionTopRight = _ringmenuAction.Setting.DescriptionTopRight;
        SpriteTopRight.sprite = _ringmenuAction.Setting.SpriteRingTopRight;

        // Without toggles, any highlight left over from a previous action set is cleared here;
        // with toggles, UpdateUi sets the highlights every frame instead.
        if (!_ringmenuAction.HasToggles)
        {
            RingTop.Toggle(false);
            RingTopLeft.Toggle(false);
            RingTopRight.Toggle(false);
            RingLeft.Toggle(false);
            RingBottomLeft.Toggle(false);
            RingBottom.Toggle(false);
            RingBottomRight.Toggle(false);
            RingRight.Toggle(false);
        }
    }

    public override void Show(World world, bool show)
    {
        // During a camera transition the call is ignored entirely, so the menu neither opens nor
        // closes.
        if (world.CameraMovement.IsInCameraTransition)
        {
            return;
        }

        base.Show(world, show);

        // init after show to make sure the correct mode is loaded 
        this.InitActionsAndImages(world);

        fastmode = false;
        fastmodelost = false;
        if (CanShow() && show)
        {
            // A stick already pushed past half its range when the menu opens disables the
            // hold-and-release trigger for this opening, so that push cannot fire a slot.
            if (NavigationAction.action.ReadValue<Vector2>().magnitude > 0.5)
            {
                fastmodelost = true;
            }
            // clear selection so ringmenu is returned correctly
            if (_selected != null)
            {
                EventSystem.current?.SetSelectedGameObject(null);
                SetSelected(null, string.Empty);
            }

        }
    }

    public override void UpdateUi(World world)
    {

        base.UpdateUi(world);

        Vector2 vector = NavigationAction.action.ReadValue<Vector2>();

        // Below 0.8 the previous selection is kept, so letting the stick return to the centre does
        // not clear it.
        if (vector.magnitude >= 0.8f)
        {
            // The sector is computed from absolute values, so it only distinguishes vertical,
            // diagonal and horizontal; the signs of x and y then pick the quadrant. For example,
            // (0.5, 0.7) gives sector 1 in the top-right quadrant, which selects the top-right
            // slot.
            int sector = GetSectorOfPoint(vector);
            if (vector.x >= 0 && vector.y >= 0)
            {
                if (sector == 0) SetSelected(RingTop, DescriptionTop.ToString());
                else if (sector == 1) SetSelected(RingTopRight, DescriptionTopRight.ToString());
                else if (sector == 2) SetSelected(RingRight, DescriptionRight.ToString());
            }

            if (vector.x > 0 && vector.y < 0)
            {
                if (sector == 0) SetSelected(RingBottom, DescriptionBottom.ToString());
                else if (sector == 1) SetSelected(RingBottomRight, DescriptionBottomRight.ToString());
                else if (sector == 2) SetSelected(RingRight, DescriptionRight.ToString());
            }

            if (vector.x <= 0 && vector.y <= 0)
            {
                if (sector == 0) SetSelected(RingBottom, DescriptionBottom.ToString());
                else if (sector == 1) SetSelected(RingBottomLeft, DescriptionBottomLeft.ToString());
                else if (sector == 2) SetSelected(RingLeft, DescriptionLeft.ToString());
            }

            if (vector.x < 0 && vector.y > 0)
            {
                if (sector == 0) SetSelected(RingTop, DescriptionTop.ToString());
                else if (sector == 1) SetSelected(RingTopLeft, DescriptionTopLeft.ToString());
                else if (sector == 2) SetSelected(RingLeft, DescriptionLeft.ToString());
            }
        }

        // Holding the open-menu action with a slot selected arms fast mode. Releasing the action
        // fires the selected slot if fast mode was armed, and sets fastmodelost so that later
        // holds in this opening do nothing.
        if (Game.Settings.GameActionSettings.OpenRingMenu.action.IsPressed() && _selected != null && !fastmodelost)
        {
            fastmode = true;
        }
        else if (Game.Settings.GameActionSettings.OpenRingMenu.action.WasReleasedThisFrame())
        {
            if (fastmode == true && _selected != null)
            {                
                _selected.TriggerAction();
            }
            fastmodelost = true;
            fastmode = false;
        }

        // Action clicked
        bool ExecuteAction = false;
        System.Action<World, CameraMode> actionSlot = null;

        // The |= records whether any button was pressed, while the else-if chain takes the first
        // press in this fixed order, which is not the order around the ring.
        if (ExecuteAction |= RingTop.Pressed())
        {
            actionSlot = _ringmenuAction.RingTop;
        }
        else if (ExecuteAction |= RingTopLeft.Pressed())
        {
            actionSlot = _ringmenuAction.RingTopLeft;
        }
        else if (ExecuteAction |= RingTopRight.Pressed())
        {
            actionSlot = _ringmenuAction.RingTopRight;
        }
        else if (ExecuteAction |= RingLeft.Pressed())
        {
            actionSlot = _ringmenuAction.RingLeft;
        }
        else if (ExecuteAction |= RingBottomLeft.Pressed())
        {
            actionSlot = _ringmenuAction.RingBottomLeft;
        }
        else if (ExecuteAction |= RingBottom.Pressed())
        {
            actionSlot = _ringmenuAction.RingBottom;
        }
        else if (ExecuteAction |= RingBottomRight.Pressed())
        {
            actionSlot = _ringmenuAction.RingBottomRight;
        } 
        else if (ExecuteAction |= RingRight.Pressed())
        {
            actionSlot = _ringmenuAction.RingRight;
        }

        if (_ringmenuAction.HasToggles)
        {
            RingTop.Toggle(_ringmenuAction.IsToggledRingTop(world));
            RingTopLeft.Toggle(_ringmenuAction.IsToggledRingTopLeft(world));
            RingTopRight.Toggle(_ringmenuAction.IsToggledRingTopRight(world));
            RingLeft.Toggle(_ringmenuAction.IsToggledRingLeft(world));
            RingBottomLeft.Toggle(_ringmenuAction.IsToggledRingBottomLeft(world));
            RingBottom.Toggle(_ringmenuAction.IsToggledRingBottom(world));
            RingBottomRight.Toggle(_ringmenuAction.IsToggledRingBottomRight(world));
            RingRight.Toggle(_ringmenuAction.IsToggledRingRight(world));
        }

        // The reset action closes the menu without running a slot, because actionSlot stays null.
        // In both cases the menu is hidden before the action runs.
        if (ExecuteAction || ResetAction.action.triggered)
        {
            Show(world, false);
            actionSlot?.Invoke(world, world.CameraMovement.CameraMode);
        }

    }
    private void SetSelected(ExposedButton button, string description)
    {
        // A null or inactive button clears the text, the info image and the selection.
        if (button != null && button.IsActive())
        {
            button.Select();

            HelperMethods.SetLocalizedString(InfoText, description);
            // The info image appears only when there is description text to show.
            InfoImage.gameObject.SetActive(!string.IsNullOrEmpty(description));
            this._selected = button;
        }
        else
        {
            InfoText.text = string.Empty;
            InfoImage.gameObject.SetActive(false);
            this._selected = null;

        }
    }

    /// <summary>
    /// Folds the point into the first quadrant using absolute values and tests which side of the
    /// lines through A and B it lies on. The first value reduces to 0.92|y| - 0.38|x| and the
    /// second to 0.38|y| - 0.92|x|. Sector 0 means |y| is above about 2.42 times |x|, sector 2
    /// means |y| is below about 0.41 times |x|, and sector 1 lies between. For (0.5, 0.7), 0.644 -
    /// 0.19 = 0.454 and 0.266 - 0.46 = -0.194, which gives sector 1.
    /// </summary>
    int GetSectorOfPoint(Vector2 p)
    {
        float WhichSideOfA = ((Mathf.Abs(p.x) - A.x) * (-A.y)) - ((Mathf.Abs(p.y) - A.y) * (-A.x));
        float WhichSideOfB = ((Mathf.Abs(p.x) - B.x) * (-B.y)) - ((Mathf.Abs(p.y) - B.y) * (-B.x));

        if (WhichSideOfA > 0 && WhichSideOfB > 0) return 0;
        else if (WhichSideOfA >= 0 && WhichSideOfB <= 0) return 1;
        else if (WhichSideOfA < 0 && WhichSideOfB < 0) return 2;
        else return -1;
    }
}
