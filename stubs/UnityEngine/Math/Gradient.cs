// Stand-in for Unity's Gradient, GradientColorKey, GradientAlphaKey and GradientMode: holders of colour and alpha keys.
using System;

namespace UnityEngine
{
    /// <summary>
    /// This enum has no members in this stub, unlike Unity's GradientMode with Blend and Fixed, so
    /// mode here holds only cast numbers such as the default 0.
    /// </summary>
    public enum GradientMode { }

    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    [Serializable]
    public class Gradient : IEquatable<Gradient>
    {
        [SerializeField] GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        [SerializeField] GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public GradientMode mode { get; set; }

        public GradientColorKey[] colorKeys
        {
            get => (GradientColorKey[])m_ColorKeys.Clone();
            set { m_ColorKeys = (GradientColorKey[])value.Clone(); Array.Sort(m_ColorKeys, (p, q) => p.time.CompareTo(q.time)); }
        }

        public GradientAlphaKey[] alphaKeys
        {
            get => (GradientAlphaKey[])m_AlphaKeys.Clone();
            set { m_AlphaKeys = (GradientAlphaKey[])value.Clone(); Array.Sort(m_AlphaKeys, (p, q) => p.time.CompareTo(q.time)); }
        }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys) { this.colorKeys = colorKeys; this.alphaKeys = alphaKeys; }

        public override bool Equals(object o) => o is Gradient g && Equals(g);

        public bool Equals(Gradient other)
        {
            if (ReferenceEquals(other, null)) return false;
            if (ReferenceEquals(this, other)) return true;
            if (mode != other.mode || m_ColorKeys.Length != other.m_ColorKeys.Length || m_AlphaKeys.Length != other.m_AlphaKeys.Length) return false;
            for (int i = 0; i < m_ColorKeys.Length; i++) if (!m_ColorKeys[i].Equals(other.m_ColorKeys[i])) return false;
            for (int i = 0; i < m_AlphaKeys.Length; i++) if (!m_AlphaKeys[i].Equals(other.m_AlphaKeys[i])) return false;
            return true;
        }

        public override int GetHashCode() => m_ColorKeys.Length ^ (m_AlphaKeys.Length << 4);
    }
}
