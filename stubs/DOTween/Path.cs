// Stand-in for DOTween: paths through waypoints (straight or Catmull-Rom), travelled at constant speed by arc length.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// Builds a path from the target's position when the tween starts plus the waypoints, and
    /// samples it into a table of cumulative arc length per curve parameter. A tween ratio is
    /// turned into a point by a binary search in that table, so the motion keeps a constant speed.
    /// PathPlug builds the path at setup and reads a point on every update.
    /// </summary>
    public enum PathType { Linear, CatmullRom }
    /// <summary>
    /// Only Full3D is defined here, while DOTween's PathMode also has Ignore and the 2D modes.
    /// </summary>
    public enum PathMode { Full3D = 1 }
}

namespace DG.Tweening.Plugins.Core.PathCore
{
    public class Path
    {
        internal readonly PathType type;
        internal readonly Vector3[] waypoints;
        internal readonly int subdivisionsXSegment;
        internal Vector3[] points;
        internal float length;
        float[] m_sampleParam, m_sampleLength;

        internal Path(PathType type, Vector3[] waypoints, int subdivisionsXSegment)
        {
            this.type = type;
            this.waypoints = waypoints ?? new Vector3[0];
            this.subdivisionsXSegment = Math.Max(1, subdivisionsXSegment);
        }

        // The path starts from where the target is when the tween starts.
        internal void Build(Vector3 start, bool relative)
        {
            points = new Vector3[waypoints.Length + 1];
            points[0] = start;
            for (int i = 0; i < waypoints.Length; i++) points[i + 1] = relative ? start + waypoints[i] : waypoints[i];

            int segments = points.Length - 1;
            int steps = type == PathType.Linear ? 1 : subdivisionsXSegment;
            var param = new List<float> { 0f };
            var lens = new List<float> { 0f };
            Vector3 prev = points[0];
            float total = 0f;
            for (int s = 0; s < segments; s++)
                for (int k = 1; k <= steps; k++)
                {
                    float p = s + k / (float)steps;
                    Vector3 pt = At(p);
                    total += (pt - prev).magnitude;
                    prev = pt;
                    param.Add(p);
                    lens.Add(total);
                }
            m_sampleParam = param.ToArray();
            m_sampleLength = lens.ToArray();
            length = total;
        }

        // The point at `perc` (0..1) of the path's length.
        internal Vector3 Point(float perc)
        {
            if (points.Length == 1 || length <= 0f) return points[points.Length - 1];
            perc = Mathf.Clamp01(perc);
            float target = perc * length;
            int hi = Array.BinarySearch(m_sampleLength, target);
            if (hi >= 0) return At(m_sampleParam[hi]);
            hi = ~hi;
            if (hi >= m_sampleLength.Length) return points[points.Length - 1];
            int lo = hi - 1;
            float span = m_sampleLength[hi] - m_sampleLength[lo];
            float f = span > 0f ? (target - m_sampleLength[lo]) / span : 0f;
            return At(m_sampleParam[lo] + (m_sampleParam[hi] - m_sampleParam[lo]) * f);
        }

        // `p` = segment index + fraction within the segment.
        Vector3 At(float p)
        {
            int last = points.Length - 1;
            int s = Math.Min((int)p, last - 1);
            float t = p - s;
            Vector3 p1 = points[s], p2 = points[s + 1];
            if (type == PathType.Linear) return Vector3.LerpUnclamped(p1, p2, t);
            Vector3 p0 = s > 0 ? points[s - 1] : p1;
            Vector3 p3 = s + 2 <= last ? points[s + 2] : p2;
            float t2 = t * t, t3 = t2 * t;
            return 0.5f * (2f * p1 + (p2 - p0) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 + (3f * p1 - p0 - 3f * p2 + p3) * t3);
        }
    }

    internal sealed class PathPlug : Plug<Vector3, Path, PathOptions>
    {
        public static readonly PathPlug I = new PathPlug();

        public override void Setup(TweenerCore<Vector3, Path, PathOptions> t, Vector3 current)
        {
            t.endValue.Build(current, t.isRelative);
            t.startValue = t.changeValue = t.endValue;
        }

        public override void Apply(TweenerCore<Vector3, Path, PathOptions> t, float ratio) => t.setter(t.endValue.Point(ratio));
        public override float Length(TweenerCore<Vector3, Path, PathOptions> t) => t.endValue.length;
    }
}
