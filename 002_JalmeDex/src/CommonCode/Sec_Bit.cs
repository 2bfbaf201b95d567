/*
 * Masks int and float values in memory by XORing their bits with a key picked once per run from
 * Unity's Random. XOR undoes itself, so encode and decode do the same thing, and applying either
 * twice gives back the original value. The keys are static readonly fields set when the class is
 * first used. A masked value therefore decodes correctly only in the same run and must not be
 * saved as masked data.
 */
using UnityEngine;

namespace CommonCode
{
    public static class Sec_Bit
    {
        /// <summary>
        /// Unity's integer Random.Range excludes its maximum, so the key lies between 1 and
        /// int.MaxValue - 1 and is never zero.
        /// </summary>
        private static readonly int _secKey = randKey();
        private static readonly double _mulKey = Random.Range(2, 5);
        private static readonly double _divKey = 1.0 / _mulKey;
        private static readonly double _offsetKey = Random.Range(1f, 10000);

        private static int randKey()
        {
            return Random.Range(1, int.MaxValue);
        }

        public static int encode(this int val, int customOpKey = 0)
        {
            // A customOpKey of 0 means "use the session key", so zero can't be chosen as a custom
            // key; e.g. 5 ^ 3 = 6 and 6 ^ 3 = 5.
            if (customOpKey != 0)
                return val ^ customOpKey;
            return val ^ _secKey;
        }

        public static int decode(this int val, int customOpKey = 0)
        {
            if (customOpKey != 0)
                return val ^ customOpKey;
            return val ^ _secKey;
        }

        /// <summary>
        /// The bits of the value are XORed with the session key, so decode restores them exactly.
        /// </summary>
        public static float encode(this float val, int customOpKey = 0)
        {
            return xorBits(val);
        }

        public static float decode(this float val, int customOpKey = 0)
        {
            return xorBits(val);
        }

        private static float xorBits(float val)
        {
            // The float's 32 bits are reinterpreted as an int, XORed, and turned back into a
            // float. The masked float can be any value, including NaN, so do arithmetic only on
            // the decoded value.
            int bits = System.BitConverter.ToInt32(System.BitConverter.GetBytes(val), 0) ^ _secKey;
            return System.BitConverter.ToSingle(System.BitConverter.GetBytes(bits), 0);
        }
    }
}
