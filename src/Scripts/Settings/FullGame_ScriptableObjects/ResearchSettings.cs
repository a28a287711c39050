/*
 * Holds global research data: the recommendation order, line style entries, researcher counts,
 * speed decrease and popup wait time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

[Serializable]
[CreateAssetMenu(fileName = "ResearchSettings", menuName = "Settings/Research")]
public class ResearchSettings : ScriptableObject
{
	[Space]
	public List<ResearchSetting> RecommendationOrder;
	public List<ResearchLineSetting> ResearchLines;

	public float DefaultResearcherAmountInBuilding = 2;
	public float ResearchSpeedDecreasePerBuilding = 0.5f;
	public float ResearchPopupWaitTime = 2;
}

/// <summary>
/// Each entry pairs a ResearchLineState with a colour, width, offsets, a hover-only flag and a
/// ZOrder from 0 to 3.
/// </summary>
[Serializable]
public class ResearchLineSetting
{
	public ResearchLineState State;
	public bool OnlyShowOnHover;
	[Range(0, 3)]
	public int ZOrder;
	public Color Color;
	public float Width;
	public Vector2 Offset;
	public float HeightOffsetTop;
	public float HeightOffsetBottom;
}
