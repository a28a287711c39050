/*
 * Holds one worker's full simulation state. This covers identity, employer and residence, the
 * current, next and food task sequences with their priorities, carried and charged resources, the
 * animation frame, hunger, poison, speech bubbles and death. Small helpers answer questions about
 * tasks, the job type and movement speed by consulting the employer occupant in the World. Save
 * and Load write and read most fields in one fixed order. Load remaps settings and resource
 * indices through SettingsIndexLookup, and reads time values as floats for streams older than
 * version 103 and as doubles afterwards.
 */
using Assets.Scripts.HelperStructs;
using Utilities;
using System.IO;
using UnityEngine;
using Assets.Scripts.Gameplay.Systems.Battle;

public class Worker
{
    [HideInInspector]
    public WorkerID ID = new WorkerID();
    public WorkerSetting Setting;
    public string Name;
    public Vector2 Position;
    public FieldOccupantID Employer;
    public Color SkinColor;
    public ESpeechBubbleType CurrentSpeechBubble;

    public double LastSpeechBubbleDisplayTime;
    public double NextPossibleSpeechBubbleTime;
    public float InitialSpeechBubbleDelay;
    public bool IsDead;
    public double DeathTime;
    public EWorkerDeathReason DeathReason;

    public bool IsIdling;
    public float IdleTime = 0f;
    /// <summary>
    /// A null array means no task; HasTask, HasFutureTask and Save all treat null as empty.
    /// </summary>
    public SubTask[] Task = null;
    public SubTask[] NextTask = null;
    public SubTask[] FoodTask = null;
    public bool HasFollowupTask;
    public JobType CurrentTaskType;
    public float CurrentTaskPriority = 0;
    /// <summary>
    /// Only used when looking for non-moving tasks.
    /// </summary>
    public float CurrentTaskBasePrio;
    public FieldOccupantID CurrentTaskPriorityOccupant;
    public JobType NextTaskType;
    public float NextTaskPriority = 0;
    /// <summary>
    /// Only used when looking for non-moving tasks.
    /// </summary>
    public float NextTaskBasePrio;
    public FieldOccupantID NextTaskPriorityOccupant;
    public float NextTaskDistance;
    public int SubTaskIndex = 0;
    public double SubTaskStartTime = 0;
    public bool IdleTask = false;
    public ErrorMessage TaskError;
    public ResourceID ChargedResource;   /* the resource that is used to charge the task */

    public int RemainingCharges;         /* Remaining number of times the charged resource is used.. at least in some cases */

    public ResourceID CarryingResource;
    public int CarryAmount = 0;
    public bool IsEating;
    /// <summary>
    /// Load resizes LastFoodsEaten to exactly this length.
    /// </summary>
    public const int LastFoodsEatenAmount = 5;
    public ResourceID[] LastFoodsEaten;
    public short AnimationID;
    public AnimationType AnimationType;
    public byte AnimationVariantIndex = 0;
    public byte FrameVariantIndex = 0;
    public byte FrameIndex = 0;
    public bool Hidden = false;
    public bool AnimationFlipped = false;
    public double LastFrameSwap = 0;
    public Vector2 WalkDirection;
    [System.NonSerialized]
    public bool ReloadAnimationEffects = false;
    public double LastUpkeepTime = 0;
    public double LastEatingTime = 0;
    public bool HasEaten = false;
    public byte Hunger;
    public FieldOccupantID Residence;
    public bool IsHomeless => Residence == FieldOccupantID.None;

    public float PoisonResistance;
    public float PoisonLevel;
    public double PoisonTime;
    /// <summary>
    /// How much poison the worker gained from missions.
    /// </summary>
    public float MissionPoisonGain;
    /// <summary>
    /// Gives 2 when PoisonLevel reaches 1, 1 when it reaches the upkeep PoisonThreshold, and 0
    /// otherwise. With a threshold of 0.3, a level of 0.5 gives 1 and a level of 1.2 gives 2.
    /// </summary>
    public byte Poison => PoisonLevel >= 1 ? (byte)2 : (byte)(PoisonLevel >= Game.Settings.UpkeepSettings.PoisonThreshold ? 1 : 0);
    public WorkerID ServiceWorker;
    /// <summary>
    /// True when the worker is at least at poison level 1 and ServiceWorker names some other
    /// worker.
    /// </summary>
    public bool WaitingForDoctor => Poison >= 1 && ServiceWorker != WorkerID.None && ServiceWorker != ID;

    /// <summary>
    /// Never goes below zero: 3 charges reduced by 5 leaves 0.
    /// </summary>
    public void ReduceCharges(int amount)
    {
        RemainingCharges -= amount;
        RemainingCharges = Mathf.Max(0, RemainingCharges);
    }


    /// <summary>
    /// Linear scan of the current task sequence for any subtask of the given type.
    /// </summary>
    public bool HasTask(SubTaskType taskType)
    {
        if (Task == null)
        {
            return false;
        }
        for (int i = 0; i < Task.Length; i++)
        {
            if (Task[i].Type == taskType)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The same scan as HasTask, applied to NextTask.
    /// </summary>
    public bool HasFutureTask(SubTaskType taskType)
    {
        if (NextTask == null)
        {
            return false;
        }
        for (int i = 0; i < NextTask.Length; i++)
        {
            if (NextTask[i].Type == taskType)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Falls back to General when the employer is missing or lacks WorkerManagement. Otherwise the
    /// type is read through the occupant's Cold pointer, which is why the method is unsafe.
    /// </summary>
    public unsafe WorkerJobType GetWorkerType(World world)
    {
        if (!world.GetFieldOccupant(Employer, out FieldOccupant employerOccupant) || !employerOccupant.HasFunction(BuildingFunction.WorkerManagement))
        {
            return WorkerJobType.General;
        }
        return employerOccupant.Cold->WorkerJobType;
    }

    /// <summary>
    /// Adds the employer's WorkerManagement bonus to the base speed, so 2 plus 0.5 gives 2.5.
    /// Without such an employer the bonus is 0.
    /// </summary>
    public float GetMovementSpeed(World world)
    {
        float speed = Setting.MovementSpeed;
        float extraSpeed = 0;
        if (world.GetFieldOccupant(Employer, out FieldOccupant employerOccupant) && employerOccupant.HasFunction(BuildingFunction.WorkerManagement))
        {
            extraSpeed = employerOccupant.Settings.Building.WorkerManagement.MovementSpeedIncrease;
        }
        return speed + extraSpeed;
    }

    /// <summary>
    /// True only when hunger is at most 1 and the last recorded food amount is below the worker
    /// count, for example hunger 1 with 40 food for 50 workers.
    /// </summary>
    public bool ShouldSkipFoodTask(World world)
    {
        return Hunger <= 1 && world.LastFoodAmount < world.LastTotalWorkerCount;
    }

    /// <summary>
    /// Setting and LastFoodsEaten are dereferenced, so both must be set.
    /// LastSpeechBubbleDisplayTime, HasFollowupTask and FrameVariantIndex are not written.
    /// </summary>
    public void Save(BinaryWriter writer)
    {
        writer.Write(ID.ID);
        writer.Write(Setting.ID);
        writer.Write(Name);
        writer.Write(Position);
        writer.Write(Employer.ID);

        // A null sequence is written as length 0, and Load then leaves the array untouched.
        int length = Task?.Length ?? 0;
        writer.Write(length);
        for (int d = 0; d < length; d++)
        {
            Task[d].Save(writer);
        }

        int secondLength = NextTask?.Length ?? 0;
        writer.Write(secondLength);
        for (int d = 0; d < secondLength; d++)
        {
            NextTask[d].Save(writer);
        }

        int thirdLength = FoodTask?.Length ?? 0;
        writer.Write(thirdLength);
        for (int d = 0; d < thirdLength; d++)
        {
            FoodTask[d].Save(writer);
        }

        writer.Write(SubTaskIndex);
        writer.Write(SubTaskStartTime);
        writer.Write(IdleTask);
        // Enums are stored as single bytes throughout.
        writer.Write((byte)TaskError);

        writer.Write(ChargedResource.ID);
        writer.Write(RemainingCharges);
        writer.Write(CarryingResource.ID);
        writer.Write(CarryAmount);

        writer.Write(AnimationID);
        writer.Write((byte)AnimationType);
        writer.Write(AnimationVariantIndex);

        writer.Write(FrameIndex);
        writer.Write(Hidden);
        writer.Write(AnimationFlipped);
        writer.Write(LastFrameSwap);

        writer.Write(WalkDirection);

        writer.Write(LastUpkeepTime);
        writer.Write(Hunger);
        writer.Write(Residence.ID);

        writer.Write(IsEating);
        // Length-prefixed, and normally holds LastFoodsEatenAmount entries because Load resizes
        // the array to that length.
        writer.Write(LastFoodsEaten.Length);
        for (int i = 0; i < LastFoodsEaten.Length; i++)
        {
            writer.Write(LastFoodsEaten[i].ID);
        }

        writer.Write(PoisonResistance);
        writer.Write(PoisonLevel);
        writer.Write(PoisonTime);
        writer.Write(MissionPoisonGain);
        writer.Write(ServiceWorker.ID);

        writer.Write(NextPossibleSpeechBubbleTime);
        writer.Write((byte)CurrentSpeechBubble);
        writer.Write(DeathTime);
        writer.Write(IsDead);
        writer.Write((byte)DeathReason);

        writer.Write(NextTaskPriority);
        writer.Write(CurrentTaskPriority);
        writer.Write(LastEatingTime);
        writer.Write(NextTaskDistance);
        writer.Write((byte)NextTaskType);
        writer.Write((byte)CurrentTaskType);
        writer.Write(InitialSpeechBubbleDelay);
        writer.Write(HasEaten);
        writer.Write(IsIdling);
        writer.Write(IdleTime);
        writer.Write(CurrentTaskBasePrio);
        writer.Write(NextTaskBasePrio);
        writer.Write(CurrentTaskPriorityOccupant.ID);
        writer.Write(NextTaskPriorityOccupant.ID);

        writer.Write(SkinColor);
    }


    /// <summary>
    /// Must read in exactly Save's order. Settings and resource indices in the stream are old
    /// indices translated by GetNewIndex, and a negative result means the entry no longer exists.
    /// </summary>
    public void Load(BinaryReader reader, uint version, SettingsIndexLookup indexLookup)
    {
        ID.ID = reader.ReadUInt16();
        short oldIndex = reader.ReadInt16();
        short newIndex = indexLookup.Workers.GetNewIndex(oldIndex);
        // When the worker setting no longer maps, Setting keeps its prior value.
        if (newIndex >= 0)
        {
            Setting = Game.Settings.Workers[newIndex];
        }
        Name = reader.ReadString();
        Position = reader.ReadVector2();
        Employer.ID = reader.ReadUInt16();

        int amount = reader.ReadInt32();
        // A count of 0 leaves the array as it was, so a fresh worker keeps null.
        if (amount > 0)
        {
            Task = new SubTask[amount];
            for (int i = 0; i < amount; i++)
            {
                Task[i].Load(reader, version, indexLookup);
            }
        }

        int secondAmount = reader.ReadInt32();
        if (secondAmount > 0)
        {
            NextTask = new SubTask[secondAmount];
            for (int i = 0; i < secondAmount; i++)
            {
                NextTask[i].Load(reader, version, indexLookup);
            }
        }

        int thirdAmount = reader.ReadInt32();
        if (thirdAmount > 0)
        {
            FoodTask = new SubTask[thirdAmount];
            for (int i = 0; i < thirdAmount; i++)
            {
                FoodTask[i].Load(reader, version, indexLookup);
            }
        }

        SubTaskIndex = reader.ReadInt32();
        // Version 103 widened stored times from float to double, and each time field below follows
        // this same split.
        if (version < 103)
        {
            SubTaskStartTime = reader.ReadSingle();
        }
        if (version >= 103)
        {
            SubTaskStartTime = reader.ReadDouble();
        }
        IdleTask = reader.ReadBoolean();
        TaskError = (ErrorMessage)reader.ReadByte();
        ChargedResource.ID = indexLookup.Resources.GetNewIndex(reader.ReadInt16());
        RemainingCharges = reader.ReadInt32();


        CarryingResource.ID = indexLookup.Resources.GetNewIndex(reader.ReadInt16());
        CarryAmount = reader.ReadInt32();
        // When the carried resource no longer maps, its amount is set to zero so that nothing of
        // an unknown type is carried.
        if (CarryingResource.ID < 0)
        {
            CarryAmount = 0;
        }
        AnimationID = reader.ReadInt16();
        AnimationType = (AnimationType)reader.ReadByte();
        AnimationVariantIndex = reader.ReadByte();
        FrameIndex = reader.ReadByte();
        Hidden = reader.ReadBoolean();
        AnimationFlipped = reader.ReadBoolean();
        if (version < 103)
        {
            LastFrameSwap = reader.ReadSingle();
        }
        if (version >= 103)
        {
            LastFrameSwap = reader.ReadDouble();
        }

        WalkDirection = reader.ReadVector2();
        // A NonSerialized flag, raised on every load.
        ReloadAnimationEffects = true;

        if (version < 103)
        {
            LastUpkeepTime = reader.ReadSingle();
        }
        if (version >= 103)
        {
            LastUpkeepTime = reader.ReadDouble();
        }

        Hunger = reader.ReadByte();
        // Hunger is capped at 3, so a stored 5 loads as 3.
        if (Hunger > 3)
        {
            Hunger = 3;
        }

        // Older streams hold an unused value here: a float before 103 and a double at exactly 103.
        // Later streams have nothing here, which matches Save writing Residence right after
        // Hunger.
        if (version < 103)
        {
            reader.ReadSingle();
        }
        if (version == 103)
        {
            reader.ReadDouble();
        }
        Residence.ID = reader.ReadUInt16();

        IsEating = reader.ReadBoolean();
        int lastFoodsCount = reader.ReadInt32();

        // Food indices that no longer map are dropped, so five saved foods with one unmapped give
        // four entries.
        System.Collections.Generic.List<short> lastIndices = new System.Collections.Generic.List<short>();
        for (int i = 0; i < lastFoodsCount; i++)
        {
            short oldFoodIndex = reader.ReadInt16();
            short newFoodIndex = indexLookup.Resources.GetNewIndex(oldFoodIndex);
            if (newFoodIndex >= 0)
            {
                lastIndices.Add(newFoodIndex);
            }
        }

        LastFoodsEaten = new ResourceID[lastIndices.Count];
        for (int i = 0; i < lastIndices.Count; i++)
        {
            short index = lastIndices[i];
            LastFoodsEaten[i].ID = index;
        }
        // The array is then padded with default entries or truncated to LastFoodsEatenAmount, so
        // those four entries become five.
        if (LastFoodsEaten.Length != LastFoodsEatenAmount)
        {
            System.Array.Resize(ref LastFoodsEaten, LastFoodsEatenAmount);
        }

        PoisonResistance = reader.ReadSingle();
        PoisonLevel = reader.ReadSingle();
        if (version < 103)
        {
            PoisonTime = reader.ReadSingle();
        }
        if (version >= 103)
        {
            PoisonTime = reader.ReadDouble();
        }

        MissionPoisonGain = reader.ReadSingle();
        ServiceWorker.ID = reader.ReadUInt16();

        if (version < 103)
        {
            NextPossibleSpeechBubbleTime = reader.ReadSingle();
        }
        if (version >= 103)
        {
            NextPossibleSpeechBubbleTime = reader.ReadDouble();
        }
        CurrentSpeechBubble = (ESpeechBubbleType)reader.ReadByte();
        if (version < 103)
        {
            DeathTime = reader.ReadSingle();
        }
        if (version >= 103)
        {
            DeathTime = reader.ReadDouble();
        }
        IsDead = reader.ReadBoolean();
        DeathReason = (EWorkerDeathReason)reader.ReadByte();
        NextTaskPriority = reader.ReadSingle();
        CurrentTaskPriority = reader.ReadSingle();
        if (version < 103)
        {
            LastEatingTime = reader.ReadSingle();
        }
        if (version >= 103)
        {
            LastEatingTime = reader.ReadDouble();
        }

        NextTaskDistance = reader.ReadSingle();
        NextTaskType = (JobType)reader.ReadByte();
        CurrentTaskType = (JobType)reader.ReadByte();
        InitialSpeechBubbleDelay = reader.ReadSingle();
        HasEaten = reader.ReadBoolean();
        IsIdling = reader.ReadBoolean();
        IdleTime = reader.ReadSingle();
        CurrentTaskBasePrio = reader.ReadSingle();
        NextTaskBasePrio = reader.ReadSingle();

        CurrentTaskPriorityOccupant.ID = reader.ReadUInt16();
        NextTaskPriorityOccupant.ID = reader.ReadUInt16();

        // Streams before version 99 have no skin color and get this fixed default instead.
        SkinColor = version >= 99 ? reader.ReadColor() : (Color)new Color32(236, 193, 127, 255);
    }
}
