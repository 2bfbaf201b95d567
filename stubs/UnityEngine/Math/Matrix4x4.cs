// Stand-in for Unity's Matrix4x4: column-major 4x4 transforms (TRS, rotation, inverse) with Unity's index order.
using System;
using System.Globalization;

namespace UnityEngine
{
    [Serializable]
    public struct Matrix4x4 : IEquatable<Matrix4x4>, IFormattable
    {
        public float m00, m10, m20, m30;
        public float m01, m11, m21, m31;
        public float m02, m12, m22, m32;
        public float m03, m13, m23, m33;

        public float this[int row, int column] { get => this[row + column * 4]; set => this[row + column * 4] = value; }

        public float this[int index]
        {
            get => index switch
            {
                0 => m00, 1 => m10, 2 => m20, 3 => m30, 4 => m01, 5 => m11, 6 => m21, 7 => m31,
                8 => m02, 9 => m12, 10 => m22, 11 => m32, 12 => m03, 13 => m13, 14 => m23, 15 => m33,
                _ => throw new IndexOutOfRangeException("Invalid matrix index!")
            };
            set
            {
                switch (index)
                {
                    case 0: m00 = value; break; case 1: m10 = value; break; case 2: m20 = value; break; case 3: m30 = value; break;
                    case 4: m01 = value; break; case 5: m11 = value; break; case 6: m21 = value; break; case 7: m31 = value; break;
                    case 8: m02 = value; break; case 9: m12 = value; break; case 10: m22 = value; break; case 11: m32 = value; break;
                    case 12: m03 = value; break; case 13: m13 = value; break; case 14: m23 = value; break; case 15: m33 = value; break;
                    default: throw new IndexOutOfRangeException("Invalid matrix index!");
                }
            }
        }

        public static Matrix4x4 zero => new Matrix4x4();
        public static Matrix4x4 identity => new Matrix4x4 { m00 = 1f, m11 = 1f, m22 = 1f, m33 = 1f };

        public Vector4 GetColumn(int index) => new Vector4(this[0, index], this[1, index], this[2, index], this[3, index]);

        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
        {
            var r = new Matrix4x4();
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    r[i, j] = a[i, 0] * b[0, j] + a[i, 1] * b[1, j] + a[i, 2] * b[2, j] + a[i, 3] * b[3, j];
            return r;
        }

        public static Vector4 operator *(Matrix4x4 m, Vector4 v) => new Vector4(
            m.m00 * v.x + m.m01 * v.y + m.m02 * v.z + m.m03 * v.w,
            m.m10 * v.x + m.m11 * v.y + m.m12 * v.z + m.m13 * v.w,
            m.m20 * v.x + m.m21 * v.y + m.m22 * v.z + m.m23 * v.w,
            m.m30 * v.x + m.m31 * v.y + m.m32 * v.z + m.m33 * v.w);

        public Vector3 MultiplyPoint3x4(Vector3 p) => new Vector3(
            m00 * p.x + m01 * p.y + m02 * p.z + m03,
            m10 * p.x + m11 * p.y + m12 * p.z + m13,
            m20 * p.x + m21 * p.y + m22 * p.z + m23);

        public Vector3 MultiplyVector(Vector3 v) => new Vector3(
            m00 * v.x + m01 * v.y + m02 * v.z,
            m10 * v.x + m11 * v.y + m12 * v.z,
            m20 * v.x + m21 * v.y + m22 * v.z);

        public static Matrix4x4 Rotate(Quaternion q)
        {
            float x = q.x * 2f, y = q.y * 2f, z = q.z * 2f;
            float xx = q.x * x, yy = q.y * y, zz = q.z * z, xy = q.x * y, xz = q.x * z, yz = q.y * z;
            float wx = q.w * x, wy = q.w * y, wz = q.w * z;
            return new Matrix4x4
            {
                m00 = 1f - (yy + zz), m10 = xy + wz, m20 = xz - wy,
                m01 = xy - wz, m11 = 1f - (xx + zz), m21 = yz + wx,
                m02 = xz + wy, m12 = yz - wx, m22 = 1f - (xx + yy),
                m33 = 1f
            };
        }

        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            var m = Rotate(q);
            m.m00 *= s.x; m.m10 *= s.x; m.m20 *= s.x;
            m.m01 *= s.y; m.m11 *= s.y; m.m21 *= s.y;
            m.m02 *= s.z; m.m12 *= s.z; m.m22 *= s.z;
            m.m03 = pos.x; m.m13 = pos.y; m.m23 = pos.z;
            return m;
        }

        public Matrix4x4 inverse
        {
            get
            {
                float s0 = m00 * m11 - m10 * m01, s1 = m00 * m12 - m10 * m02, s2 = m00 * m13 - m10 * m03;
                float s3 = m01 * m12 - m11 * m02, s4 = m01 * m13 - m11 * m03, s5 = m02 * m13 - m12 * m03;
                float c5 = m22 * m33 - m32 * m23, c4 = m21 * m33 - m31 * m23, c3 = m21 * m32 - m31 * m22;
                float c2 = m20 * m33 - m30 * m23, c1 = m20 * m32 - m30 * m22, c0 = m20 * m31 - m30 * m21;
                float det = s0 * c5 - s1 * c4 + s2 * c3 + s3 * c2 - s4 * c1 + s5 * c0;
                if (det == 0f) return zero;
                float k = 1f / det;
                return new Matrix4x4
                {
                    m00 = (m11 * c5 - m12 * c4 + m13 * c3) * k, m01 = (-m01 * c5 + m02 * c4 - m03 * c3) * k,
                    m02 = (m31 * s5 - m32 * s4 + m33 * s3) * k, m03 = (-m21 * s5 + m22 * s4 - m23 * s3) * k,
                    m10 = (-m10 * c5 + m12 * c2 - m13 * c1) * k, m11 = (m00 * c5 - m02 * c2 + m03 * c1) * k,
                    m12 = (-m30 * s5 + m32 * s2 - m33 * s1) * k, m13 = (m20 * s5 - m22 * s2 + m23 * s1) * k,
                    m20 = (m10 * c4 - m11 * c2 + m13 * c0) * k, m21 = (-m00 * c4 + m01 * c2 - m03 * c0) * k,
                    m22 = (m30 * s4 - m31 * s2 + m33 * s0) * k, m23 = (-m20 * s4 + m21 * s2 - m23 * s0) * k,
                    m30 = (-m10 * c3 + m11 * c1 - m12 * c0) * k, m31 = (m00 * c3 - m01 * c1 + m02 * c0) * k,
                    m32 = (-m30 * s3 + m31 * s1 - m32 * s0) * k, m33 = (m20 * s3 - m21 * s1 + m22 * s0) * k
                };
            }
        }

        public override bool Equals(object other) => other is Matrix4x4 m && Equals(m);
        public bool Equals(Matrix4x4 other)
            => GetColumn(0).Equals(other.GetColumn(0)) && GetColumn(1).Equals(other.GetColumn(1)) && GetColumn(2).Equals(other.GetColumn(2)) && GetColumn(3).Equals(other.GetColumn(3));
        public override int GetHashCode() => GetColumn(0).GetHashCode() ^ (GetColumn(1).GetHashCode() << 2) ^ (GetColumn(2).GetHashCode() >> 2) ^ (GetColumn(3).GetHashCode() >> 1);

        public override string ToString() => ToString(null, null);
        public string ToString(string format, IFormatProvider formatProvider)
        {
            if (string.IsNullOrEmpty(format)) format = "F5";
            formatProvider ??= CultureInfo.InvariantCulture.NumberFormat;
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < 4; i++)
                sb.Append(this[i, 0].ToString(format, formatProvider)).Append('\t').Append(this[i, 1].ToString(format, formatProvider)).Append('\t')
                  .Append(this[i, 2].ToString(format, formatProvider)).Append('\t').Append(this[i, 3].ToString(format, formatProvider)).Append('\n');
            return sb.ToString();
        }
    }
}
