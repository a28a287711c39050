/*
 * Serializable data for a player decision: texts, image, answers, a decision time defaulting to
 * 30, and postponing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

[Serializable]
public class DecidableEvent
{
    public bool Enabled;
    
    public TranslationTerm Title;
    public TranslationTerm Question;
    public Sprite Image;
    public float DecisionDuration = 30;
    public List<EventDecision> Answers;

    public bool Postponable = true;
}
