/*
 * Wraps a seeded System.Random so that the same seed yields the same sequence of float and int
 * values.
 */
using System;

namespace Season4
{
    public class MyRandom
    {
        System.Random _rd;
        public MyRandom(int seed)
        {
            _rd = new System.Random(seed);
        }

        public float Rand(float min, float max)
        {
            // NextDouble lies in [0, 1), so the result lies in [min, max).
            return (float)_rd.NextDouble() * (max - min) + min;
        }

        public int Rand(int min, int max)
        {
            // max is exclusive, so Rand(0, 3) returns 0, 1 or 2.
            return _rd.Next(min, max);
        }
    }
}
