/*
 * Data asset for a horn command: text, icon, an optional research requirement, the movement state
 * it asks for, its sound, and trust checks chosen by first match.
 */
using System.Linq;
using UnityEngine;

public class AnimalHornCommand : ScriptableObjectGUID {

    public TranslationTerm Name;
    public TranslationTerm Description;

    [Space]
    public Sprite Icon;

    public bool NeedsResearch;
    public ResearchSetting RequiredResearch;

    public AnimalMovementState DesiredMovementState;

    public AnimalStatTrustCheck[] TrustCheckSettings;

    public SoundEffectSetting SoundEffect;

    /// <summary>
    /// Entry order matters: an earlier entry with broader conditions hides later ones. No match
    /// gives 0–0.
    /// </summary>
    public Range GetTrustCheckRange(World world)
    {
        var trustCheck = TrustCheckSettings.FirstOrDefault(s => s.IsValid(world));

        if (trustCheck == null) return new Range { Min = 0, Max = 0 };

        return trustCheck.TrustCheckDifficulty;
    }
}
