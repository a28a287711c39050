/*
 * Asset of default values for player options: display mode and frame rate, scrolling, graphics
 * quality, volume levels, and a few UI flags and a survey link.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "ScriptableObjects/DefaultSettings")]
[System.Serializable]
public class DefaultSettings : ScriptableObject
{
    public FullScreenMode ScreenMode;
    public int TargetFPS;

    public float ScrollSensitivity;
    public Assets.Scripts.UI.Components.SettingsDisplay.EScrollDirection ScrollDirection;
    
    public bool VSync;
    public ETextureQuality TextureQuality;
    
    public float MasterVolume;
    public float MusicVolume;
    public float EnvironmentVolume;
    public float SfxVolume;
    public float UIVolume;

    /// <summary>
    /// Only Shadows and AntiAliasingMode have initializers; the other fields start at their type
    /// defaults on a new asset.
    /// </summary>
    public bool Shadows = true;
    public EAntiAliasingMode AntiAliasingMode = EAntiAliasingMode.Normal;

    public string SurveyUrl;

    public bool SurveyClicked;
    public bool BuidlingMenuPinned;

    public bool FilterOnlyFullyGrownPlantsEnabled;
}
