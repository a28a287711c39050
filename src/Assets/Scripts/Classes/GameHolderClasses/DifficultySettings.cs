/*
 * Stores the three difficulty flags as consecutive booleans in a binary save stream; Save writes
 * them in the order Load reads them, so both must change together.
 */
using System.IO;

[System.Serializable]
public struct DifficultySettings
{
    public bool NoVillagerDeath;
    public bool NoOnbuDeath;
    public bool NoSaves;
    
    public static DifficultySettings Load(BinaryReader reader, uint version)
    {
        DifficultySettings settings = new DifficultySettings();

        // Older saves carry no flags, so all three stay false.
        if (version >= 85)
        {
            settings.NoVillagerDeath = reader.ReadBoolean();
            settings.NoOnbuDeath = reader.ReadBoolean();
            settings.NoSaves = reader.ReadBoolean(); 
        }
        
        return settings;
    }
    
    public void Save(BinaryWriter writer)
    {
        writer.Write(NoVillagerDeath);
        writer.Write(NoOnbuDeath);
        writer.Write(NoSaves);
    }
}
