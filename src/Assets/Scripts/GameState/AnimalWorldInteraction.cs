using System.IO;
using UnityEngine;
using Utilities;

// Something a building's animal mission does to the Onbu in the world: a doctor balloon or a catapulted meal
// (AnimalSystem.SendDoctorBalloon/ThrowFood). It waits hidden until the mission has got going, then plays; it lives in
// Animal.AnimalWorldInteractions, is driven by AnimalSystem.UpdateAnimalWorldInteractions and saved with the animal.
public abstract class AnimalWorldInteraction : MonoBehaviour
{
    protected enum InteractionType : byte
    {
        DoctorBalloon,
        FoodThrow
    }

    [HideInInspector] public Vector3 StartPoint;
    [HideInInspector] public FieldOccupantID OccupantId;
    [HideInInspector] public bool Started;
    [HideInInspector] public double StartTime;

    public bool IsCleanedUp { get; private set; }

    protected abstract InteractionType Type { get; }

    public void UpdateInteraction(World world)
    {
        // A missing occupant aborts the interaction whether or not it has started.
        if (!WorldUtil.GetFieldOccupant(world, OccupantId, out FieldOccupant occupant))
        {
            Abort(world);
            return;
        }

        if (!Started)
        {
            if (!CanStart(world, occupant))
            {
                return;
            }

            // Started and StartTime are set before OnStart, so OnStart and the first UpdatePlaying
            // see elapsed time 0. The object becomes visible only from this point, matching
            // LoadAndInstantiate.
            Started = true;
            StartTime = world.Time.Time;
            OnStart(world, occupant);
            gameObject.SetActive(true);
        }

        // Elapsed time is measured in world time from StartTime, so it survives save and load.
        if (UpdatePlaying(world, GetElapsedTime(world)))
        {
            CleanUp();
        }
    }

    public virtual void InitAfterLoad(World world)
    {
        if (Started)
        {
            // After loading, a started interaction is moved to where it would be by now. One that
            // has not started waits for CanStart.
            Place(GetElapsedTime(world));
        }
    }

    public void CleanUp()
    {
        // The flag is set before Destroy so owners can drop this entry, since Unity destroys the
        // object at the end of the frame.
        IsCleanedUp = true;
        Destroy(gameObject);
    }

    protected float GetElapsedTime(World world)
    {
        return (float) (world.Time.Time - StartTime);
    }

    // The building is gone before the interaction ended
    protected virtual void Abort(World world)
    {
        CleanUp();
    }

    protected abstract bool CanStart(World world, FieldOccupant occupant);

    protected virtual void OnStart(World world, FieldOccupant occupant)
    {
    }

    // Moves the interaction to where it is after the elapsed time
    protected abstract void Place(float elapsed);

    // Returns true when the interaction has ended
    protected abstract bool UpdatePlaying(World world, float elapsed);

    protected abstract void SaveData(BinaryWriter writer);

    protected abstract void LoadData(BinaryReader reader, uint version);

    /// <summary>
    /// The field order here must match LoadAndInstantiate. The type byte comes first because it
    /// selects the prefab.
    /// </summary>
    public void Save(BinaryWriter writer)
    {
        writer.Write((byte) Type);
        writer.Write(StartPoint);
        writer.Write(OccupantId.ID);
        writer.Write(Started);
        writer.Write(StartTime);
        SaveData(writer);
    }

    public static AnimalWorldInteraction LoadAndInstantiate(BinaryReader reader, uint version)
    {
        var type = (InteractionType) reader.ReadByte();
        var settings = Game.Settings.AnimalStatSettings;
        // Any type other than FoodThrow loads as the doctor balloon prefab.
        AnimalWorldInteraction interaction = type == InteractionType.FoodThrow
            ? Instantiate(settings.FoodThrowPrefab)
            : Instantiate(settings.DoctorBallonPrefab);

        interaction.StartPoint = reader.ReadVector3();
        // The occupant ID is read as 16 bits, so Save must write OccupantId.ID as a 16-bit value.
        interaction.OccupantId = new FieldOccupantID(reader.ReadUInt16());
        interaction.Started = reader.ReadBoolean();
        interaction.StartTime = reader.ReadDouble();
        interaction.LoadData(reader, version);
        // Restores visibility from Started, the same rule UpdateInteraction applies when starting.
        interaction.gameObject.SetActive(interaction.Started);
        return interaction;
    }
}
