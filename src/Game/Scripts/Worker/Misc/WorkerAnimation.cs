/*
 * Serializable structs that nest a worker's animation data. An Animation holds direction variants,
 * each variant holds weighted frame variants, and each frame variant holds sprite frames and
 * effects. The Validate methods flag empty arrays in the Odin inspector. WorkerAnimation stores an
 * array of these Animation entries.
 */
using System;
using Sirenix.OdinInspector;
using UnityEngine;
using Utilities;

[Serializable]
public struct FrameVariant {
    public int               Weight;
    public SpriteData[]      Frames;
    public WorkerEffect[]    Effects;

    /// <summary>
    /// Returns false when Frames is null or empty; the message is written before the check.
    /// </summary>
    public bool Validate(SpriteData[] frames, ref string message) {
        message = "Frames Required";
        return Frames != null && Frames.Length != 0;
    }
}
[Serializable]
public struct AnimationVariant {
    public float Direction;
    public bool  DisableMirror;

    [ValidateInput(nameof(Validate))]
    [ListDrawerSettings(ListElementLabelName = "Direction", NumberOfItemsPerPage = 7)]
    public FrameVariant[] FrameVariants;

    /// <summary>
    /// Reads the FrameVariants field itself, so a null or zero-length list fails with the message.
    /// </summary>
    public bool Validate(FrameVariant[] frames, ref string message) {
        message = "FrameVariants Required";
        return FrameVariants != null && FrameVariants.Length != 0;
    }
}

[Serializable]
public struct Animation {
    /// <summary>
    /// When false, the other fields are hidden in the inspector and Validate always passes.
    /// </summary>
    public bool                                Overwrite;

    [ShowIf(nameof(Overwrite))]
    public float                               FrameDuration;
    [ShowIf(nameof(Overwrite))]
    public bool                                SyncWithWorldTime;
    [ShowIf(nameof(Overwrite))]
    public float                               TargetOffset;

    [ValidateInput(nameof(Validate))]
    [ListDrawerSettings(ListElementLabelName = "Direction", NumberOfItemsPerPage = 4)]
    [ShowIf(nameof(Overwrite))]
    public AnimationVariant[]                  Variants;

    /// <summary>
    /// Variants are required only when Overwrite is set. For example, with Overwrite false and
    /// Variants null, this returns true and leaves the message untouched.
    /// </summary>
    public bool Validate(AnimationVariant[] variants, ref string message) {
        if (Overwrite) {
            if (variants == null || variants.Length == 0) {
                message = "Required";
                return false;
            }
        }

        return true;
    }
}
