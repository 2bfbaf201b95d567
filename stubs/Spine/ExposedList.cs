// Stand-in for the Spine runtime: ExposedList, a growable list whose backing array is open to the caller.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Spine
{
    public class ExposedList<T> : IEnumerable<T>
    {
        public T[] Items;
        public int Count;

        public ExposedList() : this(4) { }
        public ExposedList(int capacity) => Items = new T[Math.Max(capacity, 0)];

        public void Add(T item)
        {
            if (Count == Items.Length) Array.Resize(ref Items, Math.Max(4, Items.Length * 2));
            Items[Count++] = item;
        }

        public void Clear(bool clearArray = true)
        {
            if (clearArray) Array.Clear(Items, 0, Count);
            Count = 0;
        }

        public int IndexOf(T item) => Array.IndexOf(Items, item, 0, Count);

        public bool Remove(T item)
        {
            int i = IndexOf(item);
            if (i < 0) return false;
            RemoveAt(i);
            return true;
        }

        public void RemoveAt(int index)
        {
            if ((uint)index >= (uint)Count) throw new ArgumentOutOfRangeException(nameof(index));
            Count--;
            Array.Copy(Items, index + 1, Items, index, Count - index);
            Items[Count] = default;
        }

        public T Find(Predicate<T> match)
        {
            for (int i = 0; i < Count; i++) if (match(Items[i])) return Items[i];
            return default;
        }

        /// <summary>
        /// Changing the list during enumeration raises nothing here, while Spine's ExposedList,
        /// like List&lt;T&gt;, throws InvalidOperationException.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < Count; i++) yield return Items[i];
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
