/*
 * Asset of environment tuning: per-poison-type gain rates and colors, parameters for poison plant
 * reproduction, color tables for temperature and humidity types, and settings for each plant
 * condition type.
 */
using System;
using MSLib.Linq;
using UnityEngine;
using Utilities;
using Assets.Scripts.Gameplay.Events;
using Assets.Scripts.Gameplay.Plants;
using Assets.Scripts.Settings;

[CreateAssetMenu(menuName = "ScriptableObjects/EnvironmentSettings")]
public class EnvironmentSettings : ScriptableObject
{
    /// <summary>
    /// The EnumArray attribute ties each array to an enum type (PoisonType here). Keep the array
    /// length and order in line with that enum's members.
    /// </summary>
    [EnumArray(typeof(PoisonType))]
    public float[] PoisonGainPerSecond;
    [EnumArray(typeof(PoisonType))]
    public Color[] PoisonColors;

    [Space]
    public Range BasePoisonPlantReproductionTime;
    [Tooltip("The amount of poison plants at which the reproduction rate starts decreasing")]
    public int Baseline;
    [Tooltip("The higher this is, the more the reproduction speed of poison plants decreases with the amount of poison plants")]
    public float ReproductionSpeedDecrease;
    [Tooltip("The higher this is, the faster the reproduction speed of poison plants returns to its default state")]
    public int MaxReproductionSpeedIncrease;
    
    [EnumArray(typeof(TemperatureType))]
    public Color[] TemperatureColors;
    [EnumArray(typeof(HumidityType))]
    public Color[] HumidityColors;

    [EnumArray(typeof(PlantConditionType))]
    public PlantConditionSetting[] PlantConditionSettings;
}
