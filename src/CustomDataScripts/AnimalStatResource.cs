/*
 * Describes how much of a stat a source offers and how fast it is consumed. Extension helpers find
 * entries by stat ID and take the minimum or maximum auto-consume fraction among the entries that
 * opt in.
 */
using System;
using System.Linq;
using UnityEngine;

[Serializable]
public class AnimalStatResource
{
    public AnimalStatSetting Status;

    public float AvailableResource;
    public float ConsumationPerSecond;

    /// <summary>
    /// Only entries with this set take part in GetMinAutoConsumation and GetMaxAutoConsumation.
    /// </summary>
    public bool UseDifferentAutoConsume;

    [Range(0, 1)]
    public float OnbuAutoConsumation;
}

public static class AnimalStatHelper {

    /// <summary>
    /// Returns the first entry whose stat ID matches. A null array or no match gives false, with
    /// statResource set to null.
    /// </summary>
    public static bool Has(this AnimalStatResource[] resources, short statID, out AnimalStatResource statResource) {
        AnimalStatResource result = null;

        if (resources != null) {
            for (int i = 0; i < resources.Length && result == null; i++) {
                if (resources[i].Status.ID == statID) {
                    result = resources[i];
                }
            }
        }

        statResource = result;

        return result != null;
    }

    public static float GetMinAutoConsumation(this AnimalStatResource[] resources, short statID) {
        var applicants = resources.Where(r => r.Status.ID == statID && r.UseDifferentAutoConsume) ;
        // With no matching opted-in entry, the minimum defaults to 1 and the maximum to 0, the two
        // ends of the inspector's 0–1 range.
        if (applicants.Count() <= 0) return 1;

        return applicants.Min(r => r.OnbuAutoConsumation);
    }

    public static float GetMaxAutoConsumation(this AnimalStatResource[] resources, short statID) {
        var applicants = resources.Where(r => r.Status.ID == statID && r.UseDifferentAutoConsume);
        if (applicants.Count() <= 0) return 0;

        return applicants.Max(r => r.OnbuAutoConsumation);
    }

    /// <summary>
    /// Same ID match as the out overload, but the entry itself is not returned.
    /// </summary>
    public static bool Has(this AnimalStatResource[] resources, short statID) {
        return resources.Any(r => r.Status.ID == statID);
    }
}
