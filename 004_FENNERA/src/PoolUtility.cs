/*
 * Reuses objects by keeping released instances on a stack and handing them out before creating new
 * ones, with optional hooks run on every get and release.
 */
using System;
using System.Collections.Generic;

namespace FENNERA
{
    // ================================================================
    // GENERIC POOL
    // ================================================================
    internal class ObjectPool<T> where T : class, new()
    {
        private readonly Stack<T> _pool = new Stack<T> ();

        private readonly Func<T> _createFunc;
        private readonly Action<T> _onGet;
        private readonly Action<T> _onRelease;

        /// <summary>
        /// Without a factory, new instances come from the parameterless constructor that the new()
        /// constraint requires.
        /// </summary>
        public ObjectPool (Func<T> createFunc = null, Action<T> onGet = null, Action<T> onRelease = null)
        {
            _createFunc = createFunc ?? (() => new T ());
            _onGet = onGet;
            _onRelease = onRelease;
        }

        public T Get ()
        {
            // The most recently released item is reused first.
            T item = _pool.Count > 0 ? _pool.Pop () : _createFunc ();
            _onGet?.Invoke (item);
            return item;
        }

        public void Release (T item)
        {
            // Null releases are ignored, so the pool never holds null.
            if (item == null)
                return;

            _onRelease?.Invoke (item);
            _pool.Push (item);
        }

    }


    // ================================================================
    // LIST POOL
    // ================================================================
    internal class ListPool<T> : CollectionPool<List<T>, T>
    {
    }
}
