/*
 * Defines a stat's start value and optional custom bounds, plus small serialized pairs that link a
 * stat to a per-second change or an efficiency multiplier.
 */
using System;
using UnityEngine;

[Serializable]
public class AnimalStatChange
{
    public AnimalStatSetting Status;
    public float ChangePerSecond;
}

[Serializable]
public class AnimalStatEfficiencyChange {
    public AnimalStatSetting Status;
    public float EfficiencyMultiplier;
}

public class AnimalStatSetting : ScriptableObjectGUID
{
    public TranslationTerm Name;
    public float StartValue;
    public bool CustomRange;
    public float MinValue;

    /// <summary>
    /// Without CustomRange, StartValue must lie in 0–1. With it, StartValue must lie in
    /// MinValue–MaxValue, inclusive. On failure the method writes the message and returns false.
    /// </summary>
    public bool InsideRange(ref string message)
    {
        if (CustomRange == false)
        {
            if (StartValue < 0 || StartValue > 1)
            {
                message = "Start Value has to be between 0 and 1";
                return false;
            }
        }

        if (CustomRange == true )
        {
            if (StartValue < MinValue || StartValue > MaxValue)
            {
                message = $"Start Value has to be between {MinValue} and {MaxValue}";
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Defaults to 1, so a newly enabled custom range starts as MinValue to 1.
    /// </summary>
    public float MaxValue = 1;
}
