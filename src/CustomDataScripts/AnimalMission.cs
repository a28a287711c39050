/*
 * Data asset describing an animal mission: its text, icon, duration range, cooldown, optional
 * research and world interaction, required resources, stat and movement state conditions, and the
 * outcome event.
 */
using System.Collections.Generic;
using UnityEngine;

public class AnimalMission : ScriptableObjectGUID {

    public TranslationTerm Title;
    public TranslationTerm Description;
    [Space]
    public Sprite Icon;
    public Range Duration;
    public float Cooldown;
    public bool NeedsResearch;

    public ResearchSetting RequiredResearch;
    public bool HasWorldInteractionSetting;
    public AnimalWorldInteractionSetting InteractionSetting;
    public bool UseWorkEfficiency;

    public bool ShowAnimation;

    /// <summary>
    /// The inspector limits this to 0–1. It defaults to 1, the end of the mission's progress.
    /// </summary>
    [Range(0f, 1f)]
    public float AnimationMissionProgressTrigger = 1;
    public string AnimationName;

    public ResourceAmount[] RequiredResources;

    public List<AnimalStatCondition> AnimalStatConditions;

    public List<AnimalMovementState> AnimalMovementStateConditions;

    public EventConfiguration Outcome;

}
