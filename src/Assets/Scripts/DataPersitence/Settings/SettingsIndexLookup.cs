/*
 * Records which settings asset each saved index referred to. On load, it builds one table per
 * category that turns those saved indices into indices of the current Game.Settings arrays. Save
 * writes every category in a fixed order, as a count followed by each asset's PersistentGUID. Load
 * reads the categories in that same order and looks each GUID up in the current array. A category
 * that an older save version never wrote gets an empty map, which SettingsIndex treats as an
 * identity translation bounded by the current array length.
 */
using MSLib.Linq;
using System;
using System.IO;

/// <summary>
/// Holds one translation table per settings category for the save being read; Load creates and
/// fills it.
/// </summary>
public class SettingsIndexLookup
{
    public SettingsIndex<FieldSettings> Fields;
    public SettingsIndex<OccupantSettings> OccupantSettings;
    public SettingsIndex<ResourceSetting> Resources;
    public SettingsIndex<AnimalStatSetting> AnimalStats;
    public SettingsIndex<AnimalMission> AnimalMissions;
    public SettingsIndex<VegetationSetting> Vegetations;
    public SettingsIndex<WorkerSetting> Workers;
    public SettingsIndex<ScavengingMission> ScavengingMissions;
    public SettingsIndex<ResearchSetting> ResearchSettings;
    public SettingsIndex<TutorialSetting> TutorialSettings;
    public SettingsIndex<ArtifactSetting> ArtifactSettings;
    public SettingsIndex<StatusEffectSetting> StatusEffectSettings;
    public SettingsIndex<BiomeEventSetting> BiomeEventSettings;
    public SettingsIndex<NotificationSetting> NotificationSettings;
    public SettingsIndex<DifficultyModeSetting> DifficultyModeSettings;
    public SettingsIndex<BiomeLocationSetting> BiomeLocationSettings;
    public SettingsIndex<BiomeSetting> BiomeSettings;
    public SettingsIndex<BiomeDecorationSetting> BiomeDecorationSettings;

    /// <summary>
    /// Writes the GUID lists of all eighteen categories. Load reads them back by position, so the
    /// order here and in Load must stay identical.
    /// </summary>
    public static void Save(BinaryWriter writer)
    {
        SaveGUIDs(writer, Game.Settings.Fields);
        SaveGUIDs(writer, Game.Settings.OccupantSettings);
        SaveGUIDs(writer, Game.Settings.Resources);
        SaveGUIDs(writer, Game.Settings.AnimalStats);
        SaveGUIDs(writer, Game.Settings.AnimalMissions);
        SaveGUIDs(writer, Game.Settings.Vegetations);
        SaveGUIDs(writer, Game.Settings.Workers);
        SaveGUIDs(writer, Game.Settings.ScavengingMissions);
        SaveGUIDs(writer, Game.Settings.ResearchSettings);
        SaveGUIDs(writer, Game.Settings.TutorialSettings);
        SaveGUIDs(writer, Game.Settings.ArtifactSettings);
        SaveGUIDs(writer, Game.Settings.StatusEffectSettings);
        SaveGUIDs(writer, Game.Settings.BiomeEventSettings);
        SaveGUIDs(writer, Game.Settings.NotificationSettings);
        SaveGUIDs(writer, Game.Settings.DifficultyModeSettings);
        SaveGUIDs(writer, Game.Settings.BiomeLocationSettings);
        SaveGUIDs(writer, Game.Settings.BiomeSettings);
        SaveGUIDs(writer, Game.Settings.BiomeDecorationSettings);
    }

    /// <summary>
    /// Reads the lists in Save's order. The version number decides whether a later category is
    /// present in the stream, since reading a block that was never written would shift every
    /// following read.
    /// </summary>
    public static SettingsIndexLookup Load(BinaryReader reader, uint version)
    {
        SettingsIndexLookup ret        = new SettingsIndexLookup();
        ret.Fields                     = LoadOldIndexToNew(reader, Game.Settings.Fields);
        ret.OccupantSettings           = LoadOldIndexToNew(reader, Game.Settings.OccupantSettings);
        ret.Resources                  = LoadOldIndexToNew(reader, Game.Settings.Resources);
        ret.AnimalStats                = LoadOldIndexToNew(reader, Game.Settings.AnimalStats);
        ret.AnimalMissions             = LoadOldIndexToNew(reader, Game.Settings.AnimalMissions);
        ret.Vegetations                = LoadOldIndexToNew(reader, Game.Settings.Vegetations);
        ret.Workers                    = LoadOldIndexToNew(reader, Game.Settings.Workers);
        ret.ScavengingMissions         = LoadOldIndexToNew(reader, Game.Settings.ScavengingMissions);
        ret.ResearchSettings           = LoadOldIndexToNew(reader, Game.Settings.ResearchSettings);
        ret.TutorialSettings           = LoadOldIndexToNew(reader, Game.Settings.TutorialSettings);
        ret.ArtifactSettings           = LoadOldIndexToNew(reader, Game.Settings.ArtifactSettings);
        ret.StatusEffectSettings       = LoadOldIndexToNew(reader, Game.Settings.StatusEffectSettings);
        ret.BiomeEventSettings         = LoadOldIndexToNew(reader, Game.Settings.BiomeEventSettings);
        // Saves below version 91 have no notification block. The empty map makes GetNewIndex
        // return saved indices unchanged when they fall inside the current array.
        if (version >= 91)
        {
            ret.NotificationSettings = LoadOldIndexToNew(reader, Game.Settings.NotificationSettings);
        }
        else
        {
            ret.NotificationSettings =  new SettingsIndex<NotificationSetting>(Array.Empty<short>(), Game.Settings.NotificationSettings);
        }
        
        if (version >= 97)
        {
            ret.DifficultyModeSettings = LoadOldIndexToNew(reader, Game.Settings.DifficultyModeSettings);
        }
        else
        {
            ret.DifficultyModeSettings =  new SettingsIndex<DifficultyModeSetting>(Array.Empty<short>(), Game.Settings.DifficultyModeSettings);
        }
        
        // The three biome lists are present together from version 101, so they are read or skipped
        // as a group.
        if (version >= 101)
        {
            ret.BiomeLocationSettings  = LoadOldIndexToNew(reader, Game.Settings.BiomeLocationSettings);
            ret.BiomeSettings          = LoadOldIndexToNew(reader, Game.Settings.BiomeSettings);
            ret.BiomeDecorationSettings          = LoadOldIndexToNew(reader, Game.Settings.BiomeDecorationSettings);
        }
        else
        {
            ret.BiomeLocationSettings =  new SettingsIndex<BiomeLocationSetting>(Array.Empty<short>(), Game.Settings.BiomeLocationSettings);
            ret.BiomeSettings =  new SettingsIndex<BiomeSetting>(Array.Empty<short>(), Game.Settings.BiomeSettings);
            ret.BiomeDecorationSettings =  new SettingsIndex<BiomeDecorationSetting>(Array.Empty<short>(), Game.Settings.BiomeDecorationSettings);
        }

        return ret;
    }

    /// <summary>
    /// Builds the map for one category: entry i is the current index of the asset whose GUID was
    /// written i-th. For example, if the save listed GUIDs A, B and the current array is [B, A],
    /// the map is [1, 0], so saved index 0 resolves to current index 1.
    /// </summary>
    public static SettingsIndex<T> LoadOldIndexToNew<T>(BinaryReader reader, T[] settings) where T : ScriptableObjectGUID
    {
        int length = reader.ReadInt32();
        short[] indexMap = new short[length];
        for (int i = 0; i < length; i++)
        {
            string loadedGUID = reader.ReadString();
            // Matches by PersistentGUID rather than by position, so assets that moved in the
            // current array still resolve; the result is narrowed to short to fit the map.
            short newIndex = (short)settings.FirstIndexOf(loadedGUID,(guid, o) => o.PersistentGUID == guid);
            indexMap[i] = newIndex;
        }

        return new SettingsIndex<T>(indexMap, settings);
    }

    /// <summary>
    /// Writes an Int32 count and then each PersistentGUID, the layout LoadOldIndexToNew reads back
    /// with ReadInt32 and ReadString.
    /// </summary>
    public static void SaveGUIDs(BinaryWriter writer, ScriptableObjectGUID[] objects)
    {
        writer.Write(objects.Length);
        for (int i = 0; i < objects.Length; i++)
        {
            writer.Write(objects[i].PersistentGUID);
        }
    }
}
/// <summary>
/// Pairs a saved-to-current index map with the current settings array of one category, so data read
/// from a save can turn stored indices into current assets.
/// </summary>
public class SettingsIndex<T> where T : ScriptableObjectGUID
{
    public readonly short[] IndexMap; // index is the loaded index, value is the current one -1 = no setting found.
    public T[] Settings;

    public SettingsIndex(short[] map, T[] settings)
    {
        Settings = settings;
        IndexMap = map;
    }
    
    public short GetNewIndex(int loadedIndex)
    {
        return GetNewIndex((short)loadedIndex);
    }
    
    /// <summary>
    /// Returns the current asset for a saved index, or default (null for a reference type) when the
    /// translated index is negative.
    /// </summary>
    public T GetSetting(int loadedIndex)
    {
        short newIndex = GetNewIndex(loadedIndex);
        if (newIndex >= 0)
        {
            return Settings[newIndex];
        }

        return default;
    }
    
    /// <summary>
    /// With an empty map the saved index is taken as already current: for a five-element Settings
    /// array, 3 returns 3, while 7 or -2 return -1. With a map, indices outside it return -1 and
    /// others return the stored entry, which may itself be negative.
    /// </summary>
    public short GetNewIndex(short loadedIndex)
    {
        if (IndexMap.Length == 0)
        {
            if (loadedIndex < Settings.Length && loadedIndex >= 0) 
            {
                return loadedIndex;
            }

            return -1;
        }
        else
        {
            if (loadedIndex < IndexMap.Length && loadedIndex >= 0)
            {
                short x = IndexMap[loadedIndex];
                return x;
            }
            else
            {
                return -1;
            }
        }
    }

    /// <summary>
    /// Number of saved indices this table can translate: the map length, or the current array
    /// length when the map is empty and translation is identity.
    /// </summary>
    public int GetLoadedCount()
    {
        if (IndexMap.Length == 0)
        {
            return Settings.Length;
        }
        return IndexMap.Length;
    }
}
