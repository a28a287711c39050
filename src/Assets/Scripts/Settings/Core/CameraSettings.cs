/*
 * Asset holding camera tuning data: movement bounds, zoom and pan speeds, per-mode curves, the
 * list of transitions between camera modes, render and UI curves, and shake parameters. Only the
 * static Validate has logic. It checks that the transition list covers every direction of change
 * between the Animal, Strategy and Overview modes.
 */
using System.Collections.Generic;
using MSLib.Linq;
using UnityEngine;

[CreateAssetMenu(menuName = "ScriptableObjects/CameraSettings")]
public class CameraSettings : ScriptableObject
{
    public float MouseWheelTransitionResistance;

    public float WorldMapCameraSwitchThreshold;

    public float MinX;
    public float MaxX;
    public float MinZ;
    public float MaxZ;
    /// <summary>
    /// These initializers only seed a newly created asset; values saved in the asset replace them.
    /// </summary>
    public float KeyboardZoomSpeed = 1;
    public float ManualZoomSmoothing = 5;
    

    
    public InterpolationCurve PanSpeedHorizontal;
    public InterpolationCurve PanSpeedVertical;
    public float MaxPanSpeed = 100;
    
    
    public InterpolationCurve StrategyCameraAngle;
    public InterpolationCurve StrategyCameraDistance;
    public float StrategyCameraHeightOffset;

    
    public InterpolationCurve ForcedCameraMovmentDistanceSpeed;

    public AnimationCurve OverviewDistancePlaneCurve;
    public AnimationCurve OverviewHeightCurve;
    public float OverviewTargetHeightClose;
    public float OverviewTargetHeightFar;
    
    public AnimationCurve ZoomSensitivityCurve;
    
    public List<CameraTransitionSetting> CameraTransitions;
    
    public AnimationCurve ShadowDistanceCurve;
    public AnimationCurve LightIntensityCurve;
    public AnimationCurve FarClipPlaneCurve;
    public AnimationCurve FogDistanceMultiplierCurve;
    
    public AnimationCurve WorldMapUITransparencyCurve;
    public AnimationCurve StrategyUITransparencyCurve;
    public AnimationCurve AnimalUITransparencyCurve;
    
    public float CameraShakeTime;
    public Vector2 CameraShakeAmplitude;
    public AnimationCurve CameraShakeAnimationCurveX;
    public AnimationCurve CameraShakeAnimationCurveY;

    #region Editor
    /// <summary>
    /// Requires six directed pairs, one for each ordered pair of distinct modes among Animal,
    /// Strategy and Overview. It returns false at the first missing pair and writes that pair into
    /// message, so the order of the checks decides which message appears when several are missing.
    /// A null list fails. An empty list fails with "Animal -&gt; Overview". Extra or duplicate
    /// entries are allowed because each check only uses Any. On success, message is left untouched.
    /// </summary>
    public static bool Validate(List<CameraTransitionSetting> data, ref string message)
    {
        if (data == null)
        {
            message = "Camera Transitions needed";
            return false;
        }
        if (!data.Any(ct => ct.Source == CameraMode.Animal && ct.Target == CameraMode.Overview))
        {
            message = "Animal -> Overview transition needed";
            return false;
        }
        if (!data.Any(ct => ct.Source == CameraMode.Animal && ct.Target == CameraMode.Strategy))
        {
            message = "Animal -> Strategy transition needed";
            return false;
        }
        if (!data.Any(ct => ct.Source == CameraMode.Strategy && ct.Target == CameraMode.Animal))
        {
            message = "Strategy -> Animal transition needed";
            return false;
        }
        if (!data.Any(ct => ct.Source == CameraMode.Strategy && ct.Target == CameraMode.Overview))
        {
            message = "Strategy -> Overview transition needed";
            return false;
        }
        if (!data.Any(ct => ct.Source == CameraMode.Overview && ct.Target == CameraMode.Strategy))
        {
            message = "Overview -> Strategy transition needed";
            return false;
        }
        if (!data.Any(ct => ct.Source == CameraMode.Overview && ct.Target == CameraMode.Animal))
        {
            message = "Overview -> Animal transition needed";
            return false;
        }
        return true;
    }
    #endregion
}
