/*
 * Defines one research entry as an asset: its category, cost, duration, icon, text, prerequisites
 * in RequiredResearch and followers in ChildResearch. When IsBuildingResearch is set (the
 * default), the name, description and icon come from Occupant instead of this asset's own fields.
 * The counting helpers walk the ChildResearch tree starting from the setting passed in, not from
 * this instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// The Settings for a Research in the science building
/// </summary>
[CreateAssetMenu(menuName = "Settings/ResearchSetting")]
public class ResearchSetting : ScriptableObjectGUID
{
	[Space]
	public ResearchCategory Category;

	[Space]
	public OccupantSettings Occupant;
	public TranslationTerm ResearchName;
	public TranslationTerm ResearchDescription;
	public Sprite Icon;

	public float Duration;

	public int KnowledgeCost;

	public List<ResourceSetting> GlossaryResourceUnlocks;

	[Space]
	public ResearchSetting[] RequiredResearch;

	[Space]
	public List<ResearchSetting> ChildResearch;

	/// <summary>
	/// Adds one per child plus that child's own count. For A with children B and C, where B has
	/// child D, the result is (1+1)+(1+0)=3. A child reachable by two paths is counted twice.
	/// </summary>
	public int GetNrChildrenRecursive(ResearchSetting setting)
	{
		var nr = 0;
		if(setting.ChildResearch != null && setting.ChildResearch.Count > 0)
        {
			foreach (var research in setting.ChildResearch)
			{
				nr++;
				nr += GetNrChildrenRecursive(research);
			}
		}
        return nr;
    }
	/// <summary>
	/// Sums the RequiredResearch lengths of the setting and all its descendants. RequiredResearch
	/// is iterated without a null check, so it must be non-null at every level.
	/// </summary>
	public int GetNrParentsRecursive(ResearchSetting setting)
	{
		var nr = 0;
		foreach (var research in setting.RequiredResearch)
		{
			nr++;
		}
		if (setting.ChildResearch != null && setting.ChildResearch.Count > 0)
		{
			foreach (var research in setting.ChildResearch)
			{
				nr += GetNrParentsRecursive(research);
			}
		}

		return nr;
	}

	/// <summary>
	/// Unlike GetNrChildrenRecursive, this counts the setting itself when gridItems contains it.
	/// </summary>
	public int GetNrChildrenInGrid(ResearchSetting setting, List<ResearchSetting> gridItems)
	{
		var nr = 0;
		if (gridItems.Contains(setting))
        {
			nr++;
		}
        if (setting.ChildResearch != null && setting.ChildResearch.Count > 0)
        {
            foreach (var research in setting.ChildResearch)
            {
				nr +=GetNrChildrenInGrid(research, gridItems);
            }
        }
        return nr;
	}

	[Space]
	public int ResearchTier;

	public int GridPosition;
	public float ComputedHorizontalPosition;
	public bool ForcedPosition;
	public float HorizontalPosition;
	public int RecommendationOrder;
	[SerializeField]
	public DifficultyModeDuration[] OverrideDurationForDifficulty;

	public bool IsBuildingResearch = true;


	public string GetName(bool rtlFixed = true)
	{
		if (IsBuildingResearch)
			return rtlFixed ? Occupant.Name.ToString() : Occupant.Name.ToStringNoRTL();
		else
			return rtlFixed ? ResearchName.ToString() : ResearchName.ToStringNoRTL();
	}

	public string GetDescription()
	{
		if (IsBuildingResearch)
			return Occupant.Description.ToString();
		else
			return ResearchDescription.ToString();
	}

	public Sprite GetIcon()
	{
		if (IsBuildingResearch)
			return Occupant.Icon;
		else
		{
			return Icon;
		}
	}

	[Serializable]
	public class DifficultyModeDuration
	{
		public DifficultyModeSetting Difficulty;
		public float Duration;
	}

	/// <summary>
	/// The first override whose Difficulty matches the current save file wins. With Duration 60 and
	/// an override of 90 for the active mode, the result is 90; otherwise it is 60.
	/// </summary>
	public float GetDuration()
    {
		var durationSetting = OverrideDurationForDifficulty.FirstOrDefault(d => d.Difficulty == Game.CurrentSaveFile.DifficultyMode);
		return durationSetting == null ? Duration : durationSetting.Duration;
	}

	/// <summary>
	/// Stops at the first problem and writes it to message; message is untouched when this returns
	/// true.
	/// </summary>
	public bool Validate(ref string message)
    {
		if(RequiredResearch != null && RequiredResearch.Length != 0)
        {
			foreach (var requiredResearch in RequiredResearch)
			{
				if (requiredResearch == null)
				{
					message = "Required Research as an empty item in the list";
					return false;
				}
				if (requiredResearch.Category != Category)
				{
					message = "Required Research must be in the same category";
					return false;
				}
			}
		}
		else if (ForcedPosition)
		{
			message = "At the moment, ForcePosition does not work for ResearchSettings without RequiredResearch";
			return false;
		}
		return true;
    }
}
