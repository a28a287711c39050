// Seeded random offsets, drawn from a PCG state.
using UnityEngine;

namespace Utilities
{
    public static class RandomUtil
    {
        // A value between -|range| and +|range|
        public static float AbsRange(ref PCG.State state, float range)
        {
            // Maps a fraction f to 2f - 1 and scales it by |range|, so the sign of range is
            // dropped; e.g. f = 0.25 and range = -4 give -0.5 * 4 = -2.
            return (PCG.Fraction(ref state) * 2f - 1f) * Mathf.Abs(range);
        }

        public static Vector2 AbsRange(ref PCG.State state, Vector2 range)
        {
            // Each axis advances the state once, in x, y (then z) order, so a seed reproduces the
            // same vector only while that call order is kept.
            float x = AbsRange(ref state, range.x);
            float y = AbsRange(ref state, range.y);
            return new Vector2(x, y);
        }

        public static Vector3 AbsRange(ref PCG.State state, Vector3 range)
        {
            float x = AbsRange(ref state, range.x);
            float y = AbsRange(ref state, range.y);
            float z = AbsRange(ref state, range.z);
            return new Vector3(x, y, z);
        }
    }
}
