// Small math helpers for the simulation.
using UnityEngine;

namespace Utilities
{
    public static class MathUtil
    {
        public static int Min(int a, int b, int c)
        {
            return Mathf.Min(a, Mathf.Min(b, c));
        }

        public static byte Min(byte a, byte b)
        {
            return a < b ? a : b;
        }

        public static byte Max(byte a, byte b)
        {
            return a > b ? a : b;
        }

        public static float Sqr(float value)
        {
            return value * value;
        }

        // 0 instead of infinity or NaN when dividing by zero
        public static float SafeDivision(float numerator, float denominator)
        {
            return denominator == 0 ? 0 : numerator / denominator;
        }

        // Moves value towards target by at most maxDelta; true once it has reached the target
        public static bool MoveTowards(ref float value, float target, float maxDelta)
        {
            value = Mathf.MoveTowards(value, target, maxDelta);
            return value == target;
        }
    }
}
