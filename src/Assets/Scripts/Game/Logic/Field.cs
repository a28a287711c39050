using System.IO;

public struct Field
{
    public bool Enabled;
    public byte Type;
    public byte PoisonCount;
    /// <summary>
    /// TemperatureChange per 100
    /// </summary>
    public sbyte TemperatureChange;
    /// <summary>
    /// Whether a drone or walker can walk over this field. Applies for water, cliffs, and buildings
    /// </summary>
    public bool Blocked;
    /// <summary>
    /// The movement speed on this field.
    /// </summary>
    public float MovementSpeed;
    public FieldOccupantID OccupantID;
    public FieldOccupantID PlotID;
    public FieldOccupantID ConstructionSiteID;

    /// <summary>
    /// Dirty is not saved and survives Load unchanged.
    /// </summary>
    public bool Dirty;

    /// <summary>
    /// The write order must match Load field for field. Load reads the three IDs back as UInt16.
    /// </summary>
    public void Save(BinaryWriter writer)
    {
        writer.Write(Enabled);
        writer.Write(Type);
        writer.Write(PoisonCount);
        writer.Write(TemperatureChange);
        writer.Write(OccupantID.ID);
        writer.Write(Blocked);
        writer.Write(MovementSpeed);
        writer.Write(ConstructionSiteID.ID);
        writer.Write(PlotID.ID);
    }

    public void Load(BinaryReader reader, uint version, SettingsIndexLookup indexLookup)
    {
        Enabled = reader.ReadBoolean();
        // The type is stored as a byte index from the saving game's settings. It is remapped to
        // the current settings order before use.
        int oldFieldIndex = reader.ReadByte();
        int newFieldIndex = indexLookup.Fields.GetNewIndex((short)oldFieldIndex);
        Type = (byte)newFieldIndex;
        PoisonCount = reader.ReadByte();
        TemperatureChange = reader.ReadSByte();
        OccupantID.ID = reader.ReadUInt16();
        Blocked = reader.ReadBoolean();
        MovementSpeed = reader.ReadSingle();
        ConstructionSiteID.ID = reader.ReadUInt16();
        PlotID.ID = reader.ReadUInt16();
    }
}
