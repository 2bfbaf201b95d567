// Stand-in for Unity's AnimationCurve, Keyframe and WrapMode: keyed curves evaluated by Hermite interpolation with wrap modes.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Unity's enum also has Clamp, with the same value as Once.
    /// </summary>
    public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8 }

    /// <summary>
    /// Unity's Keyframe also carries inWeight, outWeight and weightedMode, but this stub has no
    /// weights, so every segment is evaluated as an unweighted Hermite curve.
    /// </summary>
    [Serializable]
    public struct Keyframe
    {
        [SerializeField] float m_Time;
        [SerializeField] float m_Value;
        [SerializeField] float m_InTangent;
        [SerializeField] float m_OutTangent;

        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
        public Keyframe(float time, float value, float inTangent, float outTangent) { m_Time = time; m_Value = value; m_InTangent = inTangent; m_OutTangent = outTangent; }

        public float time { get => m_Time; set => m_Time = value; }
        public float value { get => m_Value; set => m_Value = value; }
        public float inTangent { get => m_InTangent; set => m_InTangent = value; }
        public float outTangent { get => m_OutTangent; set => m_OutTangent = value; }
    }

    [Serializable]
    public class AnimationCurve : IEquatable<AnimationCurve>
    {
        [SerializeField] List<Keyframe> m_Curve = new List<Keyframe>();
        [SerializeField] WrapMode m_PreInfinity = WrapMode.ClampForever;
        [SerializeField] WrapMode m_PostInfinity = WrapMode.ClampForever;

        public AnimationCurve() { }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public Keyframe[] keys
        {
            get => m_Curve.ToArray();
            set
            {
                m_Curve = new List<Keyframe>(value ?? Array.Empty<Keyframe>());
                var sorted = new List<Keyframe>();
                foreach (var k in m_Curve) { int i = sorted.Count; while (i > 0 && sorted[i - 1].time > k.time) i--; sorted.Insert(i, k); }
                m_Curve = sorted;
            }
        }

        public Keyframe this[int index] => m_Curve[index];
        public int length => m_Curve.Count;
        public WrapMode preWrapMode { get => m_PreInfinity; set => m_PreInfinity = value; }
        public WrapMode postWrapMode { get => m_PostInfinity; set => m_PostInfinity = value; }

        public float Evaluate(float time)
        {
            int n = m_Curve.Count;
            if (n == 0) return 0f;
            if (n == 1) return m_Curve[0].value;
            float first = m_Curve[0].time, last = m_Curve[n - 1].time, span = last - first;
            if (time < first || time > last)
            {
                var mode = time < first ? m_PreInfinity : m_PostInfinity;
                if (mode == WrapMode.Loop && span > 0f) time = first + Mathf.Repeat(time - first, span);
                else if (mode == WrapMode.PingPong && span > 0f) time = first + Mathf.PingPong(time - first, span);
                else return time < first ? m_Curve[0].value : m_Curve[n - 1].value;
            }
            int lo = 0, hi = n - 1;
            while (hi - lo > 1) { int mid = (lo + hi) / 2; if (m_Curve[mid].time <= time) lo = mid; else hi = mid; }
            Keyframe k0 = m_Curve[lo], k1 = m_Curve[hi];
            float dt = k1.time - k0.time;
            if (dt <= 0f) return k1.value;
            float m0 = k0.outTangent * dt, m1 = k1.inTangent * dt;
            if (float.IsInfinity(m0) || float.IsInfinity(m1)) return k0.value;
            float s = (time - k0.time) / dt, s2 = s * s, s3 = s2 * s;
            return (2f * s3 - 3f * s2 + 1f) * k0.value + (s3 - 2f * s2 + s) * m0 + (s3 - s2) * m1 + (-2f * s3 + 3f * s2) * k1.value;
        }

        /// <summary>
        /// Unity also has AnimationCurve.Constant and EaseInOut and the AddKey, MoveKey and
        /// RemoveKey methods, and this stub has none of them.
        /// </summary>
        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
            float t = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, t), new Keyframe(timeEnd, valueEnd, t, 0f));
        }

        public override bool Equals(object o) => o is AnimationCurve c && Equals(c);

        public bool Equals(AnimationCurve other)
        {
            if (ReferenceEquals(other, null)) return false;
            if (ReferenceEquals(this, other)) return true;
            if (m_Curve.Count != other.m_Curve.Count || m_PreInfinity != other.m_PreInfinity || m_PostInfinity != other.m_PostInfinity) return false;
            for (int i = 0; i < m_Curve.Count; i++) if (!m_Curve[i].Equals(other.m_Curve[i])) return false;
            return true;
        }

        public override int GetHashCode() => m_Curve.Count;
    }
}
