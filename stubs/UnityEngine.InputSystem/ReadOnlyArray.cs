// Stand-in for UnityEngine.InputSystem.Utilities.ReadOnlyArray<T> (Unity Input System): read-only view over an array.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.InputSystem.Utilities
{
    public struct ReadOnlyArray<TValue> : IReadOnlyList<TValue>
    {
        private readonly IList<TValue> _items;

        public ReadOnlyArray(IList<TValue> items)
        {
            _items = items;
        }

        public int Count => _items == null ? 0 : _items.Count;

        public TValue this[int index] => _items[index];

        public IEnumerator<TValue> GetEnumerator()
        {
            for (int i = 0; i < Count; i++)
            {
                yield return _items[i];
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
