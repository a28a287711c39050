/*
 * Keeps a record of which tutorials are cleared and which are currently active, and decides when a
 * tutorial should appear. Both records are updated as objectives are fulfilled or failed.
 * ShowTutorial adds a tutorial to the active list, and IsTutorialCleared and IsTutorialFailed
 * remove it again through ClearTutorial, which only acts on active entries. PreLoadInit must run
 * before Load, because it allocates the status array and the active list that Load fills.
 */
using System.IO;
using MSLib.Linq;

public class Tutorial
{
    public bool TutorialDecided;
    public bool TutorialEnabled;
    public bool[] TutorialClearStatus;
    public System.Collections.Generic.List<short> CurrentActiveTutorials;

    /// <summary>
    /// Returns false without changes when the difficulty has no tutorials, tutorials are disabled,
    /// the setting is null, or the tutorial is already cleared or active. Once its requirements
    /// pass, the tutorial is added to the active list. If its objectives are already fulfilled,
    /// IsTutorialCleared records it as cleared and removes it, so the result is false.
    /// </summary>
    public bool ShowTutorial(World world, TutorialSetting tutorial)
    {
        if (!world.DifficultyMode.HasTutorial)
        {
            return false;
        }
        if (!world.Tutorial.TutorialEnabled || !tutorial || TutorialClearStatus[tutorial.ID] || CurrentActiveTutorials.Contains(tutorial.ID))
        {
            return false;
        }
        if (tutorial.Requirements == null || tutorial.Requirements.Length == 0 || tutorial.Requirements.All(o => o.WasFulfilled(world)))
        {
            CurrentActiveTutorials.Add(tutorial.ID);
            return !IsTutorialCleared(world, tutorial);
        }
        return false;
    }

    public bool IsTutorialCleared(World world, TutorialSetting tutorial)
    {
        if (!tutorial)
        {
            return true;
        }
        if (TutorialClearStatus[tutorial.ID])
        {
            if (CurrentActiveTutorials.Contains(tutorial.ID))
            {
                CurrentActiveTutorials.Remove(tutorial.ID);
            }
            return true;
        }
        // An empty objective list passes All, so an active tutorial with no objectives clears on
        // its first check.
        if (!tutorial.Objectives.All(o => o.WasFulfilled(world)))
        {
            return false;
        }
        return ClearTutorial(tutorial.ID);
    }

    public bool IsTutorialFailed(World world, TutorialSetting tutorial)
    {
        if (!tutorial)
        {
            return true;
        }
        if (!tutorial.Objectives.Any(o => o.WasFailed(world)))
        {
            return false;
        }
        // Records the tutorial as not cleared, so ShowTutorial may show it again later.
        return ClearTutorial(tutorial.ID, false);
    }

    /// <summary>
    /// Returns false and changes nothing for a tutorial that is not active.
    /// </summary>
    public bool ClearTutorial(short id, bool cleared = true)
    {
        if (!CurrentActiveTutorials.Contains(id))
        {
            return false;
        }
        TutorialClearStatus[id] = cleared;
        CurrentActiveTutorials.Remove(id);
        return true;
    }

    public void Save(BinaryWriter writer)
    {
        writer.Write(TutorialDecided);
        writer.Write(TutorialEnabled);
        for (int i = 0; i < TutorialClearStatus.Length; i++)
        {
            writer.Write(TutorialClearStatus[i]);
        }
        // The count is written as one byte and the loop reuses that same byte, so the number of
        // entries written always matches the count Load reads.
        byte count = (byte)CurrentActiveTutorials.Count;
        writer.Write(count);
        for (int i = 0; i < count; i++)
        {
            writer.Write(CurrentActiveTutorials[i]);
        }
    }

    public void Load(BinaryReader reader, uint version, SettingsIndexLookup indexLookup)
    {
        TutorialDecided = reader.ReadBoolean();
        TutorialEnabled = reader.ReadBoolean();
        // One boolean is consumed per IndexMap entry. Negative entries discard it; any other entry
        // stores it at that index of TutorialClearStatus.
        foreach (short oldStatusIndex in indexLookup.TutorialSettings.IndexMap)
        {
            bool clearStatus = reader.ReadBoolean();
            if (oldStatusIndex >= 0)
            {
                TutorialClearStatus[oldStatusIndex] = clearStatus;
            }
        }
        byte activeAmount = reader.ReadByte();
        for (int i = 0; i < activeAmount; i++)
        {
            short oldIndex = reader.ReadInt16();
            short newIndex = indexLookup.TutorialSettings.GetNewIndex(oldIndex);
            if (newIndex >= 0)
            {
                CurrentActiveTutorials.Add(newIndex);
            }
        }
        // Streams before version 97 carry one more boolean, which is read and discarded.
        if (version >= 97)
        {
            return;
        }
        reader.ReadBoolean();
    }

    public void PreLoadInit()
    {
        TutorialEnabled = true;
        TutorialClearStatus = new bool[Game.Settings.TutorialSettings.Length];
        CurrentActiveTutorials = new System.Collections.Generic.List<short>();
        foreach (TutorialSetting tutorialSetting in Game.Settings.TutorialSettings)
        {
            foreach (ITutorialObjective objective in tutorialSetting.Requirements)
            {
                (objective as TutorialObjective)?.Reset();
            }
            foreach (ITutorialObjective objective in tutorialSetting.Objectives)
            {
                (objective as TutorialObjective)?.Reset();
            }
        }
    }
}
