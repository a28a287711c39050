/*
 * Asset of sprites and offsets for markers drawn over the world: collection, rectangle and
 * research marks, worker speech bubbles, error flags and icons, and animal movement-state and
 * stat-range icons. Each array marked EnumArray names the enum its entries line up with.
 */
using System;
using Sirenix.OdinInspector;
using UnityEngine;
using Utilities;

[Searchable, Serializable]
public class IconSettings : ScriptableObject
{
    [Required]
    public SpriteData MarkedForCollectionIcon;
    [Required] 
    public SpriteData Rect; 
    [Required] 
    public SpriteData ResearchQuestionMark;

    [Header("Worker Speechbubbles")]
    [EnumArray(typeof(ESpeechBubbleType))]
    public SpeechBubbleSetting[] BubbleIcons;
    public Vector3 SpeechBubbleBackgroundOffset;
    public Vector3 SpeechBubbleIconOffset;
    public AnimationCurve SpeechBubbleScaleOverZoom;

    [Space, Header("ErrorMessages")]
    [EnumArray(typeof(ErrorType))]
    public SpriteData[] ErrorFlags;
    [EnumArray(typeof(ErrorMessage))]
    public ErrorIconSet[] ErrorIcons;
    public Vector3 IconOffset;

    [Space, Header("MovementStates")]
    [EnumArray(typeof(AnimalMovementState))]
    public SpriteData[] MovementStateIcons;

    public AnimalStatRangeColorAndIconSetting[] AnimalStateRangeIcons;
}
