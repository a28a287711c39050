/*
 * Wraps two pointers, one to an occupant's hot entry and one to its cold entry, so every property
 * reads and writes the arrays in place rather than a copy. Two separate worker lists live in the
 * cold data. One is the employees (Workers/WorkerCount). The other is the reservations on the
 * current Work (Work.Workers). RemoveWorker and ValidateAfterLoad clean up both lists. Both lists
 * stay packed from index 0: removal shifts later entries down and zeroes the freed slot. The
 * position helpers turn the grid footprint into the points workers walk to.
 */
using Assets.Scripts.Settings;
using UnityEngine;

/// <summary>
/// Handle to one occupant of the grid (building, plant, resource stack, parasite): pointers to its hot and cold data
/// inside World.FieldOccupants. A handle stays valid until occupants are removed (FieldOccupantSystem.CreateAndDeleteFieldOccupants).
/// </summary>
public unsafe struct FieldOccupant
{
    public FieldOccupant_Hot* Hot;
    public FieldOccupant_Cold* Cold;

    public FieldOccupant(FieldOccupant_Hot* hot, FieldOccupant_Cold* cold)
    {
        Hot = hot;
        Cold = cold;
    }

    public FieldOccupantID ID => Hot->ID;
    public GridPosition Position => Hot->Position;
    public OccupantType Type => Hot->Type;
    public OccupantSettings Settings => Hot->Settings;
    public ushort Seed => Hot->Seed;

    public FieldOccupantState State
    {
        get => Hot->State;
        set => Hot->State = value;
    }

    public bool Disabled
    {
        get => Hot->Disabled;
        set => Hot->Disabled = value;
    }

    public int TargetWorkerCount
    {
        get => Cold->TargetWorkerCount;
        // Clamps before the byte cast, so a request of -3 stores 0 and anything above
        // MAX_WORKER_COUNT stores the maximum instead of wrapping.
        set => Cold->TargetWorkerCount = (byte)Mathf.Clamp(value, 0, OccupantSettings.MAX_WORKER_COUNT);
    }

    public int WorkerCount => Cold->WorkerCount;

    /// <summary>
    /// The view keeps the same cold pointer, so it sees later hires and removals.
    /// </summary>
    public OccupantWorkers Workers => new OccupantWorkers(Cold);

    public byte CurrentProductionReservationVersion
    {
        get => Cold->CurrentProductionReservationVersion;
        set => Cold->CurrentProductionReservationVersion = value;
    }

    public bool HasFunction(BuildingFunction function) => Hot->HasFunction(function);

    public bool HasFunction(PlantFunction function)
    {
        // All requested flag bits must be set. Non-plants return false before Settings.Plant is
        // read.
        return Type == OccupantType.Plant && (Settings.Plant.Function & function) == function;
    }

    #region Work

    public void ClearWork()
    {
        Cold->Work = default;
    }

    public void ClearWorkAndCancelTasks(World world)
    {
        // Walks the reservations on the current work, not the employees. Workers missing from
        // world.Workers are skipped. This must run before ClearWork, which zeroes the list it
        // reads.
        for (int i = 0; i < Cold->Work.WorkerCount; i++)
        {
            if (world.Workers.TryGetValue(Cold->Work.Workers[i], out var worker))
                WorkerSystem.ClearAllTasks(worker, world, false);
        }

        ClearWork();
    }

    public void AddAutomatedWork(WorkType? type, float duration, WorkUpdateType updateType = WorkUpdateType.Time)
    {
        // A null type becomes WorkType.None. With zero positions, OpenPositions is 0, so
        // ReservePosition never adds a worker to automated work.
        Cold->Work.Set(type ?? WorkType.None, duration, 0, EmploymentType.Automated, updateType, false);
    }

    public void AddEmploymentWork(WorkType? type, float duration, int positions, WorkUpdateType updateType = WorkUpdateType.Time, bool endless = false)
    {
        Cold->Work.Set(type ?? WorkType.None, duration, positions, EmploymentType.Employee, updateType, endless);
    }

    public void AddContractWork(WorkType type, float duration, byte positions)
    {
        Cold->Work.Set(type, duration, positions, EmploymentType.Contractor, WorkUpdateType.Time, false);
    }

    #endregion

    #region Workers

    public bool HasWorker(WorkerID worker)
    {
        for (int i = 0; i < Cold->WorkerCount; i++)
        {
            if (Cold->Workers[i] == worker.ID)
                return true;
        }

        return false;
    }

    public bool AddWorker(WorkerID worker)
    {
        // Rejects duplicates and a full list, so one worker can never hold two employee slots.
        if (HasWorker(worker) || Cold->WorkerCount >= OccupantSettings.MAX_WORKER_COUNT)
            return false;

        Cold->Workers[Cold->WorkerCount++] = worker.ID;
        return true;
    }

    public void RemoveWorker(WorkerID worker)
    {
        for (int i = 0; i < Cold->WorkerCount; i++)
        {
            if (Cold->Workers[i] != worker.ID)
                continue;

            // Closes the gap: removing 7 from [5,7,9] gives [5,9,9], then the count drops to 2 and
            // the last slot is zeroed, giving [5,9,0].
            for (int j = i; j < Cold->WorkerCount - 1; j++)
                Cold->Workers[j] = Cold->Workers[j + 1];
            Cold->WorkerCount--;
            Cold->Workers[Cold->WorkerCount] = 0;
            break;
        }

        // Runs even when the worker was not an employee, so it also drops a reservation held by a
        // non-employee on the current work.
        Cold->Work.TryRemoveReservation(worker);
    }

    /// <summary>
    /// True when every wanted position is filled by a worker who has arrived and started the employment.
    /// </summary>
    public bool AreAllWorkersEmployed(World world)
    {
        // Fewer employees than wanted fails at once. Otherwise each employee must exist in the
        // world and name this occupant as Employer.
        if (Cold->WorkerCount < Cold->TargetWorkerCount)
            return false;

        for (int i = 0; i < Cold->WorkerCount; i++)
        {
            if (!world.Workers.TryGetValue(Cold->Workers[i], out var worker) || worker.Employer != ID)
                return false;
        }

        return true;
    }

    public void RemoveResident(Worker worker)
    {
        // A ref, so the shift and count change edit the stored housing, not a copy.
        ref Housing housing = ref Cold->Housing;
        for (int i = 0; i < housing.ResidentCount; i++)
        {
            if (housing.Residents[i] != worker.ID.ID)
                continue;

            for (int j = i; j < housing.ResidentCount - 1; j++)
                housing.Residents[j] = housing.Residents[j + 1];
            housing.ResidentCount--;
            housing.Residents[housing.ResidentCount] = 0;
            break;
        }

        // Clears the residence only if it points here, so a worker already housed elsewhere keeps
        // that home.
        if (worker.Residence == ID)
            worker.Residence = FieldOccupantID.None;
    }

    public void SwitchWorkerJobType(World world, WorkerJobType jobType)
    {
        if (Cold->WorkerJobType == jobType)
            return;

        Cold->WorkerJobType = jobType;
        // Only workers whose Employer is this occupant lose their tasks. Listed but not yet
        // employed workers keep theirs.
        for (int i = 0; i < Cold->WorkerCount; i++)
        {
            if (world.Workers.TryGetValue(Cold->Workers[i], out var worker) && worker.Employer == ID)
                WorkerSystem.ClearAllTasks(worker, world, false);
        }
    }

    #endregion

    public void SetPriority(World world, int priority)
    {
        // 300 is stored as 255 and -1 as 0.
        Cold->Priority = (byte)Mathf.Clamp(priority, 0, byte.MaxValue);
    }

    public void SetDefaultProductionIndex()
    {
        var production = Settings.Building.Production;
        // Index 0 is the first product. byte.MaxValue marks a building with no products.
        Cold->Production_ProductionIndex = production.Products != null && production.Products.Length > 0 ? (byte)0 : byte.MaxValue;
    }

    /// <summary>
    /// Drops references to workers that no longer exist and forgets spawned effects (they are not part of a save).
    /// </summary>
    public void ValidateAfterLoad(World world)
    {
        // Runs backwards because RemoveWorker shifts later entries down. Entries moved into index
        // i have already been checked.
        for (int i = Cold->WorkerCount - 1; i >= 0; i--)
        {
            if (!world.Workers.ContainsKey(Cold->Workers[i]))
                RemoveWorker(new WorkerID(Cold->Workers[i]));
        }

        for (int i = Cold->Work.WorkerCount - 1; i >= 0; i--)
        {
            if (!world.Workers.ContainsKey(Cold->Work.Workers[i]))
                Cold->Work.TryRemoveReservation(new WorkerID(Cold->Work.Workers[i]));
        }

        // Keeps the count within the fixed ErrorMessages buffer, which has MAX_ERROR_COUNT bytes.
        if (Cold->ErrorCount > OccupantSettings.MAX_ERROR_COUNT)
            Cold->ErrorCount = OccupantSettings.MAX_ERROR_COUNT;

        Cold->SoundEffectSpawned = false;
        Cold->ParticleSystemSpawned = false;
        Cold->HasParticleEffects = false;
    }

    #region Positions

    /// <summary>
    /// The middle of the occupied cells, in grid units.
    /// </summary>
    public Vector2 CalculateCenterPosition()
    {
        var size = Settings.Size;
        // For position (4,6) and size 3×2 this gives (5, 6.5). A 1×1 occupant returns its own
        // position.
        return new Vector2(Position.X + (size.X - 1) * 0.5f, Position.Y + (size.Y - 1) * 0.5f);
    }

    /// <summary>
    /// Where workers enter: the sprite pivot plus the door offset of the settings.
    /// </summary>
    public Vector2 CalculateDoorPosition()
    {
        var settings = Settings;
        if (settings.NoDoor)
            return CalculateCenterPosition();

        return Position.ToVector2 + settings.SpritePivot + settings.DoorOffset;
    }

    /// <summary>
    /// Where a worker coming from <paramref name="from"/> enters: the door, or for occupants without a door the nearest occupied cell.
    /// </summary>
    public Vector2 CalculateDoorPosition(Vector2 from)
    {
        var settings = Settings;
        if (!settings.NoDoor)
            return CalculateDoorPosition();

        var size = settings.Size;
        // Rounds the caller's point and clamps it into the footprint. With position (2,3), size
        // 2×2 and from (7.6, 1.2), the rounded (8,1) becomes (3,3).
        return new Vector2(
            Mathf.Clamp(Mathf.Round(from.x), Position.X, Position.X + size.X - 1),
            Mathf.Clamp(Mathf.Round(from.y), Position.Y, Position.Y + size.Y - 1));
    }

    #endregion
}

/// <summary>
/// The employees of an occupant, by index.
/// </summary>
public readonly unsafe struct OccupantWorkers
{
    private readonly FieldOccupant_Cold* _cold;

    public OccupantWorkers(FieldOccupant_Cold* cold)
    {
        _cold = cold;
    }

    public ushort this[int index] => _cold->Workers[index];

    public int Count => _cold->WorkerCount;
}
