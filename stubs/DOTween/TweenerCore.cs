// Stand-in for DOTween: a tween of one value read and written through getter/setter delegates, with its value plugin.
using System;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
    {
        internal T2 startValue, endValue, changeValue;
        internal TPlugOptions plugOptions;
        internal DOGetter<T1> getter;
        internal DOSetter<T1> setter;
        internal readonly Plug<T1, T2, TPlugOptions> plug;

        internal TweenerCore(Plug<T1, T2, TPlugOptions> plug, DOGetter<T1> getter, DOSetter<T1> setter, T2 endValue, float duration)
        {
            this.plug = plug;
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = duration < 0f ? 0f : duration;
        }

        internal override bool Startup()
        {
            if (startupDone) return true;
            if (getter == null || setter == null) return false;
            T1 current;
            try { current = getter(); }
            catch (Exception e) when (DOTween.useSafeMode)
            {
                Debug.LogWarning("DOTween: the target of a tween is missing, the tween was killed: " + e.Message);
                return false;
            }
            plug.Setup(this, current);
            if (isSpeedBased)
            {
                float length = plug.Length(this);
                duration = duration > 0f ? length / duration : 0f;
            }
            return true;
        }

        internal override void SetFrom(bool relative)
        {
            if (locked || startupDone) return;
            isFrom = true;
            isRelative = relative;
            if (!Startup()) { TweenManager.Kill(this, false); return; }
            startupDone = true;
            plug.Apply(this, 0f);
        }

        internal override void Apply(int loopIndex, float pos, float prevPos, bool fireInner)
        {
            float time = loopType == LoopType.Yoyo && (loopIndex & 1) == 1 ? duration - pos : pos;
            float ratio = EvaluateEase(time, duration);
            if (loopType == LoopType.Incremental) ratio += loopIndex;
            plug.Apply(this, ratio);
        }
    }

    // How one kind of value is started, measured and written at an eased ratio.
    internal abstract class Plug<T1, T2, TOpt> where TOpt : struct
    {
        public abstract void Setup(TweenerCore<T1, T2, TOpt> t, T1 current);
        public abstract void Apply(TweenerCore<T1, T2, TOpt> t, float ratio);
        public abstract float Length(TweenerCore<T1, T2, TOpt> t);
    }

    // Values that add, subtract and scale: start/end/change are of the tweened type itself.
    internal abstract class LinearPlug<T, TOpt> : Plug<T, T, TOpt> where TOpt : struct
    {
        protected abstract T Add(T a, T b);
        protected abstract T Sub(T a, T b);
        protected abstract T At(T start, T change, float ratio);
        protected abstract float Magnitude(T v);
        protected virtual T Finish(TweenerCore<T, T, TOpt> t, T value) => value;

        public override void Setup(TweenerCore<T, T, TOpt> t, T current)
        {
            if (t.isFrom)
            {
                t.startValue = t.isRelative ? Add(current, t.endValue) : t.endValue;
                t.endValue = current;
            }
            else
            {
                t.startValue = current;
                if (t.isRelative) t.endValue = Add(current, t.endValue);
            }
            t.changeValue = Sub(t.endValue, t.startValue);
        }

        public override void Apply(TweenerCore<T, T, TOpt> t, float ratio) => t.setter(Finish(t, At(t.startValue, t.changeValue, ratio)));
        public override float Length(TweenerCore<T, T, TOpt> t) => Magnitude(t.changeValue);
    }

    internal sealed class FloatPlug : LinearPlug<float, FloatOptions>
    {
        public static readonly FloatPlug I = new FloatPlug();
        protected override float Add(float a, float b) => a + b;
        protected override float Sub(float a, float b) => a - b;
        protected override float At(float s, float c, float r) => s + c * r;
        protected override float Magnitude(float v) => Math.Abs(v);
        protected override float Finish(TweenerCore<float, float, FloatOptions> t, float v) => t.plugOptions.snapping ? (float)Math.Round(v) : v;
    }

    internal sealed class IntPlug : LinearPlug<int, NoOptions>
    {
        public static readonly IntPlug I = new IntPlug();
        protected override int Add(int a, int b) => a + b;
        protected override int Sub(int a, int b) => a - b;
        protected override int At(int s, int c, float r) => (int)Math.Round(s + c * (double)r);
        protected override float Magnitude(int v) => Math.Abs(v);
    }

    internal sealed class Vector2Plug : LinearPlug<Vector2, VectorOptions>
    {
        public static readonly Vector2Plug I = new Vector2Plug();
        protected override Vector2 Add(Vector2 a, Vector2 b) => a + b;
        protected override Vector2 Sub(Vector2 a, Vector2 b) => a - b;
        protected override Vector2 At(Vector2 s, Vector2 c, float r) => s + c * r;
        protected override float Magnitude(Vector2 v) => v.magnitude;
        protected override Vector2 Finish(TweenerCore<Vector2, Vector2, VectorOptions> t, Vector2 v)
        {
            var o = t.plugOptions;
            if (o.axisConstraint != AxisConstraint.None)
            {
                var cur = t.getter();
                if (o.axisConstraint == AxisConstraint.X) cur.x = v.x;
                else if (o.axisConstraint == AxisConstraint.Y) cur.y = v.y;
                v = cur;
            }
            if (o.snapping) v = new Vector2((float)Math.Round(v.x), (float)Math.Round(v.y));
            return v;
        }
    }

    internal sealed class Vector3Plug : LinearPlug<Vector3, VectorOptions>
    {
        public static readonly Vector3Plug I = new Vector3Plug();
        protected override Vector3 Add(Vector3 a, Vector3 b) => a + b;
        protected override Vector3 Sub(Vector3 a, Vector3 b) => a - b;
        protected override Vector3 At(Vector3 s, Vector3 c, float r) => s + c * r;
        protected override float Magnitude(Vector3 v) => v.magnitude;
        protected override Vector3 Finish(TweenerCore<Vector3, Vector3, VectorOptions> t, Vector3 v)
        {
            var o = t.plugOptions;
            if (o.axisConstraint != AxisConstraint.None)
            {
                var cur = t.getter();
                if (o.axisConstraint == AxisConstraint.X) cur.x = v.x;
                else if (o.axisConstraint == AxisConstraint.Y) cur.y = v.y;
                else if (o.axisConstraint == AxisConstraint.Z) cur.z = v.z;
                v = cur;
            }
            if (o.snapping) v = new Vector3((float)Math.Round(v.x), (float)Math.Round(v.y), (float)Math.Round(v.z));
            return v;
        }
    }

    internal sealed class ColorPlug : LinearPlug<Color, ColorOptions>
    {
        public static readonly ColorPlug I = new ColorPlug();
        protected override Color Add(Color a, Color b) => a + b;
        protected override Color Sub(Color a, Color b) => a - b;
        protected override Color At(Color s, Color c, float r) => new Color(s.r + c.r * r, s.g + c.g * r, s.b + c.b * r, s.a + c.a * r);
        protected override float Magnitude(Color v) => Math.Abs(v.a);
        protected override Color Finish(TweenerCore<Color, Color, ColorOptions> t, Color v)
        {
            if (!t.plugOptions.alphaOnly) return v;
            var cur = t.getter();
            cur.a = v.a;
            return cur;
        }
    }

    // Rotation given as euler angles: the shortest way per axis (Fast), the whole way (FastBeyond360),
    // or an added rotation about world or local axes.
    internal sealed class EulerRotationPlug : Plug<Quaternion, Vector3, QuaternionOptions>
    {
        public static readonly EulerRotationPlug I = new EulerRotationPlug();

        public override void Setup(TweenerCore<Quaternion, Vector3, QuaternionOptions> t, Quaternion current)
        {
            Vector3 cur = current.eulerAngles;
            var mode = t.plugOptions.rotateMode;
            bool add = mode == RotateMode.WorldAxisAdd || mode == RotateMode.LocalAxisAdd;
            if (add) { t.startValue = cur; t.changeValue = t.endValue; return; }
            if (t.isFrom)
            {
                t.startValue = t.isRelative ? cur + t.endValue : t.endValue;
                t.endValue = cur;
                t.changeValue = cur - t.startValue;
                if (mode == RotateMode.Fast && !t.isRelative)
                    t.changeValue = new Vector3(Mathf.DeltaAngle(t.startValue.x, cur.x), Mathf.DeltaAngle(t.startValue.y, cur.y), Mathf.DeltaAngle(t.startValue.z, cur.z));
                return;
            }
            t.startValue = cur;
            if (t.isRelative) t.endValue = cur + t.endValue;
            Vector3 change = t.endValue - cur;
            if (mode == RotateMode.Fast && !t.isRelative)
                change = new Vector3(Mathf.DeltaAngle(cur.x, t.endValue.x), Mathf.DeltaAngle(cur.y, t.endValue.y), Mathf.DeltaAngle(cur.z, t.endValue.z));
            t.changeValue = change;
        }

        public override void Apply(TweenerCore<Quaternion, Vector3, QuaternionOptions> t, float ratio)
        {
            switch (t.plugOptions.rotateMode)
            {
                case RotateMode.WorldAxisAdd:
                    t.setter(Quaternion.Euler(t.changeValue * ratio) * Quaternion.Euler(t.startValue));
                    break;
                case RotateMode.LocalAxisAdd:
                    t.setter(Quaternion.Euler(t.startValue) * Quaternion.Euler(t.changeValue * ratio));
                    break;
                default:
                    t.setter(Quaternion.Euler(t.startValue + t.changeValue * ratio));
                    break;
            }
        }

        public override float Length(TweenerCore<Quaternion, Vector3, QuaternionOptions> t) => t.changeValue.magnitude;
    }

    // Rotation between two quaternions along the shortest arc.
    internal sealed class QuaternionPlug : Plug<Quaternion, Quaternion, NoOptions>
    {
        public static readonly QuaternionPlug I = new QuaternionPlug();

        public override void Setup(TweenerCore<Quaternion, Quaternion, NoOptions> t, Quaternion current)
        {
            if (t.isFrom) { t.startValue = t.isRelative ? current * t.endValue : t.endValue; t.endValue = current; }
            else { t.startValue = current; if (t.isRelative) t.endValue = current * t.endValue; }
            t.changeValue = t.endValue;
        }

        public override void Apply(TweenerCore<Quaternion, Quaternion, NoOptions> t, float ratio) =>
            t.setter(Quaternion.SlerpUnclamped(t.startValue, t.endValue, ratio));

        public override float Length(TweenerCore<Quaternion, Quaternion, NoOptions> t) => Quaternion.Angle(t.startValue, t.endValue);
    }

    // Offsets from the start value at evenly spaced moments (shake, punch); the last offset is zero.
    internal sealed class OffsetsPlug : Plug<Vector3, Vector3[], Vector3ArrayOptions>
    {
        public static readonly OffsetsPlug I = new OffsetsPlug();

        public override void Setup(TweenerCore<Vector3, Vector3[], Vector3ArrayOptions> t, Vector3 current)
        {
            t.plugOptions.origin = current;
            t.startValue = t.endValue;
            t.changeValue = t.endValue;
        }

        public override void Apply(TweenerCore<Vector3, Vector3[], Vector3ArrayOptions> t, float ratio)
        {
            var offsets = t.endValue;
            Vector3 offset = Vector3.zero;
            if (offsets.Length > 0)
            {
                float r = ratio - (float)Math.Floor(ratio);
                if (ratio >= 1f && r == 0f) r = 1f;
                float f = r * offsets.Length;
                int i = Math.Min((int)f, offsets.Length - 1);
                Vector3 a = i == 0 ? Vector3.zero : offsets[i - 1];
                offset = Vector3.LerpUnclamped(a, offsets[i], f - i);
            }
            Vector3 v = t.plugOptions.origin + offset;
            if (t.plugOptions.snapping) v = new Vector3((float)Math.Round(v.x), (float)Math.Round(v.y), (float)Math.Round(v.z));
            t.setter(v);
        }

        public override float Length(TweenerCore<Vector3, Vector3[], Vector3ArrayOptions> t)
        {
            float len = 0f;
            Vector3 prev = Vector3.zero;
            foreach (var o in t.endValue) { len += (o - prev).magnitude; prev = o; }
            return len;
        }
    }
}

namespace DG.Tweening.Plugins.Options
{
    public struct NoOptions { }
    public struct FloatOptions { internal bool snapping; }
    public struct VectorOptions { internal AxisConstraint axisConstraint; internal bool snapping; }
    public struct ColorOptions { internal bool alphaOnly; }
    /// <summary>
    /// DOTween's QuaternionOptions also carries an axis constraint and an up vector. This stub
    /// keeps only the rotate mode, so EulerRotationPlug never limits a rotation to one axis.
    /// </summary>
    public struct QuaternionOptions { internal RotateMode rotateMode; }
    public struct PathOptions { internal PathMode mode; }
    /// <summary>
    /// DOTween's Vector3ArrayOptions also holds an axis constraint and a duration for each segment.
    /// This stub has neither, so OffsetsPlug spaces the offsets evenly in time. It adds origin,
    /// which OffsetsPlug.Setup fills with the value read at startup.
    /// </summary>
    public struct Vector3ArrayOptions { internal bool snapping; internal UnityEngine.Vector3 origin; }
}

namespace DG.Tweening
{
    /// <summary>
    /// DOTween also defines W = 16 for the fourth component. This stub stops at Z.
    /// </summary>
    internal enum AxisConstraint { None = 0, X = 2, Y = 4, Z = 8 }
    public enum RotateMode { Fast, FastBeyond360, WorldAxisAdd, LocalAxisAdd }
}
