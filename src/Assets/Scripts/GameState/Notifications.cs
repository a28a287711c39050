/*
 * Keeps the list of notifications and writes each one to a binary stream as a time, a setting ID
 * and localisation key/value pairs. NeedsUpdate is a flag for whatever reads the list: Add and
 * Remove raise it only when asked to, and Load always raises it. Saves older than version 108 use
 * a different entry layout, whose entries are read past and thrown away.
 */
using System.Linq;
using System.IO;
using System;
using System.Collections.Generic;
using Assets.Scripts.HelperStructs;

[Serializable]
public class NotificationData
{
    public double Time;
    public NotificationSetting Setting;
    public Dictionary<string, string> LocaParams;
}

[Serializable]
public class Notifications
{
    // The list that holds the entries
    public List<NotificationData> NotificationEntries = new();
    // If the NotificationEntries list was changed
    public bool NeedsUpdate;

    // Add the entry to the List
    public void AddNotification(NotificationData data, bool forceUpdate = false)
    {
        NotificationEntries.Add(data);
        // Without forceUpdate the entry is still added, but NeedsUpdate stays as it was.
        if (forceUpdate)
        {
            NeedsUpdate = true;
        }
    }
    
    // Remove an entry in the NotificationEntries
    public void RemoveNotification(NotificationData data, bool forceUpdate = false)
    {
        // List.Remove deletes the first equal entry. NotificationData defines no Equals, so this
        // matches by reference, and removing an entry that isn't in the list does nothing.
        NotificationEntries.Remove(data);
        if (forceUpdate)
        {
            NeedsUpdate = true;
        }
    }
    
    // Save the notifications
    public void Save(BinaryWriter writer)
    {
        writer.Write(NotificationEntries.Count);
        foreach (NotificationData entry in NotificationEntries)
        {
            writer.Write(entry.Time);
            writer.WriteSettingID(entry.Setting);
            // A null parameter map is written as count 0, so it loads back as an empty dictionary
            // and not as null.
            if (entry.LocaParams != null)
            {
                writer.Write(entry.LocaParams.Count);
                foreach (KeyValuePair<string, string> keyValuePair in entry.LocaParams)
                {
                    writer.Write(keyValuePair.Key);
                    writer.Write(keyValuePair.Value);
                }
            }
            else
            {
                writer.Write(0);
            }
        }
    }

    public void Load(BinaryReader reader, uint version)
    {
        NotificationEntries = new List<NotificationData>();
        int count = reader.ReadInt32();
        for (int i = 0; i < count; i++)
        {
            // Old-layout entries are read field by field only to keep the stream aligned, and none
            // of them reach the list.
            if (version < 108)
            {
                if (version < 103)
                {
                    reader.ReadSingle(); // Time is not being used
                }
                if (version >= 103)
                {
                    reader.ReadDouble(); // Time is not being used
                }
                reader.ReadString(); // Setting is not being used
                reader.ReadByte(); // ID is not being used
                reader.ReadByte(); // Count is not being used
            }
            else
            {
                var entry = new NotificationData();
                entry.Time = reader.ReadDouble();
                // If the stored setting ID is not valid, Setting stays null.
                if(reader.ReadSettingID(out short id))
                    entry.Setting = Game.Settings.NotificationSettings[id];
                int langParamCount = reader.ReadInt32();
                entry.LocaParams = new Dictionary<string, string>();
                for (int j = 0; j < langParamCount; j++)
                {
                    string key = reader.ReadString();
                    string value = reader.ReadString();
                    entry.LocaParams.Add(key, value);
                }
                NotificationEntries.Add(entry);
            }
        }
        NeedsUpdate = true;
    }
}
