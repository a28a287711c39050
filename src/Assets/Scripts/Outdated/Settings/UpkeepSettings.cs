/*
 * Holds tuning data for worker upkeep: food resource groups and intervals, poison thresholds and
 * multipliers, productivity drops, population-based need levels and productivity UI icons. Two
 * private validators check that NeedLevels start at population 0 and rise strictly, and that
 * ProductivityUiSettings thresholds start at 0 or above and rise strictly; on failure each writes
 * a message.
 */
using Sirenix.OdinInspector;
using System;
using UnityEngine;

public class UpkeepSettings : UnityEngine.ScriptableObject
{
	[Header("Resource Groups")]
	public ResourceGroupSetting FoodResource;
	public ResourceGroupSetting RawFoodResource;
	public ResourceGroupSetting ProcessedFoodResource;

	[Header("Food")] 
	public int FoodUpkeepPerWorker;
	public float TryToEatIntervalInSeconds;
	public float UpkeepIntervalInSeconds;

	[Header("Poison")]
	public Range PoisonResistanceRange;

	/// <summary>
	/// Range limits the Inspector slider to 0..1.
	/// </summary>
	[Range(0f, 1f)]
	[Tooltip("The point at which a character becomes poisoned. At 1, they are badly poisoned")]
	public float PoisonThreshold;
	public float PoisonKillTime;
	public float PoisonHungryMultiplier;
	public float PoisonStarvingMultiplier;

	[Space]
	public float GroundPoisonCountMultiplier;
	
	public float GroundPoisonWalkCostMultiplier;

	[Header("Productivity")]
	public float HungryProductivityDrop;
	public float StarvingProductivityDrop;
	public float PoisonProductivityDrop;
	public float BadPoisonProductivityDrop;
	public float MinimumProductivity;

	[Space]
	public NeedLevel[] NeedLevels;

	[Header("UI")]
	public ProductivityUiSetting[] ProductivityUiSettings;

	private bool ValidateNeeds(ref string message)
	{
		// Starting at -1 forces the first population to be exactly 0: a positive value fails the
		// first check and a negative one fails the second. Example: 0, 10, 25 passes, while 0, 10,
		// 10 fails on the repeated 10. An empty array passes.
		int lastPopulation = -1;
		for (int i = 0; i < NeedLevels.Length; i++)
		{
			if (i == 0 && NeedLevels[i].Population > 0)
			{
				message = "Needs baseline level with population 0";
				return false;
			}
			if (lastPopulation >= NeedLevels[i].Population)
			{
				message = "Population must be at least 0 and higher than that of the previous entry";
				return false;
			}
			lastPopulation = NeedLevels[i].Population;
		}

		return true;
	}

	bool ValidateProductivityUiSettings(ref string message)
	{
		// Starting just below zero lets 0 be the first threshold while rejecting negatives.
		// Example: 0, 0.5, 1 passes, while 0.5, 0.5 fails. An empty array passes.
		float lastPopulation = -float.Epsilon;
		for (int i = 0; i < ProductivityUiSettings.Length; i++)
		{
			if (lastPopulation >= ProductivityUiSettings[i].RequiredProductivity)
			{
				message = "Required Productivity must be at least 0 and higher than that of the previous entry";
				return false;
			}

			lastPopulation = ProductivityUiSettings[i].RequiredProductivity;
		}

		return true;
	}
}

[Serializable]
public class NeedFulfillmentSetting
{
	public int ThresholdToFulfill;
	public int BaselineValue;

	public float ProductivityGainWhenFulfilled;
	public float ProductivityLossWhenNotFulfilled;

	public bool HideWhenFulfilled;
}

[Serializable]
public class NeedFulfillmentDictionary : UnitySerializedDictionary<NeedType, NeedFulfillmentSetting> { }

[Serializable]
public class NeedLevel
{
	public int Population;
	public TranslationTerm Name;
	/// <summary>
	/// Maps each NeedType to its fulfillment setting at this population level.
	/// </summary>
	public NeedFulfillmentDictionary Needs;
}

[Serializable]
public class ProductivityUiSetting
{
	public float RequiredProductivity;
	public Sprite Icon;
}
