/*
 * Flags for research line states; All combines the three, giving value 7.
 */
using System;

[Serializable]
[Flags]
public enum ResearchLineState
{
    None = 0,
    Researched = 1 << 0,
    Locked = 1 << 1,
    Unlocked = 1 << 2,
    All = Researched | Locked | Unlocked
}
