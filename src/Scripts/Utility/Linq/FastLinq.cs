// Allocation-free LINQ-style queries over arrays and lists (namespace MSLib.Linq). Where a file also imports System.Linq,
// these overloads win for arrays and lists because their receiver types are more specific than IEnumerable<T>.
using System;
using System.Collections.Generic;

namespace MSLib.Linq
{
    /// <summary>
    /// Every query loops by index straight over the array or list, so no enumerator or iterator
    /// object is created.
    /// </summary>
    public static class FastLinq
    {
        /// <summary>
        /// By default this is Unity's integer Random.Range, whose max is exclusive. Init replaces
        /// it.
        /// </summary>
        private static Func<int, int, int> _randomRange = (min, max) => UnityEngine.Random.Range(min, max);

        // randomRange(min, maxExclusive) is the random source for RandomElement. The capacity is the size of the
        // temporary buffers the library keeps; the queries used by the game need none.
        public static void Init(int capacity, Func<int, int, int> randomRange)
        {
            // Only the random source is stored; capacity is not kept.
            _randomRange = randomRange;
        }

        /// <summary>
        /// Stops at the first match. An empty array gives false.
        /// </summary>
        public static bool Any<T>(this T[] items, Func<T, bool> predicate)
        {
            for (int i = 0; i < items.Length; i++)
            {
                if (predicate(items[i]))
                {
                    return true;
                }
            }
            return false;
        }

        public static bool Any<T>(this List<T> items, Func<T, bool> predicate)
        {
            for (int i = 0; i < items.Count; i++)
            {
                if (predicate(items[i]))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Stops at the first failure. An empty collection gives true.
        /// </summary>
        public static bool All<T>(this T[] items, Func<T, bool> predicate)
        {
            for (int i = 0; i < items.Length; i++)
            {
                if (!predicate(items[i]))
                {
                    return false;
                }
            }
            return true;
        }

        public static bool All<T>(this List<T> items, Func<T, bool> predicate)
        {
            for (int i = 0; i < items.Count; i++)
            {
                if (!predicate(items[i]))
                {
                    return false;
                }
            }
            return true;
        }

        public static bool Contains<T>(this T[] items, T item)
        {
            // Array.IndexOf compares with EqualityComparer<T>.Default.
            return Array.IndexOf(items, item) >= 0;
        }

        public static T First<T>(this T[] items)
        {
            if (items.Length == 0)
            {
                throw new InvalidOperationException("The array is empty.");
            }
            return items[0];
        }

        public static T First<T>(this List<T> items)
        {
            if (items.Count == 0)
            {
                throw new InvalidOperationException("The list is empty.");
            }
            return items[0];
        }

        public static T First<T>(this T[] items, Func<T, bool> predicate)
        {
            // The predicate travels as the argument to a non-capturing lambda, so no closure is
            // allocated per call.
            int index = FirstIndexOf(items, predicate, (p, item) => p(item));
            if (index < 0)
            {
                throw new InvalidOperationException("No element matches the predicate.");
            }
            return items[index];
        }

        public static T First<T>(this List<T> items, Func<T, bool> predicate)
        {
            for (int i = 0; i < items.Count; i++)
            {
                if (predicate(items[i]))
                {
                    return items[i];
                }
            }
            throw new InvalidOperationException("No element matches the predicate.");
        }

        public static T FirstOrDefault<T>(this T[] items, Func<T, bool> predicate)
        {
            int index = FirstIndexOf(items, predicate, (p, item) => p(item));
            // No match gives default(T): null for references, 0 for numbers. A matching item that
            // itself equals the default cannot be told apart from no match.
            return index < 0 ? default : items[index];
        }

        public static T FirstOrDefault<T>(this List<T> items, Func<T, bool> predicate)
        {
            for (int i = 0; i < items.Count; i++)
            {
                if (predicate(items[i]))
                {
                    return items[i];
                }
            }
            return default;
        }

        // Index of the first item for which predicate(arg, item) holds, or -1; the argument spares a capturing lambda
        public static int FirstIndexOf<T, TArg>(this T[] items, TArg arg, Func<TArg, T, bool> predicate)
        {
            // Scans from the start, so the lowest matching index wins.
            for (int i = 0; i < items.Length; i++)
            {
                if (predicate(arg, items[i]))
                {
                    return i;
                }
            }
            return -1;
        }

        public static int Sum<T>(this T[] items, Func<T, int> selector)
        {
            // Accumulates in int. An empty collection sums to 0.
            int sum = 0;
            for (int i = 0; i < items.Length; i++)
            {
                sum += selector(items[i]);
            }
            return sum;
        }

        public static int Sum<T>(this List<T> items, Func<T, int> selector)
        {
            int sum = 0;
            for (int i = 0; i < items.Count; i++)
            {
                sum += selector(items[i]);
            }
            return sum;
        }

        public static T RandomElement<T>(this T[] items)
        {
            // The index comes from _randomRange(0, Length), where Length is the exclusive max, so
            // the last element can be picked. An empty array throws for any index.
            return items[_randomRange(0, items.Length)];
        }

        public static T RandomElement<T>(this List<T> items)
        {
            return items[_randomRange(0, items.Count)];
        }
    }
}
