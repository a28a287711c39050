/*
 * Tracks game time: per-frame deltas, total seconds, a whole-second counter that Days is derived
 * from, and the pause and time-scale state. Only Time, TimeInSeconds and PreviousDays are saved;
 * the deltas, pause flags and time scale are not.
 */
using System.IO;
using System;
using DG.Tweening;
using Lean.Pool;
using UnityEngine;
using Random = UnityEngine.Random;

[Serializable]
public struct WorldTime
{
    public float DeltaTime;
    public float UnscaledDeltaTime;
    public double Time;              // measured in seconds (ignores day and night cycle)
    public int TimeInSeconds;        // used for keeping track of days passed and to update variables that don't need to be updated every frame
    public int SelectedTimeScale;
    public bool IsPaused;
    public bool IsManuallyPaused;
    
    public int PreviousDays;
    
    /// <summary>
    /// Integer division: with SecondsPerDay 600, a TimeInSeconds of 1250 gives day 2.
    /// </summary>
    public int Days => TimeInSeconds / Game.Settings.SecondsPerDay;

    public void PreLoadInit()
    {
        Time = Game.Settings.StartTime;
        // Flooring keeps the counter in step with Time; a start time of 90.7 gives 90.
        TimeInSeconds = (int)Math.Floor(Time);
        PreviousDays = 0;
        DeltaTime = 0;
        UnscaledDeltaTime = 0;
        SelectedTimeScale = 1;
        IsPaused = false;
        IsManuallyPaused = false;
    }
    

    public void Save(BinaryWriter writer) 
    {
        writer.Write(Time);
        writer.Write(TimeInSeconds);
        writer.Write(PreviousDays);
    }
    
    public void Load(BinaryReader reader, uint version) 
    {
        if (version < 103)
        {
            Time = reader.ReadSingle();
        }
        if (version >= 103)
        {
            Time = reader.ReadDouble();
        }

        // Saves before version 102 lack these two counters, so they keep the values they had
        // before Load, such as those PreLoadInit set.
        if (version >= 102)
        {
            TimeInSeconds = reader.ReadInt32();
            PreviousDays = reader.ReadInt32();
        }
    }
}
