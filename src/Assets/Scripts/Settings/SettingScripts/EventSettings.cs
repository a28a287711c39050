/*
 * Defines scavenging missions and event decisions; each decision holds weighted outcomes and
 * requirements checked against a World.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.Serialization;

[CreateAssetMenu(fileName = "ScavengingMission", menuName = "Settings/ScavengingMission")]
public class ScavengingMission : ScriptableObjectGUID
{
    [Space]
	public bool CustomDuration;
	public int Duration;
	
	public EventConfiguration Outcome;
}

[Serializable]
public class EventDecision
{
	public TranslationTerm DecisionText;
	public bool IsDefaultDecision;
	public List<EventDecisionOutcome> Outcomes;

	/// <summary>
	/// SerializeReference lets Unity store each requirement by its concrete type.
	/// </summary>
	[SerializeReference]
	public List<IRequirement> Requirements = new List<IRequirement>();
	
	/// <summary>
	/// All returns true for an empty list, so a decision without requirements is always available.
	/// </summary>
	public bool AreRequirementsFullfilled(World world) => Requirements.All(r => r.IsFullfilled(world));

}

[Serializable]
public class EventDecisionOutcome
{
	public TranslationTerm OutcomeText;
	public GlobalEventSetting Outcome;
	
	[Range(0, 100)]
	public float Chance = 100;
}

[Serializable]
public class ResourceRequirement : IRequirement
{
	public ResourceSetting Resource;

	public ENumberComparisonType Comparison;
	public int Amount;

	/// <summary>
	/// Available amount is the left operand and Amount the right.
	/// </summary>
	public bool IsFullfilled(World world) {
		return ConditionHelper.Compare(ResourceSystem.GetAvailableResourceAmount(world, Resource.ResourceID), Comparison, Amount);
	}
}
