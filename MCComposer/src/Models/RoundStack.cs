/*
 * Implements a bounded stack over a circular array that, once full, drops its oldest item on each
 * push instead of refusing it. The array has one slot more than the capacity and top indexes the
 * newest item. Count is top minus bottom minus one, wrapped by the array length, so the starting
 * top 1 and bottom 0 mean empty and top equal to bottom means full.
 */
using System;

namespace MCComposer.Models
{
    public class RoundStack<T>
    {
        private T[] items;
        private int top = 1;
        private int bottom = 0;
        
        public bool IsFull
        {
            get
            {
                return top == bottom;
            }
        }
        public int Count
        {
            get
            {
                // With capacity 2 (array length 3), two pushes leave top 0 and bottom 0: 0 - 0 - 1
                // = -1, plus 3 gives 2.
                int count = top - bottom - 1;
                if (count < 0)
                {
                    count += items.Length;
                }
                return count;
            }
        }
        public int Capacity
        {
            get
            {
                return items.Length - 1;
            }
        }

        public RoundStack(int capacity)
        {
            if (capacity < 1)
            {
                throw new ArgumentOutOfRangeException("Capacity need to be at least 1");
            }
            items = new T[capacity + 1];
        }

        public T Pop()
        {
            if (Count > 0)
            {
                T retVal = items[top];
                items[top--] = default(T);
                if (top < 0)
                {
                    top += items.Length;
                }
                return retVal;
            }
            else
            {
                throw new InvalidOperationException("Cannot pop from empty stack");
            }
        }

        public void Push(T item)
        {
            if (IsFull)
            {
                // Advancing bottom before top removes the oldest item from the count, so Count
                // stays at Capacity after the push.
                bottom = (bottom + 1) % items.Length;
            }

            top = (top + 1) % items.Length;

            items[top] = item;
        }

        public T Peek()
        {
            return items[top];
        }

        public void Clear()
        {
            if (Count > 0)
            {
                for (int i = 0; i < items.Length; i++)
                {
                    items[i] = default(T);
                }
                top = 1;
                bottom = 0;
            }
        }
    }
}
