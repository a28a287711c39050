/*
 * Holds the per-occupant simulation state as a plain unmanaged struct with fixed buffers. It has
 * no references, so it can sit in unmanaged memory. FieldOccupantArray saves and loads it as raw
 * bytes and refuses a save whose stored size differs from sizeof, so adding or reordering fields
 * breaks old saves. OccupantWork is a small embedded record of the current job. Set restarts it,
 * and ReservePosition and TryRemoveReservation keep its packed list of working workers.
 */
using Assets.Scripts.Gameplay.Scanner;
using Assets.Scripts.Settings;

/// <summary>
/// The part of an occupant that only the simulation reads. Unmanaged: lives in FieldOccupantArray.Cold.
/// </summary>
public unsafe struct FieldOccupant_Cold
{
    public OccupantWork Work;
    public byte Priority;
    public Housing Housing;

    // Employees (not the workers currently doing Work)
    public byte TargetWorkerCount;
    public byte WorkerCount;
    /// <summary>
    /// Only the first WorkerCount entries are meaningful. Removals zero the slot they free.
    /// </summary>
    public fixed ushort Workers[OccupantSettings.MAX_WORKER_COUNT];
    public WorkerJobType WorkerJobType;

    public bool MarkedForCollection;
    public bool WasDamaged;
    public bool CollectionJobTaken;
    public bool HasPlot;
    public bool PlantationEnabled;
    public bool CollectionEnabled;
    public bool ToolUsageEnabled;
    public bool GatheringEnabled;
    public bool MiningEnabled;
    public bool ServiceEnabled;
    public bool Constructed;
    public bool ConstructionCanceled;
    public bool HasParticleEffects;
    public bool SoundEffectSpawned;
    public bool ParticleSystemSpawned;
    public bool WasDisabled;
    public bool FoodThrowInitiated;

    public byte Production_ProductionIndex;
    public byte CurrentProductionReservationVersion;
    public byte Plantation_SeedIndex;
    public FieldOccupantID MiningSpot;
    public int MinedResources;

    public int ScavengingMissionId;
    public int ScavengingMissionSeed;
    public short AnimalMissionId;

    public float PreviousWorkRequired;
    public float PreviousWorkTotal;
    public float PreviousWorkPercentage;
    public int PeerAmount;

    /// <summary>
    /// On load this index is remapped to the current resource settings. A resource stack whose
    /// resource no longer exists is deleted.
    /// </summary>
    public ResourceID StackedResource;
    public int InitialResourceStackAmount;
    public Priority ResourceStackPriority;

    public float CurrentToolDurability;
    public float GrowthModifier;

    public double LastUpdate;
    public double LastStateChangeTime;
    public double LastHornBlow;

    public ErrorMessage UpdateError;
    public byte ErrorCount;
    public fixed byte ErrorMessages[OccupantSettings.MAX_ERROR_COUNT];

    public sbyte ClimateControlTemperature;
    public sbyte PreviousClimateControlTemperature;
}

/// <summary>
/// The one piece of work an occupant offers at a time (construction, production, growth...).
/// Required counts down to 0; workers reserve one of the open positions while they work on it.
/// </summary>
public unsafe struct OccupantWork
{
    public WorkType Type;
    public WorkUpdateType UpdateType;
    public EmploymentType EmploymentType;
    public bool Endless;
    public float Required;
    public float TotalWork;
    public byte Positions;
    public byte WorkerCount;
    public fixed ushort Workers[OccupantSettings.MAX_WORKER_COUNT];

    public int OpenPositions => Positions - WorkerCount;

    /// <summary>
    /// Work with Required 10 of 10 and no workers has not started. Required 9.5 of 10 has started,
    /// even with nobody working.
    /// </summary>
    public bool Started => Type != WorkType.None && (WorkerCount > 0 || Required < TotalWork);

    /// <summary>
    /// Endless work never finishes, whatever Required reaches.
    /// </summary>
    public bool Finished => Type != WorkType.None && !Endless && Required <= 0;

    /// <summary>
    /// Required 3 of 12 gives 0.75. With zero total work, no work reads as 0 and zero-duration work
    /// reads as complete.
    /// </summary>
    public float Percentage => TotalWork > 0 ? 1f - Required / TotalWork : (Type == WorkType.None ? 0f : 1f);

    public void Set(WorkType type, float duration, int positions, EmploymentType employmentType, WorkUpdateType updateType, bool endless)
    {
        Type = type;
        // Negative durations become 0. TotalWork copies Required, so progress starts at 0.
        Required = duration < 0 ? 0 : duration;
        TotalWork = Required;
        Positions = (byte)(positions < 0 ? 0 : positions > OccupantSettings.MAX_WORKER_COUNT ? OccupantSettings.MAX_WORKER_COUNT : positions);
        EmploymentType = employmentType;
        UpdateType = updateType;
        Endless = endless;
        // Only the count is reset. Old IDs stay in the buffer but lie past WorkerCount and are
        // ignored.
        WorkerCount = 0;
    }

    public bool GetWorkerIndex(WorkerID worker, out int index)
    {
        for (index = 0; index < WorkerCount; index++)
        {
            if (Workers[index] == worker.ID)
                return true;
        }

        // A miss leaves index at WorkerCount, so it is reset to -1.
        index = -1;
        return false;
    }

    public bool IsWorkingHere(WorkerID worker) => GetWorkerIndex(worker, out _);

    public bool ReservePosition(WorkerID worker, out int index)
    {
        // An existing reservation returns its index, so a worker is never added twice.
        if (GetWorkerIndex(worker, out index))
            return true;

        if (Type == WorkType.None || OpenPositions <= 0)
        {
            index = -1;
            return false;
        }

        index = WorkerCount;
        Workers[WorkerCount++] = worker.ID;
        return true;
    }

    public bool TryRemoveReservation(WorkerID worker)
    {
        if (!GetWorkerIndex(worker, out int index))
            return false;

        for (int i = index; i < WorkerCount - 1; i++)
            Workers[i] = Workers[i + 1];
        WorkerCount--;
        Workers[WorkerCount] = 0;
        return true;
    }
}
