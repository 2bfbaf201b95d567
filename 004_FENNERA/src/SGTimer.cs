/*
 * Runs timeouts and repeating intervals from a persistent Unity component: each timer is an Item
 * in a dictionary keyed by a string id, and every frame Update subtracts the frame's unscaled time
 * in milliseconds and fires items whose countdown has reached zero. A timeout is an item with span
 * 0, removed after firing once; an interval reloads its span and keeps running until cleared.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


namespace FENNERA
{
    public sealed class SGTimer : SGDDOLSingleton<SGTimer>
    {
        private abstract class Item
        {
            private int span;
            private float nextSpan;
            protected string key;
            protected abstract void PerformAction();

            protected Item(int delay, int span, string key)
            {
                this.key = key;
                this.span = span;
                nextSpan = delay;
            }

            /// <summary>
            /// Example with 20 ms frames: delay 100 fires on the fifth Update, when nextSpan
            /// reaches 0; the countdown restarts at span without carrying any overshoot, and a span
            /// of 0 or less makes Update return false so the item is removed.
            /// </summary>
            public bool Update(float deltaTime)
            {
                nextSpan -= deltaTime;
                if (nextSpan <= 0f)
                {
                    nextSpan = this.span;
                    PerformAction();
                }

                return nextSpan > 0;
            }
        }

        private class TimeoutItem : Item
        {
            private Action action;

            public TimeoutItem(Action action, int delay, int span, string key) : base(delay, span, key)
            {
                this.action = action;
            }

            protected override void PerformAction()
            {
                try
                {
                    this.action.Invoke();
                }
                catch (Exception ex)
                {
                    SGLog.Error("SGTimer", string.Format("executing timeout action : {0}", ex));
                }
            }
        }

        private class IntervalItem : Item
        {
            private Action<string> action;

            public IntervalItem(Action<string> action, int delay, int span, string key) : base(delay, span, key)
            {
                this.action = action;
            }

            protected override void PerformAction()
            {
                try
                {
                    this.action.Invoke(key);
                }
                catch (Exception ex)
                {
                    SGLog.Error("SGTimer", string.Format("executing interval action : {0}", ex));
                }
            }
        }

        private Dictionary<string, Item> cacheItem = new Dictionary<string, Item>();
        private List<string> keysArray = new List<string>();
        void Awake()
        {
        }

        void Update()
        {
            // Time.unscaledDeltaTime is in seconds and ignores Time.timeScale, so timers keep
            // counting even when the time scale is zero.
            float deltaTime = Time.unscaledDeltaTime * 1000f;
            // Keys are copied first so actions can add or clear timers during the loop; timers
            // cleared meanwhile are skipped by ContainsKey, and timers added now are first updated
            // next frame.
            keysArray.Clear();
            foreach (var cache in cacheItem)
            {
                keysArray.Add(cache.Key);
            }
            foreach (var key in keysArray)
            {
                if(cacheItem.ContainsKey(key))
                {
                    if (!cacheItem[key].Update(deltaTime))
                    {
                        cacheItem.Remove(key);
                    }  
                }
            }            
        }

        static long index=0;
        public static string SetTimeout(Action action, int delay)
        {
            // Ids come from an ever-increasing static counter written as decimal strings, the same
            // string ClearTimer takes.
            string key = (index++)+"";
            if(Instance!=null) Instance.cacheItem[key] = new TimeoutItem(action, delay, 0, key);
            return key;
        }

        public static string SetInterval(Action<string> action, int delay, int span)
        {
            string key = (index++) + "";
            if (Instance != null) Instance.cacheItem[key] = new IntervalItem(action, delay, span, key);
            return key;
        }

        public static void ClearTimer(string id)
        {
            if (Instance == null) return;
            Instance.cacheItem.Remove(id);
        }

        public static void ExecuteActionNextFrame(Action action)
        {
            // A delay of 0 fires on the first Update after the call.
            SetTimeout(action, 0);
        }
    }
}
