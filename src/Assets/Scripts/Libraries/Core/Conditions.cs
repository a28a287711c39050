/*
 * Checks editor-set conditions against the current world: thresholds on the animal's stats, and
 * which movement states are allowed. AnimalStatCondition picks one stat entry and compares it with
 * a fixed value. The list extensions combine several conditions with AND, and a null or empty list
 * counts as passing. The Compare overloads hold the shared comparison rules for float, double and
 * int.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Libraries.Animal;

[Serializable]
public class AnimalStatCondition
{
    /// <summary>
    /// The ID, cast to int, indexes world.Animal.Stats, so it must fall inside that collection's
    /// range.
    /// </summary>
    public AnimalStatSetting AnimalStat;
    public ENumberComparisonType ComparisonType;
    public float Value;

    public bool IsValid(World world)
    {
        return world.Animal.Stats[(int)AnimalStat.ID].Compare(ComparisonType, Value);
    }
}

public static class ConditionHelper
{
    /// <summary>
    /// Null and empty lists both return true before any condition runs. Otherwise every condition
    /// must hold, and TrueForAll stops at the first one that fails.
    /// </summary>
    public static bool AreValid(this List<AnimalStatCondition> conditions, World world)
    {
        if (conditions == null)
            return true;

        if (conditions.Count <= 0)
            return true;

        return conditions.TrueForAll(c => c.IsValid(world));
    }

    /// <summary>
    /// Copies the array into a new list and reuses the list overload, so an empty array passes.
    /// </summary>
    public static bool AreValid(this AnimalStatCondition[] conditions, World world)
    {
        return conditions.ToList().AreValid(world);
    }

    public static bool AreValid(this List<AnimalMovementState> conditions, World world)
    {
        if (conditions == null)
            return true;

        if (conditions.Count <= 0)
            return true;

        // A non-empty list fails during an animation transition, even when the current state is
        // listed. Empty and null lists still pass because those checks come first.
        if (AnimalSystem.IsInAnimationTransition(world))
            return false;

        return conditions.Contains(world.Animal.MovementState);
    }

    /// <summary>
    /// Equal and NotEqual use a 0.001 tolerance instead of exact float equality. For 0.5 against
    /// 0.5004 the gap is 0.0004, so Equal is true. A gap of exactly 0.001 makes both Equal and
    /// NotEqual false. The ordering comparisons have no tolerance, and an undefined enum value
    /// throws.
    /// </summary>
    public static bool Compare(this float baseValue, ENumberComparisonType comparison, float editorValue)
    {
        return comparison switch
        {
            ENumberComparisonType.NotEqual => Math.Abs(baseValue - editorValue) > 0.001f,
            ENumberComparisonType.Equal => Math.Abs(baseValue - editorValue) < 0.001f,
            ENumberComparisonType.GreaterThan => baseValue > editorValue,
            ENumberComparisonType.SmallerThan => baseValue < editorValue,
            ENumberComparisonType.EqualOrGreaterThan => baseValue >= editorValue,
            ENumberComparisonType.EqualOrSmallerThan => baseValue <= editorValue,
            _ => throw new ArgumentOutOfRangeException(nameof(comparison), comparison, null)
        };
    }

    /// <summary>
    /// Same rules as the float overload, computed in double precision.
    /// </summary>
    public static bool Compare(this double baseValue, ENumberComparisonType comparison, double editorValue)
    {
        return comparison switch
        {
            ENumberComparisonType.NotEqual => Math.Abs(baseValue - editorValue) > 0.001,
            ENumberComparisonType.Equal => Math.Abs(baseValue - editorValue) < 0.001,
            ENumberComparisonType.GreaterThan => baseValue > editorValue,
            ENumberComparisonType.SmallerThan => baseValue < editorValue,
            ENumberComparisonType.EqualOrGreaterThan => baseValue >= editorValue,
            ENumberComparisonType.EqualOrSmallerThan => baseValue <= editorValue,
            _ => throw new ArgumentOutOfRangeException(nameof(comparison), comparison, null)
        };
    }

    /// <summary>
    /// Integers compare exactly, with no tolerance.
    /// </summary>
    public static bool Compare(this int baseValue, ENumberComparisonType comparison, int editorValue)
    {
        return comparison switch
        {
            ENumberComparisonType.NotEqual => baseValue != editorValue,
            ENumberComparisonType.Equal => baseValue == editorValue,
            ENumberComparisonType.GreaterThan => baseValue > editorValue,
            ENumberComparisonType.SmallerThan => baseValue < editorValue,
            ENumberComparisonType.EqualOrGreaterThan => baseValue >= editorValue,
            ENumberComparisonType.EqualOrSmallerThan => baseValue <= editorValue,
            _ => throw new ArgumentOutOfRangeException(nameof(comparison), comparison, null)
        };
    }
}
