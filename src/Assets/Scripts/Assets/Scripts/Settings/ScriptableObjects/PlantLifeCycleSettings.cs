/*
 * Settings for how a plant changes over time: growth toward a size, variant or next occupant, a
 * lifespan, and the plant's condition at each temperature. PlantLifeCycleSettings.Validate checks
 * which parts are enabled, then defers to the Growth and Lifespan validators.
 */
using System;
using UnityEngine;
using Utilities;
using Random = UnityEngine.Random;
using Assets.Scripts.Gameplay.Plants;
using Assets.Scripts.Settings;

[System.Serializable]
public struct PlantLifeCycleSettings
{
    public bool HasGrowth;
    [InlineTitle]
    public PlantGrowthSettings Growth;
    [Space]
    public bool HasLifespan;
    [InlineTitle]
    public PlantLifespanSettings Lifespan;
    [Space]
    public bool TemperatureDependent;
    /// <summary>
    /// One condition per TemperatureType value.
    /// </summary>
    [EnumArray(typeof(TemperatureType))]
    public PlantConditionType[] PlantConditionAtTemperature;

    public bool Validate(OccupantSettings occupantSettings, ref string message)
    {
        // Allowed combinations are growth only, lifespan only, or both when TemperatureDependent
        // is on; neither always fails.
        if (!HasGrowth && !HasLifespan)
        {
            message = "Must have Growth, Lifespan or both";
            return false;
        }

        if (HasGrowth && HasLifespan && !TemperatureDependent)
        {
            message = "Can't have both grow and lifespan if it doesn't depend on temperature";
            return false;
        }

        if (HasGrowth && !Growth.Validate(occupantSettings, ref message))
        {
            return false;
        }

        if (HasLifespan && !Lifespan.Validate(occupantSettings, ref message))
        {
            return false;
        }

        return true;
    }
}

[System.Serializable]
public struct PlantGrowthSettings
{
    public WorkUpdateType UpdateType;
    public Range GrowthDuration;
    public Range SizeChange;
    public bool GrowIntoSpecificVariants;
    public VariantMapping[] VariantMappings;
    public OccupantSettings NextOccupant;

    public bool PlayParticleEffect;
    public GameObject EffectPrefab;
    public float EffectDuration;

    /// <summary>
    /// NextOccupant is optional. When set, its Size must equal the owning occupant's, so a 1x1
    /// plant can only grow into another 1x1 occupant.
    /// </summary>
    public bool Validate(OccupantSettings occupantSettings, ref string message)
    {
        if (NextOccupant != null && NextOccupant.Size != occupantSettings.Size)
        {
            message = "Growth->NextOccupant must have the same size";
            return false;
        }
        return true;
    }
}

[System.Serializable]
public struct PlantLifespanSettings
{
    public RangeInt Lifespan;

    public bool PlayParticleEffectOnDecay;
    public GameObject EffectPrefab;
    public float EffectDuration;

    /// <summary>
    /// Accepts every lifespan setting.
    /// </summary>
    public bool Validate(OccupantSettings occupantSettings, ref string message)
    {
        return true;
    }
}
