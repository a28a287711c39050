/*
 * Holds the poisoned and starving villager counts and whether each warning should show. They are
 * saved as two ushorts and then two booleans, in a fixed order. Load takes the version first and
 * doesn't use it.
 */
using System.IO;
using System;
using UnityEngine;
using Random = System.Random;
using Object = UnityEngine.Object;

[Serializable]
public struct Upkeep
{
    public ushort PoisonedVillagerCount;
    public ushort StarvingVillagerCount;
    public bool ShowPoisonedWarning;
    public bool ShowStarvingWarning;

    /// <summary>
    /// PreLoadInit switches both warnings on. Upkeep is a struct, so this and Load must be called
    /// on the stored field for the changes to stick.
    /// </summary>
    public void PreLoadInit()
    {
        PoisonedVillagerCount = 0;
        StarvingVillagerCount = 0;
        ShowPoisonedWarning = true;
        ShowStarvingWarning = true;
    }
    
    public void Save(BinaryWriter writer)
    {
        writer.Write(PoisonedVillagerCount);
        writer.Write(StarvingVillagerCount);
        writer.Write(ShowPoisonedWarning);
        writer.Write(ShowStarvingWarning);
    }

    public void Load(uint version, BinaryReader reader)
    {
        PoisonedVillagerCount = reader.ReadUInt16();
        StarvingVillagerCount = reader.ReadUInt16();
        ShowPoisonedWarning = reader.ReadBoolean();
        ShowStarvingWarning = reader.ReadBoolean();
    }
}
