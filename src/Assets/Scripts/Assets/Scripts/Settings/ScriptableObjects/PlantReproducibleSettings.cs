/*
 * Settings for a plant that spreads: a radius, the possible offspring, an optional particle
 * effect, and how reproduction time changes once applicable plants pass the baseline. Validate
 * checks the offspring list and radius.
 */
using System.Linq;
using Sirenix.OdinInspector;
using UnityEngine;
using Assets.Scripts.Settings;

[System.Serializable]
public struct PlantReproducibleSettings
{
    [Required]
    public int Radius;
    [Required]
    public OccupantSettings[] OffspringVarations;

    public bool PlayParticleEffect;
    public GameObject EffectPrefab;
    public float EffectDuration;

    public bool AdaptiveReproductionDuration;
    public bool SameOccupant;
    public PlantFilterType FilterType;
    public bool IsPoisonPlant;
    public Range ReproductionDuration;

    [Tooltip("The amount of plants at which the reproduction rate starts decreasing")]
    public int Baseline;

    [Tooltip("The higher this is, the more the reproduction speed decreases with the amount of applicable plants")]
    public float ReproductionSpeedDecrease;

    [Tooltip("The higher this is, the faster the reproduction speed returns to its default state")]
    public int MaxReproductionSpeedIncrease;

    public bool Validate(OccupantSettings occupantSettings, ref string message, ref InfoMessageType? type)
    {
        // A missing or empty offspring list fails before any entry is inspected.
        if (OffspringVarations == null || OffspringVarations.Length == 0)
        {
            message = "OffspringVarations required";
            return false;
        }

        if (OffspringVarations.Any(o => o == null))
        {
            message = "OffspringVariations can't be null";
            return false;
        }

        // The only failure that also sets type, marking it a warning. The test is for exactly 0,
        // so only that value is caught.
        if (Radius == 0)
        {
            message = "Radius should be bigger than 0";
            type = InfoMessageType.Warning;
            return false;
        }

        return true;
    }
}
