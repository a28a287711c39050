/*
 * Acts as the master settings asset: it references the other settings assets and holds the arrays
 * of ScriptableObjectGUID assets of each kind. PreLoadInit must run on every load because ID is
 * not serialized. It numbers each array by index, which lets code such as ResourceID.Setting look
 * assets up as Resources[ID]. It then builds the biome track lookup table. The cursor helpers send
 * cursor changes to the gamepad or mouse cursor settings, depending on the current input device.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Settings;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.U2D;

/// <summary>
/// Contains all ScriptableObjects that are used for Settings.<br/>
/// Directly shared Scriptable Objects and LevelSettings. 
/// </summary>
[CreateAssetMenu(menuName = "Settings/MasterSettings")]
public class Settings : ScriptableObject
{
	public bool OnlySendDataInFirstFrame;
	public bool MultiThreadedRendering;
	public bool LimitNumberOfOccupantUpdates;
	public int MaxNumberOfOccupantUpdates;
	public float GridWidthInWorldUnits = 1f;


	[Header("Play Test Settings")]
	public DebugSetting Debug;
	public PlaytestSettings ActiveDemoSettings;
	public PlaytestSettings FullGameSettings;
	public PlaytestSettings DemoSettings;
	public PlaytestSettings PlayTestSettings;

	[Header("Name Lists")]
	public TextAsset FemaleNameList;
	public TextAsset MaleNameList;
	public List<Sprite> NotificationIcons;

	[Header("PostProcessing")]
	public Material BillboardMaterial;
	public Material WorkersBillboardMaterial;
	public Material WorkersIDMaterial;
	public Material WorkersShadowMaterial;
	public Material IDMaterial;
	public Material IDMaterialHorizontal;
	public Material BillboardShadowMaterial;
	public Material FloorMaterial;
	public Material PlainMaterial;
	public PostProcessProfile PostProcesssProfile;
	public SpriteAtlas[] TextureAtlases;
	/// <summary>
	/// These runtime caches are not saved with the asset and must be filled at runtime.
	/// </summary>
	[NonSerialized] public Dictionary<Texture2D, byte> TextureToIndex;
	[NonSerialized] public Dictionary<string, Sprite> NameToSprite;
	[NonSerialized]
	public Texture2DArray MainAtlasTextures;

	[NonSerialized] public ETextureQuality ActiveTextureQuality;

	[HideInInspector]
	public UnityEngine.InputSystem.PlayerInput PlayerInput;
	[Space]
	public InputImageSettings InputImageSettings;
	public GameActionSettings GameActionSettings;
	public LanguageSettings LanguageSettings;
	public IconSettings IconSettings;
	public RenderLayerSettings RenderLayerSettings;
	public InteractionModeSettings InteractionModeSettings;
	public CursorSettings CursorSettings;
	public GamepadCursorSettings GamepadCursorSettings;
	public CameraSettings CameraSettings;
	public TextSettings TextSettings;
	public LevelSettings Level;
	public WorldMapSettings WorldMapSettings;
	public BiomeTrackSettings BiomeTrackSettings;
	public AnimalStatSettings AnimalStatSettings;
	public UpkeepSettings UpkeepSettings;
	public AudioSettings AudioSettings;
	public ResearchSettings Research;
	public EnvironmentSettings Environment;
	public NotificationSettings Notifications;
	public FieldSettings[] Fields;
	public float GroundTransitionDuration;
	public int SecondsPerDay;
	public int StartTime;

	/// <summary>
	/// HideInInspector only hides these arrays in the inspector; Unity still serializes them with
	/// the asset.
	/// </summary>
	[HideInInspector]
	public OccupantSettings[] OccupantSettings;
	[HideInInspector]
	public ResourceSetting[] Resources;
	[HideInInspector]
	public ResourceGroupSetting[] ResourceGroups;
	[HideInInspector]
	public AnimalStatSetting[] AnimalStats;
	[HideInInspector]
	public AnimalMission[] AnimalMissions;
	[HideInInspector]
	public AnimalHornCommand[] HornCommands;
	[HideInInspector]
	public VegetationSetting[] Vegetations;
	[HideInInspector]
	public WorkerSetting[] Workers;
	[HideInInspector]
	public WorkerAnimation[] WorkerAnimation;
	[HideInInspector]
	public BiomeLocationSetting[] BiomeLocationSettings;
	[HideInInspector]
	public BiomeDecorationSetting[] BiomeDecorationSettings;
	[HideInInspector]
	public BiomeEventSetting[] BiomeEventSettings;
	[HideInInspector]
	public BiomeSetting[] BiomeSettings;
	[HideInInspector]
	public BiomeTileSetting[] BiomeTileSettings;
	[HideInInspector]
	public ScavengingMission[] ScavengingMissions;
	[HideInInspector]
	public ResearchSetting[] ResearchSettings;
	[HideInInspector]
	public GlossaryEntry[] GlossaryEntries;
	[HideInInspector]
	public TutorialSetting[] TutorialSettings;
	[HideInInspector]
	public ArtifactSetting[] ArtifactSettings;
	[HideInInspector]
	public StatusEffectSetting[] StatusEffectSettings;
	[HideInInspector]
	public GlobalEventSetting[] EventSettings;
	[HideInInspector]
	public NotificationSetting[] NotificationSettings;
	[HideInInspector]
	public DifficultyModeSetting[] DifficultyModeSettings;

	public void InitAfterGameStart()
    {
		// Outside the editor, ActiveDemoSettings is always replaced by FullGameSettings, so the
		// inspector choice only applies when playing in the editor.
		if (!Application.isEditor)
		{
			ActiveDemoSettings = FullGameSettings;
		}
    }

	/// <summary>
	/// Checks every element's Type and names the first non-Building one in message; an empty array
	/// passes.
	/// </summary>
	public bool ValidateBuildableOccupants(OccupantSettings [] buildings, ref string message)
    {
		for (int i = 0; i < buildings.Length; i++)
		{
			if (buildings[i].Type != OccupantType.Building)
			{
				message = $"{buildings[i].Name} has to be of type Building" ;
				return false;
			}
		}
        return true;
    }

	#region Settings ID

	/// <summary>
	/// Stores each asset's array index as its ID. The index is cast to byte, so IDs range from 0 to
	/// 255 and index 256 would wrap to 0. The first entry gets ID 0, for which IsIDValid returns
	/// false. A null array throws.
	/// </summary>
	public static void SetIDs(ScriptableObjectGUID[] assets)
	{
		for (int i = 0; i < assets.Length; i++)
		{
			assets[i].ID = (byte)i;
		}
	}

	public void PreLoadInit()
	{
		// ID is NonSerialized, so it has to be reassigned on every load. IDs are set before the
		// biome track lookup table is built.
		SetIds();
        BiomeTrackSettings.CreateLookupTable();
	}

	private void SetIds()
	{ 
		// Reads the arrays through Game.Settings rather than this instance. Each kind is numbered
		// on its own, so the same ID appears across different kinds.
		ScriptableObjectGUID[] assets = Game.Settings.Fields;
		SetIDs(assets);
		assets = Game.Settings.OccupantSettings;
		SetIDs(assets);
		assets = Game.Settings.Resources;
		SetIDs(assets);
		assets = Game.Settings.ResourceGroups;
		SetIDs(assets);
		assets = Game.Settings.AnimalStats;
		SetIDs(assets); 
		assets = Game.Settings.AnimalMissions;
		SetIDs(assets);
		assets = Game.Settings.HornCommands;
		SetIDs(assets);
		assets = Game.Settings.Vegetations;
		SetIDs(assets);
		assets = Game.Settings.Workers;
		SetIDs(assets);
		assets = Game.Settings.WorkerAnimation;
		SetIDs(assets);
		assets = Game.Settings.BiomeLocationSettings;
		SetIDs(assets);
		assets = Game.Settings.BiomeDecorationSettings;
		SetIDs(assets);
		assets = Game.Settings.BiomeEventSettings;
		SetIDs(assets);
		assets = Game.Settings.BiomeSettings;
		SetIDs(assets);
		assets = Game.Settings.BiomeTileSettings;
		SetIDs(assets);
		assets = Game.Settings.ScavengingMissions;
		SetIDs(assets);
		assets = Game.Settings.ResearchSettings;
		SetIDs(assets);
		assets = Game.Settings.GlossaryEntries;
		SetIDs(assets);
		assets = Game.Settings.TutorialSettings;
		SetIDs(assets);
		assets = Game.Settings.ArtifactSettings;
		SetIDs(assets);
		assets = Game.Settings.StatusEffectSettings;
		SetIDs(assets);
		assets = Game.Settings.EventSettings;
		SetIDs(assets);
		assets = Game.Settings.NotificationSettings;
		SetIDs(assets);
		assets = Game.Settings.DifficultyModeSettings;
		SetIDs(assets);
	}
	#endregion

	#region Cursor
	/// <summary>
	/// Assumes Game.SceneReferences is set, unlike SetCursorDeviceSpecific, which checks it.
	/// </summary>
	public void HideCursor()
	{
		GamepadCursorSettings.HideCursor(Game.SceneReferences.UIRoot.GamepadCursor);
	}

	public void SetCursorDeviceSpecific(InteractionMode mode, bool hover = false, bool negativ = false)
	{
		// The gamepad cursor is used only when a gamepad is the current device and scene
		// references exist. Otherwise, including a gamepad without scene references, the mouse
		// cursor settings are used. hover selects CursorState.Hover instead of Standard.
		if (UISystem.GetCurrentInputDeviceType() == InputDeviceType.Gamepad && Game.SceneReferences != null)
		{
			GamepadCursorSettings.SetCursor(Game.SceneReferences.UIRoot.GamepadCursor, mode, negativ, hover ? GamepadCursorSettings.CursorState.Hover : GamepadCursorSettings.CursorState.Standard);
		}
		else
		{
			CursorSettings.SetCursor(mode, hover, negativ);
		}
	}
	#endregion

}
