/*
 * Event effect data for spawning workers: region, delay, worker type and separate count ranges for
 * healthy, poisoned and hungry workers. GenerateData rolls those counts.
 */
using System;
using UnityEngine;

[Serializable]
public struct SpawnWorkersEffect
{
    public bool Enabled;

    public float Delay;

    public AnimalRegionType Region;
    [Space]
    public RangeInt HealthyCount;
    [Space]
    public RangeInt PoisonedCount;
    [Space]
    public RangeInt HungryCount;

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
