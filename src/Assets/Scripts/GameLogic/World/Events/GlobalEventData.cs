/*
 * Tracks the run-time progress of one active world event and saves and restores it in a binary
 * format. `Config` and `Data` are never written to the save. After loading, `PostLoad` finds
 * `Config` again in a settings table chosen by `Type` and indexed by `SettingsId`, and regenerates
 * `Data` from the saved `Seed`. `HasFinished` reports completion only when every enabled step in
 * `Config` has its flag set and the event has been updated at least once. `Save` and `Load` must
 * read and write fields in the same order, and any field added later is read only behind a version
 * check.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts;
using Assets.Scripts.HelperStructs;
using UnityEngine;

[Serializable]
public class GlobalEventData
{
    /// <summary>
    /// World time at which the event started; `GetRuntime` measures from here.
    /// </summary>
    public double StartTime;
    public int Seed;
    public EGlobalEventType Type;
    public int SettingsId;
    public EventConfiguration Config;
    /// <summary>
    /// Rebuilt from `Config` and `Seed` by the constructor and by `PostLoad`, never read from a
    /// save.
    /// </summary>
    public EventConfigurationData Data;
    public bool UpdatedOnce;
    public bool EarthQuakeTriggered;
    public bool WorkersSpawned;
    public bool OccupantsSpawned;
    public bool OccupantSpawnInitialized;
    /// <summary>
    /// Saved as a count followed by each entry in list order.
    /// </summary>
    public List<EventOccupantSpawnData> ReservedSpawns = new List<EventOccupantSpawnData>();
    public bool NotificationShown;
    public bool PopupShown;
    public bool CameraMovementTriggered;
    public bool ResourceReceived;
    public bool ResourceRemoved;
    public bool DecisionMade;
    public FieldOccupantID ScavengingBuildingId;

    public float GetRuntime(World world)
    {
        // The subtraction is done in double and only the difference is narrowed, e.g. world time
        // 1000.5 minus start 990 gives 10.5f.
        return (float)(world.Time.Time - StartTime);
    }

    public unsafe bool HasFinished(World world)
    {
        // A step imposes a requirement only when it is enabled in `Config`; a disabled step never
        // blocks completion.
        if (Config.EarthQuake.Enabled && !EarthQuakeTriggered) return false;
        if (Config.SpawnWorkers.Enabled && !WorkersSpawned) return false;
        if (Config.Decision.Enabled && !DecisionMade) return false;
        if (Config.ShowNotification.Enabled && !NotificationShown) return false;
        // The popup step counts as done only after both the popup and its camera movement have
        // happened.
        if (Config.ShowPopup.Enabled && (!PopupShown || !CameraMovementTriggered)) return false;
        if (Config.ReceiveResources.Enabled && !ResourceReceived) return false;
        if (Config.LoseResources.Enabled && !ResourceRemoved) return false;
        if (Config.SpawnOccupants.Enabled && !OccupantsSpawned) return false;
        // A scavenging-mission decision also stays open while the building still carries this
        // event's mission id; if the building can't be found, this check is skipped.
        if (Config.Decision.Enabled && Type == EGlobalEventType.ScavengingMission && WorldUtil.GetFieldOccupant(world, ScavengingBuildingId, out FieldOccupant occupant))
        {
            if (occupant.Cold->ScavengingMissionId == SettingsId) return false;
        }

        // With no step enabled, completion depends only on `UpdatedOnce`.
        return UpdatedOnce;
    }

    /// <summary>
    /// Used by `Load`; `Config` and `Data` stay unset until `PostLoad` runs.
    /// </summary>
    public GlobalEventData()
    {
        
    }
    public GlobalEventData(World world, EGlobalEventType type, int settingsId, EventConfiguration config, int seed)
    {
        Type = type;
        SettingsId = settingsId;
        Config = config;
        StartTime = world.Time.Time;
        Seed = seed;
        // `Config` must be assigned before this line because `Data` is generated from it.
        Data = Config.GenerateData(seed);
    }

    public void Save(System.IO.BinaryWriter writer)
    {
        // `Type` is stored as a single byte and `Load` reads it back with `ReadByte`.
        writer.Write((byte)Type);
        writer.Write(Seed);
        writer.Write(StartTime);
        writer.Write(SettingsId);
        writer.Write(UpdatedOnce);
        writer.Write(EarthQuakeTriggered);
        writer.Write(WorkersSpawned);
        // `ResourceRemoved` is written before `OccupantsSpawned` because `Load` reads both in that
        // order inside its version-88 block.
        writer.Write(ResourceRemoved);
        writer.Write(OccupantsSpawned);
        writer.Write(OccupantSpawnInitialized);
        writer.Write(ReservedSpawns.Count);
        for (int i = 0; i < ReservedSpawns.Count; i++) ReservedSpawns[i].Save(writer);
        writer.Write(DecisionMade);
        // Written as a ushort; `Load` rebuilds the id from `ReadUInt16`.
        writer.Write((ushort)ScavengingBuildingId);
        writer.Write(NotificationShown);
        writer.Write(ResourceReceived);
        writer.Write(PopupShown);
        writer.Write(CameraMovementTriggered);
    }

    public static GlobalEventData Load(System.IO.BinaryReader reader, uint version, SettingsIndexLookup indexLookup)
    {
        GlobalEventData data = new()
        {
            Type = (EGlobalEventType)reader.ReadByte(),
            Seed = reader.ReadInt32()
        };
        double time = 0;
        // Saves older than version 103 hold the start time as a float; from 103 on it is a double,
        // and exactly one branch runs.
        if (version < 103) time = reader.ReadSingle();
        if (version >= 103) time = reader.ReadDouble();
        data.StartTime = time;
        data.SettingsId = reader.ReadInt32();
        data.UpdatedOnce = reader.ReadBoolean();
        data.EarthQuakeTriggered = reader.ReadBoolean();
        data.WorkersSpawned = reader.ReadBoolean();
        // Saves before version 88 lack these two flags, so both stay false.
        if (version >= 88)
        {
            data.ResourceRemoved = reader.ReadBoolean();
            data.OccupantsSpawned = reader.ReadBoolean();
        }
        data.OccupantSpawnInitialized = reader.ReadBoolean();
        // Replaces the list from the field initializer so that only the loaded entries remain.
        data.ReservedSpawns = new List<EventOccupantSpawnData>();
        int count = reader.ReadInt32();
        for (int i = 0; i < count; i++) data.ReservedSpawns.Add(EventOccupantSpawnData.Load(version, reader, indexLookup));
        data.DecisionMade = reader.ReadBoolean();
        data.ScavengingBuildingId = new FieldOccupantID(reader.ReadUInt16());
        data.NotificationShown = reader.ReadBoolean();
        data.ResourceReceived = reader.ReadBoolean();
        // Flags added in later versions default to false in older saves.
        if (version >= 95) data.PopupShown = reader.ReadBoolean();
        if (version >= 109) data.CameraMovementTriggered = reader.ReadBoolean();
        // Needs `Type` and `SettingsId` already read, since they select the configuration.
        data.PostLoad();
        return data;
    }

    private void PostLoad()
    {
        // Global events and decision outcomes both resolve through `EventSettings`; the other
        // three types each use their own table.
        switch (Type)
        {
            case EGlobalEventType.BiomeEvent:
                BiomeEventSetting biomeEventSetting = Game.Settings.BiomeEventSettings[SettingsId];
                Config = biomeEventSetting.Event;
                break;
            case EGlobalEventType.GlobalEvent:
                GlobalEventSetting setting = Game.Settings.EventSettings[SettingsId];
                Config = setting.Configuration;
                break;
            case EGlobalEventType.AnimalMission:
                AnimalMission animalMission = Game.Settings.AnimalMissions[SettingsId];
                Config = animalMission.Outcome;
                break;
            case EGlobalEventType.ScavengingMission:
                ScavengingMission scavengingMission = Game.Settings.ScavengingMissions[SettingsId];
                Config = scavengingMission.Outcome;
                break;
            case EGlobalEventType.ScavengingMissionDecisionOutcome:
                GlobalEventSetting outcomeSetting = Game.Settings.EventSettings[SettingsId];
                Config = outcomeSetting.Configuration;
                break;
        }

        // Uses the saved seed, so `Data` is generated from the same input as when the event was
        // created.
        Data = Config.GenerateData(Seed);
    }
}

/// <summary>
/// One occupant spawn reserved by an event, with its delay, position and optional particle effect;
/// `Save` and `Load` use the same field order.
/// </summary>
[Serializable]
public class EventOccupantSpawnData
{
    public OccupantSettings Settings;
    public GridPosition SpawnPosition;
    public float SpawnDelay;
    public bool HasParticleEffect;
    public float ParticleEffectDuration;
    public bool ParticleEffectSpawned;
    public ushort Seed;
    
    /// <summary>
    /// These two fields are not saved, so after `Load` they hold their default values.
    /// </summary>
    public GameObject ActiveParticleEffect;
    public bool ParticleEffectSpawnedAfterLoad;

    public void Save(System.IO.BinaryWriter writer)
    {
        // `Load` reads this id back as a 16-bit value and maps it to settings through the index
        // lookup.
        writer.Write(Settings.ID);
        writer.Write(SpawnDelay);
        writer.Write(HasParticleEffect);
        writer.Write(ParticleEffectDuration);
        writer.Write(ParticleEffectSpawned);
        // Written through a writer extension and read back with `ReadGridPosition`.
        writer.Write(SpawnPosition);
        writer.Write(Seed);
    }

    public static EventOccupantSpawnData Load(uint version, System.IO.BinaryReader reader, SettingsIndexLookup indexLookup)
    {
        return new EventOccupantSpawnData
        {
            Settings = indexLookup.OccupantSettings.GetSetting(reader.ReadInt16()),
            SpawnDelay = reader.ReadSingle(),
            HasParticleEffect = reader.ReadBoolean(),
            ParticleEffectDuration = reader.ReadSingle(),
            ParticleEffectSpawned = reader.ReadBoolean(),
            SpawnPosition = reader.ReadGridPosition(),
            Seed = reader.ReadUInt16()
        };
    }
}
