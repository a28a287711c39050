/*
 * Holds the player's options as properties tagged with GameSetting, persists them to an INI file
 * and pushes them into Unity's quality, screen, audio mixer, localization, font and input systems.
 * One instance survives scene loads; its Awake picks the platform's default preset, loads the file
 * over those defaults, validates ranges, applies everything and writes the file back. SaveSettings
 * and LoadSettings find what to store by reflection, using the attribute's category as INI section
 * and the property name as key, so a new tagged property of a handled type is persisted without
 * further code. Each Apply method ends by saving.
 */
using Assets.Scripts.UI.Components.SettingsDisplay;
using Assets.Scripts.Settings;
using Utilities;
using System;
using System.ComponentModel;
using System.IO;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Utilities;
using UnityEngine.UI;

/// <summary>
/// Marks a property as a persisted setting, with Category used as its INI section. Only public
/// properties are scanned, so a field carrying this attribute is neither saved nor loaded.
/// </summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
public class GameSetting : Attribute
{
    public readonly string Category;

    public GameSetting(string category) { Category = category; }
}
/// <summary>
/// On a string setting, makes SaveSettings store the value encrypted behind an enc: prefix;
/// LoadSettings decrypts any stored string that has that prefix.
/// </summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
public class EncodedString : Attribute
{
    
}
/// <summary>
/// One platform-specific default preset; AssignDefaultSettings takes the first item whose Platforms
/// include the running platform.
/// </summary>
[Serializable]
public class DefaultSettingItem
{
    public RuntimePlatform[] Platforms;
    public DefaultSettings Setting;
}

public class GameSettings : MonoBehaviour
{
    #region Defaultsettings

    public GameActionSettings KeyActionSettings;
    public AudioMixer MainMixer;

    [HideInInspector]
    public KeybindSettings Keybinds;

    /// <summary>
    /// Resolved under Application.persistentDataPath for both reading and writing.
    /// </summary>
    private const string Filename = "Settings.ini";
    public DefaultSettings Default;
    public DefaultSettingItem[] AllDefaultSettings;

    [HideInInspector] public bool NdaConfirmed;

    /// <summary>
    /// Set by the first instance to wake; any later instance destroys itself.
    /// </summary>
    public static GameSettings Instance;
    #endregion  

    #region GeneralSettings
    [GameSetting("General")]
    public float ScrollSensitivity { get; set; }

    [GameSetting("General")]
    public EScrollDirection ScrollDir { get; set; }

    [GameSetting("General")]
    public string LanguageCode { get; set; }

    /// <summary>
    /// Raised only when ApplyGeneralSettings actually switches the localization language.
    /// </summary>
    public event Action OnLanguageChange;

    [GameSetting("General")]
    public bool SwitchMouseButtons { get; set; }
    #endregion

    #region Graphics
    [GameSetting("Display")]
    public bool VSync { get; set; }

    [GameSetting("Display")]
    public int TargetFPS { get; set; }

    [GameSetting("Display")]
    public ETextureQuality TextureQuality { get; set; }

    [GameSetting("Display")]
    public int ScreenWidth { get; set; }

    [GameSetting("Display")]
    public int ScreenHeight { get; set; }

    [GameSetting("Display")]
    public FullScreenMode ScreenMode { get; set; }

    [GameSetting("Display")]
    public EAntiAliasingMode AntiAliasingMode { get; set; }

    [GameSetting("Display")]
    public bool Shadows { get; set; }
    #endregion

    #region Sound
    [GameSetting("Audio")]
    public float MasterVolume { get; set; }

    [GameSetting("Audio")]
    public float MusicVolume { get; set; }

    [GameSetting("Audio")]
    public float EnvironmentVolume { get; set; }

    [GameSetting("Audio")]
    public float SfxVolume { get; set; }

    [GameSetting("Audio")]
    public float UIVolume { get; set; }
    #endregion

    #region Playtests

    [GameSetting("Gameplay")]
    public bool BuidlingMenuPinned { get; set; }
    
    [GameSetting("Gameplay")]
    public bool FilterOnlyFullyGrownPlantsEnabled { get; set; }
    
    [GameSetting("Playtest")]
    public bool SurveyClicked { get; set; }
    
    [GameSetting("Playtest")]
    public string SurveyUrl { get; set; }
    #endregion

    #region Twitch
    [GameSetting("Twitch")]
    public bool TwitchViewerNames { get; set; }

    [GameSetting("Twitch")]
    public bool TwitchOnbuDecisions { get; set; }
    #endregion
    
    /// <summary>
    /// Order matters: the platform preset must be chosen before LoadSettings copies it as the
    /// fallback for keys missing from the file, and validation must come before applying. The final
    /// save creates the file on a first run and rewrites it with validated values.
    /// </summary>
    public void Awake()
    {
        // A second copy, for example from reloading the scene that holds this object, removes
        // itself and marks the session as not the first.
        if (Instance != null)
        {
            Game.Data.FirstSessionStart = false;
            Destroy(gameObject);
            return;
        }
        Instance = this;
        Keybinds.InitDefaults();
        DontDestroyOnLoad(gameObject);
        // Overwritten a few lines later when ApplyGraphicSettings sets the frame rate from
        // TargetFPS.
        Application.targetFrameRate = 120;

        Game.Data.FirstSessionStart = true;
        AssignDefaultSettings();
        LoadSettings();
        ValidateSettings();
        ApplyGraphicSettings();
        ApplySoundSettings();
        ApplyGeneralSettings();
        ApplyKeybindSettings();
        SaveSettings();
    }

    /// <summary>
    /// Applies again, since Game.Settings, which the material, font and input steps need, may only
    /// be set by Game.Awake after this object's Awake has run.
    /// </summary>
    public void Start()
    {
        ApplyGraphicSettings();
        ApplySoundSettings();
        ApplyGeneralSettings();
    }

    #region Apply

    public void ApplyGraphicSettings()
    {
        // 1 syncs presentation to every vertical blank; 0 turns vsync off.
        QualitySettings.vSyncCount = VSync ? 1 : 0;

        // Without Game.Settings the whole switch is skipped, so even the MSAA sample count stays
        // unchanged until a later call.
        if (Game.Settings != null)
            switch (AntiAliasingMode)
            {
                // The modes differ in MSAA sample count (8, 4, 0); only Off turns on
                // _IncreaseSpriteAlpha on the worker billboard material, while every mode enables
                // _AlphaToMaskEnabled on all three materials.
                case EAntiAliasingMode.High:
                    QualitySettings.antiAliasing = 8;
                    Game.Settings.WorkersBillboardMaterial.SetFloat("_IncreaseSpriteAlpha", 0);
                    Game.Settings.BillboardMaterial.SetFloat("_AlphaToMaskEnabled", 1);
                    Game.Settings.PlainMaterial.SetFloat("_AlphaToMaskEnabled", 1);
                    Game.Settings.WorkersBillboardMaterial.SetFloat("_AlphaToMaskEnabled", 1);
                    break;
                case EAntiAliasingMode.Normal:
                    QualitySettings.antiAliasing = 4;
                    Game.Settings.WorkersBillboardMaterial.SetFloat("_IncreaseSpriteAlpha", 0);
                    Game.Settings.BillboardMaterial.SetFloat("_AlphaToMaskEnabled", 1);
                    Game.Settings.PlainMaterial.SetFloat("_AlphaToMaskEnabled", 1);
                    Game.Settings.WorkersBillboardMaterial.SetFloat("_AlphaToMaskEnabled", 1);
                    break;
                case EAntiAliasingMode.Off:
                    QualitySettings.antiAliasing = 0;
                    Game.Settings.WorkersBillboardMaterial.SetFloat("_IncreaseSpriteAlpha", 1);
                    Game.Settings.BillboardMaterial.SetFloat("_AlphaToMaskEnabled", 1);
                    Game.Settings.PlainMaterial.SetFloat("_AlphaToMaskEnabled", 1);
                    Game.Settings.WorkersBillboardMaterial.SetFloat("_AlphaToMaskEnabled", 1);
                    break;
            }

        QualitySettings.shadows = Shadows ? ShadowQuality.All : ShadowQuality.Disable;
        // SetResolution only runs when size or mode differs, so re-applying unchanged settings
        // leaves the window alone.
        if (Screen.width != ScreenWidth || Screen.height != ScreenHeight || Screen.fullScreenMode != ScreenMode)
        {
            Screen.SetResolution(ScreenWidth, ScreenHeight, ScreenMode);
        }

        // TargetFPS has already been clamped to 30–240 by ValidateSettings.
        Application.targetFrameRate = TargetFPS;
        // Every Apply method ends by saving, so calling one both applies and persists the current
        // values.
        SaveSettings();
    }

    public void ApplyKeybindSettings()
    {
      // Keybinds is a plain field without GameSetting, so it is saved through its own SaveSettings
      // rather than the reflection loop in this class.
      Keybinds.SaveSettings();
    }
    
    public void ApplySoundSettings()
    {
        // The names must match parameters exposed on MainMixer; the SFX parameter is spelled
        // SFXVolume, unlike the SfxVolume property.
        MainMixer.SetFloat("MasterVolume", PercentageToDecibel(MasterVolume));
        MainMixer.SetFloat("EnvironmentVolume", PercentageToDecibel(EnvironmentVolume));
        MainMixer.SetFloat("MusicVolume", PercentageToDecibel(MusicVolume));
        MainMixer.SetFloat("SFXVolume", PercentageToDecibel(SfxVolume));
        MainMixer.SetFloat("UIVolume", PercentageToDecibel(UIVolume));
        SaveSettings();
    }

    public void ApplyGeneralSettings()
    {
        // While Game.Settings is unset nothing is applied here, not even the language, and nothing
        // is saved.
        if (Game.Settings == null)
        {
            return;
        }
        // Compares first so OnLanguageChange fires only on a real change.
        if (I2.Loc.LocalizationManager.CurrentLanguageCode != LanguageCode)
        {
            I2.Loc.LocalizationManager.SetLanguageAndCode(I2.Loc.LocalizationManager.GetLanguageFromCode(LanguageCode), LanguageCode);
            OnLanguageChange?.Invoke();
        }

        // Picks the fallback font table matching the language for both the bold and the regular
        // main font; any code not listed gets DefaultFontOrder.
        switch (LanguageCode)
        {
            case "ja":
                FontSettingsPair jaBoldPair = Game.Settings.LanguageSettings.BoldFontOrder;
                jaBoldPair.MainFont.fallbackFontAssetTable = jaBoldPair.JapaneseFontOrder;
                FontSettingsPair jaPair = Game.Settings.LanguageSettings.RegularFontOrder;
                jaPair.MainFont.fallbackFontAssetTable = jaPair.JapaneseFontOrder;
                break;
            case "ar":
                FontSettingsPair arBoldPair = Game.Settings.LanguageSettings.BoldFontOrder;
                arBoldPair.MainFont.fallbackFontAssetTable = arBoldPair.ArabicFontOrder;
                FontSettingsPair arPair = Game.Settings.LanguageSettings.RegularFontOrder;
                arPair.MainFont.fallbackFontAssetTable = arPair.ArabicFontOrder;
                break;
            case "ko":
                FontSettingsPair koBoldPair = Game.Settings.LanguageSettings.BoldFontOrder;
                koBoldPair.MainFont.fallbackFontAssetTable = koBoldPair.KoreanFontOrder;
                FontSettingsPair koPair = Game.Settings.LanguageSettings.RegularFontOrder;
                koPair.MainFont.fallbackFontAssetTable = koPair.KoreanFontOrder;
                break;
            case "zh-CN":
                FontSettingsPair chinsBoldPair = Game.Settings.LanguageSettings.BoldFontOrder;
                chinsBoldPair.MainFont.fallbackFontAssetTable = chinsBoldPair.ChineseSimplifiedFontOrder;
                FontSettingsPair chinsPair = Game.Settings.LanguageSettings.RegularFontOrder;
                chinsPair.MainFont.fallbackFontAssetTable = chinsPair.ChineseSimplifiedFontOrder;
                break;
            case "zh-TW":
                FontSettingsPair chintBoldPair = Game.Settings.LanguageSettings.BoldFontOrder;
                chintBoldPair.MainFont.fallbackFontAssetTable = chintBoldPair.ChineseTraditionalFontOrder;
                FontSettingsPair chintPair = Game.Settings.LanguageSettings.RegularFontOrder;
                chintPair.MainFont.fallbackFontAssetTable = chintPair.ChineseTraditionalFontOrder;
                break;
            default:
                FontSettingsPair defaultBoldPair = Game.Settings.LanguageSettings.BoldFontOrder;
                defaultBoldPair.MainFont.fallbackFontAssetTable = defaultBoldPair.DefaultFontOrder;
                FontSettingsPair defaultPair = Game.Settings.LanguageSettings.RegularFontOrder;
                defaultPair.MainFont.fallbackFontAssetTable = defaultPair.DefaultFontOrder;
                break;
        }

        // Handle mouse buttons switching
        foreach (InputActionReference inputActionReference in Game.Settings.GameActionSettings.ActionsThatSwitchPrimaryMouseButtons)
        {
            // For each listed action, the left and right mouse bindings are swapped by overrides
            // when SwitchMouseButtons is set, and those overrides are removed otherwise.
            InputAction action = inputActionReference.action;
            // -1 means the action has no binding to look at, so it is skipped.
            int index = action.GetBindingIndex(null, null);
            if (index >= 0)
            {
                for (int i = index; i < index + action.bindings.Count; ++i)
                {
                    ReadOnlyArray<InputBinding> bindings = action.bindings;
                    InputBinding binding = bindings[i];
                    // binding.path is the authored path, not the override, so the swap is worked
                    // out from the original each time and calling this twice does not swap back.
                    if (binding.path == "<Mouse>/rightButton")
                    {
                        if (SwitchMouseButtons)
                        {
                            action.ApplyBindingOverride(i, new InputBinding { overridePath = "<Mouse>/leftButton" });
                        }
                        else
                        {
                            action.RemoveBindingOverride(i);
                        }
                    }
                    else if (binding.path == "<Mouse>/leftButton")
                    {
                        if (SwitchMouseButtons)
                        {
                            action.ApplyBindingOverride(i, new InputBinding { overridePath = "<Mouse>/rightButton" });
                        }
                        else
                        {
                            action.RemoveBindingOverride(i);
                        }
                    }
                }
            }
        }

        // Apply ScrollDir
        try
        {
            // Passing true includes inactive ScrollRects, so hidden panels are updated too.
            foreach (ScrollRect scrollRect in FindObjectsOfType<ScrollRect>(true))
            {
                // Check if we need to invert it
                float sensitivity = scrollRect.scrollSensitivity;

                // Inverted
                if (ScrollDir == EScrollDirection.Inverted)
                {
                    // Only the sign changes: with Inverted a sensitivity of 20 becomes -20, and
                    // switching back to Normal turns -20 into 20. Values that already have the
                    // right sign are left alone, so repeated calls don't flip them.
                    if (sensitivity > 0)
                    {
                        scrollRect.scrollSensitivity = -sensitivity;
                    }
                }
                else
                {
                    // Normal
                    if (sensitivity < 0)
                    {
                        scrollRect.scrollSensitivity = -sensitivity;
                    }
                }
            }
        } catch (Exception ex)
        {
            // A failure here is only logged, so the settings are still saved below.
            Debug.Log(ex);
        }
        SaveSettings();
    }

    /// <summary>
    /// Saves only while Game.Settings exists; no Twitch value is pushed anywhere else here.
    /// </summary>
    public void ApplyTwitchSettings()
    {
        if (Game.Settings == null)
            return;


        SaveSettings();
    }

    /// <summary>
    /// Records the survey state and writes it to disk straight away.
    /// </summary>
    public void ApplySurveyClicked(bool filledOut, string activeSurveyURL)
    {
        SurveyClicked = filledOut;
        SurveyUrl = activeSurveyURL;
        SaveSettings();
    }

    private float PercentageToDecibel(float volume)
    {
        // Maps a 0–1 volume to mixer decibels: 1 gives 0 dB, 0.5 about -6 dB, 0.1 gives -20 dB,
        // and 0 gives log10(0) = -infinity, which is clamped to -80 dB.
        return Mathf.Clamp(20 * Mathf.Log10(volume), -80, 0);
    }
    #endregion

    #region Init
    /// <summary>
    /// Writes one INI key per GameSetting attribute on every public property, with the category as
    /// section and the property name as key. Enums are written as their int values. A property
    /// whose type matches none of these checks is skipped here and in LoadSettings alike, so a new
    /// type needs a branch in both.
    /// </summary>
    public void SaveSettings()
    {
        try
        {
            IniParser iniParser = new IniParser();
            iniParser.Open(Path.Combine(Application.persistentDataPath, Filename));
            //save settings

            foreach (System.Reflection.PropertyInfo prop in typeof(GameSettings).GetProperties())
            {
                GameSetting[] attributes = (GameSetting[])prop.GetCustomAttributes(typeof(GameSetting), false);

                foreach (GameSetting attribute in attributes)
                {
                    if (prop.PropertyType == typeof(bool))
                    {
                        iniParser.WriteValue(attribute.Category, prop.Name, (bool)prop.GetValue(this, null));
                    }
                    if (prop.PropertyType == typeof(FullScreenMode))
                    {
                        iniParser.WriteValue(attribute.Category, prop.Name, (int)prop.GetValue(this, null));
                    }
                    if (prop.PropertyType == typeof(EScrollDirection))
                    {
                        iniParser.WriteValue(attribute.Category, prop.Name, (int)prop.GetValue(this, null));
                    }
                    if (prop.PropertyType == typeof(EAntiAliasingMode))
                    {
                        iniParser.WriteValue(attribute.Category, prop.Name, (int)prop.GetValue(this, null));
                    }
                    if (prop.PropertyType == typeof(ETextureQuality))
                    {
                        iniParser.WriteValue(attribute.Category, prop.Name, (int)prop.GetValue(this, null));
                    }
                    if (prop.PropertyType == typeof(int))
                    {
                        iniParser.WriteValue(attribute.Category, prop.Name, (int)prop.GetValue(this, null));
                    }
                    if (prop.PropertyType == typeof(float))
                    {
                        iniParser.WriteValue(attribute.Category, prop.Name, (float)prop.GetValue(this, null));
                    }
                    if (prop.PropertyType == typeof(string))
                    {
                        // Encrypted strings get an enc: prefix so LoadSettings can tell them from
                        // plain ones.
                        if (ReflectionUtils.GetAttribute<EncodedString>(prop) != null)
                        {
                            iniParser.WriteValue(attribute.Category, prop.Name, "enc:" + EncryptionHelper.Encrypt((string)prop.GetValue(this, null)));
                        }
                        else
                        {
                            iniParser.WriteValue(attribute.Category, prop.Name, (string)prop.GetValue(this, null));
                        }
                    }
                }
            }

            iniParser.Close();
        }
        catch (Exception e)
        {
            // Errors are only logged; the in-memory settings stay as they are.
            Debug.LogException(e);
        }
    }

    /// <summary>
    /// Defaults are loaded first, and each ReadValue gets the property's current value as fallback,
    /// so a key missing from the file keeps its default. Enum values are read as ints and cast
    /// without checks; the ValidateSettings call at the end brings out-of-range ones back into
    /// range.
    /// </summary>
    public void LoadSettings()
    {
        Keybinds.LoadSettings();
        LoadDefaultSettings();
        // Reset here and set true only when no settings file exists.
        Game.Data.FirstTimePlaying = false;

        IniParser iniParser = new IniParser();

        if (File.Exists(Path.Combine(Application.persistentDataPath, Filename)))
        {
            try
            {
                iniParser.Open(Path.Combine(Application.persistentDataPath, Filename));

                foreach (System.Reflection.PropertyInfo prop in typeof(GameSettings).GetProperties())
                {
                    GameSetting[] attributes = (GameSetting[])prop.GetCustomAttributes(typeof(GameSetting), false);

                    foreach (GameSetting attribute in attributes)
                    {
                        if (prop.PropertyType == typeof(bool))
                        {
                            prop.SetValue(this, iniParser.ReadValue(attribute.Category, prop.Name, (bool)prop.GetValue(this, null)), null);
                        }
                        if (prop.PropertyType == typeof(int))
                        {
                            prop.SetValue(this, iniParser.ReadValue(attribute.Category, prop.Name, (int)prop.GetValue(this, null)), null);
                        }
                        if (prop.PropertyType == typeof(FullScreenMode))
                        {
                            prop.SetValue(this, (FullScreenMode)iniParser.ReadValue(attribute.Category, prop.Name, (int)prop.GetValue(this, null)), null);
                        }
                        if (prop.PropertyType == typeof(EAntiAliasingMode))
                        {
                            prop.SetValue(this, (EAntiAliasingMode)iniParser.ReadValue(attribute.Category, prop.Name, (int)prop.GetValue(this, null)), null);
                        }
                        if (prop.PropertyType == typeof(EScrollDirection))
                        {
                            prop.SetValue(this, (EScrollDirection)iniParser.ReadValue(attribute.Category, prop.Name, (int)prop.GetValue(this, null)), null);
                        }
                        if (prop.PropertyType == typeof(ETextureQuality))
                        {
                            prop.SetValue(this, (ETextureQuality)iniParser.ReadValue(attribute.Category, prop.Name, (int)prop.GetValue(this, null)), null);
                        }
                        if (prop.PropertyType == typeof(float))
                        {
                            prop.SetValue(this, iniParser.ReadValue(attribute.Category, prop.Name, (float)prop.GetValue(this, null)), null);
                        }
                        if (prop.PropertyType == typeof(string))
                        {

                            string val = iniParser.ReadValue(attribute.Category, prop.Name, (string)prop.GetValue(this, null));

                            // Stored encrypted, so decrypt it
                            if (val.StartsWith("enc:"))
                            {
                                // 4 is the length of the enc: prefix.
                                val = val.Substring(4);
                                val = EncryptionHelper.Decrypt(val);
                            }

                            prop.SetValue(this, val, null);
                        }
                    }
                }
                iniParser.Close();
            }
            catch (Exception e)
            {
                // Properties read before the failure keep their file values and the rest keep
                // defaults; closing is attempted separately so a failure there is also only
                // logged.
                Debug.Log(e);
                try
                {
                    iniParser.Close();
                }
                catch (Exception e2)
                {
                    Debug.Log(e2);
                }
            }
        } else
        { // FIRST TIME
            Game.Data.FirstTimePlaying = true;
        }
        // Runs for both the loaded path and the first-time path.
        ValidateSettings();
    }

    /// <summary>
    /// Brings back into range values that a hand-edited or stale file could hold. The enum bounds
    /// are hard-coded (FullScreenMode 0–3, ScrollDir 0–1, anti-aliasing and texture quality 0–2),
    /// so they must be updated if those enums gain members.
    /// </summary>
    private void ValidateSettings()
    {
        // Set as default if we have no known resolution
        if (ScreenHeight <= 0 || ScreenWidth <= 0)
        {
            // Falls back to the monitor's current resolution.
            ScreenHeight = Screen.currentResolution.height;
            ScreenWidth = Screen.currentResolution.width;
        }

        ScrollSensitivity = Mathf.Clamp01(ScrollSensitivity);

        if ((int)ScreenMode < 0 || (int)ScreenMode > 3)
        {
            ScreenMode = FullScreenMode.Windowed;
        }
        if ((int)ScrollDir < 0 || (int)ScrollDir > 1)
        {
            ScrollDir = EScrollDirection.Normal;
        }
        if ((int)AntiAliasingMode < 0 || (int)AntiAliasingMode > 2)
        {
            AntiAliasingMode = EAntiAliasingMode.Normal;
        }
        if ((int)TextureQuality < 0 || (int)TextureQuality > 2)
        {
            TextureQuality = ETextureQuality.High;
        }
        MasterVolume = Mathf.Clamp01(MasterVolume);
        EnvironmentVolume = Mathf.Clamp01(EnvironmentVolume);
        MusicVolume = Mathf.Clamp01(MusicVolume);
        SfxVolume = Mathf.Clamp01(SfxVolume);
        UIVolume = Mathf.Clamp01(UIVolume);
        // For example 0 becomes 30 and 300 becomes 240.
        TargetFPS = Mathf.Clamp(TargetFPS, 30, 240);
    }
        
    /// <summary>
    /// Most values come from the platform preset in Default, but the resolution follows the
    /// monitor, mouse swapping is off and both Twitch options are on, whatever the preset says.
    /// </summary>
    void LoadDefaultSettings() {
        VSync = Default.VSync;
        TextureQuality = Default.TextureQuality;
        ScreenMode = Default.ScreenMode;
        ScreenHeight = Screen.currentResolution.height;
        ScreenWidth = Screen.currentResolution.width;
        Shadows = Default.Shadows;
        AntiAliasingMode = Default.AntiAliasingMode;
        TargetFPS = Default.TargetFPS;
        SwitchMouseButtons = false;
        // The device language is used when localization supports it; otherwise the language
        // currently active in the localization manager is kept.
        string language = I2.Loc.LocalizationManager.GetSupportedLanguage(I2.Loc.LocalizationManager.GetCurrentDeviceLanguage(false), true);
        if (!string.IsNullOrEmpty(language))
        {
            LanguageCode = I2.Loc.LocalizationManager.GetLanguageCode(language);
        }
        else
        {
            LanguageCode = I2.Loc.LocalizationManager.CurrentLanguageCode;
        }
        ScrollSensitivity = Default.ScrollSensitivity;
        ScrollDir = Default.ScrollDirection;
        MasterVolume = Default.MasterVolume;
        MusicVolume = Default.MusicVolume;
        EnvironmentVolume = Default.EnvironmentVolume;
        SfxVolume = Default.SfxVolume;
        UIVolume = Default.UIVolume;
        SurveyClicked = Default.SurveyClicked;
        SurveyUrl = Default.SurveyUrl;
        BuidlingMenuPinned = Default.BuidlingMenuPinned;
        FilterOnlyFullyGrownPlantsEnabled = Default.FilterOnlyFullyGrownPlantsEnabled;
        TwitchOnbuDecisions = true;
        TwitchViewerNames = true;
    }
    
    /// <summary>
    /// The first item listing the running platform wins; if none does, Default keeps its inspector
    /// value.
    /// </summary>
    public void AssignDefaultSettings()
    {
        var platform = Application.platform;
        foreach (var item in AllDefaultSettings)
        {
            foreach (var p in item.Platforms)
            {
                if(p == platform)
                {
                    Default = item.Setting;
                    return;
                }
            }
        }
    }

    #endregion
}
