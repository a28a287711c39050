/*
 * Drives the game camera each frame across three modes: Strategy, Animal and Overview. These modes
 * map to zoom anchors 1, 2 and 3 on a single Zoom value that ranges from 0 to 3.
 * UpdateCameraPosition first reads view-switch input, then HandleZoom applies scroll and key zoom
 * and may start an automatic transition. After that, HandleStrategyCameraMovement pans the ground
 * point, HandleTransitions animates a running transition and places the world map camera, and
 * UpdateSettingsBasedOnZoom derives shadows, fog, light, clip planes and UI alpha. All state lives
 * in world.CameraMovement, and TransitionTo starts transitions by capturing the pose that
 * HandleTransitions interpolates from; PreLoadInit must run first to seed positions and the map
 * diagonal.
 */
using System.Linq;
using Assets.Scripts.UI.Components;
using SettingsDisplay = Assets.Scripts.UI.Components.SettingsDisplay;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

public static class CameraMovementSystem
{
    /// <summary>
    /// Length of the diagonal of the camera's X/Z bounds rectangle, set in PreLoadInit; forced
    /// camera moves divide their remaining distance by it so the speed curve sees a fraction of the
    /// map size.
    /// </summary>
    private static float _diagonalDistance;


    public static void PreLoadInit(World world)
    {
        ref CameraMovement camera = ref world.CameraMovement;

        // The chained assignment puts both the current and the target ground point on the level
        // start, so the lerp in HandleStrategyCameraMovement has no gap to close on the first
        // frame.
        Vector3 startPosition = camera.GroundPositionTarget = camera.GroundPosition = Game.Settings.Level.StartPosition.ToWorldPosition;
        // Zoom starts above ZoomTarget, so once zoom input is allowed HandleZoom eases the view
        // from 0.9 toward 0.5, both inside the Strategy range of 0 to 1.
        camera.ZoomTarget = 0.5f;
        camera.Zoom = 0.9f;
        // All three mode fields start equal, so no transition is pending and TransitionTo ignores
        // requests for Strategy until the mode changes.
        camera.CameraMode = CameraMode.Strategy;
        camera.SourceCameraMode = CameraMode.Strategy;
        camera.TargetCameraMode = CameraMode.Strategy;

        //This makes the Camera clear the stencil after the lights pass
        //This in turn enables us to use stencil to hide lights behind objects up to the point of the lights pass
        //and properly render objects without lights afterwards (e.g. hit flash and UI)
        world.CameraMovement.PauseWorldToScreenMatrix = Game.SceneReferences.Camera.projectionMatrix * Game.SceneReferences.Camera.worldToCameraMatrix;
        Game.SceneReferences.Camera.clearStencilAfterLightingPass = true;
        Game.SceneReferences.Camera.depthTextureMode = DepthTextureMode.Depth;

        Vector3 min = new(Game.Settings.CameraSettings.MinX, 0, Game.Settings.CameraSettings.MinZ);
        Vector3 max = new(Game.Settings.CameraSettings.MaxX, 0, Game.Settings.CameraSettings.MaxZ);
        // Example: bounds X 0..30 and Z 0..40 give min - max = (-30, 0, -40) and a diagonal of 50.
        _diagonalDistance = (min - max).magnitude;
    }


    public static void Init(World world)
    {

    }


    /// <summary>
    /// The order matters: view switches and HandleZoom may call TransitionTo, which sets
    /// IsInCameraTransition before HandleTransitions runs later in the same frame, and
    /// UpdateSettingsBasedOnZoom reads the camera position after every other step has written it.
    /// </summary>
    public static void UpdateCameraPosition(World world)
    {
        bool inputAllowed = true;

        // Check if mouse is within screen bounds
        inputAllowed = Input.mousePosition.x >= 0 && Input.mousePosition.y >= 0 && Input.mousePosition.x <= Screen.width && Input.mousePosition.y <= Screen.height;
        inputAllowed &= Application.isFocused;

        // A disabled camera returns before any step, so transitions, the world map camera and the
        // zoom-based render settings also freeze while this flag is set.
        if (world.CameraMovement.MovementDisabled)
        {
            return;
        }

        GameActionSettings gameActionSettings = Game.Settings.GameActionSettings;

        // The cycling action is checked first; when it fires, the direct view actions are not read
        // in the same frame.
        if (gameActionSettings.SwitchViewAction.action.triggered && inputAllowed)
        {
            int targetedMode = (int)world.CameraMovement.TargetCameraMode;
            float switchRead = gameActionSettings.SwitchViewAction.action.ReadValue<float>();
            // Rounding away from zero turns any partial axis value into a whole step, e.g. 0.3
            // becomes 1 and -0.3 becomes -1.
            if (switchRead < 0)
            {
                switchRead = Mathf.FloorToInt(switchRead);
            }
            if (switchRead > 0)
            {
                switchRead = Mathf.CeilToInt(switchRead);
            }
            // The sum wraps forward under % 3, e.g. 2 + 1 gives 0, but C#'s % keeps the sign of a
            // negative sum, so 0 - 1 gives -1, which the range check below refuses.
            int nextTargetedMode = (int)((targetedMode + switchRead) % 3);

            // Stepping to the mode already targeted is skipped, and TransitionTo also returns
            // early while a transition is running.
            if (nextTargetedMode != targetedMode && nextTargetedMode >= 0 && nextTargetedMode < 3)
            {
                TransitionTo(world, (CameraMode)nextTargetedMode);
            }
        }
        else if (inputAllowed)
        {
            if (gameActionSettings.StrategyViewAction.action.triggered)
            {
                TransitionTo(world, CameraMode.Strategy);
            }
            else if (gameActionSettings.AnimalViewAction.action.triggered)
            {
                TransitionTo(world, CameraMode.Animal);
            }
            else if (gameActionSettings.WorldViewAction.action.triggered)
            {
                TransitionTo(world, CameraMode.Overview);
            }
        }


        ref CameraMovement cameraMovement = ref world.CameraMovement;

        HandleZoom(world, inputAllowed);
        // Panning runs only in Strategy and outside a transition; in other modes and during
        // transitions this method leaves the ground point alone.
        if (!cameraMovement.IsInCameraTransition && cameraMovement.CameraMode == CameraMode.Strategy)
        {
            HandleStrategyCameraMovement(world, inputAllowed);
        }

        HandleTransitions(world);
        UpdateSettingsBasedOnZoom(world);

    }

    /// <summary>
    /// Fog and light use the camera's actual distance from CameraClosestPosition, normalised by the
    /// distance from there to OverviewCameraTarget, while shadows, clip planes and UI alpha use the
    /// Zoom value.
    /// </summary>
    private static void UpdateSettingsBasedOnZoom(World world)
    {
        ref CameraMovement cameraMovement = ref world.CameraMovement;

        CameraSettings cameraSettings = Game.Settings.CameraSettings;
        SceneReferences scene = Game.SceneReferences;

        PostProcessProfile profile = Game.Settings.PostProcesssProfile;

        // Shadow projection and cascade count are reapplied every frame, overriding whatever the
        // active quality level set.
        QualitySettings.shadowProjection = ShadowProjection.StableFit;
        QualitySettings.shadowCascades = 4;

        float maxCameraDistanceToTarget = Vector3.Distance(Game.SceneReferences.CameraClosestPosition.position, Game.SceneReferences.OverviewCameraTarget.position);
        float currentCameraDistanceToTarget = Vector3.Distance(Game.SceneReferences.CameraClosestPosition.position, Game.SceneReferences.Camera.transform.position);
        // Example: with 100 units between the closest position and the overview target and the
        // camera 25 units from the closest position, distanceDiff is 0.25; at 100 or more it is
        // clamped to 1.
        float distanceDiff = Mathf.Clamp01(Mathf.InverseLerp(0, maxCameraDistanceToTarget, currentCameraDistanceToTarget));

        // Shadow distance and ambient light follow whichever camera is active; when neither is
        // active, both keep their previous values.
        if (Game.SceneReferences.Camera.isActiveAndEnabled)
        {
            QualitySettings.shadowDistance = cameraSettings.ShadowDistanceCurve.Evaluate(cameraMovement.Zoom);
            RenderSettings.ambientLight = world.BiomeTrack.CurrentLightData.AmbientColor;
        }
        else if (Game.SceneReferences.WorldMapCamera.isActiveAndEnabled)
        {
            QualitySettings.shadowDistance = Game.Settings.WorldMapSettings.ShadowDistance;
            RenderSettings.ambientLight = Game.Settings.WorldMapSettings.AmbientColor;
        }

        // The same far plane goes to the main camera and both helper cameras so their depth ranges
        // stay in step.
        float targetFarClipPlane = cameraSettings.FarClipPlaneCurve.Evaluate(cameraMovement.Zoom);
        scene.Camera.farClipPlane = targetFarClipPlane;
        scene.FlatGroundAndSkyCamera.farClipPlane = targetFarClipPlane;
        scene.PlateauZPreparationCamera.farClipPlane = targetFarClipPlane;

        float fogWeight = cameraSettings.FogDistanceMultiplierCurve.Evaluate(distanceDiff);
        float lightWeight = cameraSettings.LightIntensityCurve.Evaluate(distanceDiff);

        // Fog start and end are scaled by the same weight, so the biome's fog band keeps its
        // proportions as it moves with the camera.
        RenderSettings.fogStartDistance = world.BiomeTrack.CurrentLightData.FogStartDistance * fogWeight;
        RenderSettings.fogEndDistance = world.BiomeTrack.CurrentLightData.FogEndDistance * fogWeight;
        Game.SceneReferences.PrimaryLight.intensity = world.BiomeTrack.CurrentLightData.LightIntensity * lightWeight;

        // UI alpha is pushed only while the UI is shown, so a hidden UI keeps its last alpha until
        // it is shown again.
        if (!Game.SceneReferences.UIRoot.UIHidden)
        {
            Game.SceneReferences.UIRoot.SetAnimalUIAlpha(cameraSettings.AnimalUITransparencyCurve.Evaluate(cameraMovement.Zoom));
            Game.SceneReferences.UIRoot.SetStategyUiAlpha(cameraSettings.StrategyUITransparencyCurve.Evaluate(cameraMovement.Zoom));
            Game.SceneReferences.UIRoot.SetWorldMapUIAlpha(cameraSettings.WorldMapUITransparencyCurve.Evaluate(cameraMovement.Zoom));
        }
    }

    /// <summary>
    /// Advances a running transition, then every frame chooses between the main camera and the
    /// world map camera and places the world map camera from Zoom.
    /// </summary>
    private static void HandleTransitions(World world)
    {
        ref CameraMovement cameraMovement = ref world.CameraMovement;
        CameraSettings cameraSettings = Game.Settings.CameraSettings;
        SceneReferences scene = Game.SceneReferences;

        if (cameraMovement.IsInCameraTransition)
        {
            // These defaults apply when no CameraTransitions entry matches the source and target:
            // zoom heads for 1 at speed 1 and, with null curves, the camera pose is left
            // untouched.
            float targetZoom = 1;
            float moveSpeed = 1;
            AnimationCurve angleCurve = null;
            AnimationCurve distanceCurve = null;

            Vector3 targetCameraPosition = cameraMovement.OriginalPosition;
            Quaternion targetCameraRotation = cameraMovement.OriginalRotation;

            Vector3 originalCameraPosition = cameraMovement.OriginalPosition;
            Quaternion originalCameraRotation = cameraMovement.OriginalRotation;

            // Only the first entry matching the source and target mode pair is used.
            for (int i = 0; i < cameraSettings.CameraTransitions.Count; ++i)
            {
                CameraTransitionSetting setting = cameraSettings.CameraTransitions[i];

                if (setting.Source == cameraMovement.SourceCameraMode && setting.Target == cameraMovement.TargetCameraMode)
                {
                    moveSpeed = setting.Speed;
                    angleCurve = setting.AngleCurve;
                    distanceCurve = setting.DistanceCurve;

                    switch (cameraMovement.TargetCameraMode)
                    {
                        case CameraMode.Strategy:
                            // The Strategy target pose is recomputed every frame from the current
                            // GroundPosition, so it follows the ground point while the transition
                            // plays.
                            targetZoom = Mathf.Min(1, cameraMovement.StrategyCameraZoom);
                            CalculateStrategyCameraPosition(world, targetZoom, out Vector3 targetPosition, out Quaternion targetRotation);
                            targetCameraPosition = targetPosition;
                            targetCameraRotation = targetRotation;
                            break;
                        case CameraMode.Animal:
                            targetZoom = 2;
                            targetCameraPosition = scene.AnimalViewCameraTarget.position;
                            targetCameraRotation = scene.AnimalViewCameraTarget.rotation;
                            break;

                        case CameraMode.Overview:
                            targetZoom = 3;
                            targetCameraPosition = scene.OverviewCameraTarget.position;
                            targetCameraRotation = scene.OverviewCameraTarget.rotation;
                            break;

                        default:
                            break;
                    }

                    break;
                }
            }

            cameraMovement.ZoomTarget = targetZoom;
            // ZoomDistance is the zoom span set by TransitionTo, and multiplying the step by it
            // makes long and short transitions take about the same time. Example at speed 1:
            // Overview 3 to Animal 2 is span 1, about one second; Overview 3 to a Strategy zoom of
            // 0.4 is span 2.6, also about one second. Spans under 0.5 are raised to 0.5, so a 0.2
            // span takes about 0.4 seconds.
            world.CameraMovement.ZoomDistance = Mathf.Clamp(world.CameraMovement.ZoomDistance, 0.5f, 3);
            cameraMovement.Zoom = Mathf.MoveTowards(cameraMovement.Zoom, cameraMovement.ZoomTarget, moveSpeed * world.Time.UnscaledDeltaTime * world.CameraMovement.ZoomDistance);

            // Within 0.001 of the target the transition ends: CameraMode takes the target mode and
            // ZoomDistance is reset to 1.
            if (Mathf.Abs(cameraMovement.Zoom - cameraMovement.ZoomTarget) <= 0.001f)
            {
                cameraMovement.CameraMode = cameraMovement.TargetCameraMode;
                cameraMovement.IsInCameraTransition = false;
                world.CameraMovement.ZoomDistance = 1;
            }

            if (angleCurve != null && distanceCurve != null)
            {
                // Progress is the fraction of the zoom travelled from OriginalZoom to ZoomTarget,
                // e.g. 1 to 3 with Zoom at 2 gives 0.5. The two curves then shape position and
                // rotation separately, starting from the pose captured in TransitionTo. Because
                // this runs after the end check, the pose is still written on the final frame.
                float lerpWeight = Mathf.Abs(Mathf.InverseLerp(cameraMovement.OriginalZoom, cameraMovement.ZoomTarget, cameraMovement.Zoom));
                float distanceWeight = distanceCurve.Evaluate(lerpWeight);
                float angleWeight = angleCurve.Evaluate(lerpWeight);

                Vector3 translatedPosition = Vector3.Lerp(originalCameraPosition, targetCameraPosition, distanceWeight);
                Quaternion translatedRotation = Quaternion.Lerp(originalCameraRotation, targetCameraRotation, angleWeight);

                scene.Camera.transform.position = translatedPosition;
                scene.Camera.transform.rotation = translatedRotation;
                world.CameraMovement.CurrentRotation = translatedRotation;
            }
        }

        // This camera switch runs every frame, not only during transitions; below the threshold
        // the world map's selection and hover are cleared.
        if (cameraMovement.Zoom >= cameraSettings.WorldMapCameraSwitchThreshold)
        {
            Game.SceneReferences.Camera.gameObject.SetActive(false);
            Game.SceneReferences.WorldMapCamera.gameObject.SetActive(true);
        }
        else
        {
            world.WorldMap.SelectedObject = null;
            world.WorldMap.HoveredObject = null;
            Game.SceneReferences.Camera.gameObject.SetActive(true);
            Game.SceneReferences.WorldMapCamera.gameObject.SetActive(false);
        }

        // t maps Zoom from the switch threshold up to 3 onto 0..1, e.g. a threshold of 2.5 and
        // Zoom 2.75 give 0.5; below the threshold t is 0.
        float t = Mathf.Clamp01(Mathf.InverseLerp(cameraSettings.WorldMapCameraSwitchThreshold, 3, cameraMovement.Zoom));
        float lerpedHorizontalOffset = cameraSettings.OverviewDistancePlaneCurve.Evaluate(t);
        float lerpedHeightOffset = cameraSettings.OverviewHeightCurve.Evaluate(t);

        // Horizontal and vertical placement use separate curves over the same close-to-far
        // segment: x and z come from one lerp, y from the other.
        Vector3 horizontalWMCTargetPosition = Vector3.Lerp(Game.SceneReferences.WorldMapCameraCloseTarget.position, Game.SceneReferences.WorldMapCameraFarTarget.position, lerpedHorizontalOffset);
        Vector3 heightWMCTargetPosition = Vector3.Lerp(Game.SceneReferences.WorldMapCameraCloseTarget.position, Game.SceneReferences.WorldMapCameraFarTarget.position, lerpedHeightOffset);
        Vector3 lerpedWMCTargetPosition = new(horizontalWMCTargetPosition.x, heightWMCTargetPosition.y, horizontalWMCTargetPosition.z);
        Game.SceneReferences.WorldMapCamera.transform.position = lerpedWMCTargetPosition;


        float lerpedCameraTargetHeightOffset = Mathf.Lerp(cameraSettings.OverviewTargetHeightClose, cameraSettings.OverviewTargetHeightFar, t);
        // The world map camera looks at the player's map position, raised by a height that moves
        // from the close value to the far value with t.
        Vector3 actualCameraTargetPosition = new(world.WorldMap.PlayerPosition.x, lerpedCameraTargetHeightOffset, world.WorldMap.PlayerPosition.z);

        // WorldMapCam
        Vector3 directionToActualCameraTarget = (actualCameraTargetPosition - lerpedWMCTargetPosition).normalized;
        Game.SceneReferences.WorldMapCamera.transform.rotation = Quaternion.LookRotation(directionToActualCameraTarget);
        // Shaders receive the same 0..1 world map zoom factor.
        Shader.SetGlobalFloat("_WorldmapZoom", t);
    }

    /// <summary>
    /// Applies manual zoom input to ZoomTarget and Zoom, poses the camera between mode anchors, and
    /// starts an automatic transition when Zoom crosses a configured threshold.
    /// </summary>
    private static void HandleZoom(World world, bool inputAllowed)
    {
        ref CameraMovement cameraMovement = ref world.CameraMovement;
        SceneReferences scene = Game.SceneReferences;
        CameraSettings cameraSettings = Game.Settings.CameraSettings;
        GameActionSettings gameActionSettings = Game.Settings.GameActionSettings;

        // Manual zoom and the start of automatic transitions need no running transition, allowed
        // input, UI permission, and the pointer off the log.
        bool inAllowedSituation = !cameraMovement.IsInCameraTransition
                            && inputAllowed
                            && UISystem.IsCameraZoomingAllowed()
                            && !InputSystem.IsMouseOverLogfile(world);

        // This is the current mode's anchor: 1 for Strategy, 2 for Animal, 3 for Overview, and 0
        // for anything else.
        float targetZoom = GetZoomTargetValue(cameraMovement.CameraMode);

        if (inAllowedSituation)
        {
            float limitedZoomMouseInput = gameActionSettings.LimitedZoomAction.action.ReadValue<float>() * cameraSettings.KeyboardZoomSpeed;
            // Scroll input is zero on a gamepad; otherwise the wheel delta is divided by 100 and
            // scaled through a curve of the sensitivity setting.
            float scrollMouseInput = UISystem.GetCurrentInputDeviceType() == InputDeviceType.Gamepad ? 0 : Input.mouseScrollDelta.y / 100 * cameraSettings.ZoomSensitivityCurve.Evaluate(GameSettings.Instance.ScrollSensitivity);
            // With the normal setting, a positive wheel delta lowers ZoomTarget; the inverted
            // setting flips the sign.
            float scrollDirection = GameSettings.Instance.ScrollDir == SettingsDisplay.EScrollDirection.Inverted ? 1 : -1;

            scrollMouseInput *= scrollDirection;
            float zoomInput = limitedZoomMouseInput + scrollMouseInput;

            cameraMovement.ZoomTarget += zoomInput;
            // 0 to 3 is the whole zoom range: Strategy uses 0..1, and 2 and 3 are the Animal and
            // Overview anchors.
            cameraMovement.ZoomTarget = Mathf.Clamp(cameraMovement.ZoomTarget, 0, 3);

            // Reduce zoom-speed between transitions based on distance to the transition
            if (cameraMovement.ZoomTarget > targetZoom && targetZoom < 3)
            {
                // Example: anchor 1, ZoomTarget 1.3, resistance 2 and a 0.02 s frame pull the
                // target back to 1.26. The target is never pulled past the anchor, so input must
                // outpace the pull to reach a transition threshold.
                cameraMovement.ZoomTarget -= world.Time.UnscaledDeltaTime * cameraSettings.MouseWheelTransitionResistance;
                cameraMovement.ZoomTarget = Mathf.Max(cameraMovement.ZoomTarget, targetZoom);
            }
            else if (cameraMovement.ZoomTarget < targetZoom && targetZoom > 1)
            {
                // The mirrored pull lifts a target that is below the anchor; Strategy at anchor 1
                // is exempt, which leaves 0..1 free for its own zooming.
                cameraMovement.ZoomTarget += world.Time.UnscaledDeltaTime * cameraSettings.MouseWheelTransitionResistance;
                cameraMovement.ZoomTarget = Mathf.Min(cameraMovement.ZoomTarget, targetZoom);
            }

            // Zoom chases ZoomTarget by a fraction scaled with the frame time, which smooths
            // manual zoom.
            cameraMovement.Zoom = Mathf.Lerp(cameraMovement.Zoom, cameraMovement.ZoomTarget, cameraSettings.ManualZoomSmoothing * world.Time.UnscaledDeltaTime);
        }

        // Determine automatic transitions
        for (int i = 0; i < cameraSettings.CameraTransitions.Count; ++i)
        {
            CameraTransitionSetting setting = cameraSettings.CameraTransitions[i];

            // Only transitions that leave the current mode and are marked automatic are
            // considered.
            if (setting.Source == cameraMovement.CameraMode && setting.HasAutomaticTransition)
            {
                // The camera is posed toward a transition only when Zoom and that transition's
                // threshold lie on the same side of the anchor, so only the transition in the
                // direction Zoom has moved shapes the pose.
                if (cameraMovement.Zoom <= targetZoom && setting.Threshold <= targetZoom
                || cameraMovement.Zoom >= targetZoom && setting.Threshold >= targetZoom)
                {
                    // The weight is Zoom's place between the two anchors, e.g. Strategy 1 to
                    // Animal 2 with Zoom 1.2 gives 0.2, which the transition's curves turn into
                    // position and rotation blends.
                    float lerpWeight = Mathf.Abs(Mathf.InverseLerp(GetZoomTargetValue(setting.Source), GetZoomTargetValue(setting.Target), cameraMovement.Zoom));
                    GetZoomTargetPositionRotation(world, setting.Source, out Vector3 currWPOS, out Quaternion currWROT);
                    GetZoomTargetPositionRotation(world, setting.Target, out Vector3 nextWPOS, out Quaternion nextWROT);

                    float distanceWeight = setting.DistanceCurve.Evaluate(lerpWeight);
                    float angleWeight = setting.AngleCurve.Evaluate(lerpWeight);

                    Vector3 translatedPosition = Vector3.Lerp(currWPOS, nextWPOS, distanceWeight);
                    Quaternion translatedRotation = Quaternion.Lerp(currWROT, nextWROT, angleWeight);

                    scene.Camera.transform.position = translatedPosition;
                    scene.Camera.transform.rotation = translatedRotation;
                    world.CameraMovement.CurrentRotation = translatedRotation;
                }

                if (inAllowedSituation)
                {
                    bool startTransition = false;

                    // Threshold types other than the two handled here never start a transition.
                    switch (setting.ThresholdCheck)
                    {
                        case EThresholdType.GreaterThan:
                            startTransition = cameraMovement.Zoom > setting.Threshold;
                            break;
                        case EThresholdType.SmallerThan:
                            startTransition = cameraMovement.Zoom < setting.Threshold;
                            break;
                    }
                    if (startTransition)
                    {
                        // The threshold, not the current Zoom, is passed as the starting zoom so
                        // the transition span is measured from it; returning stops the loop, so at
                        // most one transition starts per frame.
                        TransitionTo(world, setting.Target, setting.Threshold);
                        return;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Resolves a mode's resting pose: the Strategy pose at anchor zoom 1 around the current ground
    /// point, or the Animal or Overview scene targets; any other mode yields the origin and
    /// identity.
    /// </summary>
    private static void GetZoomTargetPositionRotation(World world, CameraMode mode, out Vector3 position, out Quaternion rotation)
    {
        SceneReferences scene = Game.SceneReferences;
        position = Vector3.zero;
        rotation = Quaternion.identity;

        switch (mode)
        {
            case CameraMode.Strategy:
                CalculateStrategyCameraPosition(world, GetZoomTargetValue(CameraMode.Strategy), out Vector3 sPOS, out Quaternion sROT);
                position = sPOS;
                rotation = sROT;
                break;
            case CameraMode.Animal:
                position = scene.AnimalViewCameraTarget.position;
                rotation = scene.AnimalViewCameraTarget.rotation;
                break;
            case CameraMode.Overview:
                position = scene.OverviewCameraTarget.position;
                rotation = scene.OverviewCameraTarget.rotation;
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// HandleZoom, GetZoomTargetPositionRotation and the automatic-transition weights rely on this
    /// mapping, and HandleTransitions and TransitionTo use the same 2 and 3 for Animal and
    /// Overview.
    /// </summary>
    private static float GetZoomTargetValue(CameraMode mode)
    {
        switch (mode)
        {
            case CameraMode.Strategy:
                return 1;
            case CameraMode.Animal:
                return 2;
            case CameraMode.Overview:
                return 3;
            default:
                return 0;
        }
    }

    /// <summary>
    /// Moves the Strategy ground point from a mouse drag, a forced move or cursor input, in that
    /// priority, then builds the camera pose from the ground point and Zoom.
    /// </summary>
    private static void HandleStrategyCameraMovement(World world, bool inputAllowed)
    {
        ref CameraMovement cameraMovement = ref world.CameraMovement;
        CameraSettings cameraSettings = Game.Settings.CameraSettings;
        SceneReferences scene = Game.SceneReferences;
        GameActionSettings gameActionSettings = Game.Settings.GameActionSettings;

        // Movement direction -- calculated from keyboard input
        Vector3 keyboardDirection = Vector3.zero;

        //Is dragging / just stopped dragging
        bool wasDragging = cameraMovement.IsDraggingWithMouse;

        //Key Events
        bool keyboardTriggered = gameActionSettings.MiddleClickAction.action.triggered && inputAllowed;
        // keyboardTriggered above comes from the middle-click action, so either a left click or a
        // middle click can start a drag.
        bool leftClickTriggered = gameActionSettings.LeftClickAction.action.triggered && inputAllowed;
        bool rightClickTriggered = gameActionSettings.RightClickAction.action.triggered && inputAllowed;
        bool wasdTriggered = gameActionSettings.StrategyCursorAction.action.triggered && inputAllowed;

        //For specific states, camera drag needs to be disabled
        Assets.Scripts.Systems.InteractionStates.InteractionState state = world.StateManager.GetCurrentState();
        // Interaction states with IgnoreMouseDrag suppress drags started by a left click; a middle
        // click alone still starts one.
        bool dragIgnoreSituation = leftClickTriggered && state.IgnoreMouseDrag;

        // Drag
        if (leftClickTriggered || keyboardTriggered)
        {
            // The press position is recorded even over UI, but a drag begins only when the pointer
            // is off the UI.
            cameraMovement.MouseDownPosition = Input.mousePosition;

            if (!world.Input.IsOverUI && cameraMovement.CameraMode == CameraMode.Strategy)
            {
                cameraMovement.IsDraggingWithMouse = !dragIgnoreSituation;
            }
        }

        if (cameraMovement.IsDraggingWithMouse)
        {
            // Releasing either button ends the drag, whichever button started it.
            if (gameActionSettings.LeftClickAction.action.WasReleasedThisFrame() || gameActionSettings.MiddleClickAction.action.WasReleasedThisFrame())
            {
                cameraMovement.IsDraggingWithMouse = false;
            }

            // End drag if escape, or focus loss
            if (Input.GetKey(KeyCode.Escape) || !inputAllowed)
            {
                cameraMovement.IsDraggingWithMouse = false;
            }
        }

        // UI mouse interaction is toggled only on the frame the drag state changes, and stays off
        // while dragging.
        if (wasDragging != cameraMovement.IsDraggingWithMouse)
        {
            UISystem.EnableMouseInteraction(world, !cameraMovement.IsDraggingWithMouse);
        }

        if (cameraMovement.IsDraggingWithMouse)
        {
            // Mouse Drag
            Vector3 mouseDownWorldPosition = ScreenToFlatworld(scene.Camera, cameraMovement.MouseDownPosition);
            // Both points are projected onto the y = 0 plane, so the ground under the cursor stays
            // under it as the camera moves the opposite way. MouseDownPosition is reset each
            // frame, so the delta covers one frame only.
            Vector3 mouseDelta = ScreenToFlatworld(scene.Camera, Input.mousePosition) - mouseDownWorldPosition;

            // Example: MaxPanSpeed 50 and a 0.02 s frame cap one frame's drag at 1 world unit.
            mouseDelta = Vector3.ClampMagnitude(mouseDelta, cameraSettings.MaxPanSpeed * world.Time.UnscaledDeltaTime);

            cameraMovement.GroundPosition -= mouseDelta;
            cameraMovement.GroundPositionTarget = cameraMovement.GroundPosition;
            cameraMovement.MouseDownPosition = Input.mousePosition;
            cameraMovement.IsForcedMoving = false; //interrupt when user drags
            cameraMovement.ForcedMovingID = EntityID.None;
        }
        else if (cameraMovement.IsForcedMoving)
        {
            // A followed transform refreshes the target from its position each frame. Otherwise a
            // worker id refreshes it from the worker's 2D position mapped to x and z, and any
            // other target stays where it was set.
            if (cameraMovement.IsForcedMovingTarget)
            {
                cameraMovement.ForcedTargetPosition = world.CameraMovement.ForcedMovingTarget.position;
            }
            else
            {
                if (cameraMovement.ForcedMovingID != EntityID.None &&
                                cameraMovement.ForcedMovingID.Type == EntityType.Worker &&
                                world.GetWorker(cameraMovement.ForcedMovingID, out Worker w))
                {
                    cameraMovement.ForcedTargetPosition = new Vector3(w.Position.x, 0, w.Position.y);
                }
            }
            Vector3 diff = cameraMovement.GroundPosition - cameraMovement.ForcedTargetPosition;

            // Speed comes from a curve over the remaining distance as a fraction of the map
            // diagonal, e.g. 25 units on a 50-unit diagonal evaluates the curve at 0.5. The
            // clamped step never overshoots the target.
            diff = Vector3.ClampMagnitude(diff, cameraSettings.ForcedCameraMovmentDistanceSpeed.Evaluate(diff.magnitude / _diagonalDistance) * world.Time.UnscaledDeltaTime);

            cameraMovement.GroundPosition -= diff;
            cameraMovement.GroundPositionTarget = cameraMovement.GroundPosition;

            // Arrival ends the move only when no entity id is followed; with an id, the move keeps
            // following until right click or cursor input, and a drag also cancels it above.
            // Unity's Vector3 == compares within a small tolerance.
            if (cameraMovement.GroundPositionTarget == cameraMovement.ForcedTargetPosition && cameraMovement.ForcedMovingID == EntityID.None || rightClickTriggered || wasdTriggered)
            {
                // Stop moving if we're there, or if the player is moving themselves.
                cameraMovement.IsForcedMoving = false;
                cameraMovement.ForcedMovingID = EntityID.None;
                world.CameraMovement.IsForcedMovingTarget = false;
                world.CameraMovement.ForcedMovingTarget = null;
            }

        }
        else if (inputAllowed)
        {
            // Keyboard Movement
            Vector2 value = gameActionSettings.StrategyCursorAction.action.ReadValue<Vector2>();
            // Cursor input is read only when neither dragging nor force-moving, so
            // keyboardDirection stays zero in those cases.
            keyboardDirection = new(value.x, 0, value.y);

            if (UISystem.GetCurrentInputDeviceType() == InputDeviceType.Gamepad)
            {
                // Gamepad stick input pans at 60 percent speed.
                keyboardDirection *= 0.6f;
            }
        }

        // Pan speed on each axis depends on Zoom through a separate curve.
        Vector3 zoomBasedCameraMoveSpeed = new(cameraSettings.PanSpeedHorizontal.Evaluate(cameraMovement.Zoom), 0, cameraSettings.PanSpeedVertical.Evaluate(cameraMovement.Zoom));
        Vector3 deltaPosition = Vector3.Scale(keyboardDirection, zoomBasedCameraMoveSpeed * world.Time.UnscaledDeltaTime);

        cameraMovement.GroundPositionTarget += deltaPosition;
        // The target is clamped to the camera bounds before the current ground point eases toward
        // it.
        cameraMovement.GroundPositionTarget = new Vector3(Mathf.Clamp(cameraMovement.GroundPositionTarget.x, cameraSettings.MinX, cameraSettings.MaxX), cameraMovement.GroundPositionTarget.y, Mathf.Clamp(cameraMovement.GroundPositionTarget.z, cameraSettings.MinZ, cameraSettings.MaxZ));
        // Easing by 6 times the frame time closes roughly that fraction of the gap each frame,
        // e.g. about 12 percent at 50 fps. Drags and forced moves set the target equal to the
        // ground point, so this easing mainly smooths cursor input.
        cameraMovement.GroundPosition = Vector3.Lerp(cameraMovement.GroundPosition, cameraMovement.GroundPositionTarget, 6 * world.Time.UnscaledDeltaTime);
        // Clamping again keeps the ground point inside the bounds even when a drag or forced move
        // carried it outside.
        cameraMovement.GroundPosition = new Vector3(Mathf.Clamp(cameraMovement.GroundPosition.x, cameraSettings.MinX, cameraSettings.MaxX), cameraMovement.GroundPosition.y, Mathf.Clamp(cameraMovement.GroundPosition.z, cameraSettings.MinZ, cameraSettings.MaxZ));

        CalculateStrategyCameraPosition(world, cameraMovement.Zoom, out Vector3 cameraPosition, out Quaternion cameraRotation);

        // Above 1, Zoom has been pushed past the Strategy anchor, against the resistance in
        // HandleZoom, so the pose blends toward the Animal view with weight Zoom - 1, e.g. 1.25
        // gives 0.25. First requires a Strategy-to-Animal entry in CameraTransitions and throws if
        // there is none.
        if (cameraMovement.Zoom > 1)
        {
            float lerpWeight = cameraMovement.Zoom - 1;
            CameraTransitionSetting zoomIn1Setting = cameraSettings.CameraTransitions.First((ct) => ct.Source == CameraMode.Strategy && ct.Target == CameraMode.Animal);
            float distanceWeight = zoomIn1Setting.DistanceCurve.Evaluate(lerpWeight);
            float angleWeight = zoomIn1Setting.AngleCurve.Evaluate(lerpWeight);

            cameraPosition = Vector3.Lerp(cameraPosition, scene.AnimalViewCameraTarget.position, distanceWeight);
            cameraRotation = Quaternion.Lerp(cameraRotation, scene.AnimalViewCameraTarget.rotation, angleWeight);
        }

        scene.Camera.transform.position = cameraPosition;
        scene.Camera.transform.rotation = cameraRotation;
        world.CameraMovement.CurrentRotation = cameraRotation;
    }



    /// <summary>
    /// Starts a forced move to a map position given as x and z, switching to Strategy first when
    /// needed. A worker id is tracked each frame, and any id other than EntityID.None keeps the
    /// move active until the player drags, right clicks or uses cursor input.
    /// </summary>
    public static void MoveCameraTowardsOccupantPosition(World world, Vector2 position, EntityID follow)
    {
        if (world.CameraMovement.CameraMode != CameraMode.Strategy)
        {
            TransitionTo(world, CameraMode.Strategy);
        }

        world.CameraMovement.ForcedTargetPosition = new(position.x, 0, position.y);
        world.CameraMovement.IsForcedMoving = true;
        world.CameraMovement.ForcedMovingID = follow;
    }

    /// <summary>
    /// Follows a transform without switching mode: HandleStrategyCameraMovement rereads
    /// target.position each frame, and unless id is EntityID.None the move ends only on player
    /// input.
    /// </summary>
    public static void MoveCameraTowardsTransform(World world, EntityID id, Transform target)
    {
        world.CameraMovement.ForcedTargetPosition = target.position;
        world.CameraMovement.IsForcedMoving = true;
        world.CameraMovement.ForcedMovingID = id;
        world.CameraMovement.ForcedMovingTarget = target;
        world.CameraMovement.IsForcedMovingTarget = true;
    }

    /// <summary>
    /// Targets the centre of the occupant's footprint, its world position plus half its size, e.g.
    /// size 2 by 4 adds (1, 0, 2). If the occupant is not found, only the mode switch happens.
    /// </summary>
    public static void MoveCameraTowardsOccupant(World world, FieldOccupantID id)
    {
        if (world.CameraMovement.CameraMode != CameraMode.Strategy)
        {
            TransitionTo(world, CameraMode.Strategy);
        }

        if (world.GetFieldOccupant(id, out FieldOccupant occupant))
        {
            world.CameraMovement.ForcedTargetPosition = occupant.Position.ToWorldPosition + (new Vector3(occupant.Settings.Size.X, 0, occupant.Settings.Size.Y) / 2);
            world.CameraMovement.IsForcedMoving = true;
            world.CameraMovement.ForcedMovingID = (EntityID)id;
        }
    }


    /// <summary>
    /// The shake is consumed in CalculateStrategyCameraPosition, so it shows only in poses built
    /// there.
    /// </summary>
    public static void StartCameraShake(World world)
    {
        world.CameraMovement.RemainingCameraShakeTime = Game.Settings.CameraSettings.CameraShakeTime;
    }

    /// <summary>
    /// Builds the Strategy camera pose from the ground point: distance and pitch come from curves
    /// over zoom clamped to 0..1, and the camera sits back along its viewing direction from the
    /// ground point.
    /// </summary>
    private static void CalculateStrategyCameraPosition(World world, float zoom, out Vector3 position, out Quaternion rotation)
    {
        CameraMovement cameraMovement = world.CameraMovement;
        CameraSettings cameraSettings = Game.Settings.CameraSettings;

        float sanitizedZoom = Mathf.Clamp(zoom, 0, 1);

        float distance = cameraSettings.StrategyCameraDistance.Evaluate(sanitizedZoom);
        float cameraAngle = cameraSettings.StrategyCameraAngle.Evaluate(sanitizedZoom);
        float distanceAngle = cameraAngle * Mathf.Deg2Rad;

        // direction is the forward vector of a camera pitched down by cameraAngle degrees about
        // the x axis. For example, 45 degrees and distance 10 put the camera at the ground point
        // plus (0, 7.07, -7.07) before the height offset, and 90 degrees puts it straight above.
        Vector3 direction = new(
            0,
            -Mathf.Sin(distanceAngle),
            Mathf.Cos(distanceAngle)
        );
        direction.Normalize();

        position = cameraMovement.GroundPosition - direction * distance;
        position = new Vector3(position.x, position.y + cameraSettings.StrategyCameraHeightOffset, position.z);
        rotation = Quaternion.AngleAxis(cameraAngle, Vector3.right);

        if (cameraMovement.RemainingCameraShakeTime > 0)
        {
            cameraMovement.RemainingCameraShakeTime -= world.Time.DeltaTime;

            // The shake weight rises from 0 to 1 as the remaining time falls from CameraShakeTime
            // to 0; the countdown uses world.Time.DeltaTime rather than UnscaledDeltaTime.
            float weight = Mathf.Clamp01(Mathf.InverseLerp(cameraSettings.CameraShakeTime, 0, cameraMovement.RemainingCameraShakeTime));
            float moveX = cameraSettings.CameraShakeAnimationCurveX.Evaluate(weight) * cameraSettings.CameraShakeAmplitude.x;
            float moveY = cameraSettings.CameraShakeAnimationCurveY.Evaluate(weight) * cameraSettings.CameraShakeAmplitude.y;

            // The x and y shake offsets are rotated by the pitch about the camera's right axis so
            // they lie in the camera's view plane.
            position += Quaternion.AngleAxis(cameraAngle, Game.SceneReferences.Camera.transform.right) * new Vector3(moveX, moveY);
        }
    }

    /// <summary>
    /// Projects a screen point onto the horizontal plane through the origin; when the ray is
    /// parallel to that plane or points away from it, Plane.Raycast fails and the origin is
    /// returned.
    /// </summary>
    private static Vector3 ScreenToFlatworld(Camera camera, Vector3 screenPosition)
    {
        Plane plane = new(Vector3.up, Vector3.zero);
        Ray ray = camera.ScreenPointToRay(screenPosition);

        if (plane.Raycast(ray, out float distance))
        {
            return ray.GetPoint(distance);
        }

        return Vector3.zero;
    }

    /// <summary>
    /// Uses the current Zoom as the starting zoom for the transition span.
    /// </summary>
    public static void TransitionTo(World world, CameraMode targetMode)
    {
        TransitionTo(world, targetMode, world.CameraMovement.Zoom);
    }
    /// <summary>
    /// Requests for the current mode, and any request while a transition is running, are ignored.
    /// </summary>
    public static void TransitionTo(World world, CameraMode targetMode, float sourceZoom)
    {
        if (world.CameraMovement.CameraMode == targetMode)
        {
            return;
        }

        if (world.CameraMovement.IsInCameraTransition)
        {
            return;
        }

        SceneReferences scene = Game.SceneReferences;

        world.CameraMovement.IsInCameraTransition = true;
        // The starting pose and zoom are captured so HandleTransitions can interpolate from them.
        world.CameraMovement.OriginalPosition = scene.Camera.transform.position;
        world.CameraMovement.OriginalRotation = scene.Camera.transform.rotation;
        world.CameraMovement.OriginalZoom = world.CameraMovement.Zoom;

        if (world.CameraMovement.CameraMode == CameraMode.Strategy)
        {
            // Leaving Strategy saves its zoom, clamped to 0..1, so returning to Strategy restores
            // that zoom.
            world.CameraMovement.StrategyCameraZoom = Mathf.Clamp01(world.CameraMovement.Zoom);
        }

        world.CameraMovement.TargetCameraMode = targetMode;
        world.CameraMovement.SourceCameraMode = world.CameraMovement.CameraMode;

        // ZoomDistance is the span HandleTransitions scales its speed by, e.g. returning from 3 to
        // a saved Strategy zoom of 0.4 gives 2.6; an unlisted mode leaves it unchanged.
        switch (world.CameraMovement.TargetCameraMode)
        {
            case CameraMode.Strategy:
                world.CameraMovement.ZoomDistance = Mathf.Abs(world.CameraMovement.StrategyCameraZoom - sourceZoom);
                break;
            case CameraMode.Animal:
                world.CameraMovement.ZoomDistance = Mathf.Abs(2 - sourceZoom);
                break;
            case CameraMode.Overview:
                world.CameraMovement.ZoomDistance = Mathf.Abs(3 - sourceZoom);
                break;
        }

        AudioSettings audioSettings = Game.Settings.AudioSettings;

        // The sign of the enum difference picks a zoom-in or zoom-out sound; a difference of one
        // plays the short sound, and any larger gap plays the long one.
        int movement = (int)world.CameraMovement.TargetCameraMode - (int)world.CameraMovement.SourceCameraMode;
        if (movement < 0)
        {
            AudioSystem.PlaySoundEffect(movement == -1 ? audioSettings.ZoomInShort : audioSettings.ZoomInLong, Vector3.zero);
        }
        else if (movement > 0)
        {
            AudioSystem.PlaySoundEffect(movement == 1 ? audioSettings.ZoomOutShort : audioSettings.ZoomOutLong, Vector3.zero);
        }

        // The input action map switches to the target mode when the transition starts, not when it
        // ends.
        UISystem.SetSpecificGeneralInputActionMap(world.CameraMovement.TargetCameraMode);
    }
}
