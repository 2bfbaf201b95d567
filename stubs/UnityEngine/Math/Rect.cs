// Stand-in for Unity's Rect, RectInt and RectOffset: 2D rectangles with Unity's edge setters, Contains and Overlaps.
using System;
using System.Globalization;

namespace UnityEngine
{
    [Serializable]
    public struct Rect : IEquatable<Rect>, IFormattable
    {
        [SerializeField] float m_XMin;
        [SerializeField] float m_YMin;
        [SerializeField] float m_Width;
        [SerializeField] float m_Height;

        public Rect(float x, float y, float width, float height) { m_XMin = x; m_YMin = y; m_Width = width; m_Height = height; }
        public Rect(Vector2 position, Vector2 size) : this(position.x, position.y, size.x, size.y) { }
        public Rect(Rect source) : this(source.m_XMin, source.m_YMin, source.m_Width, source.m_Height) { }

        public static Rect zero => new Rect(0f, 0f, 0f, 0f);
        public static Rect MinMaxRect(float xmin, float ymin, float xmax, float ymax) => new Rect(xmin, ymin, xmax - xmin, ymax - ymin);
        public void Set(float x, float y, float width, float height) { m_XMin = x; m_YMin = y; m_Width = width; m_Height = height; }

        public float x { get => m_XMin; set => m_XMin = value; }
        public float y { get => m_YMin; set => m_YMin = value; }
        public float width { get => m_Width; set => m_Width = value; }
        public float height { get => m_Height; set => m_Height = value; }
        public Vector2 position { get => new Vector2(m_XMin, m_YMin); set { m_XMin = value.x; m_YMin = value.y; } }
        public Vector2 size { get => new Vector2(m_Width, m_Height); set { m_Width = value.x; m_Height = value.y; } }
        public Vector2 center { get => new Vector2(x + m_Width / 2f, y + m_Height / 2f); set { m_XMin = value.x - m_Width / 2f; m_YMin = value.y - m_Height / 2f; } }
        public Vector2 min { get => new Vector2(xMin, yMin); set { xMin = value.x; yMin = value.y; } }
        public Vector2 max { get => new Vector2(xMax, yMax); set { xMax = value.x; yMax = value.y; } }
        public float xMin { get => m_XMin; set { float oldxmax = xMax; m_XMin = value; m_Width = oldxmax - m_XMin; } }
        public float yMin { get => m_YMin; set { float oldymax = yMax; m_YMin = value; m_Height = oldymax - m_YMin; } }
        public float xMax { get => m_Width + m_XMin; set => m_Width = value - m_XMin; }
        public float yMax { get => m_Height + m_YMin; set => m_Height = value - m_YMin; }

        public bool Contains(Vector2 point) => point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
        public bool Contains(Vector3 point) => point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
        public bool Contains(Vector3 point, bool allowInverse) => allowInverse ? OrderMinMax(this).Contains(point) : Contains(point);

        static Rect OrderMinMax(Rect r)
        {
            if (r.xMin > r.xMax) { float t = r.xMin; r.xMin = r.xMax; r.xMax = t; }
            if (r.yMin > r.yMax) { float t = r.yMin; r.yMin = r.yMax; r.yMax = t; }
            return r;
        }

        public bool Overlaps(Rect other) => other.xMax > xMin && other.xMin < xMax && other.yMax > yMin && other.yMin < yMax;
        public bool Overlaps(Rect other, bool allowInverse) => allowInverse ? OrderMinMax(this).Overlaps(OrderMinMax(other)) : Overlaps(other);

        public static Vector2 NormalizedToPoint(Rect r, Vector2 n) => new Vector2(Mathf.Lerp(r.x, r.xMax, n.x), Mathf.Lerp(r.y, r.yMax, n.y));
        public static Vector2 PointToNormalized(Rect r, Vector2 p) => new Vector2(Mathf.InverseLerp(r.x, r.xMax, p.x), Mathf.InverseLerp(r.y, r.yMax, p.y));

        public static bool operator ==(Rect lhs, Rect rhs) => lhs.x == rhs.x && lhs.y == rhs.y && lhs.width == rhs.width && lhs.height == rhs.height;
        public static bool operator !=(Rect lhs, Rect rhs) => !(lhs == rhs);
        public override bool Equals(object other) => other is Rect r && this == r;
        public bool Equals(Rect other) => this == other;
        public override int GetHashCode() => x.GetHashCode() ^ (width.GetHashCode() << 2) ^ (y.GetHashCode() >> 2) ^ (height.GetHashCode() >> 1);

        public override string ToString() => ToString(null, null);
        public string ToString(string format) => ToString(format, null);
        public string ToString(string format, IFormatProvider formatProvider)
        {
            if (string.IsNullOrEmpty(format)) format = "F2";
            formatProvider ??= CultureInfo.InvariantCulture.NumberFormat;
            return $"(x:{x.ToString(format, formatProvider)}, y:{y.ToString(format, formatProvider)}, width:{width.ToString(format, formatProvider)}, height:{height.ToString(format, formatProvider)})";
        }
    }

    [Serializable]
    public struct RectInt : IEquatable<RectInt>
    {
        [SerializeField] int m_XMin, m_YMin, m_Width, m_Height;

        public RectInt(int xMin, int yMin, int width, int height) { m_XMin = xMin; m_YMin = yMin; m_Width = width; m_Height = height; }
        public RectInt(Vector2Int position, Vector2Int size) : this(position.x, position.y, size.x, size.y) { }

        public int x { get => m_XMin; set => m_XMin = value; }
        public int y { get => m_YMin; set => m_YMin = value; }
        public int width { get => m_Width; set => m_Width = value; }
        public int height { get => m_Height; set => m_Height = value; }
        public Vector2 center => new Vector2(x + m_Width / 2f, y + m_Height / 2f);
        public Vector2Int position { get => new Vector2Int(m_XMin, m_YMin); set { m_XMin = value.x; m_YMin = value.y; } }
        public Vector2Int size { get => new Vector2Int(m_Width, m_Height); set { m_Width = value.x; m_Height = value.y; } }
        public Vector2Int min { get => new Vector2Int(xMin, yMin); set { xMin = value.x; yMin = value.y; } }
        public Vector2Int max { get => new Vector2Int(xMax, yMax); set { xMax = value.x; yMax = value.y; } }
        public int xMin { get => Math.Min(m_XMin, m_XMin + m_Width); set { int oldxmax = xMax; m_XMin = value; m_Width = oldxmax - m_XMin; } }
        public int yMin { get => Math.Min(m_YMin, m_YMin + m_Height); set { int oldymax = yMax; m_YMin = value; m_Height = oldymax - m_YMin; } }
        public int xMax { get => Math.Max(m_XMin, m_XMin + m_Width); set => m_Width = value - m_XMin; }
        public int yMax { get => Math.Max(m_YMin, m_YMin + m_Height); set => m_Height = value - m_YMin; }

        public void SetMinMax(Vector2Int minPosition, Vector2Int maxPosition) { min = minPosition; max = maxPosition; }
        public bool Contains(Vector2Int p) => p.x >= xMin && p.y >= yMin && p.x < xMax && p.y < yMax;
        public bool Overlaps(RectInt other) => other.xMin < xMax && other.xMax > xMin && other.yMin < yMax && other.yMax > yMin;

        public void ClampToBounds(RectInt bounds)
        {
            position = new Vector2Int(Math.Max(Math.Min(bounds.xMax, position.x), bounds.xMin), Math.Max(Math.Min(bounds.yMax, position.y), bounds.yMin));
            size = new Vector2Int(Math.Min(bounds.xMax - position.x, size.x), Math.Min(bounds.yMax - position.y, size.y));
        }

        public static bool operator ==(RectInt a, RectInt b) => a.m_XMin == b.m_XMin && a.m_YMin == b.m_YMin && a.m_Width == b.m_Width && a.m_Height == b.m_Height;
        public static bool operator !=(RectInt a, RectInt b) => !(a == b);
        public override bool Equals(object other) => other is RectInt r && this == r;
        public bool Equals(RectInt other) => this == other;
        public override int GetHashCode() => HashCode.Combine(m_XMin, m_YMin, m_Width, m_Height);
        public override string ToString() => $"(x:{x}, y:{y}, width:{width}, height:{height})";
    }

    [Serializable]
    public class RectOffset
    {
        [SerializeField] int m_Left, m_Right, m_Top, m_Bottom;

        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { m_Left = left; m_Right = right; m_Top = top; m_Bottom = bottom; }

        public int left { get => m_Left; set => m_Left = value; }
        public int right { get => m_Right; set => m_Right = value; }
        public int top { get => m_Top; set => m_Top = value; }
        public int bottom { get => m_Bottom; set => m_Bottom = value; }
        public int horizontal => m_Left + m_Right;
        public int vertical => m_Top + m_Bottom;

        public Rect Add(Rect rect) => new Rect(rect.x - m_Left, rect.y - m_Top, rect.width + horizontal, rect.height + vertical);
        public Rect Remove(Rect rect) => new Rect(rect.x + m_Left, rect.y + m_Top, rect.width - horizontal, rect.height - vertical);
        public override string ToString() => $"RectOffset (l:{m_Left} r:{m_Right} t:{m_Top} b:{m_Bottom})";
    }
}
