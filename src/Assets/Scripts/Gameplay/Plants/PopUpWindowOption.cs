/*
 * Byte-backed popup window behaviour flags; all eight bits are taken, so another flag would need a
 * wider underlying type.
 */
using System;

namespace Assets.Scripts.Gameplay.Plants
{
    [Flags]
    public enum PopUpWindowOption : byte
    {
        Parent = 1 << 0,
        Stackable = 1 << 1,
        AutoPause = 1 << 2,
        AutoCloseOther = 1 << 3,
        AllClosed = 1 << 4,
        Unclosable = 1 << 5,
        LockAllKeys = 1 << 6,
        KeepInteractionMode = 1 << 7
    }
}
