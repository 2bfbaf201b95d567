// Stand-in for DOTween: the chained settings (ease, delay, loops, update, callbacks, sequence building) and tween controls.
using UnityEngine;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (t == null || !t.active) return t;
            t.easeType = ease;
            t.easeCurve = null;
            t.customEase = null;
            return t;
        }

        public static T SetEase<T>(this T t, AnimationCurve animCurve) where T : Tween
        {
            if (t == null || !t.active) return t;
            t.easeType = Ease.INTERNAL_Custom;
            t.easeCurve = animCurve;
            t.customEase = null;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (t == null || !t.active || t.locked) return t;
            t.delay = delay > 0f ? delay : 0f;
            t.elapsedDelay = 0f;
            t.delayComplete = t.delay <= 0f;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            if (t == null || !t.active || t.locked) return t;
            t.loops = loops < 0 ? -1 : loops == 0 ? 1 : loops;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            if (t == null || !t.active || t.locked) return t;
            t.loops = loops < 0 ? -1 : loops == 0 ? 1 : loops;
            t.loopType = loopType;
            return t;
        }

        /// <summary>
        /// This stub always passes UpdateType.Normal. DOTween uses its configured default update
        /// type for this overload.
        /// </summary>
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
            => SetUpdate(t, UpdateType.Normal, isIndependentUpdate);

        public static T SetUpdate<T>(this T t, UpdateType updateType, bool isIndependentUpdate = false) where T : Tween
        {
            if (t == null || !t.active) return t;
            t.updateType = updateType;
            t.isIndependentUpdate = isIndependentUpdate;
            return t;
        }

        public static T SetRelative<T>(this T t) where T : Tween
        {
            if (t == null || !t.active || t.locked || t.isFrom) return t;
            t.isRelative = true;
            return t;
        }

        public static T SetSpeedBased<T>(this T t) where T : Tween
        {
            if (t == null || !t.active || t.locked) return t;
            t.isSpeedBased = true;
            return t;
        }

        public static T SetTarget<T>(this T t, object target) where T : Tween
        {
            if (t == null || !t.active) return t;
            t.target = target;
            return t;
        }

        public static T From<T>(this T t) where T : Tweener
        {
            if (t == null || !t.active) return t;
            t.SetFrom(false);
            return t;
        }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.active) t.onStart = action;
            return t;
        }

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.active) t.onUpdate = action;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.active) t.onComplete = action;
            return t;
        }

        public static Sequence Append(this Sequence s, Tween t)
        {
            if (s != null && s.active && s.CanAdd(t)) s.DoAppend(t);
            return s;
        }

        public static Sequence Join(this Sequence s, Tween t)
        {
            if (s != null && s.active && s.CanAdd(t)) s.DoJoin(t);
            return s;
        }

        public static Sequence Insert(this Sequence s, float atPosition, Tween t)
        {
            if (s != null && s.active && s.CanAdd(t)) s.DoInsert(atPosition, t);
            return s;
        }

        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            if (s != null && s.active && !s.locked) s.DoAppendInterval(interval);
            return s;
        }

        public static Sequence AppendCallback(this Sequence s, TweenCallback callback)
        {
            if (s != null && s.active && !s.locked && callback != null) s.DoInsertCallback(s.duration, callback);
            return s;
        }

        public static Sequence InsertCallback(this Sequence s, float atPosition, TweenCallback callback)
        {
            if (s != null && s.active && !s.locked && callback != null) s.DoInsertCallback(atPosition, callback);
            return s;
        }
    }

    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false) => TweenManager.Kill(t, complete);

        // Sends the tween to its end, firing its completion (no effect with infinite loops).
        public static void Complete(this Tween t)
        {
            if (t == null || !t.active || t.parent != null || t.loops < 0 || t.isComplete) return;
            t.delayComplete = true;
            // This stub always fires callbacks on the way to the end, including the internal
            // callbacks of a sequence. DOTween's Complete() with no arguments skips a sequence's
            // internal callbacks unless it is called with withCallbacks set to true.
            t.Goto(t.FullDuration, true);
        }

        public static T Play<T>(this T t) where T : Tween
        {
            if (t == null || !t.active || t.parent != null) return t;
            if (!t.isComplete || t.isBackwards) t.isPlaying = true;
            return t;
        }

        public static T Pause<T>(this T t) where T : Tween
        {
            if (t == null || !t.active || t.parent != null) return t;
            t.isPlaying = false;
            return t;
        }

        /// <summary>
        /// This is internal in the stub, while DOTween exposes PlayForward as a public extension.
        /// </summary>
        internal static void PlayForward(this Tween t)
        {
            if (t == null || !t.active || t.parent != null) return;
            t.isBackwards = false;
            if (!t.isComplete) t.Play();
        }

        public static bool IsPlaying(this Tween t) => t != null && t.active && t.isPlaying;
    }
}
