/*
 * Flag options for rendering; Default is zero, meaning no option set, and options combine bitwise.
 */
using System;

namespace Assets.Scripts.Settings.GraphicsSettings
{
    [Flags]
    public enum RenderOptions
    {
        Default = 0,
        Flat = 1 << 0,
        Selectable = 1 << 1,
        Outline = 1 << 2,
        IgnoreScale = 1 << 3
    }

}
