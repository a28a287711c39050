/*
 * Identifies a game entity by a type and a 16-bit number, hands out numbers per type from counters
 * kept on the World, and packs an ID into a Color32 and back. Equality and hashing use only Type
 * and ID.
 */
using UnityEngine;
using System;

[Serializable]
public struct EntityID
{
    public EntityType Type;
    public ushort ID;
    public static readonly EntityID None;

    public static void InitIDs(World world)
    {
        // One counter per type, indexed by (int)type, so any type passed in must cast to 0, 1 or
        // 2; starting at 1 leaves 0 for None.
        world.NextIDs = new ushort[3];
        for (int i = 0; i < world.NextIDs.Length; i++)
        {
            world.NextIDs[i] = 1;
        }
    }

    public EntityID(EntityType type, ushort id)
    {
        Type = type;
        ID = id;
    }

    public static ushort AllocateNewID(World world, EntityType type)
    {
        // Post-increment: returns the counter's current value, then advances it, so the first ID
        // of each type is 1.
        return world.NextIDs[(int)type]++;
    }

    public bool Valid
    {
        // None (Type 0, ID 0) fails this check.
        get { return (Byte)Type > 0 && (Byte)Type < 3 && ID > 0 && ID < ushort.MaxValue; }
    }

    public Color32 ToColor()
    {
        Color32 color = new Color32();
        // Example: ID 300 (0x012C) gives r 44 and g 1; FromColor rebuilds 44 | 1 << 8 = 300 and
        // ignores alpha.
        color.r = (Byte)ID;
        color.g = (Byte)(ID >> 8);
        color.b = (Byte)Type;
        color.a = 255;

        return color;
    }

    public static EntityID FromColor(Color32 color)
    {
        EntityID hit = new EntityID();
        hit.ID = (ushort)(color.r | color.g << 8);
        hit.Type = (EntityType)color.b;
        return hit;
    }

    public static bool operator ==(EntityID a, EntityID b)
    {
        return a.ID == b.ID && a.Type == b.Type;
    }

    public static bool operator !=(EntityID a, EntityID b)
    {
        return !(a == b);
    }

    public bool Equals(EntityID other)
    {
        return ID == other.ID && Type == other.Type;
    }

    public override bool Equals(object obj)
    {
        return obj is EntityID && Equals((EntityID)obj);
    }

    public override string ToString()
    {
        return Type + ": " + ID;
    }

    public override int GetHashCode()
    {
        return ID;
    }
}
