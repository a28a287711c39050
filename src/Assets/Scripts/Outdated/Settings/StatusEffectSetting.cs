/*
 * Defines a status effect asset made of display text and an icon, plus optional blocks. Each block
 * is a serializable struct with an Enabled flag and its parameters. Blocks cover temperature,
 * humidity, productivity and poison changes, animal stat, efficiency and heartbeat changes, time
 * or distance durations, and cancel conditions based on other effects, animal stats, movement
 * states or event exit. Only AmountCancelSetting contains logic; the other blocks are plain data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Assets.Scripts.Gameplay.Events;
using Assets.Scripts.Gameplay.Plants;

public class StatusEffectSetting : ScriptableObjectGUID
{
    [Serializable]
    public struct AmountCancelSetting
    {
        public bool Enabled;
        public ENumberComparisonType ComparisonType;
        public int Value;

        /// <summary>
        /// Compares the effect's current Amount with Value using ComparisonType; the Enabled flag
        /// is not checked here.
        /// </summary>
        public bool IsValid(StatusEffect effect)
        {
            return ConditionHelper.Compare(effect.Amount, ComparisonType, Value);
        }
    }

    [Serializable]
    public struct AnimalHeartbeatTrendTargetChangeSetting
    {
        public bool Enabled;
        public float HeartbeatTrendTargetDelta;
    }

    [Serializable]
    public struct AnimalStatChangeSetting
    {
        public bool Enabled;
        public List<AnimalStatChange> StatChanges;
    }

    [Serializable]
    public struct AnimalStatEfficiencyChangeSetting
    {
        public bool Enabled;
        public List<AnimalStatEfficiencyChange> EfficiencyChanges;
    }

    [Serializable]
    public struct AnimalStatsCancelSetting
    {
        public bool Enabled;
        public List<AnimalStatCondition> Conditions;
    }

    [Serializable]
    public struct CancelByEventExit
    {
        public bool Enabled;
    }

    [Serializable]
    public struct ChangeHumiditySetting
    {
        public bool Enabled;
        /// <summary>
        /// Set pairs with FixedHumidity. HumidityChange is limited to -4..4 by the Range attribute,
        /// which only constrains Inspector editing.
        /// </summary>
        public bool Set;
        public HumidityType FixedHumidity;
        [Range(-4, 4)] public int HumidityChange;
    }

    [Serializable]
    public struct ChangeProductivtySetting
    {
        public bool Enabled;
        public float ProductivityChange;
    }

    [Serializable]
    public struct ChangeTemperatureSetting
    {
        public bool Enabled;
        /// <summary>
        /// Same layout as the humidity block: Set pairs with FixedTemperature, and the change field
        /// is Inspector-limited to -4..4.
        /// </summary>
        public bool Set;
        public TemperatureType FixedTemperature;
        [Range(-4, 4)] public int TemperatureChange;
    }

    [Serializable]
    public struct DistanceDurationSetting
    {
        public bool Enabled;
        public float TravelDistance;
    }

    [Serializable]
    public struct EffectsCancelSetting
    {
        public bool Enabled;
        public List<StatusEffectSetting> Effects;
    }

    [Serializable]
    public struct MovementCancelSetting
    {
        public bool Enabled;
        public List<AnimalMovementState> MovementStates;
    }

    [Serializable]
    public struct ParasiteSetting
    {
        public bool Enabled;
        public int StartAmount;
    }

    [Serializable]
    public struct PoisonChangeSetting
    {
        public bool Enabled;
        /// <summary>
        /// Same layout again: Set pairs with FixedPoison, and PoisonChange is Inspector-limited to
        /// -4..4.
        /// </summary>
        public bool Set;
        public PoisonType FixedPoison;
        [Range(-4, 4)] public int PoisonChange;
    }

    [Serializable]
    public struct TimeDurationSetting
    {
        public bool Enabled;
        /// <summary>
        /// Both Seconds and Days are stored, and TimeInDays marks which one is meant; Event pairs
        /// with TriggerEventAfter.
        /// </summary>
        public bool TimeInDays;
        public float Seconds;
        public float Days;
        public bool TriggerEventAfter;
        public GlobalEventSetting Event;
    }

    public TranslationTerm Name;
    public TranslationTerm Description;
    public Sprite Icon;

    public ChangeTemperatureSetting ChangeTemperature;
    public ChangeHumiditySetting ChangeHumidity;
    public ChangeProductivtySetting ChangeProductivity;
    public PoisonChangeSetting ChangePoison;

    public AnimalStatChangeSetting ChangeAnimalStats;
    public AnimalStatEfficiencyChangeSetting ChangeAnimalStatEfficiency;
    public AnimalHeartbeatTrendTargetChangeSetting ChangeHeartbeatTrend;

    public TimeDurationSetting Time;
    public DistanceDurationSetting Distance;
    public EffectsCancelSetting CanceledByEffects;
    public AnimalStatsCancelSetting CanceledByAnimalStats;
    public MovementCancelSetting CanceledByMovement;
    public CancelByEventExit CanceledByExitEvent;
}
