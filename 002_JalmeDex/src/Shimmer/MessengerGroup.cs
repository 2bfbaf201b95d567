/*
 * Keeps a per-owner record of the handlers it registers with the NotifyManager singleton, grouped
 * by ENotify, so all of them can be removed together. Each AddListener overload sends the delegate
 * to NotifyManager through TryListener and appends it to the local list for that notification.
 * Destroy hands each list to NotifyManager.RemoveGroup and then empties the record.
 */
using System;
using System.Collections.Generic;
using Shimmer;
using Shimmer.Interface;

namespace Shimmer
{
    public class MessengerGroup : IDestroy
    {
        /// <summary>
        /// A list can hold the same handler more than once, one entry per AddListener call.
        /// </summary>
        private Dictionary<ENotify, List<Delegate>> _dicMsgGroup;

        public MessengerGroup()
        {
            _dicMsgGroup = new Dictionary<ENotify, List<Delegate>>();
        }

        private void TryAddHashCode(ENotify eNotify, Delegate handle)
        {
            if (handle == null) return;

            if (!_dicMsgGroup.ContainsKey(eNotify))
            {
                // A list is created the first time a notification gets a handler.
                _dicMsgGroup.Add(eNotify, new List<Delegate>());
            }

            _dicMsgGroup[eNotify].Add(handle);
        }


        private void TryListener(ENotify eNotify, Delegate handle)
        {
            // NotifyManager receives the handle before the local record does; a null handle is
            // passed on but not recorded.
            Singleton<NotifyManager>.I.AddListener(eNotify, handle);
            TryAddHashCode(eNotify, handle);
        }

        /// <summary>
        /// All the typed overloads reduce to TryListener, and the delegate keeps the type it was
        /// given.
        /// </summary>
        public void AddListener(ENotify eNotify, Action handle)
        {
            TryListener(eNotify, handle);
        }

        public void AddListener<T1>(ENotify eNotify, Action<T1> handle)
        {
            TryListener(eNotify, handle);
        }

        public void AddListener<T1, T2>(ENotify eNotify, Action<T1, T2> handle)
        {
            TryListener(eNotify, handle);
        }

        public void AddListener<T1, T2, T3>(ENotify eNotify, Action<T1, T2, T3> handle)
        {
            TryListener(eNotify, handle);
        }

        public void AddListener<T1, T2, T3, T4>(ENotify eNotify, Action<T1, T2, T3, T4> handle)
        {
            TryListener(eNotify, handle);
        }

        public void AddListener<T1, T2, T3, T4, T5>(ENotify eNotify, Action<T1, T2, T3, T4, T5> handle)
        {
            TryListener(eNotify, handle);
        }

        public void AddListener<T1, T2, T3, T4, T5, T6>(ENotify eNotify, Action<T1, T2, T3, T4, T5, T6> handle)
        {
            TryListener(eNotify, handle);
        }

        public void AddListener<T1, T2, T3, T4, T5, T6, T7>(ENotify eNotify, Action<T1, T2, T3, T4, T5, T6, T7> handle)
        {
            TryListener(eNotify, handle);
        }

        public void AddListener<T1, T2, T3, T4, T5, T6, T7, T8>(ENotify eNotify,
            Action<T1, T2, T3, T4, T5, T6, T7, T8> handle)
        {
            TryListener(eNotify, handle);
        }

        public void AddListener<T1, T2, T3, T4, T5, T6, T7, T8, T9>(ENotify eNotify,
            Action<T1, T2, T3, T4, T5, T6, T7, T8, T9> handle)
        {
            TryListener(eNotify, handle);
        }

        public void AddListener<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10>(ENotify eNotify,
            Action<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10> handle)
        {
            TryListener(eNotify, handle);
        }

        /// <summary>
        /// Removes the most recently added equal entry from the local record and from NotifyManager.
        /// The reverse loop removes only that one entry.
        /// </summary>
        public void RemoveListener(ENotify eNotify, Action handle)
        {
            if (!_dicMsgGroup.ContainsKey(eNotify)) return;

            var list = _dicMsgGroup[eNotify];
            // Only the matching entry is sent to RemoveGroup, wrapped in a one-item list; other
            // entries for this notification stay registered.
            for (var i = _dicMsgGroup[eNotify].Count - 1; i >= 0; i--)
            {
                if (list[i] == handle)
                {
                    list.RemoveAt(i);
                    Singleton<NotifyManager>.I.RemoveGroup(eNotify, new List<Delegate> { handle });
                    break;
                }
            }
        }


        public void Destroy()
        {
            foreach (var item in _dicMsgGroup)
            {
                // Each notification's whole list goes to RemoveGroup; after the record is cleared,
                // a second Destroy sends nothing.
                Singleton<NotifyManager>.I.RemoveGroup(item.Key, item.Value);
            }
            _dicMsgGroup.Clear();
        }
    }
}
