/*
 * Routes notifications by ENotify key to one Messenger per key, created for the first listener and
 * reused afterwards. AddListener goes through TryAddListener to get or make that Messenger, and
 * RemoveListener acts only when TryRemoveNotify reports a live Messenger for the key. Call looks
 * up the key and forwards up to ten arguments, doing nothing for keys that have no Messenger.
 * Destroy destroys every Messenger and empties the table.
 */
using System;
using System.Collections.Generic;
namespace Shimmer
{
    public class NotifyManager : Singleton<NotifyManager>, Interface.IAwake, Interface.IStart, Interface.IDestroy
    {
        /// <summary>
        /// One Messenger per key; entries are added only by TryAddListener and removed by
        /// TryRemoveNotify or Destroy.
        /// </summary>
        private readonly Dictionary<ENotify, Messenger> _dicNotify = new Dictionary<ENotify, Messenger>();

        public void Awake()
        {
        }

        public void Start()
        {
        }

        public override void Destroy()
        {
            // base.Destroy clears the shared instance first, so a later NotifyManager.I builds a
            // fresh manager with an empty table.
            base.Destroy();

            foreach (var item in _dicNotify.Values)
            {
                item.Destroy();
            }
            _dicNotify.Clear();
        }

        /// <summary>
        /// Get-or-create: returns the key's existing Messenger or adds a new one, so repeated
        /// AddListener calls for a key share it.
        /// </summary>
        Messenger TryAddListener(ENotify eNotify)
        {
            if (_dicNotify.ContainsKey(eNotify))
            {
                return _dicNotify[eNotify];
            }
            Messenger msg = new Messenger();
            _dicNotify.Add(eNotify, msg);
            return msg;
        }

        public void AddListener(ENotify eNotify, Action handle)
        {
            TryAddListener(eNotify).Add(handle);
        }

        /// <summary>
        /// Accepts any delegate type, which lets listeners that take arguments register for the
        /// typed Call overloads.
        /// </summary>
        public void AddListener(ENotify eNotify, Delegate handle)
        {
            TryAddListener(eNotify).Add(handle);
        }
        /// <summary>
        /// Returns true only when a non-null Messenger is stored for the key; a key that was never
        /// added reports false.
        /// </summary>
        bool TryRemoveNotify(ENotify eNotify)
        {
            if (_dicNotify.TryGetValue(eNotify, out var msg))
            {
                if (msg == null)
                {
                    _dicNotify[eNotify].Destroy();
                    _dicNotify.Remove(eNotify);
                    return false;
                }
                return true;
            }
            return false;
        }

        public void RemoveListener(ENotify eNotify, Delegate handle)
        {
            if (TryRemoveNotify(eNotify))
            {
                _dicNotify[eNotify].Remove(handle);
            }
        }

        public void RemoveListener(ENotify eNotify, Action handle)
        {
            if (TryRemoveNotify(eNotify))
            {
                _dicNotify[eNotify].Remove(handle);
            }
        }

        /// <summary>
        /// Removes each delegate in the list from the key's Messenger, walking from last to first;
        /// the list itself is left unchanged.
        /// </summary>
        public void RemoveGroup(ENotify eNotify, List<Delegate> lsCodes)
        {
            for (int i = lsCodes.Count - 1; i >= 0; i--)
            {
                RemoveListener(eNotify, lsCodes[i]);
            }
        }

        /// <summary>
        /// TryGetValue means calling an unknown key does nothing and creates no entry; only
        /// AddListener adds keys.
        /// </summary>
        public void Call(ENotify eNotify)
        {
            if (_dicNotify.TryGetValue(eNotify, out var msg))
            {
                msg?.Call();
            }
        }
        /// <summary>
        /// The generic overloads differ only in argument count and pass their values straight to
        /// the Messenger.Call overload of the same arity.
        /// </summary>
        public void Call<T>(ENotify eNotify, T t1)
        {
            if (_dicNotify.TryGetValue(eNotify, out var msg))
            {
                msg?.Call(t1);
            }
        }

        public void Call<T1, T2>(ENotify eNotify, T1 t1, T2 t2)
        {
            if (_dicNotify.TryGetValue(eNotify, out var msg))
            {
                msg?.Call(t1, t2);
            }
        }
        public void Call<T1, T2, T3>(ENotify eNotify, T1 t1, T2 t2, T3 t3)
        {
            if (_dicNotify.TryGetValue(eNotify, out var msg))
            {
                msg?.Call(t1, t2, t3);
            }
        }

        public void Call<T1, T2, T3, T4>(ENotify eNotify, T1 t1, T2 t2, T3 t3, T4 t4)
        {
            if (_dicNotify.TryGetValue(eNotify, out var msg))
            {
                msg?.Call(t1, t2, t3, t4);
            }
        }

        public void Call<T1, T2, T3, T4, T5>(ENotify eNotify, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5)
        {
            if (_dicNotify.TryGetValue(eNotify, out var msg))
            {
                msg?.Call(t1, t2, t3, t4, t5);
            }
        }

        public void Call<T1, T2, T3, T4, T5, T6>(ENotify eNotify, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6)
        {
            if (_dicNotify.TryGetValue(eNotify, out var msg))
            {
                msg?.Call(t1, t2, t3, t4, t5, t6);
            }
        }

        public void Call<T1, T2, T3, T4, T5, T6, T7>(ENotify eNotify, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7)
        {
            if (_dicNotify.TryGetValue(eNotify, out var msg))
            {
                msg?.Call(t1, t2, t3, t4, t5, t6, t7);
            }
        }

        public void Call<T1, T2, T3, T4, T5, T6, T7, T8>(ENotify eNotify, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, T8 t8)
        {
            if (_dicNotify.TryGetValue(eNotify, out var msg))
            {
                msg?.Call(t1, t2, t3, t4, t5, t6, t7, t8);
            }
        }

        public void Call<T1, T2, T3, T4, T5, T6, T7, T8, T9>(ENotify eNotify, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, T8 t8, T9 t9)
        {
            if (_dicNotify.TryGetValue(eNotify, out var msg))
            {
                msg?.Call(t1, t2, t3, t4, t5, t6, t7, t8, t9);
            }
        }

        public void Call<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10>(ENotify eNotify, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, T8 t8, T9 t9, T10 t10)
        {
            if (_dicNotify.TryGetValue(eNotify, out var msg))
            {
                msg?.Call(t1, t2, t3, t4, t5, t6, t7, t8, t9, t10);
            }
        }
    }
}
