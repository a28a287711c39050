/*
 * Turns mouse and gamepad input into the world's per-frame selection state. `ProcessInput` runs
 * three steps in a fixed order. First it finds whether the pointer is over UI; next it projects
 * the pointer onto the ground grid and reads the hovered entity from an ID render texture; last it
 * drives the click and drag logic that calls the current interaction state. Later steps read
 * `IsOverUI`, so it must be set first. The static scratch objects are shared by every method here,
 * and each call clears or overwrites them before use.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts;
using Assets.Scripts.Systems.InteractionStates;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public static class InputSystem
{
    /// <summary>
    /// Shared pointer data; each raycast method sets its position to the current mouse position
    /// before raycasting.
    /// </summary>
    private static readonly PointerEventData _tmpEventData = new(null);
    private static readonly List<RaycastResult> _tmpRaycastResults = new();
    /// <summary>
    /// One-pixel CPU texture that receives the ID-pass pixel under the mouse.
    /// </summary>
    private static readonly Texture2D _tmpIDPixel = new(1, 1, TextureFormat.RGBA32, false);
    
    public static void ProcessInput(World world)
    {
        // Computed first because `CalculateHoverGrid` and `ProcessInputs` both branch on it.
        world.Input.IsOverUI = IsOverUI(world);
        CalculateHoverGrid(world, Game.SceneReferences.Camera);
        ProcessInputs(world);
    }

    /// <summary>
    /// Returns at the first enabled raycaster that reports any hit; disabled raycasters leave the
    /// list empty and are passed over.
    /// </summary>
    public static bool IsOverUI(World world)
    {
        _tmpEventData.position = Input.mousePosition;

        foreach (var raycaster in Game.SceneReferences.UIRoot.GraphicRaycasters)
        {
            _tmpRaycastResults.Clear();
            if (raycaster.enabled) raycaster.Raycast(_tmpEventData, _tmpRaycastResults);
            if (_tmpRaycastResults.Count > 0) return true;
        }

        
        return false;
    }

    public static bool IsMouseOverLogfile(World world)
    {
        _tmpEventData.position = Input.mousePosition;
        var raycaster = Game.SceneReferences.UIRoot.LogCanvasRaycaster;
        _tmpRaycastResults.Clear();
        if (raycaster.enabled) raycaster.Raycast(_tmpEventData, _tmpRaycastResults);
        // The pointer counts as over the log only when the log canvas is hit and its vertical
        // scrollbar is active in the hierarchy.
        return _tmpRaycastResults.Count > 0 && Game.SceneReferences.UIRoot.LogPanel.ScrollRect.verticalScrollbar.gameObject.activeInHierarchy;
    }

    public static bool IsOverCanvas(World world, GraphicRaycaster canvas)
    {
        _tmpEventData.position = Input.mousePosition;
        _tmpRaycastResults.Clear();
        // A null or disabled canvas leaves the list empty and gives false.
        if (canvas != null && canvas.enabled) canvas.Raycast(_tmpEventData, _tmpRaycastResults);
        return _tmpRaycastResults.Count > 0;
    }
    
    
    public static bool IsOverUIElement(World world, Component component)
    {
        _tmpEventData.position = Input.mousePosition;
        foreach (var raycaster in Game.SceneReferences.UIRoot.GraphicRaycasters)
        {
            _tmpRaycastResults.Clear();
            if (raycaster.enabled) raycaster.Raycast(_tmpEventData, _tmpRaycastResults);
            // Only a hit on the component's own GameObject counts; a hit on one of its children
            // does not.
            if (_tmpRaycastResults.Any(r => r.gameObject == component.gameObject)) return true;
        }
        
        return false;
    }

    public static unsafe bool GetGridPositionFromRay(World world, Vector3 origin, Vector3 direction, out GridPosition position)
    {
        
        // Intersects the ray with the ground plane y = 0, e.g. origin y 10 and direction y -0.5
        // give distance 20.
        float distance = origin.y / -direction.y;
        Vector3 intersect = origin + direction * distance;
        // Rounds to the nearest cell, e.g. hit point x 3.4, z 7.6 becomes cell (3, 8).
        position = new GridPosition(Mathf.RoundToInt(intersect.x), Mathf.RoundToInt(intersect.z));
        // The bounds test runs first, and `&&` stops before `Field` is dereferenced for a position
        // outside the world.
        return world.InBounds(position) && world.Field(position)->Enabled;
    }
    
    public static void CalculateHoverGrid(World world, Camera camera)
    {

        WoldInput worldInput = world.Input;
        Vector3 screenPos = Input.mousePosition;
        screenPos.z = camera.transform.position.z;
        Ray ray = camera.ScreenPointToRay(screenPos);
        
        if (GetGridPositionFromRay(world, ray.origin, ray.direction, out GridPosition position))
        {
            worldInput.Hover = position;
            // `Hover` still follows the cursor under UI, but `IsHovering` stays false there; when
            // the ray misses, `Hover` keeps its last cell.
            worldInput.IsHovering = !worldInput.IsOverUI;
        }
        else
        {
            worldInput.IsHovering = false;
        }

        // Read every frame whether or not a grid cell was hit; `ProcessInputs` clears it again
        // when the pointer is over UI.
        worldInput.HoverEntity = GetEntityFromIDPass(Game.SceneReferences.IDCamera.targetTexture, Input.mousePosition);
    }

    // The ID pass draws each entity's id (r, g) and type (b), alpha 255 where it can be selected: the pixel under the mouse.
    public static EntityID GetEntityFromIDPass(RenderTexture target, Vector3 screenPos)
    {
        RenderTexture.active = target;
        // Scales screen pixels to render-texture pixels, e.g. mouse (960, 540) on a 1920x1080
        // screen with a 480x270 texture reads pixel (240, 135). `ReadPixels` copies from
        // `RenderTexture.active`, so the target is made active first and reset afterwards.
        _tmpIDPixel.ReadPixels(new Rect(screenPos.x * target.width / Screen.width, screenPos.y * target.height / Screen.height, 1, 1), 0, 0);
        RenderTexture.active = null;
        Color32 color = _tmpIDPixel.GetPixels32()[0];
        // Alpha below 255 marks a pixel with nothing selectable on it.
        return color.a == 255 ? EntityID.FromColor(color) : EntityID.None;
    }

    public static unsafe void ProcessInputs(World world)
    {
        // The cursor is updated before the early return, so it changes in every camera mode.
        world.ChangeCursor(world.StateManager.GetCurrentMode());
        WoldInput worldInput = world.Input;
        worldInput.CanShowPauseMenu = true;
        // Outside the strategy camera, the selection state is dropped, the mode returns to
        // Standard and no further input is handled.
        if (world.CameraMovement.CameraMode != CameraMode.Strategy)
        {
            worldInput.Reset();
            world.StateManager.ChangeInteractionMode(world, InteractionMode.Standard);
            if (UISystem.GetCurrentInputDeviceType() == InputDeviceType.Gamepad) Game.Settings.HideCursor();
            return;
        }

        InteractionState state = world.StateManager.GetCurrentState();
        if (worldInput.IsOverUI)
        {
            // UI blocks entity hover even though `CalculateHoverGrid` filled it in this frame.
            worldInput.HoverEntity = EntityID.None;
        }

        state.MarkHoverOccupantsForSingleClick(world);
        if (world.Input.State == InteractionMode.Standard)
        {
            world.Input.SelectedBuildableOccupant = null;
        }

        // The pause menu is allowed only in Standard or UI mode.
        if (world.Input.State != InteractionMode.Standard && world.Input.State != InteractionMode.UI) worldInput.CanShowPauseMenu = false;
        var actions = Game.Settings.GameActionSettings;
        var gameAction = actions.StrategyCursorInteractionAction.action;
        // `MouseClick` is true for the single frame of a qualifying release.
        worldInput.MouseClick = false;
        if (!worldInput.IsOverUI && !worldInput.MouseDown && gameAction.WasPressedThisFrame())
        {
            worldInput.MouseDownPosition = Input.mousePosition;
            worldInput.MouseDown = true;
        }

        if (gameAction.WasReleasedThisFrame())
        {
            if (worldInput.MouseDown)
            {
                // A release counts as a click when the pointer moved less than 0.4 inch, or 50 px
                // when DPI is unknown. At 96 DPI the limit is 38.4 px, and the release must also
                // not be over UI.
                if (Vector2.Distance(worldInput.MouseDownPosition, Input.mousePosition) < (Screen.dpi <= 0 ? 50 : Screen.dpi * 0.4f) && !worldInput.IsOverUI) worldInput.MouseClick = true;
            }

            worldInput.MouseDown = false;
        }

        if (state.HasNegationState)
        {
            // The negate action works as a toggle when the state asks for it or a gamepad is in
            // use; otherwise it is active only while held.
            HandleNegationstates(world, state.ToggleNegationState || UISystem.GetCurrentInputDeviceType() == InputDeviceType.Gamepad, state);
        }
        else
        {
            worldInput.NegationActive = false;
        }

        if (!worldInput.IsOverUI)
        {
            // Single-click mode follows a press-hold-release cycle. A press anchors the selection
            // at the hovered cell, holding extends it, and the release runs `Interaction`.
            if (state.SingleClickMode)
            {
                if (!worldInput.HasStartSelection && gameAction.WasPressedThisFrame())
                {
                    Game.Settings.GamepadCursorSettings.SetModState(GamepadCursorSettings.CursorState.Action);
                    worldInput.StartSelection = worldInput.EndSelection = worldInput.Hover;
                    worldInput.HasStartSelection = true;

                }
                else if (worldInput.HasStartSelection && !gameAction.WasReleasedThisFrame())
                {
                    worldInput.EndSelection = worldInput.Hover;
                    state.MarkHoverOccupantsForDragging(world);
                }
                else if (worldInput.HasStartSelection && gameAction.WasReleasedThisFrame())
                {
                    Game.Settings.GamepadCursorSettings.SetModState(GamepadCursorSettings.CursorState.Standard);
                    state.Interaction(world);
                    worldInput.HasStartSelection = false;
                }
                else if(gameAction.phase == InputActionPhase.Canceled)
                {
                    worldInput.HasStartSelection = false;
                }
                else
                {
                    // When the state targets occupants but not workers, the hovered entity is kept
                    // only if it shows an outline and the cursor is not mid-action; otherwise
                    // hover is cleared.
                    if (worldInput.IsHovering && !state.Interactors.HasFlag(Interactors.Worker) && (state.Interactors & InteractorHelper.Occupants()) > 0)
                    {
                        if (WorldUtil.GetFieldOccupant(world, worldInput.HoverEntity, out FieldOccupant occupant))
                        {
                            if (occupant.Hot->ShowOutline && Game.Settings.GamepadCursorSettings.GetModState() != GamepadCursorSettings.CursorState.Action)
                                Game.Settings.GamepadCursorSettings.SetModState(GamepadCursorSettings.CursorState.Hover);
                            else
                            {
                                worldInput.HoverEntity = EntityID.None;
                                Game.Settings.GamepadCursorSettings.SetModState(GamepadCursorSettings.CursorState.Standard);
                            }
                        }
                        else
                        {
                            worldInput.HoverEntity = EntityID.None;
                            Game.Settings.GamepadCursorSettings.SetModState(GamepadCursorSettings.CursorState.Standard);
                        }
                    }

                    // While idle, start and end both follow the cursor, so the next press starts
                    // from the current cell.
                    worldInput.StartSelection = worldInput.EndSelection = worldInput.Hover;
                }

            }
            else
            {
                // Swallows the release of the press that finished a click-started selection, so
                // that release does not start a new one.
                if (!worldInput.HasStartSelection && gameAction.WasReleasedThisFrame() && worldInput.SelectionInProgress)
                {
                    worldInput.SelectionInProgress = false;
                }
                else if (!worldInput.IsUsingUI && !worldInput.HasStartSelection && gameAction.WasPressedThisFrame() && !worldInput.SelectionInProgress)
                {
                    worldInput.StartSelection = worldInput.EndSelection = worldInput.Hover;
                    worldInput.HasStartSelection = true;
                    Game.Settings.GamepadCursorSettings.SetModState(GamepadCursorSettings.CursorState.Action);
                }
                else if (worldInput.HasStartSelection && !worldInput.SelectionInProgress && gameAction.WasReleasedThisFrame() && worldInput.MouseClick)
                {
                    // A click that does not drag turns the selection sticky. The end then follows
                    // the cursor without holding, and the next press runs `Interaction` in the
                    // branch below.
                    worldInput.SelectionInProgress = true;
                }
                else if ((worldInput.HasStartSelection && ((gameAction.WasReleasedThisFrame() && !worldInput.SelectionInProgress) ||
                                                           (gameAction.WasPressedThisFrame() && worldInput.SelectionInProgress))))
                {
                    state.Interaction(world);
                    worldInput.HasStartSelection = false;
                    worldInput.StartSelection = worldInput.EndSelection = worldInput.Hover;
                }
                else if (worldInput.HasStartSelection && (gameAction.IsPressed() || worldInput.SelectionInProgress))
                {
                    worldInput.EndSelection = worldInput.Hover;
                    // Within one cell of the start, the offset is recorded as a direction, e.g.
                    // start (5,5) and end (6,5) give (-1,0).
                    if (Vector2.Distance(worldInput.StartSelection.ToVector2, worldInput.EndSelection.ToVector2) <= 1)
                    {
                        worldInput.MouseClickDirection = worldInput.StartSelection.ToVector2 - worldInput.EndSelection.ToVector2;
                    }
                    
                    state.MarkHoverOccupantsForDragging(world);
                }
                else if(gameAction.phase == InputActionPhase.Canceled)
                {
                    worldInput.HasStartSelection = false;
                    worldInput.StartSelection = worldInput.EndSelection = worldInput.Hover;
                    Game.Settings.GamepadCursorSettings.SetModState(GamepadCursorSettings.CursorState.Standard);
                }
            }
        }

        // Ignored while a popup is open. The state's hook runs before the input reset and its
        // second hook after it, and only then is the mode set back to Standard.
        if (actions.ResetAction.action.triggered && !PopUpComponent.AnyPopUpOpen())
        {
            state.StateBeforeWorldReset(world);
            worldInput.Reset();
            state.StateAfterReset(world);
            world.StateManager.ChangeInteractionMode(world, InteractionMode.Standard);
        }

        if (world.Input.IsNothingSelected())
        {
            // Unscaled time, so pausing or changing game speed does not affect the count; any
            // selection sets it back to zero.
            world.Input.NothingSelectedTime += world.Time.UnscaledDeltaTime;
        }
        else
        {
            world.Input.NothingSelectedTime = 0;
        }
    }

    private static void HandleNegationstates(World world, bool toggle, InteractionState state)
    {
        WoldInput worldInput = world.Input;
        if (toggle)
        {
            if (Game.Settings.GameActionSettings.NegateToolAction.action.triggered)
                worldInput.NegationActive = !worldInput.NegationActive;
        }
        else
        {
            // In hold mode, negation is active only while the action's phase is Started.
            worldInput.NegationActive = Game.Settings.GameActionSettings.NegateToolAction.action.phase is InputActionPhase.Started;
        }

        // The state receives the negation flag every frame this method runs, whether or not the
        // flag changed.
        state.HandleNegation(world, worldInput.NegationActive);
    }


}
