/*
 * Stores the base upkeep cost and, for each population level, the days and the basic and advanced
 * house counts needed to level up.
 */
using System;
using UnityEngine;
[Serializable]
[CreateAssetMenu(fileName = "UpkeepSettings", menuName = "Settings/UpkeepSettings")]
public class UpkeepSettings : ScriptableObject
{
	[Space]
	public float BaseUpkeepCost = 50;

	public PopulationLevelSetting[] LevelSettings;

}

[Serializable]
public class PopulationLevelSetting
{
	public int DaysNeededToLevel = 10;

	public int BaseHouseCountNeeded = 1;

	public int AdvancedHouseCountNeeded = 0;
}
