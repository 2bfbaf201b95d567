// Stand-in for Unity's Random: a seeded Xorshift128 stream like Unity's, with Range, value and unit shapes.
using System;

namespace UnityEngine
{
    public static class Random
    {
        [Serializable]
        public struct State
        {
            [SerializeField] internal int s0;
            [SerializeField] internal int s1;
            [SerializeField] internal int s2;
            [SerializeField] internal int s3;
        }

        static uint s_x, s_y, s_z, s_w;
        static int s_seed;

        static Random() => InitState((int)DateTime.Now.Ticks);

        public static void InitState(int seed)
        {
            s_seed = seed;
            s_x = (uint)seed;
            s_y = s_x * 1812433253u + 1u;
            s_z = s_y * 1812433253u + 1u;
            s_w = s_z * 1812433253u + 1u;
        }

        public static State state
        {
            get => new State { s0 = (int)s_x, s1 = (int)s_y, s2 = (int)s_z, s3 = (int)s_w };
            set { s_x = (uint)value.s0; s_y = (uint)value.s1; s_z = (uint)value.s2; s_w = (uint)value.s3; }
        }

        static uint NextUInt()
        {
            uint t = s_x ^ (s_x << 11);
            s_x = s_y; s_y = s_z; s_z = s_w;
            return s_w = s_w ^ (s_w >> 19) ^ t ^ (t >> 8);
        }

        public static float value => (NextUInt() & 0x7FFFFFu) / 8388607f;

        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive < maxExclusive) return (int)(minInclusive + (long)(NextUInt() % (uint)((long)maxExclusive - minInclusive)));
            if (minInclusive > maxExclusive) return (int)(minInclusive - (long)(NextUInt() % (uint)((long)minInclusive - maxExclusive)));
            return minInclusive;
        }

        [Obsolete("Use Random.Range instead")]
        public static int RandomRange(int min, int max) => Range(min, max);

        public static Vector2 insideUnitCircle
        {
            get
            {
                float angle = value * Mathf.PI * 2f, r = Mathf.Sqrt(value);
                return new Vector2(r * Mathf.Cos(angle), r * Mathf.Sin(angle));
            }
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                float z = Range(-1f, 1f), angle = value * Mathf.PI * 2f, r = Mathf.Sqrt(Math.Max(0f, 1f - z * z));
                return new Vector3(r * Mathf.Cos(angle), r * Mathf.Sin(angle), z);
            }
        }
    }
}
