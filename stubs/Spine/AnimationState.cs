// Stand-in for the Spine runtime: AnimationState runs clips on tracks over time and raises Start, Interrupt, End, Dispose, Complete and Event as Spine does; no pose is computed.
using System;
using System.Collections.Generic;

namespace Spine
{
    public class AnimationStateData
    {
        readonly Dictionary<(Animation, Animation), float> mixes = new Dictionary<(Animation, Animation), float>();

        public AnimationStateData(SkeletonData skeletonData)
            => SkeletonData = skeletonData ?? throw new ArgumentNullException(nameof(skeletonData), "skeletonData cannot be null.");

        public SkeletonData SkeletonData { get; }
        public float DefaultMix { get; set; }

        public void SetMix(Animation from, Animation to, float duration)
        {
            if (from == null) throw new ArgumentNullException(nameof(from));
            if (to == null) throw new ArgumentNullException(nameof(to));
            mixes[(from, to)] = duration;
        }

        /// <summary>
        /// A null animation gives DefaultMix here, while Spine's GetMix throws
        /// ArgumentNullException for a null from or to.
        /// </summary>
        public float GetMix(Animation from, Animation to)
            => from != null && to != null && mixes.TryGetValue((from, to), out var d) ? d : DefaultMix;
    }

    /// <summary>
    /// Unlike Spine's TrackEntry, the delay, track end, mix duration and other timing fields have
    /// no public accessors here, so from outside only Loop, TrackTime, TimeScale and EventThreshold
    /// can be changed.
    /// </summary>
    public class TrackEntry
    {
        internal Animation animation;
        internal TrackEntry next, mixingFrom, mixingTo;
        internal int trackIndex;
        internal bool loop;
        internal float delay, trackTime, trackLast = -1, nextTrackLast = -1, trackEnd = float.MaxValue;
        internal float animationStart, animationEnd, animationLast = -1, nextAnimationLast = -1;
        internal float timeScale = 1, mixTime, mixDuration;

        public Animation Animation => animation;
        public bool Loop { get => loop; set => loop = value; }
        public float TrackTime { get => trackTime; set => trackTime = value; }
        public float TimeScale { get => timeScale; set => timeScale = value; }
        public float EventThreshold { get; set; }

        public float AnimationTime
        {
            get
            {
                if (loop)
                {
                    float duration = animationEnd - animationStart;
                    if (duration == 0) return animationStart;
                    return trackTime % duration + animationStart;
                }
                return Math.Min(trackTime + animationStart, animationEnd);
            }
        }

        public event AnimationState.TrackEntryDelegate Start, Interrupt, End, Dispose, Complete;
        public event AnimationState.TrackEntryEventDelegate Event;

        internal void OnStart() => Start?.Invoke(this);
        internal void OnInterrupt() => Interrupt?.Invoke(this);
        internal void OnEnd() => End?.Invoke(this);
        internal void OnDispose() => Dispose?.Invoke(this);
        internal void OnComplete() => Complete?.Invoke(this);
        internal void OnEvent(Event e) => Event?.Invoke(this, e);

        public override string ToString() => animation == null ? "<none>" : animation.Name;
    }

    public class AnimationState
    {
        public delegate void TrackEntryDelegate(TrackEntry trackEntry);
        public delegate void TrackEntryEventDelegate(TrackEntry trackEntry, Event e);

        enum EventType { Start, Interrupt, End, Dispose, Complete, Event }

        readonly ExposedList<TrackEntry> tracks = new ExposedList<TrackEntry>();
        readonly List<(EventType type, TrackEntry entry, Event e)> queue = new List<(EventType, TrackEntry, Event)>();
        readonly List<Event> fired = new List<Event>();
        bool draining, drainDisabled;

        public AnimationState(AnimationStateData data) => Data = data ?? throw new ArgumentNullException(nameof(data), "data cannot be null.");

        public AnimationStateData Data { get; set; }
        public float TimeScale { get; set; } = 1;

        public event TrackEntryDelegate Start, Interrupt, End, Dispose, Complete;
        public event TrackEntryEventDelegate Event;

        public void Update(float delta)
        {
            delta *= TimeScale;
            for (int i = 0; i < tracks.Count; i++)
            {
                var current = tracks.Items[i];
                if (current == null) continue;
                current.animationLast = current.nextAnimationLast;
                current.trackLast = current.nextTrackLast;
                float currentDelta = delta * current.timeScale;
                if (current.delay > 0)
                {
                    current.delay -= currentDelta;
                    if (current.delay > 0) continue;
                    currentDelta = -current.delay;
                    current.delay = 0;
                }
                var next = current.next;
                if (next != null)
                {
                    // The next entry starts once the current one has run past the next's delay.
                    float nextTime = current.trackLast - next.delay;
                    if (nextTime >= 0)
                    {
                        next.delay = 0;
                        next.trackTime += current.timeScale == 0 ? 0 : (nextTime / current.timeScale + delta) * next.timeScale;
                        current.trackTime += currentDelta;
                        SetCurrent(i, next, true);
                        while (next.mixingFrom != null)
                        {
                            next.mixTime += delta;
                            next = next.mixingFrom;
                        }
                        continue;
                    }
                }
                else if (current.trackLast >= current.trackEnd && current.mixingFrom == null)
                {
                    tracks.Items[i] = null;
                    QueueEvent(EventType.End, current);
                    DisposeNext(current);
                    continue;
                }
                if (current.mixingFrom != null && UpdateMixingFrom(current, delta))
                {
                    var from = current.mixingFrom;
                    current.mixingFrom = null;
                    if (from != null) from.mixingTo = null;
                    while (from != null)
                    {
                        QueueEvent(EventType.End, from);
                        from = from.mixingFrom;
                    }
                }
                current.trackTime += currentDelta;
            }
            Drain();
        }

        bool UpdateMixingFrom(TrackEntry to, float delta)
        {
            var from = to.mixingFrom;
            if (from == null) return true;
            bool finished = UpdateMixingFrom(from, delta);
            from.animationLast = from.nextAnimationLast;
            from.trackLast = from.nextTrackLast;
            // The entry mixed from is applied at least once before it ends.
            if (to.mixTime > 0 && to.mixTime >= to.mixDuration)
            {
                // The mixed-from entry ends as soon as mixTime reaches mixDuration; Spine also
                // waits until that entry's total alpha has dropped to zero, unless the mix
                // duration is zero, and this stub computes no alpha.
                to.mixingFrom = from.mixingFrom;
                if (from.mixingFrom != null) from.mixingFrom.mixingTo = to;
                QueueEvent(EventType.End, from);
                return finished;
            }
            from.trackTime += delta * from.timeScale;
            to.mixTime += delta;
            return false;
        }

        // Fires the keyed events and completions that the tracks' times have passed since the last Apply.
        public bool Apply(Skeleton skeleton)
        {
            if (skeleton == null) throw new ArgumentNullException(nameof(skeleton), "skeleton cannot be null.");
            bool applied = false;
            for (int i = 0; i < tracks.Count; i++)
            {
                var current = tracks.Items[i];
                if (current == null || current.delay > 0) continue;
                applied = true;
                if (current.mixingFrom != null) ApplyMixingFrom(current);
                float animationTime = current.AnimationTime;
                fired.Clear();
                current.animation.CollectEvents(current.animationLast, animationTime, current.loop, fired);
                QueueEvents(current, animationTime);
                current.nextAnimationLast = animationTime;
                current.nextTrackLast = current.trackTime;
            }
            Drain();
            return applied;
        }

        void ApplyMixingFrom(TrackEntry to)
        {
            var from = to.mixingFrom;
            if (from.mixingFrom != null) ApplyMixingFrom(from);
            float animationTime = from.AnimationTime;
            fired.Clear();
            if (to.mixDuration > 0 && to.mixTime / to.mixDuration < from.EventThreshold)
                from.animation.CollectEvents(from.animationLast, animationTime, from.loop, fired);
            if (to.mixDuration > 0) QueueEvents(from, animationTime);
            from.nextAnimationLast = animationTime;
            from.nextTrackLast = from.trackTime;
        }

        void QueueEvents(TrackEntry entry, float animationTime)
        {
            float animationStart = entry.animationStart, animationEnd = entry.animationEnd;
            float duration = animationEnd - animationStart;
            float trackLastWrapped = duration == 0 ? 0 : entry.trackLast % duration;
            int i = 0, n = fired.Count;
            for (; i < n; i++)
            {
                var e = fired[i];
                if (e.Time < trackLastWrapped) break;
                if (e.Time > animationEnd) continue;
                QueueEvent(EventType.Event, entry, e);
            }
            bool complete = entry.loop
                ? duration == 0 || trackLastWrapped > entry.trackTime % duration
                : animationTime >= animationEnd && entry.animationLast < animationEnd;
            if (complete) QueueEvent(EventType.Complete, entry);
            for (; i < n; i++)
            {
                var e = fired[i];
                if (e.Time < animationStart) continue;
                QueueEvent(EventType.Event, entry, e);
            }
        }

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            var animation = Data.SkeletonData.FindAnimation(animationName);
            if (animation == null) throw new ArgumentException("Animation not found: " + animationName, nameof(animationName));
            return SetAnimation(trackIndex, animation, loop);
        }

        public TrackEntry SetAnimation(int trackIndex, Animation animation, bool loop)
        {
            if (animation == null) throw new ArgumentNullException(nameof(animation), "animation cannot be null.");
            bool interrupt = true;
            var current = ExpandToIndex(trackIndex);
            if (current != null)
            {
                if (current.nextTrackLast == -1)
                {
                    // An entry that was never applied is replaced without mixing.
                    tracks.Items[trackIndex] = current.mixingFrom;
                    QueueEvent(EventType.Interrupt, current);
                    QueueEvent(EventType.End, current);
                    DisposeNext(current);
                    current = current.mixingFrom;
                    interrupt = false;
                }
                else DisposeNext(current);
            }
            var entry = NewEntry(trackIndex, animation, loop, current);
            SetCurrent(trackIndex, entry, interrupt);
            Drain();
            return entry;
        }

        public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
        {
            var animation = Data.SkeletonData.FindAnimation(animationName);
            if (animation == null) throw new ArgumentException("Animation not found: " + animationName, nameof(animationName));
            return AddAnimation(trackIndex, animation, loop, delay);
        }

        public TrackEntry AddAnimation(int trackIndex, Animation animation, bool loop, float delay)
        {
            if (animation == null) throw new ArgumentNullException(nameof(animation), "animation cannot be null.");
            var last = ExpandToIndex(trackIndex);
            if (last != null) while (last.next != null) last = last.next;
            var entry = NewEntry(trackIndex, animation, loop, last);
            if (last == null)
            {
                SetCurrent(trackIndex, entry, true);
                Drain();
            }
            else
            {
                last.next = entry;
                if (delay <= 0)
                {
                    float duration = last.animationEnd - last.animationStart;
                    if (duration != 0)
                    {
                        delay += last.loop ? duration * (1 + (int)(last.trackTime / duration)) : Math.Max(duration, last.trackTime);
                        delay -= Data.GetMix(last.animation, animation);
                    }
                    else delay += last.trackTime;
                }
            }
            entry.delay = delay;
            return entry;
        }

        public TrackEntry GetCurrent(int trackIndex) => trackIndex >= 0 && trackIndex < tracks.Count ? tracks.Items[trackIndex] : null;

        public void ClearTracks()
        {
            bool old = drainDisabled;
            drainDisabled = true;
            for (int i = 0; i < tracks.Count; i++) ClearTrack(i);
            tracks.Clear();
            drainDisabled = old;
            Drain();
        }

        public void ClearTrack(int trackIndex)
        {
            if (trackIndex < 0 || trackIndex >= tracks.Count) return;
            var current = tracks.Items[trackIndex];
            if (current == null) return;
            QueueEvent(EventType.End, current);
            DisposeNext(current);
            var entry = current;
            while (true)
            {
                var from = entry.mixingFrom;
                if (from == null) break;
                QueueEvent(EventType.End, from);
                entry.mixingFrom = null;
                entry.mixingTo = null;
                entry = from;
            }
            tracks.Items[current.trackIndex] = null;
            Drain();
        }

        TrackEntry NewEntry(int trackIndex, Animation animation, bool loop, TrackEntry last) => new TrackEntry
        {
            trackIndex = trackIndex,
            animation = animation,
            loop = loop,
            animationEnd = animation.Duration,
            mixDuration = last == null ? 0 : Data.GetMix(last.animation, animation),
        };

        void SetCurrent(int index, TrackEntry current, bool interrupt)
        {
            var from = ExpandToIndex(index);
            tracks.Items[index] = current;
            if (from != null)
            {
                if (interrupt) QueueEvent(EventType.Interrupt, from);
                current.mixingFrom = from;
                from.mixingTo = current;
                current.mixTime = 0;
            }
            QueueEvent(EventType.Start, current);
        }

        TrackEntry ExpandToIndex(int index)
        {
            if (index < 0) throw new ArgumentOutOfRangeException(nameof(index), "trackIndex must be >= 0");
            while (tracks.Count <= index) tracks.Add(null);
            return tracks.Items[index];
        }

        void DisposeNext(TrackEntry entry)
        {
            for (var next = entry.next; next != null; next = next.next) QueueEvent(EventType.Dispose, next);
            entry.next = null;
        }

        void QueueEvent(EventType type, TrackEntry entry, Event e = null) => queue.Add((type, entry, e));

        // Listeners run after the state has changed; one that starts another animation queues more events, which this same pass raises.
        void Drain()
        {
            if (draining || drainDisabled) return;
            draining = true;
            try
            {
                for (int i = 0; i < queue.Count; i++)
                {
                    var (type, entry, e) = queue[i];
                    switch (type)
                    {
                        case EventType.Start: entry.OnStart(); Start?.Invoke(entry); break;
                        case EventType.Interrupt: entry.OnInterrupt(); Interrupt?.Invoke(entry); break;
                        case EventType.End:
                            entry.OnEnd(); End?.Invoke(entry);
                            entry.OnDispose(); Dispose?.Invoke(entry);
                            break;
                        // Spine returns a disposed entry to a pool and reuses it, so a reference
                        // held after Dispose may later describe another animation; this stub
                        // builds a new entry each time and never reuses one.
                        case EventType.Dispose: entry.OnDispose(); Dispose?.Invoke(entry); break;
                        case EventType.Complete: entry.OnComplete(); Complete?.Invoke(entry); break;
                        case EventType.Event: entry.OnEvent(e); Event?.Invoke(entry, e); break;
                    }
                }
            }
            finally
            {
                queue.Clear();
                draining = false;
            }
        }

        public override string ToString()
        {
            var names = new List<string>();
            for (int i = 0; i < tracks.Count; i++) if (tracks.Items[i] != null) names.Add(tracks.Items[i].ToString());
            return names.Count == 0 ? "<none>" : string.Join(", ", names);
        }
    }
}
