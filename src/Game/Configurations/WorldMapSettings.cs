/*
 * Asset, created from the Settings/WorldMap menu, that holds the world map's rendering, path,
 * marker, UI, camera and selection tuning. WorldMapModelSetting.Instantiate reads RenderLayer from
 * it, so every model it spawns ends up on that layer. The fields are plain data read by other
 * code.
 */
using Assets.Scripts.UI.Components.WorldMap;
using Sirenix.OdinInspector;
using UnityEngine;

[CreateAssetMenu(menuName = "Settings/WorldMap/WorldMapSettings", fileName = "WorldMapSettings")]
public class WorldMapSettings : ScriptableObject {
    public float   ShadowDistance;
    public Color   AmbientColor;
    public Material TerrainMaterial;
    public Material PathMaterial;
    public Material PathHighlightMaterial;
    public Material PathEventHighlightMaterial;
    public Material PathEventMaterial;
    public Color   PathEventHighlightInsideEventColor;
    public Color   PathEventHighlightOutsideEventColor;
    public float   PathWidth;
    public GameObject WorldmapQuadPrefab;
    public GameObject HoverMarkerPrefab;
    public GameObject SelectionMarkerPrefab;

    public WorldMapModelUI        LocationUiPrefab;
    public Vector3                LocationUiOffset;
    public Vector3                LocationUiScale;
    public InterpolationCurve     MissionTimeDistanceFactor;
    public int                    RenderLayer;
    public int                    HiddenWorldmapLayer;
    public float                  PointDistance;
    /// <summary>
    /// Only newly created assets start at 200; an existing asset keeps its stored value.
    /// </summary>
    public float                  DefaultMissionDuration = 200;
    public Vector3                CameraOffset;
    public WorldMapModelSetting PlayerModel;
    public WorldMapModelSetting WaypointModel;

    /// <summary>
    /// Order -100 puts the spacing and the Settings title before other drawers, so the titled group
    /// in the inspector starts at ViewRadius.
    /// </summary>
    [Space(20, order = -100), HideLabel, Title("Settings", bold: false, horizontalLine: true, order = -100)]
    public float ViewRadius;

    public float SelectionAngle;
    public float AnglePrio;
    public float LenghtPrio;
    public InterpolationCurve StickTiltHorizontal;
}
