/*
 * Keeps a bounded history: new items go to the front, and once the capacity is reached, adding one
 * drops the oldest item from the back.
 */
using System.Collections.Generic;

namespace Assets.Scripts.Helpers
{
    public class Buffer<T> : LinkedList<T>
    {
        private int _capacity;

        public Buffer(int capacity)
        {
            _capacity = capacity;
        }

        /// <summary>
        /// For example, with capacity 3 holding c, b, a, enqueuing d removes a and leaves d, c, b.
        /// </summary>
        public void Enqueue(T item)
        {
            if (Count == _capacity)
                RemoveLast();

            AddFirst(item);
        }

        public T Dequeue()
        {
            // Returns the oldest item, which sits at the back.
            var result = Last.Value;
            RemoveLast();
            return result;
        }
    }
}
