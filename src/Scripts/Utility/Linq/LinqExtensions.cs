// Query helpers over arrays and lists (namespace TalraDor.Linq), used beside System.Linq.
using System;
using System.Collections.Generic;

namespace TalraDor.Linq
{
    public static class LinqExtensions
    {
        // Like First(predicate), but says whether an item was found instead of throwing
        public static bool First<T>(this IEnumerable<T> items, Func<T, bool> predicate, out T result)
        {
            foreach (T item in items)
            {
                if (predicate(item))
                {
                    result = item;
                    return true;
                }
            }
            result = default;
            return false;
        }

        public static TResult[] SelectToArray<T, TResult>(this IList<T> items, Func<T, TResult> selector)
        {
            TResult[] result = new TResult[items.Count];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = selector(items[i]);
            }
            return result;
        }

        public static T RandomElement<T>(this IList<T> items)
        {
            return items[UnityEngine.Random.Range(0, items.Count)];
        }

        // Index of the last item for which predicate holds, or -1
        public static int LastIndexOf<T>(this IList<T> items, Func<T, bool> predicate)
        {
            for (int i = items.Count - 1; i >= 0; i--)
            {
                if (predicate(items[i]))
                {
                    return i;
                }
            }
            return -1;
        }

        // Index of the item with the highest fitness(a, b, item), or -1 for no items
        public static int IndexOfBestFit<T, TA, TB>(this IList<T> items, TA a, TB b, Func<TA, TB, T, float> fitness)
        {
            int best = -1;
            float bestFitness = float.NegativeInfinity;
            for (int i = 0; i < items.Count; i++)
            {
                float value = fitness(a, b, items[i]);
                if (value > bestFitness)
                {
                    best = i;
                    bestFitness = value;
                }
            }
            return best;
        }
    }
}
