/*
 * Asset of debug toggles: one flag for live sprite updates, one for world map nodes, and gizmo
 * settings for five occupant and worker positions.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "ScriptableObjects/DebugSetting", fileName = "DebugSetting")]
public class DebugSetting : ScriptableObject
{
    public UpdateSprites LiveUpdateSprites;
    public ShowWorldMapNodes DrawWorldMapNodes;
    public PositionGizmo OccupantCenter;
    public PositionGizmo OccupantDoor;
    public PositionGizmo OccupantConstructionPositions;
    public PositionGizmo WorkerCenter;
    public PositionGizmo WorkerAnimationOffset;

    [System.Serializable]
    public struct UpdateSprites
    {
        public bool Enabled;
    }

    [System.Serializable]
    public struct ShowWorldMapNodes
    {
        public bool Enabled;
    }

    /// <summary>
    /// Each gizmo has its own Enabled flag along with its color, sprite, scale and offset, so each
    /// can be switched independently.
    /// </summary>
    [System.Serializable]
    public struct PositionGizmo
    {
        public bool Enabled;
        public Color Color;
        public SpriteData Sprite;
        public float Scale;
        public Vector3 Offset;
    }
}
