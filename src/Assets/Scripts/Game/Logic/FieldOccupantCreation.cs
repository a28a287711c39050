/*
 * Describes one field occupant to be created, including its settings, position, state, seed,
 * variants and resource collection data. It converts this description to and from a binary stream.
 * Save writes the fields in a fixed order with presence flags and length prefixes. The static Load
 * rebuilds a new value in the same order, remaps the occupant settings index and marks the result
 * as loaded.
 */
using Assets.Scripts.HelperStructs;
using System.IO;
using UnityEngine;
using Assets.Scripts.Gameplay.Scanner;

[System.Serializable]
public struct FieldOccupantCreation
{
    public FieldOccupantID ID;
    public OccupantSettings Settings;
    public GridPosition Position;
    public FieldOccupantState State;
    public bool SeedFromId;
    public ushort Seed;
    public ushort[] Variants;
    public bool HasVariants;
    public float GrowthModifier;
    public int ResourceAmount;
    public short ResourceId;
    public Priority ResourcePriority;
    public bool MarkedForCollection;
    public bool CollectionJobTaken;
    public byte Priority;
    public int PeerAmount;
    public bool HasBeenLoaded;

    public void Save(BinaryWriter writer)
    {
        writer.Write(ID.ID);
        // A presence flag precedes the settings id so that a null Settings can round-trip; Load
        // reads the id only when the flag is true.
        writer.Write(Settings != null);
        if (Settings != null)
        {
            writer.Write(Settings.ID);
        }
        writer.Write(Position);
        writer.Write((int)State);
        writer.Write(SeedFromId);
        writer.Write(Seed);
        // Variants are length-prefixed and written only when HasVariants is set, so Variants must
        // be non-null in that case.
        writer.Write(HasVariants);
        if (HasVariants)
        {
            writer.Write(Variants.Length);
            for (int i = 0; i < Variants.Length; i++)
            {
                writer.Write(Variants[i]);
            }
        }

        writer.Write(GrowthModifier);
        writer.Write(ResourceAmount);
        writer.Write(ResourceId);
        writer.Write((int)ResourcePriority);
        writer.Write(MarkedForCollection);
        writer.Write(CollectionJobTaken);
        writer.Write(Priority);
        writer.Write(PeerAmount);
    }

    /// <summary>
    /// Starts from default, so anything not in the stream stays null or zero, such as Variants when
    /// HasVariants is false.
    /// </summary>
    public static FieldOccupantCreation Load(uint version, BinaryReader reader, byte[] oldOccupantIndexToNew)
    {
        FieldOccupantCreation creation = default;
        creation.ID = new FieldOccupantID(reader.ReadUInt16());
        if (reader.ReadBoolean())
        {
            // The saved byte is an old occupant index, and oldOccupantIndexToNew maps it to its
            // current position in Game.Settings.OccupantSettings.
            creation.Settings = Game.Settings.OccupantSettings[oldOccupantIndexToNew[reader.ReadByte()]];
        }
        creation.Position = reader.ReadGridPosition();
        creation.State = (FieldOccupantState)reader.ReadInt32();
        creation.SeedFromId = reader.ReadBoolean();
        creation.Seed = reader.ReadUInt16();
        creation.HasVariants = reader.ReadBoolean();
        if (creation.HasVariants)
        {
            int variantLength = reader.ReadInt32();
            creation.Variants = new ushort[variantLength];
            for (int i = 0; i < variantLength; i++)
            {
                creation.Variants[i] = reader.ReadUInt16();
            }
        }
        creation.GrowthModifier = reader.ReadSingle();
        creation.ResourceAmount = reader.ReadInt32();
        creation.ResourceId = reader.ReadInt16();
        creation.ResourcePriority = (Priority)reader.ReadInt32();
        creation.MarkedForCollection = reader.ReadBoolean();
        creation.CollectionJobTaken = reader.ReadBoolean();
        creation.Priority = reader.ReadByte();
        creation.PeerAmount = reader.ReadInt32();
        // Set on every value built here, which separates loaded creations from values built in
        // code, where HasBeenLoaded defaults to false.
        creation.HasBeenLoaded = true;
        return creation;
    }
}
