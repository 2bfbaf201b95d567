// Stand-in for Unity's Quaternion: rotations with Unity's ZXY Euler order, 0..360 eulerAngles and F5 ToString.
using System;
using System.Globalization;

namespace UnityEngine
{
    [Serializable]
    public struct Quaternion : IEquatable<Quaternion>, IFormattable
    {
        public const float kEpsilon = 0.000001f;
        public float x;
        public float y;
        public float z;
        public float w;

        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

        public static Quaternion operator *(Quaternion lhs, Quaternion rhs) => new Quaternion(
            lhs.w * rhs.x + lhs.x * rhs.w + lhs.y * rhs.z - lhs.z * rhs.y,
            lhs.w * rhs.y + lhs.y * rhs.w + lhs.z * rhs.x - lhs.x * rhs.z,
            lhs.w * rhs.z + lhs.z * rhs.w + lhs.x * rhs.y - lhs.y * rhs.x,
            lhs.w * rhs.w - lhs.x * rhs.x - lhs.y * rhs.y - lhs.z * rhs.z);

        public static Vector3 operator *(Quaternion rotation, Vector3 point)
        {
            float x = rotation.x * 2f, y = rotation.y * 2f, z = rotation.z * 2f;
            float xx = rotation.x * x, yy = rotation.y * y, zz = rotation.z * z;
            float xy = rotation.x * y, xz = rotation.x * z, yz = rotation.y * z;
            float wx = rotation.w * x, wy = rotation.w * y, wz = rotation.w * z;
            return new Vector3(
                (1f - (yy + zz)) * point.x + (xy - wz) * point.y + (xz + wy) * point.z,
                (xy + wz) * point.x + (1f - (xx + zz)) * point.y + (yz - wx) * point.z,
                (xz - wy) * point.x + (yz + wx) * point.y + (1f - (xx + yy)) * point.z);
        }

        static bool IsEqualUsingDot(float dot) => dot > 1f - kEpsilon;
        public static float Dot(Quaternion a, Quaternion b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;

        public static float Angle(Quaternion a, Quaternion b)
        {
            float dot = Math.Min(Math.Abs(Dot(a, b)), 1f);
            return IsEqualUsingDot(dot) ? 0f : (float)Math.Acos(dot) * 2f * Mathf.Rad2Deg;
        }

        public static Quaternion Euler(float x, float y, float z)
        {
            double hx = x * Mathf.Deg2Rad * 0.5, hy = y * Mathf.Deg2Rad * 0.5, hz = z * Mathf.Deg2Rad * 0.5;
            var qx = new Quaternion((float)Math.Sin(hx), 0f, 0f, (float)Math.Cos(hx));
            var qy = new Quaternion(0f, (float)Math.Sin(hy), 0f, (float)Math.Cos(hy));
            var qz = new Quaternion(0f, 0f, (float)Math.Sin(hz), (float)Math.Cos(hz));
            return qy * qx * qz;
        }

        public static Quaternion Euler(Vector3 euler) => Euler(euler.x, euler.y, euler.z);

        public Vector3 eulerAngles
        {
            get
            {
                float xx = x * x, yy = y * y, zz = z * z;
                float m00 = 1f - 2f * (yy + zz), m01 = 2f * (x * y - w * z), m02 = 2f * (x * z + w * y);
                float m10 = 2f * (x * y + w * z), m11 = 1f - 2f * (xx + zz), m12 = 2f * (y * z - w * x);
                float m22 = 1f - 2f * (xx + yy);
                Vector3 v;
                if (m12 < 0.999f)
                {
                    if (m12 > -0.999f) v = new Vector3((float)Math.Asin(-m12), (float)Math.Atan2(m02, m22), (float)Math.Atan2(m10, m11));
                    else v = new Vector3((float)Math.PI * 0.5f, (float)Math.Atan2(m01, m00), 0f);
                }
                else v = new Vector3(-(float)Math.PI * 0.5f, (float)Math.Atan2(-m01, m00), 0f);
                return new Vector3(MakePositive(v.x * Mathf.Rad2Deg), MakePositive(v.y * Mathf.Rad2Deg), MakePositive(v.z * Mathf.Rad2Deg));
            }
            set => this = Euler(value);
        }

        static float MakePositive(float deg) => deg < -0.0001f ? deg + 360f : deg > 360f - 0.0001f ? deg - 360f : deg;

        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            float mag = axis.magnitude;
            if (mag < 0.000001f) return identity;
            double half = angle * Mathf.Deg2Rad * 0.5;
            float s = (float)Math.Sin(half) / mag;
            return new Quaternion(axis.x * s, axis.y * s, axis.z * s, (float)Math.Cos(half));
        }

        internal static Quaternion FromMatrix(float m00, float m01, float m02, float m10, float m11, float m12, float m20, float m21, float m22)
        {
            float trace = m00 + m11 + m22;
            Quaternion q;
            if (trace > 0f)
            {
                float s = (float)Math.Sqrt(trace + 1f) * 2f;
                q = new Quaternion((m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s, 0.25f * s);
            }
            else if (m00 > m11 && m00 > m22)
            {
                float s = (float)Math.Sqrt(1f + m00 - m11 - m22) * 2f;
                q = new Quaternion(0.25f * s, (m01 + m10) / s, (m02 + m20) / s, (m21 - m12) / s);
            }
            else if (m11 > m22)
            {
                float s = (float)Math.Sqrt(1f + m11 - m00 - m22) * 2f;
                q = new Quaternion((m01 + m10) / s, 0.25f * s, (m12 + m21) / s, (m02 - m20) / s);
            }
            else
            {
                float s = (float)Math.Sqrt(1f + m22 - m00 - m11) * 2f;
                q = new Quaternion((m02 + m20) / s, (m12 + m21) / s, 0.25f * s, (m10 - m01) / s);
            }
            return Normalize(q);
        }

        public static Quaternion LookRotation(Vector3 forward) => LookRotation(forward, Vector3.up);

        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
        {
            float fm = forward.magnitude;
            // Unity logs a "Look rotation viewing vector is zero" message before returning
            // identity; this stub returns identity without any message.
            if (fm < Vector3.kEpsilon) return identity;
            var z = forward / fm;
            var xa = Vector3.Cross(upwards, z);
            float xm = xa.magnitude;
            if (xm < Vector3.kEpsilon) return FromToRotation(Vector3.forward, z);
            xa /= xm;
            var ya = Vector3.Cross(z, xa);
            return FromMatrix(xa.x, ya.x, z.x, xa.y, ya.y, z.y, xa.z, ya.z, z.z);
        }

        public static Quaternion FromToRotation(Vector3 fromDirection, Vector3 toDirection)
        {
            var from = fromDirection.normalized; var to = toDirection.normalized;
            if (from == Vector3.zero || to == Vector3.zero) return identity;
            float e = Vector3.Dot(from, to);
            if (e > 1f - 0.000001f) return identity;
            if (e < -1f + 0.000001f)
            {
                float ax = Math.Abs(from.x), ay = Math.Abs(from.y), az = Math.Abs(from.z);
                var xv = ax < ay ? (ax < az ? Vector3.right : Vector3.forward) : (ay < az ? Vector3.up : Vector3.forward);
                var u = xv - from; var v = xv - to;
                float c1 = 2f / Vector3.Dot(u, u), c2 = 2f / Vector3.Dot(v, v), c3 = c1 * c2 * Vector3.Dot(u, v);
                var m = new float[3, 3];
                for (int i = 0; i < 3; i++)
                    for (int j = 0; j < 3; j++)
                        m[i, j] = -c1 * u[i] * u[j] - c2 * v[i] * v[j] + c3 * v[i] * u[j] + (i == j ? 1f : 0f);
                return FromMatrix(m[0, 0], m[0, 1], m[0, 2], m[1, 0], m[1, 1], m[1, 2], m[2, 0], m[2, 1], m[2, 2]);
            }
            var c = Vector3.Cross(from, to);
            return Normalize(new Quaternion(c.x, c.y, c.z, 1f + e));
        }

        public static Quaternion Inverse(Quaternion rotation) => new Quaternion(-rotation.x, -rotation.y, -rotation.z, rotation.w);

        public static Quaternion Normalize(Quaternion q)
        {
            float mag = (float)Math.Sqrt(Dot(q, q));
            return mag < Mathf.Epsilon ? identity : new Quaternion(q.x / mag, q.y / mag, q.z / mag, q.w / mag);
        }

        public static Quaternion Lerp(Quaternion a, Quaternion b, float t) => LerpUnclamped(a, b, Mathf.Clamp01(t));

        public static Quaternion LerpUnclamped(Quaternion a, Quaternion b, float t)
        {
            if (Dot(a, b) < 0f) b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
            return Normalize(new Quaternion(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t, a.w + (b.w - a.w) * t));
        }

        public static Quaternion SlerpUnclamped(Quaternion a, Quaternion b, float t)
        {
            float dot = Dot(a, b);
            if (dot < 0f) { dot = -dot; b = new Quaternion(-b.x, -b.y, -b.z, -b.w); }
            if (dot >= 0.95f) return LerpUnclamped(a, b, t);
            double angle = Math.Acos(dot), inv = 1.0 / Math.Sin(angle);
            float sa = (float)(Math.Sin(angle * (1 - t)) * inv), sb = (float)(Math.Sin(angle * t) * inv);
            return new Quaternion(a.x * sa + b.x * sb, a.y * sa + b.y * sb, a.z * sa + b.z * sb, a.w * sa + b.w * sb);
        }

        public override bool Equals(object other) => other is Quaternion q && Equals(q);
        /// <summary>
        /// Compares with ==, so two quaternions holding NaN are never equal here, while Unity
        /// compares each component with float.Equals, which counts NaN as equal to NaN.
        /// </summary>
        public bool Equals(Quaternion other) => x == other.x && y == other.y && z == other.z && w == other.w;
        public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2) ^ (w.GetHashCode() >> 1);

        public override string ToString() => ToString(null, null);
        public string ToString(string format, IFormatProvider formatProvider)
        {
            if (string.IsNullOrEmpty(format)) format = "F5";
            formatProvider ??= CultureInfo.InvariantCulture.NumberFormat;
            return $"({x.ToString(format, formatProvider)}, {y.ToString(format, formatProvider)}, {z.ToString(format, formatProvider)}, {w.ToString(format, formatProvider)})";
        }
    }
}
