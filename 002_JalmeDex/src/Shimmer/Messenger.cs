/*
 * Ordered list of delegates that a Call overload invokes together, casting each stored delegate to
 * the Action type matching that overload's argument count. Add ignores null and duplicates, and
 * Remove deletes the first equal entry. Handlers may add or remove entries while a Call is walking
 * the list. A single try block wraps the whole walk, so an exception from a handler, or from a
 * stored delegate whose type doesn't match the overload, is logged and ends that Call before the
 * handlers after it run.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


namespace Shimmer
{
    public class Messenger
    {
        /// <summary>
        /// Handlers run in the order they were added.
        /// </summary>
        public LinkedList<Delegate> messageEvents = new LinkedList<Delegate>();

        public Messenger()
        {
            messageEvents = new LinkedList<Delegate>();
        }

        public void Add(Delegate events)
        {
            // Delegate equality compares target and method, so the same method on the same object
            // is registered only once.
            if (events == null || messageEvents.Contains(events)) return;

            // An entry appended while a Call is running is reached in that same pass, because the
            // walk follows Next to the end.
            messageEvents.AddLast(events);
        }

        public void Remove(Delegate events)
        {
            if (events == null || !messageEvents.Contains(events)) return;

            // LinkedList.Remove detaches the node, which the Call loops detect through node.List
            // being null.
            messageEvents.Remove(events);
        }

        public void Call()
        {
            var next = messageEvents.First;
            try
            {
                // The node pointer only moves forward, to the node after the current one, or after
                // it as it stood before the call when the current node was removed meanwhile.
                while (next != null)
                {
                    var node = next;
                    // Saved before invoking because, once a handler removes this node, its Next no
                    // longer leads into the list.
                    var following = node.Next;
                    // A delegate of another type makes the as-cast yield null, and Invoke then
                    // throws, which the catch logs.
                    if (node.Value != null) (node.Value as Action).Invoke();
                    next = node.List != null ? node.Next : following;
                }
            }
            catch (Exception e)
            {
                // The rest of the handlers for this Call are skipped after the exception is
                // logged.
                Debug.LogError("_Messenger_Call_" + e);
            }
        }

        /// <summary>
        /// Same walk as Call(), with the argument passed to each Action&lt;T&gt;; the overloads
        /// below differ only in argument count, up to ten.
        /// </summary>
        public void Call<T>(T t1)
        {
            var next = messageEvents.First;
            try
            {
                while (next != null)
                {
                    var node = next;
                    var following = node.Next;
                    if (node.Value != null) (node.Value as Action<T>).Invoke(t1);
                    next = node.List != null ? node.Next : following;
                }
            }
            catch (Exception e)
            {
                Debug.LogError("_Messenger_Call<T1>_" + e);
            }
        }

        public void Call<T1, T2>(T1 t1, T2 t2)
        {
            var next = messageEvents.First;
            try
            {
                while (next != null)
                {
                    var node = next;
                    var following = node.Next;
                    if (node.Value != null) (node.Value as Action<T1, T2>).Invoke(t1, t2);
                    next = node.List != null ? node.Next : following;
                }
            }
            catch (Exception e)
            {
                Debug.LogError("_Messenger_Call<T2>_" + e);
            }
        }

        public void Call<T1, T2, T3>(T1 t1, T2 t2, T3 t3)
        {
            var next = messageEvents.First;
            try
            {
                while (next != null)
                {
                    var node = next;
                    var following = node.Next;
                    if (node.Value != null) (node.Value as Action<T1, T2, T3>).Invoke(t1, t2, t3);
                    next = node.List != null ? node.Next : following;
                }
            }
            catch (Exception e)
            {
                Debug.LogError("_Messenger_Call<T3>_" + e);
            }
        }

        public void Call<T1, T2, T3, T4>(T1 t1, T2 t2, T3 t3, T4 t4)
        {
            var next = messageEvents.First;
            try
            {
                while (next != null)
                {
                    var node = next;
                    var following = node.Next;
                    if (node.Value != null) (node.Value as Action<T1, T2, T3, T4>).Invoke(t1, t2, t3, t4);
                    next = node.List != null ? node.Next : following;
                }
            }
            catch (Exception e)
            {
                Debug.LogError("_Messenger_Call<T4>_" + e);
            }
        }

        public void Call<T1, T2, T3, T4, T5>(T1 t1, T2 t2, T3 t3, T4 t4, T5 t5)
        {
            var next = messageEvents.First;
            try
            {
                while (next != null)
                {
                    var node = next;
                    var following = node.Next;
                    if (node.Value != null) (node.Value as Action<T1, T2, T3, T4, T5>).Invoke(t1, t2, t3, t4, t5);
                    next = node.List != null ? node.Next : following;
                }
            }
            catch (Exception e)
            {
                Debug.LogError("_Messenger_Call<T5>_" + e);
            }
        }

        public void Call<T1, T2, T3, T4, T5, T6>(T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6)
        {
            var next = messageEvents.First;
            try
            {
                while (next != null)
                {
                    var node = next;
                    var following = node.Next;
                    if (node.Value != null) (node.Value as Action<T1, T2, T3, T4, T5, T6>).Invoke(t1, t2, t3, t4, t5, t6);
                    next = node.List != null ? node.Next : following;
                }
            }
            catch (Exception e)
            {
                Debug.LogError("_Messenger_Call<T6>_" + e);
            }
        }

        public void Call<T1, T2, T3, T4, T5, T6, T7>(T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7)
        {
            var next = messageEvents.First;
            try
            {
                while (next != null)
                {
                    var node = next;
                    var following = node.Next;
                    if (node.Value != null) (node.Value as Action<T1, T2, T3, T4, T5, T6, T7>).Invoke(t1, t2, t3, t4, t5, t6, t7);
                    next = node.List != null ? node.Next : following;
                }
            }
            catch (Exception e)
            {
                Debug.LogError("_Messenger_Call<T7>_" + e);
            }
        }

        public void Call<T1, T2, T3, T4, T5, T6, T7, T8>(T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, T8 t8)
        {
            var next = messageEvents.First;
            try
            {
                while (next != null)
                {
                    var node = next;
                    var following = node.Next;
                    if (node.Value != null) (node.Value as Action<T1, T2, T3, T4, T5, T6, T7, T8>).Invoke(t1, t2, t3, t4, t5, t6, t7, t8);
                    next = node.List != null ? node.Next : following;
                }
            }
            catch (Exception e)
            {
                Debug.LogError("_Messenger_Call<T8>_" + e);
            }
        }

        public void Call<T1, T2, T3, T4, T5, T6, T7, T8, T9>(T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, T8 t8,
            T9 t9)
        {
            var next = messageEvents.First;
            try
            {
                while (next != null)
                {
                    var node = next;
                    var following = node.Next;
                    if (node.Value != null) (node.Value as Action<T1, T2, T3, T4, T5, T6, T7, T8, T9>).Invoke(t1, t2, t3, t4, t5, t6, t7, t8,
                        t9);
                    next = node.List != null ? node.Next : following;
                }
            }
            catch (Exception e)
            {
                Debug.LogError("_Messenger_Call<T9>_" + e);
            }
        }

        public void Call<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10>(T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7,
            T8 t8, T9 t9, T10 t10)
        {
            var next = messageEvents.First;
            try
            {
                while (next != null)
                {
                    var node = next;
                    var following = node.Next;
                    if (node.Value != null) (node.Value as Action<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10>).Invoke(t1, t2, t3, t4, t5, t6, t7,
                        t8, t9, t10);
                    next = node.List != null ? node.Next : following;
                }
            }
            catch (Exception e)
            {
                Debug.LogError("_Messenger_Call<T10>_" + e);
            }
        }


        /// <summary>
        /// Removes every handler; the null check covers a list set to null through the public
        /// field.
        /// </summary>
        public void Destroy()
        {
            if (messageEvents == null) return;
            messageEvents.Clear();
        }
    }
}
