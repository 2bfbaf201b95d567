// Stand-in for DOTween: the static entry (To, Sequence, Shake, Kill) and the hidden object whose updates step every tween.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        public static float timeScale = 1f;
        public static bool useSafeMode = true;
        internal static Ease defaultEaseType = Ease.OutQuad;
        internal static float defaultEaseOvershootOrAmplitude = 1.70158f;
        internal static float defaultEasePeriod = 0f;
        internal static bool defaultAutoKill = true;

        public static TweenerCore<float, float, FloatOptions> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
            => TweenManager.Add(new TweenerCore<float, float, FloatOptions>(FloatPlug.I, getter, setter, endValue, duration));

        public static TweenerCore<int, int, NoOptions> To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
            => TweenManager.Add(new TweenerCore<int, int, NoOptions>(IntPlug.I, getter, setter, endValue, duration));

        public static TweenerCore<Vector2, Vector2, VectorOptions> To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
            => TweenManager.Add(new TweenerCore<Vector2, Vector2, VectorOptions>(Vector2Plug.I, getter, setter, endValue, duration));

        public static TweenerCore<Vector3, Vector3, VectorOptions> To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
            => TweenManager.Add(new TweenerCore<Vector3, Vector3, VectorOptions>(Vector3Plug.I, getter, setter, endValue, duration));

        public static TweenerCore<Color, Color, ColorOptions> To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
            => TweenManager.Add(new TweenerCore<Color, Color, ColorOptions>(ColorPlug.I, getter, setter, endValue, duration));

        public static TweenerCore<Vector3, Vector3[], Vector3ArrayOptions> Shake(DOGetter<Vector3> getter, DOSetter<Vector3> setter, float duration,
            float strength = 3f, int vibrato = 10, float randomness = 90f, bool ignoreZAxis = true, bool fadeOut = true)
            => Shake(getter, setter, duration, new Vector3(strength, strength, strength), vibrato, randomness, ignoreZAxis, fadeOut);

        public static TweenerCore<Vector3, Vector3[], Vector3ArrayOptions> Shake(DOGetter<Vector3> getter, DOSetter<Vector3> setter, float duration,
            Vector3 strength, int vibrato = 10, float randomness = 90f, bool fadeOut = true)
            => Shake(getter, setter, duration, strength, vibrato, randomness, false, fadeOut);

        public static Sequence Sequence() => TweenManager.Add(new Sequence());

        // Kills the tweens whose target is the given object; returns how many.
        public static int Kill(object targetOrId, bool complete = false)
        {
            // Only the tween's target is compared here, by reference. DOTween itself also kills
            // tweens whose id equals the argument.
            if (targetOrId == null) return 0;
            int n = 0;
            foreach (var t in TweenManager.Snapshot())
            {
                if (!t.active) continue;
                if (ReferenceEquals(t.target, targetOrId))
                {
                    TweenManager.Kill(t, complete);
                    n++;
                }
            }
            return n;
        }

        // Drops every tween at once, without callbacks.
        public static void Clear(bool destroy = false) => TweenManager.Clear();

        // Kills the tweens whose target object was destroyed; returns how many.
        public static int Validate()
        {
            int n = 0;
            foreach (var t in TweenManager.Snapshot())
                if (t.active && TweenManager.TargetGone(t)) { TweenManager.Kill(t, false); n++; }
            return n;
        }

        // Capacity is only a pool size hint; the tween list grows as needed.
        public static void SetTweensCapacity(int tweenersCapacity, int sequencesCapacity) { }

        internal static TweenerCore<Vector3, Vector3[], Vector3ArrayOptions> Shake(DOGetter<Vector3> getter, DOSetter<Vector3> setter, float duration,
            Vector3 strength, int vibrato, float randomness, bool ignoreZAxis, bool fadeOut)
        {
            var offsets = Oscillation.Shake(duration, strength, vibrato, randomness, ignoreZAxis, fadeOut);
            return TweenManager.Add(new TweenerCore<Vector3, Vector3[], Vector3ArrayOptions>(OffsetsPlug.I, getter, setter, offsets, duration));
        }

        internal static TweenerCore<Vector3, Vector3[], Vector3ArrayOptions> Punch(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 punch,
            float duration, int vibrato, float elasticity)
        {
            var offsets = Oscillation.Punch(punch, duration, vibrato, elasticity);
            return TweenManager.Add(new TweenerCore<Vector3, Vector3[], Vector3ArrayOptions>(OffsetsPlug.I, getter, setter, offsets, duration));
        }
    }

    // Deterministic offsets for shakes and punches: they swing around the start and come back to it.
    internal static class Oscillation
    {
        internal static Vector3[] Shake(float duration, Vector3 strength, int vibrato, float randomness, bool ignoreZAxis, bool fadeOut)
        {
            int n = Math.Max(2, (int)(vibrato * duration));
            // The seed comes from n and vibrato, so equal arguments always give the same offsets.
            // DOTween itself picks shake angles with UnityEngine.Random, so they vary from call to
            // call.
            var rnd = new System.Random(n * 7919 + vibrato);
            var offsets = new Vector3[n];
            float angle = (float)(rnd.NextDouble() * 360.0);
            for (int i = 0; i < n - 1; i++)
            {
                float decay = fadeOut ? 1f - i / (float)(n - 1) : 1f;
                if (i > 0) angle = angle - 180f + (float)((rnd.NextDouble() * 2.0 - 1.0) * randomness);
                float a = angle * Mathf.Deg2Rad;
                Vector3 dir;
                if (ignoreZAxis) dir = new Vector3(Mathf.Cos(a), Mathf.Sin(a), 0f);
                else
                {
                    float b = (float)((rnd.NextDouble() * 2.0 - 1.0) * Math.PI / 2);
                    dir = new Vector3(Mathf.Cos(a) * Mathf.Cos(b), Mathf.Sin(a) * Mathf.Cos(b), Mathf.Sin(b));
                }
                offsets[i] = Vector3.Scale(dir, strength) * decay;
            }
            offsets[n - 1] = Vector3.zero;
            return offsets;
        }

        internal static Vector3[] Punch(Vector3 punch, float duration, int vibrato, float elasticity)
        {
            int n = Math.Max(2, (int)(vibrato * duration));
            elasticity = Mathf.Clamp01(elasticity);
            var offsets = new Vector3[n];
            for (int i = 0; i < n - 1; i++)
            {
                float decay = 1f - i / (float)(n - 1);
                offsets[i] = (i & 1) == 0 ? punch * decay : -punch * (decay * elasticity);
            }
            offsets[n - 1] = Vector3.zero;
            return offsets;
        }
    }

    internal static class TweenManager
    {
        static readonly List<Tween> s_tweens = new List<Tween>();
        static DOTweenComponent s_driver;

        internal static T Add<T>(T t) where T : Tween
        {
            if (s_driver == null)
            {
                var go = new GameObject("[DOTween]");
                s_driver = go.AddComponent<DOTweenComponent>();
                UnityEngine.Object.DontDestroyOnLoad(go);
            }
            s_tweens.Add(t);
            return t;
        }

        internal static Tween[] Snapshot() => s_tweens.ToArray();

        // A tween nested in a sequence is run by it, not by the update.
        internal static void Detach(Tween t) => s_tweens.Remove(t);

        internal static bool TargetGone(Tween t) => t.target is UnityEngine.Object o && o == null;

        internal static void Kill(Tween t, bool complete)
        {
            if (t == null || !t.active) return;
            if (t.parent != null) return;
            if (complete && !t.isComplete && t.loops >= 0)
            {
                t.Goto(t.FullDuration, true);
                if (!t.active) return;
            }
            Deactivate(t);
            s_tweens.Remove(t);
        }

        static void Deactivate(Tween t)
        {
            t.active = false;
            t.isPlaying = false;
            if (t is Sequence s) foreach (var c in s.Children()) Deactivate(c);
        }

        internal static void Clear()
        {
            foreach (var t in s_tweens) Deactivate(t);
            s_tweens.Clear();
        }

        internal static void Update(UpdateType type, float deltaTime, float unscaledDeltaTime)
        {
            if (s_tweens.Count == 0) return;
            foreach (var t in s_tweens.ToArray())
            {
                if (!t.active || !t.isPlaying || t.updateType != type) continue;
                if (DOTween.useSafeMode && TargetGone(t)) { Kill(t, false); continue; }
                float dt = (t.isIndependentUpdate ? unscaledDeltaTime : deltaTime) * DOTween.timeScale * t.timeScale;
                try { t.Advance(dt); }
                catch (Exception e)
                {
                    if (!DOTween.useSafeMode) throw;
                    Debug.LogWarning("DOTween: a tween's target failed and the tween was killed: " + e);
                    Kill(t, false);
                }
            }
        }

        internal static void DriverGone(DOTweenComponent driver)
        {
            if (!ReferenceEquals(s_driver, driver)) return;
            s_driver = null;
            Clear();
        }
    }

    // The hidden object that runs the tweens each frame (made on first use, kept across scene loads).
    internal sealed class DOTweenComponent : MonoBehaviour
    {
        void Update() => TweenManager.Update(UpdateType.Normal, Time.deltaTime, Time.unscaledDeltaTime);
        void LateUpdate() => TweenManager.Update(UpdateType.Late, Time.deltaTime, Time.unscaledDeltaTime);
        void FixedUpdate() => TweenManager.Update(UpdateType.Fixed, Time.fixedDeltaTime, Time.fixedUnscaledDeltaTime);
        void OnDestroy() => TweenManager.DriverGone(this);
    }
}
