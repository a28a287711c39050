/*
 * Sprite conditions are packed into one uint, one bit group per aspect of an occupant's look.
 * CreateState builds the pattern a sprite asks for, and CreateConditionTypeMask marks which groups
 * it cares about. The Set methods keep an occupant's live pattern current by clearing one group
 * and writing it, leaving the other groups untouched. IsValid then compares a live pattern against
 * a condition and mask pair built by the two Create methods.
 */
using System;
using Assets.Scripts.Settings;

/// <summary>
/// Bit pattern of an occupant's look (variant, field, worker, state, custom conditions, damaged), laid out by
/// SpriteConditionOffset/SpriteConditionMask. A sprite is shown when the occupant's pattern matches the sprite's condition under its mask.
/// </summary>
public struct SpriteCondition
{
    public uint Value;

    private const uint StateBits = (uint)SpriteConditionMask.State;
    private const uint CustomBits = (uint)SpriteConditionMask.Custom;

    public static SpriteCondition CreateState(SpriteConditionSetting setting)
    {
        var condition = new SpriteCondition();
        // Each value is shifted to its offset and cut to its group's width, so a value too large
        // for its group loses its high bits instead of spilling into the neighbouring group.
        condition.Value |= ((uint)setting.VariantIndex << (int)SpriteConditionOffset.Variant) & (uint)SpriteConditionMask.Variant;
        condition.Value |= ((uint)setting.FieldIndex << (int)SpriteConditionOffset.Field) & (uint)SpriteConditionMask.Field;
        condition.Value |= ((setting.HasWorker ? 1u : 0u) << (int)SpriteConditionOffset.Worker) & (uint)SpriteConditionMask.Worker;
        // State is a set of flags here, so one condition can name several states that IsValid
        // accepts.
        condition.Value |= ((uint)setting.State << (int)SpriteConditionOffset.State) & StateBits;
        condition.Value |= ((uint)setting.Custom << (int)SpriteConditionOffset.Custom) & CustomBits;
        condition.Value |= ((setting.Damaged ? 1u : 0u) << (int)SpriteConditionOffset.Damaged) & (uint)SpriteConditionMask.Damaged;
        return condition;
    }

    public static SpriteCondition CreateConditionTypeMask(SpriteConditionSetting setting)
    {
        var mask = new SpriteCondition();
        // Groups the setting does not name stay out of the mask and are never compared.
        if (setting.HasCondition(SpriteConditionType.Variant)) mask.Value |= (uint)SpriteConditionMask.Variant;
        if (setting.HasCondition(SpriteConditionType.Field)) mask.Value |= (uint)SpriteConditionMask.Field;
        if (setting.HasCondition(SpriteConditionType.Worker)) mask.Value |= (uint)SpriteConditionMask.Worker;
        if (setting.HasCondition(SpriteConditionType.State)) mask.Value |= StateBits;
        if (setting.HasCondition(SpriteConditionType.Custom)) mask.Value |= CustomBits;
        if (setting.HasCondition(SpriteConditionType.Damaged)) mask.Value |= (uint)SpriteConditionMask.Damaged;
        return mask;
    }

    /// <summary>
    /// Clears every bit outside the mask.
    /// </summary>
    public void ApplyMask(SpriteCondition mask)
    {
        Value &= mask.Value;
    }

    /// <summary>
    /// Whether this (an occupant's current pattern) satisfies a sprite's condition: variant, field, worker and damaged must
    /// be equal; the state must be one of the condition's states; all of the condition's custom flags must be set
    /// (no custom flag in the condition: none may be set).
    /// </summary>
    public bool IsValid(SpriteCondition condition, SpriteCondition mask)
    {
        // Every masked group except state and custom must match bit for bit, which the XOR of the
        // two patterns tests.
        uint exact = mask.Value & ~(StateBits | CustomBits);
        if (((Value ^ condition.Value) & exact) != 0)
            return false;

        // Any shared state flag is enough. For example, an occupant in Complete passes a condition
        // listing Construction and Complete. A masked condition with no state flag at all matches
        // nothing.
        if ((mask.Value & StateBits) != 0 && (Value & condition.Value & StateBits) == 0)
            return false;

        if ((mask.Value & CustomBits) != 0)
        {
            uint wanted = condition.Value & CustomBits;
            uint active = Value & CustomBits;
            // Extra active flags beyond the wanted ones are allowed. With no wanted flag, the
            // occupant must have no custom flag set at all.
            if (wanted == 0 ? active != 0 : (active & wanted) != wanted)
                return false;
        }

        return true;
    }

    public void SetState(FieldOccupantState state)
    {
        // States without a sprite flag map to 0, which clears the state group so no state
        // condition matches them.
        SpriteConditionFieldOccupantState flag = state switch
        {
            FieldOccupantState.MaterialGather => SpriteConditionFieldOccupantState.MaterialGather,
            FieldOccupantState.Construction => SpriteConditionFieldOccupantState.Construction,
            FieldOccupantState.Complete => SpriteConditionFieldOccupantState.Complete,
            FieldOccupantState.Deconstruction => SpriteConditionFieldOccupantState.Deconstruction,
            FieldOccupantState.Destroyed => SpriteConditionFieldOccupantState.Destroyed,
            FieldOccupantState.CleanConstructionSite => SpriteConditionFieldOccupantState.CleanConstructionSite,
            FieldOccupantState.Damaged => SpriteConditionFieldOccupantState.Damaged,
            _ => 0
        };
        Value = (Value & ~StateBits) | (((uint)flag << (int)SpriteConditionOffset.State) & StateBits);
    }

    public void SetCustomCondition(ECustomCondition condition, bool active)
    {
        // Every bit of the condition value is set or cleared together, and the other custom flags
        // are left as they are.
        uint bits = ((uint)condition << (int)SpriteConditionOffset.Custom) & CustomBits;
        Value = active ? Value | bits : Value & ~bits;
    }

    public void SetDamaged(bool damaged)
    {
        uint bit = (uint)SpriteConditionMask.Damaged;
        Value = damaged ? Value | bit : Value & ~bit;
    }

    public void SetVariant(int variant)
    {
        Value = (Value & ~(uint)SpriteConditionMask.Variant)
            | (((uint)variant << (int)SpriteConditionOffset.Variant) & (uint)SpriteConditionMask.Variant);
    }

    public void SetField(int fieldIndex)
    {
        Value = (Value & ~(uint)SpriteConditionMask.Field)
            | (((uint)fieldIndex << (int)SpriteConditionOffset.Field) & (uint)SpriteConditionMask.Field);
    }
}

/// <summary>
/// The condition under which a sprite, sound or particle effect applies (set in the data).
/// </summary>
[Serializable]
public struct SpriteConditionSetting
{
    /// <summary>
    /// A flag set of groups. HasCondition needs every bit of the asked type to be present.
    /// </summary>
    public SpriteConditionType Conditions;
    public byte VariantIndex;
    public byte FieldIndex;
    public bool HasWorker;
    public SpriteConditionFieldOccupantState State;
    public ECustomCondition Custom;
    public bool Damaged;

    public bool HasCondition(SpriteConditionType type) => (Conditions & type) == type;
}
