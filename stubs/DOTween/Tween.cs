// Stand-in for DOTween: the tween timeline (delay, loops, easing, play state, callbacks) stepped on the engine's frame clock.
using System;
using DG.Tweening.Core.Easing;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate float EaseFunction(float time, float duration, float overshootOrAmplitude, float period);

    /// <summary>
    /// DOTween's Flash, InFlash, OutFlash and InOutFlash eases are not declared in this stub.
    /// </summary>
    public enum Ease
    {
        Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo, InCirc, OutCirc, InOutCirc,
        InElastic, OutElastic, InOutElastic, InBack, OutBack, InOutBack, InBounce, OutBounce, InOutBounce,
        INTERNAL_Zero = 36, INTERNAL_Custom
    }

    public enum LoopType { Restart, Yoyo, Incremental }
    /// <summary>
    /// DOTween also has UpdateType.Manual, which this stub does not declare.
    /// </summary>
    public enum UpdateType { Normal, Late, Fixed }

    public abstract class Tween
    {
        public float timeScale = 1f;
        internal object target;

        internal float duration;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal float delay, elapsedDelay;
        internal bool delayComplete = true;
        internal Ease easeType = DOTween.defaultEaseType;
        internal AnimationCurve easeCurve;
        internal EaseFunction customEase;
        internal float easeOvershootOrAmplitude = DOTween.defaultEaseOvershootOrAmplitude;
        internal float easePeriod = DOTween.defaultEasePeriod;
        internal UpdateType updateType = UpdateType.Normal;
        internal bool isIndependentUpdate;
        internal bool autoKill = DOTween.defaultAutoKill;
        internal bool isRelative, isFrom, isSpeedBased, isBackwards;

        internal bool active = true, isPlaying = true, isComplete, startupDone, playedOnce;
        internal float position;
        internal int completedLoops;
        internal Sequence parent;
        internal bool locked; // started or nested: settings no longer change its layout

        internal TweenCallback onStart, onUpdate, onComplete;

        internal float FullDuration => loops < 0 ? float.PositiveInfinity : duration * loops;
        internal float FullPosition => loops >= 0 && completedLoops >= loops ? duration * loops : completedLoops * duration + position;

        // Reads start values, resolves relative/from/speed-based; false when the target is gone.
        internal abstract bool Startup();

        // Puts the value(s) at local time `pos` of loop `loopIndex`, moving from `prevPos` (same loop).
        internal abstract void Apply(int loopIndex, float pos, float prevPos, bool fireInner);

        // Called when a Restart loop begins again at 0 (sequences put their children back).
        internal virtual void OnLoopRestart() { }

        internal float EvaluateEase(float time, float dur)
        {
            if (easeCurve != null) return EaseManager.EvaluateCurve(easeCurve, time, dur);
            if (customEase != null) return customEase(time, dur, easeOvershootOrAmplitude, easePeriod);
            return EaseManager.Evaluate(easeType, time, dur, easeOvershootOrAmplitude, easePeriod);
        }

        internal static void Fire(TweenCallback cb)
        {
            if (cb == null) return;
            try { cb(); }
            catch (Exception e)
            {
                if (!DOTween.useSafeMode) throw;
                Debug.LogWarning("DOTween: an error inside a tween callback was taken care of: " + e);
            }
        }

        // Advances by a frame's time: delay first, then the timeline.
        internal void Advance(float dt)
        {
            if (!delayComplete)
            {
                elapsedDelay += dt;
                if (elapsedDelay < delay) return;
                dt = elapsedDelay - delay;
                elapsedDelay = delay;
                delayComplete = true;
            }
            Goto(isBackwards ? FullPosition - dt : FullPosition + dt, true);
        }

        // Moves the timeline to `to` (loops included), applying values and firing callbacks on the way.
        internal void Goto(float to, bool fireCallbacks)
        {
            if (!active) return;
            if (!startupDone)
            {
                if (!Startup()) { TweenManager.Kill(this, false); return; }
                startupDone = true;
                locked = true;
            }
            if (!playedOnce)
            {
                playedOnce = true;
                if (fireCallbacks) Fire(onStart);
                if (!active) return;
            }
            float full = FullDuration;
            if (to < 0f) to = 0f;
            if (to > full) to = full;

            bool wasComplete = isComplete;
            int pl = completedLoops;
            float pp = position;
            if (loops >= 0 && pl >= loops) { pl = loops - 1; pp = duration; }
            int nl;
            float np;
            bool complete;
            if (duration <= 0f)
            {
                complete = loops >= 0;
                nl = loops >= 0 ? loops - 1 : pl + 1;
                np = 0f;
            }
            else
            {
                nl = (int)Math.Floor(to / duration);
                np = to - nl * duration;
                if (np < 0f) np = 0f;
                complete = loops >= 0 && (nl >= loops || to >= full);
                if (complete) { nl = loops - 1; np = duration; }
            }

            if (nl > pl)
            {
                float from = pp;
                for (int l = pl; l < nl; l++)
                {
                    Apply(l, duration, from, fireCallbacks);
                    if (loopType != LoopType.Yoyo) OnLoopRestart();
                    from = 0f;
                }
                Apply(nl, np, from, fireCallbacks);
            }
            else if (nl < pl)
            {
                if (loopType != LoopType.Yoyo) OnLoopRestart();
                Apply(nl, np, duration, fireCallbacks);
            }
            else Apply(nl, np, pp, fireCallbacks);

            completedLoops = complete ? loops : nl;
            position = np;
            isComplete = complete;

            if (!fireCallbacks || !active) return;
            Fire(onUpdate);
            if (complete && !wasComplete && active)
            {
                if (parent == null) isPlaying = false;
                Fire(onComplete);
                if (parent == null && autoKill && active) TweenManager.Kill(this, false);
            }
            else if (isBackwards && to <= 0f && active && parent == null) isPlaying = false;
        }

        // Back to the start without callbacks (loops and completion reset).
        internal void Reset(bool includeDelay, bool resetPlayed)
        {
            if (startupDone) { OnLoopRestart(); Apply(0, 0f, 0f, false); }
            completedLoops = 0;
            position = 0f;
            isComplete = false;
            if (resetPlayed) playedOnce = false;
            if (includeDelay) { elapsedDelay = 0f; delayComplete = delay <= 0f; }
        }
    }

    public abstract class Tweener : Tween
    {
        // Turns a not yet started tween into a FROM tween: the value jumps to the given one now and goes back.
        internal abstract void SetFrom(bool relative);
    }
}
