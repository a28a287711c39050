/*
 * Event effect data that picks kill, poison or hunger, holds an Amount range rolled by
 * GenerateData, and has a scavenger-only flag.
 */
using System;

[Serializable]
public struct AffectWorker
{
    /// <summary>
    /// The member name becomes part of the localization key built in GetLocalizationParameters.
    /// </summary>
    [Serializable]
    public enum EWorkerAffectType
    {
        Kill,
        Poison,
        MakeHungry,
    }

    public bool Enabled;
    public bool OnlyAffectScavengers;
    public EWorkerAffectType Effect;
    public RangeInt Amount;
    
    public WorkerSetting Worker;
    
    /// <summary>
    /// Fails only when enabled and the worker passed in is null.
    /// </summary>
    public bool Validate(WorkerSetting worker, ref string message)
    {
        if (Enabled)
        {
            if (worker == null)
            {
                message = "Workers required";
                return false;
            }
        }
        return true;
    }
}
