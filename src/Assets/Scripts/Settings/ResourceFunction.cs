/*
 * Resource function flags; only Group, bit zero, is defined besides None.
 */
using System;

namespace Assets.Scripts.Settings
{
    [Flags]
    public enum ResourceFunction
    {
        None = 0,
        Group = 1 << 0
    }
}
