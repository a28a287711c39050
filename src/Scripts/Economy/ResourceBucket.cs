/*
 * Holds one bucket's resource counts, its grid start corner and center point, and reads and writes
 * them to a binary stream. Save and Load are a matched pair: they use a field order that differs
 * from the declaration order, so a change to one must be made to the other.
 */
using System.IO;
using UnityEngine;
using Utilities;

public struct ResourceBucket
{
    public int FutureResourceAmount;
    public int FreeStorageAmount;
    public int FreeResourceAmount;
    public int RequestedResourceAmount;
    public int ReservedResourceAmount;
    public GridPosition StartCorner;
    public Vector2 Center;

    public void Save(BinaryWriter writer)
    {
        writer.Write(FreeStorageAmount);
        writer.Write(FreeResourceAmount);
        writer.Write(RequestedResourceAmount);
        StartCorner.Save(writer);
        writer.Write(Center);
        writer.Write(FutureResourceAmount);
        writer.Write(ReservedResourceAmount);
    }

    /// <summary>
    /// Reads the fields in exactly the order Save writes them; any other order would shift every
    /// later value in the stream.
    /// </summary>
    public void Load(BinaryReader reader, uint version)
    {
        FreeStorageAmount = reader.ReadInt32();
        FreeResourceAmount = reader.ReadInt32();
        RequestedResourceAmount = reader.ReadInt32();
        StartCorner.Load(reader);
        Center = reader.ReadVector2();
        FutureResourceAmount = reader.ReadInt32();
        ReservedResourceAmount = reader.ReadInt32();
    }
}
