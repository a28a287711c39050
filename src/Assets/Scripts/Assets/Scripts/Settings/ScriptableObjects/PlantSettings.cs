/*
 * Bundles a plant's function flags, filter-type flags and one settings block per function. Both
 * HasFunction overloads and both Has extensions test that every bit of the argument is set.
 */
using Sirenix.OdinInspector;
using UnityEngine;
using Utilities;
using Assets.Scripts.Settings;

[System.Serializable]
public struct PlantSettings
{
    public PlantFunction Function;
    public PlantFilterType PlantType;

    public PlantLifeCycleSettings LifeCycle;
    public PlantCollectableSettings Collectable;
    public PlantReproducibleSettings Reproducible;
    public PlantPlantableSettings Plantable;
    public PlantMiningSettings Mining;
    public PlantInfectableSettings Infectable;
    public PlantInfectorSettings Infector;

    /// <summary>
    /// With Function holding LifeCycle and Collectable, HasFunction(LifeCycle) is true, but
    /// LifeCycle combined with MiningSpot is false; an argument of 0 always gives true.
    /// </summary>
    public bool HasFunction(PlantFunction function)
    {
        return (Function & function) == function;
    }

    public bool HasFunction(PlantFilterType filterType)
    {
        return (PlantType & filterType) == filterType;
    }
}

public static class PlantFunctionExtension
{
    public static bool Has(this PlantFunction target, PlantFunction comparison)
    {
        return (target & comparison) == comparison;
    }
}
public static class PlantFilterTypeExtension
{
    public static bool Has(this PlantFilterType target, PlantFilterType comparison)
    {
        return (target & comparison) == comparison;
    }
}
