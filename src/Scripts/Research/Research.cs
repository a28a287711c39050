/*
 * Tracks research progress: which research entries are unlocked or hovered, the entry in progress
 * and its accumulated amount, a queue of future research, and a knowledge amount. The two status
 * arrays are indexed by ResearchSetting.ID and sized from Game.Settings.ResearchSettings, so
 * PreLoadInit must run before Load or any lookup. Load maps saved IDs to current ones through the
 * index lookup, then unlocks every prerequisite of each unlocked entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Facepunch.Steamworks;
using System.Linq;

[System.Serializable]
public class Research
{
    public bool[] ResearchUnlockStatus;

    public bool[] ResearchHoveredStatus;

    /// <summary>
    /// The current research. null if no current research in progress.
    /// </summary>
    public ResearchSetting CurrentResearch;

    public bool CurrentResearchStarted;

    public float CurrentResearchAmount;
    public float TotalResearchAmount => CurrentResearch ? CurrentResearch.GetDuration() : 0;

    public float ResearchSpeed;

    /// <summary>
    /// Fraction of the current research done, e.g. 30 of 120 gives 0.25; it returns 0 when the
    /// total is 0, so it never divides by zero.
    /// </summary>
    public float ResearchPercentage
    {
        get { return TotalResearchAmount > 0 ? CurrentResearchAmount / (TotalResearchAmount) : 0; }
    }

    /// <summary>
    /// Time left is the remaining amount divided by speed, e.g. (120 - 30) / 5 = 18; it returns
    /// false with time 0 when there is no research or speed is not positive.
    /// </summary>
    public bool CalculateRemainingResearchTime(out float time)
    {
        time = 0;
        if (CurrentResearch == null)
        {
            return false;
        }
        if (this.ResearchSpeed <= 0)
        {
            return false;
        }

        var timeLeft = TotalResearchAmount - this.CurrentResearchAmount;
        time = timeLeft / ResearchSpeed;
        return true;
    }

    /// <summary>
    /// An occupant with no building research entry counts as unlocked.
    /// </summary>
    public bool IsUnlocked(OccupantSettings occupant)
    {
        if (!GetOccupantResearchSetting(occupant, out var setting))
        {
            return true;
        }

        return ResearchUnlockStatus[setting.ID];
    }

    /// <summary>
    /// Returns true for occupants without an entry or whose entry is still locked; the stored
    /// hovered flag is read only for unlocked entries.
    /// </summary>
    public bool IsHovered(OccupantSettings occupant)
    {
        if (!GetOccupantResearchSetting(occupant, out var setting) || !IsUnlocked(setting))
        {
            return true;
        }

        return ResearchHoveredStatus[setting.ID];
    }

    /// <summary>
    /// Scans settings up to the status array's length and returns the first building research whose
    /// Occupant matches.
    /// </summary>
    public bool GetOccupantResearchSetting(OccupantSettings occupant, out ResearchSetting setting)
    {
        for (var i = 0; i < ResearchUnlockStatus.Length; i++)
        {
            setting = Game.Settings.ResearchSettings[i];
            if (setting.IsBuildingResearch && setting.Occupant == occupant)
            {
                return true;
            }
        }

        setting = null;
        return false;
    }

    /// <summary>
    /// A null research counts as unlocked.
    /// </summary>
    public bool IsUnlocked(ResearchSetting research)
    {
        if (research == null)
        {
            return true;
        }

        return ResearchUnlockStatus[research.ID];
    }

    public bool IsHovered(ResearchSetting research)
    {
        if (research == null)
        {
            return true;
        }

        return IsUnlocked(research) && ResearchHoveredStatus[research.ID];
    }

    /// <summary>
    /// Ready means not yet unlocked, not the current research, and every required research
    /// unlocked; demo-restricted entries are never ready.
    /// </summary>
    public bool IsReadyToBeResearched(ResearchSetting setting)
    {
        var proceedRequired = !IsUnlocked(setting) && CurrentResearch != setting &&
            setting.RequiredResearch.All(IsUnlocked);

        if (IsResearchRestricted(setting))
        {
            return false;
        }
        return proceedRequired;
    }

    /// <summary>
    /// Restriction applies only when the active demo settings turn RestrictTechTree on and list
    /// this entry.
    /// </summary>
    public bool IsResearchRestricted(ResearchSetting setting)
    {
        if (Game.Settings.ActiveDemoSettings.RestrictTechTree)
        {
            if (Game.Settings.ActiveDemoSettings.RestrictedResearch != null && Game.Settings.ActiveDemoSettings.RestrictedResearch.Contains(setting))
            {
                return true;
            }
        }
        return false;
    }

    public void ToggleResearch(short id, bool researched)
    {
        ResearchUnlockStatus[id] = researched;
    }

    public void SetHoveredStatus(OccupantSettings occupant, bool hovered)
    {
        if (GetOccupantResearchSetting(occupant, out var setting))
        {
            SetHoveredStatus(setting.ID, hovered);
        }
    }

    /// <summary>
    /// Pauses the editor when id lies beyond the hovered array, before the write.
    /// </summary>
    public void SetHoveredStatus(short id, bool hovered)
    {
        if (id >= ResearchHoveredStatus.Length)
        {
            UnityEngine.Debug.Break();
        }
        ResearchHoveredStatus[id] = hovered;
    }

    public bool HasResearch()
    {
        return CurrentResearchId >= 0;
    }

    /// <summary>
    /// -1 means no current research; HasResearch checks this value, not CurrentResearch.
    /// </summary>
    public short CurrentResearchId = -1;
    public List<ResearchSetting> FutureResearch;
    public int KnowledgeAmount = 0;
    public bool ShouldShowPopup = false;

    /// <summary>
    /// Writes an unlock/hovered pair per entry, then the current ID, started flag, amount, speed,
    /// popup flag, future count with IDs, and knowledge; Load reads the same order.
    /// </summary>
    public void Save(BinaryWriter writer)
    {

        for (int i = 0; i < ResearchUnlockStatus.Length; i++)
        {
            writer.Write(ResearchUnlockStatus[i]);
            writer.Write(ResearchHoveredStatus[i]);
        }
        writer.Write(CurrentResearchId);
        writer.Write(CurrentResearchStarted);
        writer.Write(CurrentResearchAmount);
        writer.Write(ResearchSpeed);
        writer.Write(ShouldShowPopup);
        writer.Write(FutureResearch.Count);
        foreach (var item in FutureResearch)
        {
            writer.Write(item.ID);
        }
        writer.Write(KnowledgeAmount);
    }


    /// <summary>
    /// Reads one pair per saved entry; a negative mapped index means that entry no longer exists,
    /// so its values are read and discarded.
    /// </summary>
    public void Load(BinaryReader reader, uint version, SettingsIndexLookup indexLookup)
    {
        foreach (short i in indexLookup.ResearchSettings.IndexMap)
        {
            bool unlocked = reader.ReadBoolean();
            bool hovered = reader.ReadBoolean();
            if (i >= 0)
            {
                ResearchHoveredStatus[i] = hovered;
                ResearchUnlockStatus[i] = unlocked;
            }
        }
        // A saved ID with no current match maps negative, which leaves CurrentResearch null.
        CurrentResearchId = indexLookup.ResearchSettings.GetNewIndex(reader.ReadInt16());
        CurrentResearch = CurrentResearchId >= 0 ? Game.Settings.ResearchSettings[CurrentResearchId] : null;
        CurrentResearchStarted = reader.ReadBoolean();
        CurrentResearchAmount = reader.ReadSingle();
        ResearchSpeed = reader.ReadSingle();
        ShouldShowPopup = reader.ReadBoolean();
        int count = reader.ReadInt32();
        for (int i = 0; i < count; i++)
        {
            short index = indexLookup.ResearchSettings.GetNewIndex(reader.ReadInt16());
            if (index >= 0)
            {
                FutureResearch.Add(Game.Settings.ResearchSettings[index]);
            }
        }
        KnowledgeAmount = reader.ReadInt32();
        ValidateResearchPostLoad();
    }

    /// <summary>
    /// If C requires B and B requires A, and only C was saved as unlocked, all three end up
    /// unlocked.
    /// </summary>
    private void ValidateResearchPostLoad()
    {
        for (int i = 0; i < Game.Settings.ResearchSettings.Length; i++)
        {
            var setting = Game.Settings.ResearchSettings[i];
            if (IsUnlocked(setting))
            {
                int count = 0;
                UnlockAllParentsRecursive(setting, ref count);
            }
        }
    }

    /// <summary>
    /// The count is shared across one recursion; after 1000 visits it logs an error and stops,
    /// which bounds cycles in the required-research graph.
    /// </summary>
    private void UnlockAllParentsRecursive(ResearchSetting setting, ref int count)
    {
        ToggleResearch(setting.ID, true);
        count++;
        if (count > 1000)
        {
            UnityEngine.Debug.LogError("Possible loop in research tree !!");
            return;
        }

        foreach (var item in setting.RequiredResearch)
        {
            UnlockAllParentsRecursive(item, ref count);
        }
    }

    /// <summary>
    /// Sizes both arrays to the settings count so an ID indexes them directly.
    /// </summary>
    public void PreLoadInit()
    {
        ResearchUnlockStatus = new bool[Game.Settings.ResearchSettings.Length];
        ResearchHoveredStatus = new bool[Game.Settings.ResearchSettings.Length];
        FutureResearch = new List<ResearchSetting>();
    }
}
