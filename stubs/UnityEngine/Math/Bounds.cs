// Stand-in for Unity's Bounds and BoundsInt: axis-aligned boxes with Encapsulate, Contains, Intersects and ray tests.
using System;
using System.Globalization;

namespace UnityEngine
{
    [Serializable]
    public struct Bounds : IEquatable<Bounds>, IFormattable
    {
        [SerializeField] Vector3 m_Center;
        [SerializeField] Vector3 m_Extents;

        public Bounds(Vector3 center, Vector3 size) { m_Center = center; m_Extents = size * 0.5f; }

        public Vector3 center { get => m_Center; set => m_Center = value; }
        public Vector3 size { get => m_Extents * 2f; set => m_Extents = value * 0.5f; }
        public Vector3 extents { get => m_Extents; set => m_Extents = value; }
        public Vector3 min { get => center - extents; set => SetMinMax(value, max); }
        public Vector3 max { get => center + extents; set => SetMinMax(min, value); }

        public void SetMinMax(Vector3 min, Vector3 max) { extents = (max - min) * 0.5f; center = min + extents; }
        public void Encapsulate(Vector3 point) => SetMinMax(Vector3.Min(min, point), Vector3.Max(max, point));
        public void Encapsulate(Bounds bounds) { Encapsulate(bounds.center - bounds.extents); Encapsulate(bounds.center + bounds.extents); }
        public void Expand(float amount) { amount *= 0.5f; extents += new Vector3(amount, amount, amount); }
        public void Expand(Vector3 amount) => extents += amount * 0.5f;

        public bool Intersects(Bounds b)
        {
            Vector3 mn = min, mx = max, bmn = b.min, bmx = b.max;
            return mn.x <= bmx.x && mx.x >= bmn.x && mn.y <= bmx.y && mx.y >= bmn.y && mn.z <= bmx.z && mx.z >= bmn.z;
        }

        public bool Contains(Vector3 p)
        {
            Vector3 mn = min, mx = max;
            return p.x >= mn.x && p.x <= mx.x && p.y >= mn.y && p.y <= mx.y && p.z >= mn.z && p.z <= mx.z;
        }

        public Vector3 ClosestPoint(Vector3 p)
        {
            Vector3 mn = min, mx = max;
            return new Vector3(Mathf.Clamp(p.x, mn.x, mx.x), Mathf.Clamp(p.y, mn.y, mx.y), Mathf.Clamp(p.z, mn.z, mx.z));
        }

        public float SqrDistance(Vector3 point) => (ClosestPoint(point) - point).sqrMagnitude;
        public bool IntersectRay(Ray ray) => IntersectRay(ray, out _);

        public bool IntersectRay(Ray ray, out float distance)
        {
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            Vector3 mn = min, mx = max, o = ray.origin, d = ray.direction;
            distance = 0f;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-12f)
                {
                    if (o[i] < mn[i] || o[i] > mx[i]) return false;
                    continue;
                }
                float t1 = (mn[i] - o[i]) / d[i], t2 = (mx[i] - o[i]) / d[i];
                if (t1 > t2) (t1, t2) = (t2, t1);
                tmin = Math.Max(tmin, t1);
                tmax = Math.Min(tmax, t2);
                if (tmin > tmax) return false;
            }
            if (tmax < 0f) return false;
            distance = tmin;
            return true;
        }

        public static bool operator ==(Bounds lhs, Bounds rhs) => lhs.center == rhs.center && lhs.extents == rhs.extents;
        public static bool operator !=(Bounds lhs, Bounds rhs) => !(lhs == rhs);
        public override bool Equals(object other) => other is Bounds b && Equals(b);
        public bool Equals(Bounds other) => center.Equals(other.center) && extents.Equals(other.extents);
        public override int GetHashCode() => center.GetHashCode() ^ (extents.GetHashCode() << 2);

        public override string ToString() => ToString(null, null);
        public string ToString(string format) => ToString(format, null);
        public string ToString(string format, IFormatProvider formatProvider)
        {
            if (string.IsNullOrEmpty(format)) format = "F2";
            formatProvider ??= CultureInfo.InvariantCulture.NumberFormat;
            return $"Center: {m_Center.ToString(format, formatProvider)}, Extents: {m_Extents.ToString(format, formatProvider)}";
        }
    }

    [Serializable]
    public struct BoundsInt : IEquatable<BoundsInt>
    {
        [SerializeField] Vector3Int m_Position;
        [SerializeField] Vector3Int m_Size;

        public BoundsInt(int xMin, int yMin, int zMin, int sizeX, int sizeY, int sizeZ)
        { m_Position = new Vector3Int(xMin, yMin, zMin); m_Size = new Vector3Int(sizeX, sizeY, sizeZ); }
        public BoundsInt(Vector3Int position, Vector3Int size) { m_Position = position; m_Size = size; }

        public Vector3Int position { get => m_Position; set => m_Position = value; }
        public Vector3Int size { get => m_Size; set => m_Size = value; }
        public int x { get => m_Position.x; set => m_Position.x = value; }
        public int y { get => m_Position.y; set => m_Position.y = value; }
        public int z { get => m_Position.z; set => m_Position.z = value; }
        public Vector3 center => new Vector3(x + m_Size.x / 2f, y + m_Size.y / 2f, z + m_Size.z / 2f);
        public Vector3Int min { get => new Vector3Int(xMin, yMin, zMin); set { xMin = value.x; yMin = value.y; zMin = value.z; } }
        public Vector3Int max { get => new Vector3Int(xMax, yMax, zMax); set { xMax = value.x; yMax = value.y; zMax = value.z; } }
        public int xMin { get => Math.Min(m_Position.x, m_Position.x + m_Size.x); set { int oldxmax = xMax; m_Position.x = value; m_Size.x = oldxmax - m_Position.x; } }
        public int yMin { get => Math.Min(m_Position.y, m_Position.y + m_Size.y); set { int oldymax = yMax; m_Position.y = value; m_Size.y = oldymax - m_Position.y; } }
        public int zMin { get => Math.Min(m_Position.z, m_Position.z + m_Size.z); set { int oldzmax = zMax; m_Position.z = value; m_Size.z = oldzmax - m_Position.z; } }
        public int xMax { get => Math.Max(m_Position.x, m_Position.x + m_Size.x); set => m_Size.x = value - m_Position.x; }
        public int yMax { get => Math.Max(m_Position.y, m_Position.y + m_Size.y); set => m_Size.y = value - m_Position.y; }
        public int zMax { get => Math.Max(m_Position.z, m_Position.z + m_Size.z); set => m_Size.z = value - m_Position.z; }

        public void SetMinMax(Vector3Int minPosition, Vector3Int maxPosition) { min = minPosition; max = maxPosition; }
        public bool Contains(Vector3Int p) => p.x >= xMin && p.y >= yMin && p.z >= zMin && p.x < xMax && p.y < yMax && p.z < zMax;

        public void ClampToBounds(BoundsInt bounds)
        {
            position = Vector3Int.Max(Vector3Int.Min(bounds.max, position), bounds.min);
            size = new Vector3Int(Math.Min(bounds.xMax - position.x, size.x), Math.Min(bounds.yMax - position.y, size.y), Math.Min(bounds.zMax - position.z, size.z));
        }

        public static bool operator ==(BoundsInt lhs, BoundsInt rhs) => lhs.m_Position == rhs.m_Position && lhs.m_Size == rhs.m_Size;
        public static bool operator !=(BoundsInt lhs, BoundsInt rhs) => !(lhs == rhs);
        public override bool Equals(object other) => other is BoundsInt b && this == b;
        public bool Equals(BoundsInt other) => this == other;
        public override int GetHashCode() => m_Position.GetHashCode() ^ (m_Size.GetHashCode() << 2);
        public override string ToString() => $"Position: {m_Position}, Size: {m_Size}";
    }
}
