/*
 * Boots and drives a game scene. Awake publishes the inspector-assigned settings and scene
 * references through static shortcuts, and Start initialises the save system and, unless this
 * object only provides settings, runs the Load coroutine. Load creates a default editor save entry
 * when no save was chosen, loads it behind the loading screen, and flags completion in the shared
 * static RuntimeData. After that, Update and LateUpdate forward each frame to the loaded World,
 * and OnDestroy tears it down.
 */
using System;
using MSLib.Linq;
using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;

public class Game : MonoBehaviour
{
    [SerializeField] private Settings settings;
    [SerializeField] private SceneReferences sceneReferences;
    [SerializeField] private bool provideSettingsOnly = false;
    [SerializeField] private GameObject UIRootTransform;

    // Save file data
    public static SaveFileInformation CurrentSaveFile = null;

    // Runtime Data
    public static RuntimeData Data = new RuntimeData();

    //SHORTCUTS
    public static Settings Settings;
    public static SceneReferences SceneReferences;

    public void Awake()
    {
        settings.SetCursorDeviceSpecific(InteractionMode.Standard);
        UIRootTransform.gameObject.SetActive(false);

        FastLinq.Init(100, UnityEngine.Random.Range);
        
        //Static references
        Settings = settings;
        Settings.InitAfterGameStart();
        SceneReferences = sceneReferences;
        Settings.PlayerInput = GetComponent<PlayerInput>();
    }

    public void Start()
    {
        SaveSystem.Init();
        UIRootTransform.gameObject.SetActive(true);
        
        // In settings-only mode the statics set in Awake are ready but no world is loaded, and
        // Update, LateUpdate and OnDestroy return early the same way.
        if (provideSettingsOnly) return;
        
        StartCoroutine(Load());
    }
    
    // LOADING
    public IEnumerator Load()
    {
        Data.FinishedLoading = false;
        SceneReferences.AnimalAnimator.enabled = false;
        yield return StartCoroutine(UISystem.ShowLoadingScreen(true));
        // Happens when the scene starts without a save chosen beforehand; the entry has no file
        // path and takes the first difficulty mode marked IsDefault.
        if (CurrentSaveFile == null)
        {
            // No save file known, so create an editor save
            CurrentSaveFile = new SaveFileInformation()
            {
                Name = "Editor Save",
                FilePath = string.Empty,
                Version = 109,
                DifficultyMode = Settings.DifficultyModeSettings.FirstOrDefault(d => d.IsDefault)
            };
        }
        
        yield return StartCoroutine(SaveSystem.Load(CurrentSaveFile));
        SceneReferences.AnimalAnimator.enabled = true;
        // The world is held paused while the loading screen hides, so no simulation runs before
        // the scene is fully visible.
        TimeSystem.Pause(Data.World, true);
        yield return StartCoroutine(UISystem.ShowLoadingScreen(false));
        TimeSystem.Pause(Data.World, false);
        Data.FinishedLoading = true;
    }

    // MAIN GAME UPDATE
    public void Update()
    {
        if (provideSettingsOnly) return;

        if (Data.World == null)
            return;
        
        Data.World.Update();
    }

    public void LateUpdate()
    {
        if (provideSettingsOnly) return;

        if (Data.World == null)
            return;
        
        Data.World.LateUpdate();
    }

    public void OnDestroy()
    {
        if (provideSettingsOnly || Data.World == null) return;
        
        Data.World.Destroy();
        // Data is static and outlives this object, so the reference is cleared once the world is
        // destroyed.
        Data.World = null;
    }
}
