using QFSW.QC;
using UnityEngine;

/// <summary>
/// The objects of the main scene that the game code reaches through Game.SceneReferences.
/// </summary>
public class SceneReferences : MonoBehaviour
{
    public UIRoot UIRoot;
    public QuantumConsole Console;
    public MusicPlayer MusicPlayer;

    [Header("Cameras")]
    public Camera Camera;
    public Camera WorldMapCamera;
    public Camera FlatGroundAndSkyCamera;
    public Camera PlateauZPreparationCamera;
    public Camera IDCamera;         /* renders the ID layer into its target texture, read back to pick the entity under the mouse */
    public Light PrimaryLight;

    [Header("Animal")]
    public Animator AnimalAnimator;
    public Transform Animal;
    public Transform AnimalZero;
    public Transform WorldRoot;
    public Transform BoundingBox;
    public Transform BackgroundRoot;
    public Transform SoundEffectParent;

    [Header("Camera targets")]
    public Transform AnimalViewCameraTarget;
    public Transform OverviewCameraTarget;
    public Transform CameraClosestPosition;

    [Header("World map")]
    public Transform WorldMapRoot;
    public Transform WorldMapCameraPivot;
    public Transform WorldMapCameraCloseTarget;
    public Transform WorldMapCameraFarTarget;
}
