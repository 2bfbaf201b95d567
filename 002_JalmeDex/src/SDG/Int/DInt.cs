global using SDG.Int;
using System;
using UnityEngine;

namespace SDG.Int
{
    /// <summary>
    /// An int kept masked in memory: the value is stored XORed with a key picked per value, beside a
    /// check word. A store that no longer matches its check word was changed from outside; reading it
    /// raises OnValueCheatEvent. The default (all zero) is a valid 0.
    /// </summary>
    [Serializable]
    public struct DInt : IEquatable<DInt>
    {
        /// <summary>
        /// Raised when a value is read whose store was changed behind its back.
        /// </summary>
        public static Action OnValueCheatEvent;

        private static int _keySeed = Environment.TickCount;

        [SerializeField] private int _key;
        [SerializeField] private int _enc;
        [SerializeField] private int _chk;

        public DInt(int value)
        {
            _key = nextKey();
            _enc = value ^ _key;
            _chk = check(_enc, _key);
        }

        private static int nextKey()
        {
            unchecked
            {
                _keySeed = _keySeed * 1103515245 + 12345;
                return _keySeed | 1;
            }
        }

        private static int check(int enc, int key)
        {
            unchecked
            {
                return enc * 31 + ((key << 7) | (int)((uint)key >> 25));
            }
        }

        private int value
        {
            get
            {
                if (_chk != check(_enc, _key) && OnValueCheatEvent != null)
                    OnValueCheatEvent();
                return _enc ^ _key;
            }
        }

        public static implicit operator DInt(int value)
        {
            return new DInt(value);
        }

        public static implicit operator int(DInt d)
        {
            return d.value;
        }

        public static DInt operator ++(DInt d)
        {
            return new DInt(d.value + 1);
        }

        public static DInt operator --(DInt d)
        {
            return new DInt(d.value - 1);
        }

        public bool Equals(DInt other)
        {
            return value == other.value;
        }

        public override bool Equals(object obj)
        {
            return obj is DInt && Equals((DInt)obj);
        }

        public override int GetHashCode()
        {
            return value.GetHashCode();
        }

        public override string ToString()
        {
            return value.ToString();
        }
    }
}
