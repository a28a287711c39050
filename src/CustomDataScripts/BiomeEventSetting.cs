/*
 * Data asset for a biome event. It covers visibility, the map model, movable event loops, forced
 * emotions, the Onbu trigger distance, stat resources, spawned objects, music overrides and the
 * event configuration.
 */
using System;
using UnityEngine;
using Assets.Scripts.Gameplay.Systems.Battle;

public class BiomeEventSetting : ScriptableObjectGUID {
    public TranslationTerm Name;
    public TranslationTerm Description;

    public bool Invisible;
    public bool InvisibleConsumption;
    public WorldMapModelSetting MapModel;
    public MovableLoopEvent MovableEventLoop;
    public MovableOneTimeEvent MovableOneTimeEvent;
    public bool ForcedEmotions;
    /// <summary>
    /// Both EmotionTrustValue and the trigger distance below are limited to 0–1 in the inspector.
    /// The distance defaults to 0.25.
    /// </summary>
    [Range(0f, 1f)]
    public float EmotionTrustValue;
    public float EmotionDuration;
    [Range(0f, 1f)]
    public float OnbuDistanceToTrigger = 0.25f;
    public AnimalStatResources AnimalStatResources;
    public SpawnGameObjectsInBiome SpawnGameObjects;
    public bool IgnoreEventEffectDistanceForMusic;
    public OverrideMusic OverrideMusic;
    public OverrideEnvironmentMusic OverrideEnvironmentMusic;
    public EventConfiguration Event;
}
