/*
 * Asset mapping each AnimationType to an Animation entry, with another WorkerAnimation named as
 * Fallback.
 */
using Sirenix.OdinInspector;
using UnityEngine;
using Utilities;

public class WorkerAnimation : ScriptableObjectGUID {
    public WorkerAnimation Fallback;

    [EnumArray(typeof(AnimationType))]
    [ListDrawerSettings(ListElementLabelName = "Type")]
    public Animation[] Animations;
}
