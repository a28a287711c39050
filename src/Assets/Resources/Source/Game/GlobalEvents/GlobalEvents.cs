/*
 * Holds the events that GlobalEventSystem adds, runs and removes. Save writes an Int32 count
 * followed by each event's own data, and Load replaces the list by reading that same layout back,
 * passing the version and index lookup to each event.
 */
using System;
using System.Collections.Generic;
using System.IO;

[Serializable]
public class GlobalEvents
{
	public List<GlobalEventData> ActiveEvents = new();

	public void PreLoadInit()
	{
		ActiveEvents = new();
	}

	public void AddEvent(GlobalEventData eventData)
	{
		ActiveEvents.Add(eventData);
	}

	public void RemoveEvent(GlobalEventData eventData)
	{
		ActiveEvents.Remove(eventData);
	}

	public void Save(BinaryWriter writer)
	{
		var amount = ActiveEvents.Count;
		writer.Write(amount);
		foreach (var eventData in ActiveEvents)
		{
			eventData.Save(writer);
		}
	}
	public void Load(BinaryReader reader, uint version, SettingsIndexLookup indexLookup)
	{
		ActiveEvents = new();
		var amount = reader.ReadInt32();

		for (int i = 0; i < amount; i++)
		{
			var eventData = GlobalEventData.Load(reader, version, indexLookup);
			ActiveEvents.Add(eventData);
		}

	}
}
