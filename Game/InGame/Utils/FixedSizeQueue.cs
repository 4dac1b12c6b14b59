/*
 * Holds a bounded first-in, first-out queue over a ring buffer allocated once at construction. The
 * head sits at index and elements occupy the next size slots, wrapping modulo maxSize. Adding at
 * the back never overwrites anything, and removing from the front advances the head.
 */
using System;

namespace InGame.Utils
{
    public class FixedSizeQueue<T>
    {
        private T[] data;

        private uint maxSize;
        private uint size;

        /// <summary>
        /// Slot of the oldest element; only Clear resets it to zero.
        /// </summary>
        private uint index;

        public FixedSizeQueue(uint n)
        {
            data = new T[n];
            maxSize = n;

            Clear();
        }

        public uint Size
        {
            get
            {
                return size;
            }
        }

        public bool IsFull
        {
            get
            {
                return size == maxSize;
            }
        }

        public T this[uint i]
        {
            get
            {
                if (i < 0 || i >= size)
                {
                    throw new IndexOutOfRangeException();
                }

                // Logical position i maps onto the wrapped slot. For example, with maxSize 4,
                // index 3 and i 2, the element is in slot 1.
                return data[(index + i) % maxSize];
            }
            private set
            {
                data[(index + i) % maxSize] = value;
            }
        }

        public bool EmplaceBack(T t)
        {
            // When full, the new item is rejected and the queue is left unchanged, rather than the
            // oldest entry being dropped.
            if (size >= maxSize)
            {
                return false;
            }

            this[size] = t;
            size++;

            return true;
        }

        public T Peek()
        {
            return size > 0 ? this[0] : default(T);
        }

        public T Pop()
        {
            if (size > 0)
            {
                T ret = Peek();

                // Clears the popped slot so the array no longer holds on to the value.
                this[0] = default(T);
                index++;
                size--;

                return ret;
            }

            return default(T);
        }

        internal void Clear()
        {
            size = 0;
            index = 0;

            for (int i = 0; i < data.Length; ++i)
            {
                data[i] = default(T);
            }
        }
        
        internal T PeekBack()
        {
            return size > 0 ? this[size - 1] : default(T);
        }
    }
}
