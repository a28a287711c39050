/*
 * Data asset for an animal command given without the horn. It holds text, an icon, a cooldown and
 * an ordered list of trust checks, and the first match among them sets the difficulty range.
 */
using System.Linq;
using UnityEngine;

public class AnimalCommandWithoutHorn : ScriptableObjectGUID
{
    public TranslationTerm Name;
    public TranslationTerm Description;

    [Space]
    public Sprite Icon;

    public AnimalStatTrustCheck[] TrustCheckSettings;

    public float Cooldown;

    /// <summary>
    /// Returns the difficulty of the first entry whose conditions all hold in the world. If no
    /// entry matches, it returns the range 0–0.
    /// </summary>
    public Range GetTrustCheckRange(World world)
    {
        var trustCheck = TrustCheckSettings.FirstOrDefault(s => s.IsValid(world));

        if (trustCheck == null) return new Range { Min = 0, Max = 0 };

        return trustCheck.TrustCheckDifficulty;
    }
}

[System.Serializable]
public class AnimalStatTrustCheck
{
    public AnimalStatCondition[] Conditions;
    public Range TrustCheckDifficulty;

    public bool IsValid(World world)
    {
        // All is true for an empty Conditions array, so such an entry always matches and ends the
        // search in GetTrustCheckRange.
        return Conditions.All(c => c.IsValid(world));
    }
}
