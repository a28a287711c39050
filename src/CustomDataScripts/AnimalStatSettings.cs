/*
 * Tuning asset for the animal simulation. It references the stat settings, then holds
 * per-heartbeat gains and damages and the thresholds at which they apply, for health, hunger,
 * energy and poison. It also covers trust effects, command and shake timings, reaction intervals,
 * food throw and balloon prefabs, animation curves, and the values that decide between endings. It
 * holds data only; other systems read these fields.
 */
using System;
using UnityEngine;
using Utilities;

[Serializable]
public class HeartbeatTrend
{
	public float TargetBpm;
	public float TrendSpeed;
}

public class AnimalStatSettings : ScriptableObject
{
	public AnimalStatSetting HeartbeatStat;
	public AnimalStatSetting HealthStat;
	public AnimalStatSetting HungerStat;
	public AnimalStatSetting EnergyStat;
	public AnimalStatSetting PoisonStat;
	public AnimalStatSetting TrustStat;
	public AnimalStatSetting AnimalSpeed;
	public AnimalStatSetting AnimalDung;
	public AnimalStatSetting AnimalSneeze;

	/// <summary>
	/// Heartbeat trend entries are laid out through EnumArray against AnimalMovementState.
	/// </summary>
	[EnumArray(typeof(AnimalMovementState))]
	public HeartbeatTrend[] HeartbeatTrends;

	public float HealthGainPerHeartbeatResting;
	public float HealthGainPerHeartbeatSleeping;
	public float HealthThresholdToTakeDamage;
	public float HealthTrustDamagePerHeartbeat;
	public float HealthThresholdToStopMoving;
	[Space]
	public float HealthThresholdPositive;
	public float HealthTrustGainPerHeartbeat;

	public float HungerDamagePerHeartbeat;

	[Space]
	public float HungerThresholdToEatByItself;
	public float HungerThresholdToStopEatByItself;

	[Space]
	public float HungerThresholdToTakeDamage;
	public float HungerHealthDamagePerHeartbeat;
	[Space]
	public float HungerThresholdToLooseTrust;
	public float HungerTrustDamagePerHeartbeat;
	public float HungerOverrideTrustDamage;
	[Space]
	public float HungerThresholdPositive;
	public float HungerTrustGainPerHeartbeat;

    public float EnergyDamagePerHeartbeat;
    public float EnergyRunningDamagePerHeartbeat;
    public float EnergyIncreasePerHeartbeatSleeping;

    [Space]
    public float EnergyThresholdToStopMoving;
    public float EnergyThresholdToStartSleeping;
    public float EnergyThresholdToStopSleeping;
    public float EnergyThresholdToSleepByItself;

    public float EnergyThresholdToTakeDamage;
	public float EnergyHealthDamagePerHeartbeat;
	public float EnergyTrustDamagePerHeartbeat;
	public float EnergyOverrideTrustDamage;

	[Space]
	public float EnergyThresholdPositive;
	public float EnergyTrustGainPerHeartbeat;

	[Space]
	public float EnergyTimeToRestIfToldTo;

	public float PoisonThresholdToTakeDamage;
	public float PoisonHealthDamage;
	public float PoisonTrustDamage;

	[Space]
	public float PoisonGainRelativeToVillagerPoisonGain;

	[Space]
	public float PoisonThresholdToInfectPlants;
	public Range PoisonPlantSpawnInterval;
    /// <summary>
    /// The inspector limits InfectProbability to 0–1.
    /// </summary>
    [Range(0f, 1f)]
    public float InfectProbability;
    /// <summary>
    /// Occupant settings listed here go with the poison plant spawn interval above.
    /// </summary>
    public OccupantSettings[]PoisonPlantOccupants;

	public float CombinedHealthThreshold;
	public float CombinedHungerThreshold;
	public float CombinedEnergyThreshold;
	public float CombinedPoisonThreshold;
	public float CombinedTrustGainPerHeartbeat;

	public float FoodProcessedToPoop;

	public float CommandRejectedCooldown;
	public float WakeUpTrustDamage;

	public float HornCommandSpamTrustDamage;
	/// <summary>
	/// A trust damage amount paired with a count; both apply to repeated horn commands.
	/// </summary>
	public int HornCommandSpamCount;

	public float CommandListeningTime;

	// Shake stuff //

	public float MinTimeBetweenQuakes;

	public float LowTrustShakeThreshold;
	public Range LowTrustShakeInterval;

	/// <summary>
	/// Quake intensities are laid out through EnumArray against AnimalQuakeType, as whole-number
	/// ranges.
	/// </summary>
	[EnumArray(typeof(AnimalQuakeType))]
	public RangeInt[] QuakeIntensities;

	public Range HealthReactionInterval;
	public float HealthReactionThreshold;

	public Range HungerReactionInterval;
	public float HungerReactionThreshold;

	public Range EnergyReactionInterval;
	public float EnergyReactionThreshold;

	public Range PoisonReactionInterval;
	public float PoisonReactionThreshold;

	[Space]
	public Range TrustReactionInterval;
	public float TrustReactionThresholdLow;
	public float TrustReactionThresholdHigh;

	public OnbuFoodThrow FoodThrowPrefab;

	public float FoodThrowHeightWalking;
	public float FoodThrowHeightResting;

	public float FoodThrowDurationWalking;
	public float FoodThrowDurationResting;

	public float FoodThrowStartDelay;
	public float FoodThrowResetDelay;
	
	public OnbuDoctorBalloon DoctorBallonPrefab;
	public Vector3 RelativeBallonSpawnPoint;

	/// <summary>
	/// These curves are assets edited in the inspector; their input and output ranges are set
	/// there, not in code.
	/// </summary>
	public AnimationCurve OnbuSpeedAnimationEasing;
	public AnimationCurve HealthToHurtAnimationCurve;
	public AnimationCurve TrustToEmotionCurve;

	public float InstantiateMiddleLegParticleHurtThreshold;

	public OccupantSettings[] ParasiteBuildings;

	/// <summary>
	/// The two trust limits for the endings are held to 0–1 in the inspector. The productivity
	/// limits and parasite building counts have no such bound.
	/// </summary>
	[Range(0f, 1f)]
	public float OnbuEndingMinTrust;
	public int OnbuEndingMaxParasiteBuildingAmount;
	public float OnbuEndingMaxProductivity;
	public int VillagerEndingMinParasiteBuildingAmount;
	[Range(0f, 1f)]
	public float VillagerEndingMaxTrust;
	public float VillagerEndingMinProductivity;
}
