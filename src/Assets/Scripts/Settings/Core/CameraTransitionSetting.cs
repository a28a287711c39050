/*
 * Serializable record of one camera move from Source to Target mode: curves, speed and an optional
 * automatic threshold.
 */
using System;
using UnityEngine;

[Serializable]
public class CameraTransitionSetting
{
    public CameraMode Source;
    public CameraMode Target;

    public AnimationCurve AngleCurve;
    public AnimationCurve DistanceCurve;

    public float Speed;

    public bool HasAutomaticTransition;
    public EThresholdType ThresholdCheck;
    public float Threshold;
}
