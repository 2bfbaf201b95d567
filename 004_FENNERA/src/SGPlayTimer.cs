/*
 * Runs timeout and interval callbacks from a persistent MonoBehaviour, keyed by string ids from a
 * static counter and driven by Environment.TickCount deltas in Update. Each frame's elapsed
 * milliseconds, if between 1 and 500, are added to a play-time total and subtracted from every
 * pending item. An item fires when its countdown reaches zero and is dropped unless it has a
 * positive span to restart from. Longer gaps are skipped rather than counted, and a focus change
 * resets the baseline.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FENNERA{
    public sealed class SGPlayTimer : SGDDOLSingleton<SGPlayTimer>{
        private abstract class Item{
            protected string key;
            private int span;
            private float nextSpan;
            protected abstract void PerformAction();

            protected Item(int delay, int span, string key){
                this.key = key;
                this.span = span;
                this.nextSpan = delay;
            }

            public bool Update(float deltaTime){
                this.nextSpan -= deltaTime;
                // Overshoot is dropped. With delay 1000, span 500 and 16 ms frames, the item fires
                // on frame 63 at -8 and restarts from 500, not 492.
                if (this.nextSpan <= 0){
                    this.nextSpan = this.span;
                    PerformAction();
                }
                // A span of 0, as every timeout uses, returns false after firing, so the owner
                // removes the item.
                return this.nextSpan > 0;
            }
        }

        private class TimeoutItem : Item{
            private Action action;
            public TimeoutItem(Action action, int delay, int span, string key): base(delay, span, key){
                this.action = action;
            }
            protected override void PerformAction(){
                try {
                    this.action.Invoke();
                }
                catch (Exception ex) {
                    SGLog.Error("SGPlayTimer", string.Format("executing timeout action : {0}", ex));
                }
            }
        }

        private class IntervalItem : Item{
            private Action<string> action;
            public IntervalItem(Action<string> action, int delay, int span, string key): base(delay, span, key){
                this.action = action;
            }
            protected override void PerformAction(){
                try {
                    this.action.Invoke(base.key);
                }
                catch (Exception ex) {
                    SGLog.Error("SGPlayTimer", string.Format("executing interval action : {0}", ex));
                }
            }
        }

        private static long index;
        private Dictionary<string, Item> cacheItem = new Dictionary<string, Item>();
        private List<string> keysArray = new List<string>();

        private long playingTime = 0;
        private int mTime = 0;

        void OnApplicationFocus(bool focus) {
            this.mTime = Environment.TickCount;
        }

        void Update(){
            var delta = Environment.TickCount - this.mTime;
            this.mTime = Environment.TickCount;
            // Non-positive deltas, from a counter wrap or the same tick, and gaps over 500 ms are
            // ignored.
            if (delta > 0 && delta <= 500) {
                this.playingTime += delta;
                
                // Keys are copied first so actions may add or clear timers without changing the
                // dictionary during enumeration; the ContainsKey check skips items cleared earlier
                // in this pass.
                this.keysArray.Clear();
                foreach (var item in this.cacheItem) {
                    this.keysArray.Add(item.Key);
                }
                foreach (var key in this.keysArray) {
                    if (this.cacheItem.ContainsKey(key)) {
                        if (!this.cacheItem[key].Update(delta)) {
                            this.cacheItem.Remove(key);
                        }
                    }
                }
            }
        }

        public static string SetTimeout(Action action, int delay){
            // Ids come from one static counter, so they stay unique across both kinds. When
            // Instance is null outside play mode, the id is still returned but nothing is
            // scheduled.
            var key = ((index++).ToString());
            if (null != SGPlayTimer.Instance){
                SGPlayTimer.Instance.cacheItem[key] = new TimeoutItem(action, delay, 0, key);
            }
            return key;
        }

        public static string SetInterval(Action<string> action, int delay, int span){
            var key = ((index++).ToString());
            if (null != SGPlayTimer.Instance){
                SGPlayTimer.Instance.cacheItem[key] = new IntervalItem(action, delay, span, key);
            }
            return key;
        }

        public static void ClearTimer(string id){
            if (null == SGPlayTimer.Instance) {
                return;
            }
            SGPlayTimer.Instance.cacheItem.Remove(id);
        }

        public static void ExecuteActionNextFrame(Action action) {
            // A zero delay fires on the next Update whose delta is counted.
            SetTimeout(action, 0);
        }

        public static long PlayingTime{
            get{
                return SGPlayTimer.Instance.playingTime;
            }
        }
    }
}
