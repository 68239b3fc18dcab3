using System;

namespace Common
{
    /// <summary>
    /// A growable array whose buffer and size are open, so fillers can write through the raw array
    /// after RequireSpace and then advance size by hand.
    /// </summary>
    public class BufferedValueList<T>
    {
        public T[] buffer = new T[0];
        public int size = 0;

        /// <summary>Makes room for count more values after size.</summary>
        public void RequireSpace(int count)
        {
            int needed = size + count;
            if (needed > buffer.Length)
            {
                Array.Resize(ref buffer, Math.Max(needed, buffer.Length * 2));
            }
        }

        public void Add(T item)
        {
            Add(ref item);
        }

        public void Add(ref T item)
        {
            RequireSpace(1);
            buffer[size++] = item;
        }
    }
}
