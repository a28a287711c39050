/*
 * Tracks the world's current and previous biome and biome event, its resource consumption flags
 * and the lighting blend between biomes. It writes and reads that state in a fixed binary order,
 * so BiomeTrack.Save and Load must list fields in the same sequence. BiomeLightData is appended
 * last through its own Save and Load. Load takes a version number so that older streams can be
 * skipped past or left at defaults. BiomeLightData.Lerp produces the interpolated lighting between
 * two snapshots.
 */
using Assets.Scripts.HelperStructs;
using System.IO;
using UnityEngine;

[System.Serializable]
public class BiomeTrack
{
    public BiomeObject[] Track;
    public float LastBiomeProgress;
    public BiomeSetting CurrentBiome;
    public BiomeEventSetting CurrentBiomeEvent;
    public BiomeSetting LastBiome;
    public BiomeEventSetting LastBiomeEvent;
    public int CurrentBiomeCount = 0;
    public float ConsumedResource;
    public bool ResourceConsumed = false;
    public bool ResourceInEffect;

    public bool EventInitialised = false;
    public BiomeLightData CurrentLightData;
    public BiomeLightData TargetLightData;
    public float BiomeTransitionProgress;
    /// <summary>
    /// Of the two light snapshots only CurrentLightData is written, and Track is not written at
    /// all. Load must read these values in exactly this order.
    /// </summary>
    public void Save(BinaryWriter writer)
    {
        writer.Write(CurrentBiomeCount);
        writer.Write(LastBiomeProgress);
        writer.Write(EventInitialised);

        writer.Write(ConsumedResource);
        writer.Write(ResourceConsumed);
        writer.Write(ResourceInEffect);



        writer.WriteSettingID(CurrentBiome);
        writer.WriteSettingID(CurrentBiomeEvent);
        writer.WriteSettingID(LastBiome);
        writer.WriteSettingID(LastBiomeEvent);
        writer.Write(BiomeTransitionProgress);

        CurrentLightData.Save(writer);
    }

    public void Load(BinaryReader reader, uint version, SettingsIndexLookup indexLookup)
    {
        CurrentBiomeCount = reader.ReadInt32();
        LastBiomeProgress = reader.ReadSingle();
        // Streams older than version 89 held three floats, a color and two more floats here. They
        // are read and discarded so that the following booleans line up.
        if (version < 89)
        {
            reader.ReadSingle();
            reader.ReadSingle();
            reader.ReadSingle();
            reader.ReadColor();
            reader.ReadSingle();
            reader.ReadSingle();
        }


        EventInitialised = reader.ReadBoolean();

        ConsumedResource = reader.ReadSingle();
        ResourceConsumed = reader.ReadBoolean();
        // Before version 84 this flag was not stored, so it keeps whatever value the object
        // already had.
        if (version >= 84)
        {
            ResourceInEffect = reader.ReadBoolean();
        }

        // Each setting reference is preceded by a presence marker. When ReadSettingID reports
        // none, the field keeps its prior value; otherwise the id indexes the Game.Settings arrays
        // directly.
        if (reader.ReadSettingID(out short id))
        {
            CurrentBiome = Game.Settings.BiomeSettings[id];
        }
        if (reader.ReadSettingID(out id))
        {
            CurrentBiomeEvent = Game.Settings.BiomeEventSettings[id];
        }
        if (reader.ReadSettingID(out id))
        {
            LastBiome = Game.Settings.BiomeSettings[id];
        }
        if (reader.ReadSettingID(out id))
        {
            LastBiomeEvent = Game.Settings.BiomeEventSettings[id];
        }
        // Transition progress and lighting exist only from version 89 on. CurrentLightData is a
        // struct field, so calling Load on it updates the stored value in place.
        if (version >= 89)
        {
            BiomeTransitionProgress = reader.ReadSingle();
            CurrentLightData.Load(reader, version, indexLookup);
        }
    }
}

[System.Serializable]
public struct BiomeLightData
{
    public Color PrimaryLightColor;
    public Color AmbientColor;
    public Color SkyColor;
    public float LightIntensity;
    public Quaternion LightRotation;
    public Color FogColor;
    public float FogStartDistance;
    public float FogEndDistance;

    /// <summary>
    /// Colors are written before the floats, and the rotation comes last rather than in declaration
    /// order. Load mirrors this exact sequence.
    /// </summary>
    public void Save(BinaryWriter writer)
    {
        writer.Write(PrimaryLightColor);
        writer.Write(AmbientColor);
        writer.Write(SkyColor);
        writer.Write(FogColor);
        writer.Write(LightIntensity);
        writer.Write(FogStartDistance);
        writer.Write(FogEndDistance);
        writer.Write(LightRotation);
    }

    public void Load(BinaryReader reader, uint version, SettingsIndexLookup indexLookup)
    {
        // For versions below 89 nothing is read, and the struct keeps its current values.
        if (version >= 89)
        {
            PrimaryLightColor = reader.ReadColor();
            AmbientColor = reader.ReadColor();
            SkyColor = reader.ReadColor();
            FogColor = reader.ReadColor();
            LightIntensity = reader.ReadSingle();
            FogStartDistance = reader.ReadSingle();
            FogEndDistance = reader.ReadSingle();
            LightRotation = reader.ReadQuaternion();
        }
    }

    /// <summary>
    /// Time is clamped to 0..1, so values outside that range return source or target unchanged. For
    /// example, intensity 0 to 2 at time 0.25 gives 0.5, and at time 1.5 gives 2. Unity's
    /// Quaternion.Lerp normalizes the rotation result.
    /// </summary>
    public static BiomeLightData Lerp(BiomeLightData source, BiomeLightData target, float time)
    {
        time = Mathf.Clamp01(time);
        return new BiomeLightData()
        {
            PrimaryLightColor = Color.Lerp(source.PrimaryLightColor, target.PrimaryLightColor, time),
            AmbientColor = Color.Lerp(source.AmbientColor, target.AmbientColor, time),
            SkyColor = Color.Lerp(source.SkyColor, target.SkyColor, time),
            LightIntensity = Mathf.Lerp(source.LightIntensity, target.LightIntensity, time),
            LightRotation = Quaternion.Lerp(source.LightRotation, target.LightRotation, time),
            FogColor = Color.Lerp(source.FogColor, target.FogColor, time),
            FogStartDistance = Mathf.Lerp(source.FogStartDistance, target.FogStartDistance, time),
            FogEndDistance = Mathf.Lerp(source.FogEndDistance, target.FogEndDistance, time)
        };
    }
}
