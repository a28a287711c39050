/*
 * Plant configuration types: ushort flag sets for filter categories and plant functions, plus
 * serializable structs for planting duration, per-condition colour with growth and decomposition
 * multipliers, and the occupant to spawn on collection with an optional employer condition.
 */
using Assets.Scripts.Gameplay.Occupants;
using System;
using UnityEngine;

namespace Assets.Scripts.Settings
{
    [Flags]
    public enum PlantFilterType : ushort
    {
        /// <summary>
        /// None is zero, the value of an unset field.
        /// </summary>
        None = 0,
        Tree = 1 << 0,
        Stone = 1 << 1,
        Crop = 1 << 2,
        Poison = 1 << 3
    }

    [Flags]
    public enum PlantFunction : ushort
    {
        None = 0,
        LifeCycle = 1 << 0,
        Collectable = 1 << 1,
        Reproducible = 1 << 2,
        OutsideCollectible = 1 << 3,
        /// <summary>
        /// Values jump from 1 &lt;&lt; 3 to 1 &lt;&lt; 5, so bit 4 (value 16) carries no flag in
        /// this set.
        /// </summary>
        Plantable = 1 << 5,
        MiningSpot = 1 << 6,
        Infectable = 1 << 7,
        Infector = 1 << 8
    }

    [Serializable]
    public struct PlantPlantableSettings
    {
        public float PlantDuration;
    }

    [Serializable]
    public struct PlantConditionSetting
    {
        public Color Color;
        public float GrowthMultiplier;
        public float DecompositionMultiplier;
    }

    [Serializable]
    public struct PlantCollectableNextOccupantSettings
    {
        public bool HasEmployerCondition;

        [Tooltip("Will only spawn occupants if harvesting worker is employed at one of these buildings. Leave this empty for contract workers.")]
        public OccupantSettings[] Employers;

        public OccupantSettings Occupant;
    }
}
