/*
 * Keeps one static pool for each pair of collection and item types, so
 * CollectionPool<List<int>,int> and CollectionPool<HashSet<int>,int> have separate stores. The
 * pool gets a factory that makes an empty collection and a lambda that clears one. Get and Release
 * forward to it.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using JetBrains.Annotations;

namespace FENNERA
{
    internal class CollectionPool<TCollection,TItem> where TCollection : class, ICollection<TItem>, new()
    {
        internal static readonly ObjectPool<TCollection> s_Pool = new ObjectPool<TCollection>(() => new TCollection(), null, l => l.Clear());

        public static TCollection Get()
        {
            return s_Pool.Get();
        }
        public static void Release([CanBeNull] TCollection toRelease)
        {
            s_Pool.Release(toRelease);
        }
    }
}
