// Colour helpers, e.g. matching map texture pixels to setting colours.
using UnityEngine;

namespace Utilities
{
    public static class ColorUtil
    {
        // Euclidean distance in RGB (alpha ignored)
        public static float Distance(Color a, Color b)
        {
            float r = a.r - b.r;
            float g = a.g - b.g;
            float bl = a.b - b.b;
            return Mathf.Sqrt(r * r + g * g + bl * bl);
        }
    }
}
