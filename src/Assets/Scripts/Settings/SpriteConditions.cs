/*
 * Packs sprite selection conditions into one uint: each condition has a bit field starting at its
 * SpriteConditionOffset, with the width set by its SpriteConditionMask, while SpriteConditionType
 * flags name which conditions apply.
 */
using System;

namespace Assets.Scripts.Settings
{
    [Flags]
    public enum SpriteConditionType : uint
    {
        None = 0,
        Variant = 1 << 0,
        Field = 1 << 1,
        Worker = 1 << 2,
        State = 1 << 3,
        Custom = 1 << 4,
        Damaged = 1 << 5
    }

    /// <summary>
    /// Masks sit at their offsets without overlap: Variant bits 0-2, Field 3-5, Worker 6, State
    /// 7-13, Custom 14-21, Damaged 22. A Field value of 2 packs as 2 &lt;&lt; 3 = 16, and (key
    /// &amp; Field) &gt;&gt; 3 gives the 2 back.
    /// </summary>
    public enum SpriteConditionMask : uint
    {
        Variant = 0b_111 << (int)SpriteConditionOffset.Variant,
        Field = 0b_111 << (int)SpriteConditionOffset.Field,
        Worker = 0b_1 << (int)SpriteConditionOffset.Worker,
        State = 0b_1111111 << (int)SpriteConditionOffset.State, //occupantstate
        Custom = 0b_1111_1111 << (int)SpriteConditionOffset.Custom,
        Damaged = 0b1 << (int)SpriteConditionOffset.Damaged // damaged or not
    }

    public enum SpriteConditionOffset : uint
    {
        Variant = 0,
        Field = 3,
        Worker = 6,
        State = 7,
        Custom = 14,
        Damaged = 22
    }

    /// <summary>
    /// Order has to be the same as in the bit pattern in SpriteConditionOffset
    /// </summary>
    [Flags]
    public enum SpriteConditionFieldOccupantState
    {
        /// <summary>
        /// Seven flags, matching the seven-bit width of the State mask.
        /// </summary>
        MaterialGather = 1 << 0,
        Construction = 1 << 1,
        Complete = 1 << 2,
        Deconstruction = 1 << 3,
        Destroyed = 1 << 4,
        CleanConstructionSite = 1 << 5,
        Damaged = 1 << 6
    }

}
