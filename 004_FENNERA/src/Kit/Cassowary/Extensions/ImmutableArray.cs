/*
 * Wraps a private array that is never written after construction and exposes it through
 * IReadOnlyList<T>. The factory methods and Add/AddRange all build a new backing array, and
 * ToArray hands out a copy, so no outside code holds a reference to the stored items. Null or
 * empty input maps to the shared Empty instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace FENNERA.Kit.Cassowary.Extensions
{
    /// <summary>
    /// A read-only array: every change returns a new array and leaves this one as it was.
    /// </summary>
    internal sealed class ImmutableArray<T> : IReadOnlyList<T>
    {
        private readonly T[] items;

        /// <summary>
        /// One shared zero-length instance, returned for null or empty input, so a caller may
        /// compare against it by reference.
        /// </summary>
        public static readonly ImmutableArray<T> Empty = new ImmutableArray<T>(new T[0]);

        private ImmutableArray(T[] items)
        {
            this.items = items;
        }

        public static ImmutableArray<T> Create(params T[] items)
        {
            if (items == null || items.Length == 0) return Empty;
            // Copies the params array, because a caller passing an existing array could change
            // that array later.
            var copy = new T[items.Length];
            Array.Copy(items, copy, items.Length);
            return new ImmutableArray<T>(copy);
        }

        public static ImmutableArray<T> CreateRange(IEnumerable<T> items)
        {
            if (items == null) return Empty;
            var list = new List<T>(items);
            // The List copy gives a private array; a sequence that yields nothing returns Empty.
            return list.Count == 0 ? Empty : new ImmutableArray<T>(list.ToArray());
        }

        public static ImmutableArray<T> CreateRange<TSource>(IEnumerable<TSource> items, Func<TSource, T> selector)
        {
            if (items == null) return Empty;
            var list = new List<T>();
            foreach (var item in items) list.Add(selector(item));
            return list.Count == 0 ? Empty : new ImmutableArray<T>(list.ToArray());
        }

        public int Length => items.Length;

        public int Count => items.Length;

        public bool IsEmpty => items.Length == 0;

        /// <summary>
        /// An out-of-range index throws from the array itself.
        /// </summary>
        public T this[int index] => items[index];

        public ImmutableArray<T> Add(T item)
        {
            // Always allocates length + 1, so building n items one Add at a time copies O(n²)
            // elements.
            var copy = new T[items.Length + 1];
            Array.Copy(items, copy, items.Length);
            copy[items.Length] = item;
            return new ImmutableArray<T>(copy);
        }

        public ImmutableArray<T> AddRange(IEnumerable<T> others)
        {
            if (others == null) return this;
            var list = new List<T>(items);
            list.AddRange(others);
            // When others adds nothing, this instance is returned instead of an equal copy.
            return list.Count == items.Length ? this : new ImmutableArray<T>(list.ToArray());
        }

        /// <summary>
        /// Same items in the same order.
        /// </summary>
        public bool SequenceEqual(IReadOnlyList<T> other)
        {
            // Null or a different count is unequal. Otherwise items are compared pairwise with the
            // default comparer, so [1,2] matches [1,2] but not [2,1].
            if (other == null || other.Count != items.Length) return false;
            var comparer = EqualityComparer<T>.Default;
            for (int i = 0; i < items.Length; i++)
            {
                if (!comparer.Equals(items[i], other[i])) return false;
            }
            return true;
        }

        public TAccumulate Aggregate<TAccumulate>(TAccumulate seed, Func<TAccumulate, T, TAccumulate> func)
        {
            var result = seed;
            foreach (var item in items) result = func(result, item);
            return result;
        }

        public T[] ToArray()
        {
            var copy = new T[items.Length];
            Array.Copy(items, copy, items.Length);
            return copy;
        }

        public IEnumerator<T> GetEnumerator()
        {
            // The cast selects the array's generic enumerator.
            return ((IEnumerable<T>)items).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }
}
