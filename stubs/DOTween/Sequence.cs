// Stand-in for DOTween: a sequence, a timeline that runs nested tweens and callbacks at their places.
using System.Collections.Generic;

namespace DG.Tweening
{
    public sealed class Sequence : Tween
    {
        sealed class Item
        {
            public float at;
            public Tween tween;
            public TweenCallback callback;
        }

        readonly List<Item> m_items = new List<Item>();
        float m_lastTweenInsertTime;
        bool m_zeroPending = true;

        internal Sequence() { }

        internal bool CanAdd(Tween t)
        {
            if (t == null || !t.active || t.parent != null || t == this || locked) return false;
            return true;
        }

        internal void DoInsert(float at, Tween t)
        {
            TweenManager.Detach(t);
            t.parent = this;
            t.locked = true;
            t.isPlaying = true;
            t.isBackwards = false;
            if (t.loops < 0) t.loops = 1;
            int i = m_items.Count;
            while (i > 0 && m_items[i - 1].at > at) i--;
            m_items.Insert(i, new Item { at = at, tween = t });
            m_lastTweenInsertTime = at;
            float end = at + t.delay + t.FullDuration;
            if (end > duration) duration = end;
        }

        internal void DoAppend(Tween t) => DoInsert(duration, t);
        internal void DoJoin(Tween t) => DoInsert(m_lastTweenInsertTime, t);
        /// <summary>
        /// A zero or negative interval is ignored here, and the point that a later Join uses stays
        /// where it was. DOTween's AppendInterval adds the interval as given and moves that Join
        /// point to the sequence's end before the interval.
        /// </summary>
        internal void DoAppendInterval(float interval) { if (interval > 0f) duration += interval; }

        internal void DoInsertCallback(float at, TweenCallback callback)
        {
            int i = m_items.Count;
            while (i > 0 && m_items[i - 1].at > at) i--;
            m_items.Insert(i, new Item { at = at, callback = callback });
            if (at > duration) duration = at;
        }

        internal IEnumerable<Tween> Children()
        {
            foreach (var item in m_items) if (item.tween != null) yield return item.tween;
        }

        internal override bool Startup() => true;

        internal override void Apply(int loopIndex, float pos, float prevPos, bool fireInner)
        {
            bool mirrored = loopType == LoopType.Yoyo && (loopIndex & 1) == 1;
            float to = mirrored ? duration - pos : pos;
            float from = mirrored ? duration - prevPos : prevPos;
            if (to >= from)
            {
                bool includeFrom = m_zeroPending;
                m_zeroPending = false;
                foreach (var item in m_items.ToArray())
                {
                    if (!active) return;
                    if (item.callback != null)
                    {
                        if (fireInner && item.at <= to && (item.at > from || includeFrom && item.at >= from)) Fire(item.callback);
                        continue;
                    }
                    Place(item, to, fireInner);
                }
            }
            else
            {
                var items = m_items.ToArray();
                for (int i = items.Length - 1; i >= 0; i--)
                {
                    if (!active) return;
                    var item = items[i];
                    if (item.callback != null)
                    {
                        if (fireInner && item.at >= to && item.at < from) Fire(item.callback);
                        continue;
                    }
                    Place(item, to, fireInner);
                }
            }
        }

        static void Place(Item item, float seqTime, bool fireInner)
        {
            var t = item.tween;
            if (!t.active) return;
            float local = seqTime - item.at - t.delay;
            if (local < 0f)
            {
                if (t.startupDone && (t.FullPosition > 0f || t.isComplete)) t.Goto(0f, fireInner);
                return;
            }
            float full = t.FullDuration;
            if (local > full) local = full;
            if (!t.startupDone || !t.playedOnce || local != t.FullPosition || local >= full && !t.isComplete) t.Goto(local, fireInner);
        }

        // A new pass of the timeline: every nested tween goes back to its start, the last first.
        internal override void OnLoopRestart()
        {
            for (int i = m_items.Count - 1; i >= 0; i--)
            {
                var t = m_items[i].tween;
                if (t != null && t.active && t.startupDone) t.Reset(false, false);
            }
            m_zeroPending = true;
        }
    }
}
