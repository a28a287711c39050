/*
 * Pairs a drawn connector with its style settings and its prerequisite item.
 */
using System;
using UnityEngine;
using UnityEngine.UI.Extensions;

[Serializable]
public class ResearchLine
{
    public UILineRenderer Line;

    public ResearchLineSetting Setting;
    
    public ResearchItem Parent;
}
