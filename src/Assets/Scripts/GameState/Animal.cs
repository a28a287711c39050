/*
 * Stores an animal's simulation state (stats, movement and command state, animator layer states,
 * mission cooldowns, quake scheduling, reaction timers, world interactions and emotion values) and
 * serializes it to a binary stream. PreLoadInit has to run before Load, because it allocates the
 * Stats and cooldown arrays and the interaction list that Load fills. It also sets the defaults
 * that remain for any value the stream doesn't carry. Load follows Save's order but branches on
 * the save version: before version 103 it reads timestamps as floats instead of doubles, and it
 * skips fields added in later versions. Stats and cooldowns are remapped through
 * SettingsIndexLookup so that saved values land at their current settings index.
 */
using System.Collections.Generic;
using System.IO;
using System;
using Assets.Scripts.HelperStructs;
using JetBrains.Annotations;
using UnityEngine;
using Random = UnityEngine.Random;
using Object = UnityEngine.Object;


/// <summary>
/// Describes one pending quake. The initiated time, delay and execute flag come last because they
/// are present only from version 84 on.
/// </summary>
[Serializable]
public struct QuakeSettings
{
    public bool ShouldTriggerQuake;
    public bool ShouldExecuteQuake; 
    public double QuakeInitiatedTime; 
    public AnimalQuakeType Type;
    public AnimalRegionType Region;
    public bool Forced;
    public float Intensity;
    public AnimalMovementState PreviousMovementState;
    public float ExecutionDelay;
    
    
    public void Save(BinaryWriter writer)
    {
        writer.Write(ShouldTriggerQuake);
        // Enums are written as a single byte, so their values must stay within 0–255 for the round
        // trip to hold.
        writer.Write((byte)Type);
        writer.Write((byte)Region);
        writer.Write(Forced);
        writer.Write(Intensity);
        writer.Write((byte)PreviousMovementState);
        writer.Write(QuakeInitiatedTime);
        writer.Write(ExecutionDelay);
        writer.Write(ShouldExecuteQuake);
    }
    
    /// <summary>
    /// This is a mutating struct method, so it must be called on the stored field, as Animal does
    /// with NextQuake, and not on a copy, or the loaded values are lost.
    /// </summary>
    public void Load(BinaryReader reader, uint version)
    {
        ShouldTriggerQuake = reader.ReadBoolean();
        Type = (AnimalQuakeType)reader.ReadByte();
        Region = (AnimalRegionType)reader.ReadByte();
        Forced = reader.ReadBoolean();
        Intensity = reader.ReadSingle();
        PreviousMovementState = (AnimalMovementState)reader.ReadByte();
        // Before version 84 the last three fields are absent, so they keep their current values.
        // From 84 to 102 the time was stored as a 4-byte float; from 103 on it is an 8-byte
        // double, which is what Save writes.
        if(version >= 84)
        {
            if(version < 103)
            {
                QuakeInitiatedTime = reader.ReadSingle();
            }
            if(version >= 103)
            {
                QuakeInitiatedTime = reader.ReadDouble();
            }
            ExecutionDelay = reader.ReadSingle();
            ShouldExecuteQuake = reader.ReadBoolean();
        }
    }
}

[Serializable]
public class Animal
{
    // Animal Stat Management
    public float[] Stats;

    public bool HungerOverridden;
    public bool ForcedEating;
    public bool ForcedSleeping;
    public bool EnergyOverridden;
    public float AnimationSpeed; // This is for forcing an animation speed : mainly used for quake behaviours
    public float HurtAnimation;
    public float SittingAnimation;
    public float EmotionAnimation;

    public AnimalMovementState MovementState; // Current movement : eg, idle, moving, etc
    public AnimalMovementState TargetMovementState; // When telling the horse to move, this is what we apply to the current state at the end of the frame
    public AnimalMovementState LastLoggedState; // If the state has changed, the horse needs to locomote to the new stance
    public AnimalMovementState LastHornCommand;
    public bool InMovementTransition; // When the transition is done, set the targetMovementState to the movementState
    
    // These animator states are used to trigger animations
    public int AnimationStateBaseLayer;
        public float AnimationStateTimeBaseLayer;
    public int AnimationStateCallLayer;
        public float AnimationStateTimeCallLayer;
    public int AnimationStateNeckLayer;
        public float AnimationStateTimeNeckLayer;
    
    public double LastCommandAcceptedTime;
    public double LastCommandRejectedTime;
    public double LastCommandDirectionTime; // If the command is a direction command and we should update each tick the direction, we use this time to keep track
    public NotificationSetting LastCommandRejectedReason;
    public AnimalMovementState LastAcceptedCommand; // If the a request was rejected, but no new command was given, we can use this to restore the original command

    public int CommandRejectedCounter;
    
    public CooldownRegistration[] AnimalMissionCooldowns;  // Cooldowns for the animal missions
    
    // Quake
    public bool RestRequested;
    public double TimeUntilRested;
    public QuakeSettings NextQuake; // This is the next quake, if ShouldTriggerQuake is true, the QuakeInitiatedTime is used to time when the quake actually begins
    public double LastQuakeTime;
    public double LastHeartbeatTime;
    public double LastPoopTime;
    public double NextLowTrustShakeTime;
    public float ProgressToNextHeartbeat;
    public double NextHealthReactionTime;
    public double NextHungerReactionTime;
    public double NextEnergyReactionTime;
    public double NextPoisonReactionTime;
    public double NextTrustReactionTime;
    public bool NotificationDyingSent;
    public bool NotificationStarvingSent;
    public bool NotificationPoisonedSent;
    public bool NotificationExhaustedSent;

    // Emotion, food throw and interactions
    public double FoodThrowTime;
    public bool FoodThrowStarted;
    public float EmotionValue;
    public double EmotionStartTime;
    public float EmotionDuration;
    public List<AnimalWorldInteraction> AnimalWorldInteractions;
    public double TimeToNextPoisonPlantSpawn;
    
    public string RequestedAnimation;
    public double LastRequestedAnimationTime;

    public bool PlayRefuseAnimation;
    public bool PlayAcceptAnimation;

    /// <summary>
    /// The Stats and cooldown arrays are written without a length prefix. Load takes their counts
    /// from the settings index lookup instead, so that lookup must match the settings that were
    /// active when the file was written.
    /// </summary>
    public void Save(BinaryWriter writer) 
    {
        for (int i = 0; i < Stats.Length; i++)
        {
            writer.Write(Stats[i]);
        }
        writer.Write(HungerOverridden);
        writer.Write(EnergyOverridden);
        
        writer.Write((byte)MovementState);
        writer.Write((byte)TargetMovementState);
        writer.Write((byte)LastLoggedState);
        writer.Write((byte)LastHornCommand);
        writer.Write(LastCommandAcceptedTime);
        writer.Write(LastCommandRejectedTime);
        writer.Write(LastCommandDirectionTime);

        for (int i = 0; i < AnimalMissionCooldowns.Length; i++)
        {
            AnimalMissionCooldowns[i].Write(writer);
        }
        
        writer.Write(RestRequested);
        writer.Write(TimeUntilRested);
        
        writer.Write(LastQuakeTime);
        writer.Write(LastHeartbeatTime);
        writer.Write(LastPoopTime);
        writer.Write(NextLowTrustShakeTime);
        writer.Write(ProgressToNextHeartbeat);
        writer.Write(NextHealthReactionTime);
        writer.Write(NextHungerReactionTime);
        writer.Write(NextEnergyReactionTime);
        writer.Write(NextPoisonReactionTime);
        writer.Write(NextTrustReactionTime);
        writer.Write(NotificationDyingSent);
        writer.Write(NotificationStarvingSent);
        writer.Write(NotificationPoisonedSent);
        writer.Write(NotificationExhaustedSent);

        writer.Write(AnimationSpeed);
        writer.Write(TimeToNextPoisonPlantSpawn);
        writer.Write(CommandRejectedCounter);
        writer.Write((byte)LastAcceptedCommand);
        writer.Write(ForcedEating);
        writer.Write(ForcedSleeping);
        // The rejection reason is stored as a settings ID, and Load resolves it back through
        // Game.Settings.NotificationSettings.
        writer.WriteSettingID(LastCommandRejectedReason);
        
        writer.Write(AnimationStateBaseLayer);
        writer.Write(AnimationStateTimeBaseLayer);
        writer.Write(AnimationStateCallLayer);
        writer.Write(AnimationStateTimeCallLayer);
        writer.Write(AnimationStateNeckLayer);
        writer.Write(AnimationStateTimeNeckLayer);
        
        writer.Write(FoodThrowStarted);
        writer.Write(FoodThrowTime);
        // The interaction list gets a count prefix because its length changes at run time.
        writer.Write(AnimalWorldInteractions.Count);
        for (int i = 0; i < AnimalWorldInteractions.Count; i++)
        {
            AnimalWorldInteractions[i].Save(writer);
        }
        
        // NextQuake is a struct field, so calling Save and Load on it directly works on the stored
        // value and not on a copy.
        NextQuake.Save(writer);
        writer.Write(PlayRefuseAnimation);
        writer.Write(PlayAcceptAnimation);
        
        writer.Write(HurtAnimation);
        
        writer.Write(EmotionAnimation);
        writer.Write(SittingAnimation);
        
        writer.Write(EmotionValue);
        writer.Write(EmotionStartTime);
        writer.Write(EmotionDuration);
    }

    public void Load(BinaryReader reader, uint version, SettingsIndexLookup indexLookup)
    {
        // Every saved stat is read, even one that no longer exists: GetNewIndex returns a negative
        // index for it, and the value is dropped so the stream stays aligned. Stats without a
        // saved value keep the StartValue that PreLoadInit gave them. For example, if three stats
        // were saved and the second has since been removed, three floats are read and only two are
        // stored.
        for (int i = 0; i < indexLookup.AnimalStats.GetLoadedCount(); i++)
        {
            short newIndex = indexLookup.AnimalStats.GetNewIndex(i);
            float val = reader.ReadSingle();
            if (newIndex >= 0)
            {
                Stats[newIndex] = val;
            }
        }
        HungerOverridden = reader.ReadBoolean();
        EnergyOverridden = reader.ReadBoolean();

        MovementState = (AnimalMovementState)reader.ReadByte();
        TargetMovementState = (AnimalMovementState)reader.ReadByte();
        LastLoggedState = (AnimalMovementState)reader.ReadByte();
        LastHornCommand = (AnimalMovementState)reader.ReadByte();
        // Timestamps were 4-byte floats before version 103 and 8-byte doubles since then. Exactly
        // one of each pair of branches runs, and the same split recurs further down.
        if (version < 103)
        {
            LastCommandAcceptedTime = reader.ReadSingle();
            LastCommandRejectedTime = reader.ReadSingle();
            LastCommandDirectionTime = reader.ReadSingle();
        }
        if (version >= 103)
        {
            LastCommandAcceptedTime = reader.ReadDouble();
            LastCommandRejectedTime = reader.ReadDouble();
            LastCommandDirectionTime = reader.ReadDouble();
        }

        // Cooldowns are remapped the same way as stats, and missions added since the save keep the
        // fresh CooldownRegistration from PreLoadInit.
        for (int i = 0; i < indexLookup.AnimalMissions.GetLoadedCount(); i++)
        {
            short newIndex = indexLookup.AnimalMissions.GetNewIndex(i);
            var cooldown = CooldownRegistration.Load(reader, version);
            if (newIndex >= 0)
            {
                AnimalMissionCooldowns[newIndex] = cooldown;
            }
        }
        
        RestRequested = reader.ReadBoolean();
        if (version < 103)
        {
            TimeUntilRested = reader.ReadSingle();

            LastQuakeTime = reader.ReadSingle();
            LastHeartbeatTime = reader.ReadSingle();
            LastPoopTime = reader.ReadSingle();
            NextLowTrustShakeTime = reader.ReadSingle();
        }
        if (version >= 103)
        {
            TimeUntilRested = reader.ReadDouble();

            LastQuakeTime = reader.ReadDouble();
            LastHeartbeatTime = reader.ReadDouble();
            LastPoopTime = reader.ReadDouble();
            NextLowTrustShakeTime = reader.ReadDouble();
        }
        ProgressToNextHeartbeat = reader.ReadSingle();
        if (version < 103)
        {
            NextHealthReactionTime = reader.ReadSingle();
            NextHungerReactionTime = reader.ReadSingle();
            NextEnergyReactionTime = reader.ReadSingle();
            NextPoisonReactionTime = reader.ReadSingle();
            NextTrustReactionTime = reader.ReadSingle();
        }
        if (version >= 103)
        {
            NextHealthReactionTime = reader.ReadDouble();
            NextHungerReactionTime = reader.ReadDouble();
            NextEnergyReactionTime = reader.ReadDouble();
            NextPoisonReactionTime = reader.ReadDouble();
            NextTrustReactionTime = reader.ReadDouble();
        }
        NotificationDyingSent = reader.ReadBoolean();
        NotificationStarvingSent = reader.ReadBoolean();
        NotificationPoisonedSent = reader.ReadBoolean();
        NotificationExhaustedSent = reader.ReadBoolean();

        AnimationSpeed = reader.ReadSingle();
        if (version < 103)
        {
            TimeToNextPoisonPlantSpawn = reader.ReadSingle();
        }
        if (version >= 103)
        {
            TimeToNextPoisonPlantSpawn = reader.ReadDouble();
        }
        CommandRejectedCounter = reader.ReadInt32();
        LastAcceptedCommand = (AnimalMovementState)reader.ReadByte();
        ForcedEating = reader.ReadBoolean();
        ForcedSleeping = reader.ReadBoolean();
        // From version 91 on the reason is a settings ID. If ReadSettingID reports no valid ID,
        // the field keeps its current value. Older saves held a string here, which is read and
        // thrown away to keep the stream aligned.
        if (version >= 91)
        {
            if (reader.ReadSettingID(out short id))
                LastCommandRejectedReason = Game.Settings.NotificationSettings[id];
        }
        else
        {
            reader.ReadString();
        }
        
        AnimationStateBaseLayer = reader.ReadInt32();
        AnimationStateTimeBaseLayer = reader.ReadSingle();
        AnimationStateCallLayer = reader.ReadInt32();
        AnimationStateTimeCallLayer = reader.ReadSingle();
        // Saves before version 105 lack the neck layer, so it is set to -1 with time 0 rather than
        // keeping values from before Load.
        if (version >= 105)
        {
            AnimationStateNeckLayer = reader.ReadInt32();
            AnimationStateTimeNeckLayer = reader.ReadSingle();
        }
        else if (version < 105)
        {
            AnimationStateNeckLayer = -1;
            AnimationStateTimeNeckLayer = 0f;
        }
        
        FoodThrowStarted = reader.ReadBoolean();
        if (version < 103)
        {
            FoodThrowTime = reader.ReadSingle();
        }
        if (version >= 103)
        {
            FoodThrowTime = reader.ReadDouble();
        }

        // Interactions are appended, not replaced, so the list has to be empty before Load runs,
        // as PreLoadInit leaves it.
        var count = reader.ReadInt32();
        for (int i = 0; i < count; i++)
        {
            AnimalWorldInteractions.Add(AnimalWorldInteraction.LoadAndInstantiate(reader, version));
        }
        
        NextQuake.Load(reader, version);
        
        PlayRefuseAnimation = reader.ReadBoolean();
        PlayAcceptAnimation = reader.ReadBoolean();
        // Fields added in versions 82, 83 and 107 are read only when the save has them; older
        // saves leave these fields at their current values.
        if (version >= 82)
        {
            HurtAnimation = reader.ReadSingle();
        }
        if (version >= 83)
        {
            EmotionAnimation = reader.ReadSingle();
            SittingAnimation = reader.ReadSingle();
        }
        if (version >= 107)
        {
            EmotionValue = reader.ReadSingle();
            EmotionStartTime = reader.ReadDouble();
            EmotionDuration = reader.ReadSingle();
        }
    }

    // The variable that are needed before we initialize the animal from loading in
    public void PreLoadInit()
    {
        // AnimalZero is reset to the origin and scaled by 0.01 divided by the Animal transform's
        // scale on each axis. An Animal scale of (2, 2, 2) gives (0.005, 0.005, 0.005).
        Transform scale = Game.SceneReferences.Animal;
        Transform animalZero = Game.SceneReferences.AnimalZero;
        animalZero.position = Vector3.zero;
        animalZero.rotation = Quaternion.identity;
        animalZero.localScale = new Vector3(0.01f / scale.localScale.x, 0.01f / scale.localScale.y, 0.01f / scale.localScale.z);
        // The local Y is then forced to 0.000218, while X and Z keep what the position reset
        // produced.
        animalZero.transform.localPosition = new Vector3(animalZero.transform.localPosition.x, 0.000218f, animalZero.transform.localPosition.z);

        AnimalStatSetting[] animalStats = Game.Settings.AnimalStats;
        // Array sizes follow the current settings, and Load relies on this when it writes remapped
        // indices into them.
        Stats = new float[animalStats.Length];
        for (int i = 0; i < animalStats.Length; i++)
        {
            AnimalStatSetting animalStat = animalStats[i];
            Stats[i] = animalStat.StartValue;
        }
        AnimalMissionCooldowns = new CooldownRegistration[Game.Settings.AnimalMissions.Length];
        for (int i = 0; i < AnimalMissionCooldowns.Length; i++)
        {
            AnimalMissionCooldowns[i] = new CooldownRegistration();
        }

        // The first poison plant spawn time is drawn from PoisonPlantSpawnInterval, and Load later
        // overwrites it with the saved value.
        TimeToNextPoisonPlantSpawn = Game.Settings.AnimalStatSettings.PoisonPlantSpawnInterval.Random();
        AnimalWorldInteractions = new List<AnimalWorldInteraction>();
    }
}
