using System;
using Assets.Scripts.Settings.GraphicsSettings;
using UnityEngine;

/// <summary>
/// One sprite of an occupant's look with the condition under which it shows and how it is drawn.
/// Animated sprites are named ...0, ...1, ... (FrameCount frames); road tile sets have 47 tiles named ...01 to ...47.
/// </summary>
[Serializable]
public class SpritePlacement
{
    public const int RoadTileCount = 47;

    public SpriteData Sprite;
    public SpriteConditionSetting ConditionSetting;
    public RenderOptions Options;
    public Vector3 Offset;
    public bool IsForSelectionOnly;
    public bool UseWorkerShader;
    public bool IsRoadTileset;
    public bool CustomYOffset;
    public float FlatYOffset;
    public byte FrameCount = 1;
    public byte FramesPerSecond;

    public byte CalculateFrameCount()
    {
        return (byte)Math.Max(1, (int)FrameCount);
    }

    public int GetTotalSpriteCount()
    {
        return IsRoadTileset ? RoadTileCount : CalculateFrameCount();
    }
}
