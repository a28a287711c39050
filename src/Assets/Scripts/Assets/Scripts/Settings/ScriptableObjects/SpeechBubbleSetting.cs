/*
 * One speech-bubble style: icon and background sprites with their colours, whether it always
 * shows, how long it shows, and an integer range for the interval.
 */
using System;
using UnityEngine;

[Serializable]
public class SpeechBubbleSetting
{
    public SpriteData Icon;
    public SpriteData Background;
    public Color BackgroundColor;
    public Color ForegroundColor;

    public bool AlwaysShow;
    public float ShowDuration;
    public RangeInt ShowInterval;
}
