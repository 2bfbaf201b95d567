// Stand-in for Anti-Cheat Toolkit's obscured types: each value is kept XOR-masked with its own key and read back exactly.
using System;
using System.Threading;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    internal static class ObscuredKeys
    {
        static int s_seed = Environment.TickCount;

        public static int NextInt()
        {
            int k = Interlocked.Add(ref s_seed, unchecked((int)0x9E3779B9));
            return k == 0 ? 0x5A5A5A5A : k;
        }

        public static long NextLong() => ((long)NextInt() << 32) ^ (uint)NextInt();
    }

    [Serializable]
    public struct ObscuredInt : IEquatable<ObscuredInt>, IComparable<ObscuredInt>, IComparable, IFormattable
    {
        [UnityEngine.SerializeField] private int cryptoKey;
        [UnityEngine.SerializeField] private int hiddenValue;

        private ObscuredInt(int value)
        {
            cryptoKey = ObscuredKeys.NextInt();
            hiddenValue = value ^ cryptoKey;
        }

        /// <summary>
        /// Reading just XORs the two fields back, with no check that memory was changed. Anti-Cheat
        /// Toolkit's own obscured types can also detect such tampering and report it to its
        /// cheating detector.
        /// </summary>
        private int Value => hiddenValue ^ cryptoKey;

        public static implicit operator ObscuredInt(int value) => new ObscuredInt(value);
        public static implicit operator int(ObscuredInt value) => value.Value;

        public static ObscuredInt operator ++(ObscuredInt input) => new ObscuredInt(unchecked(input.Value + 1));
        public static ObscuredInt operator --(ObscuredInt input) => new ObscuredInt(unchecked(input.Value - 1));

        public bool Equals(ObscuredInt other) => Value == other.Value;
        public override bool Equals(object obj) => obj is ObscuredInt o && Equals(o);
        public override int GetHashCode() => Value.GetHashCode();
        public int CompareTo(ObscuredInt other) => Value.CompareTo(other.Value);
        public int CompareTo(object obj) => obj is ObscuredInt o ? CompareTo(o) : Value.CompareTo(obj);

        public override string ToString() => Value.ToString();
        public string ToString(string format, IFormatProvider provider) => Value.ToString(format, provider);
    }

    [Serializable]
    public struct ObscuredFloat : IEquatable<ObscuredFloat>, IComparable<ObscuredFloat>, IComparable, IFormattable
    {
        [UnityEngine.SerializeField] private int cryptoKey;
        [UnityEngine.SerializeField] private int hiddenValue;

        private ObscuredFloat(float value)
        {
            cryptoKey = ObscuredKeys.NextInt();
            hiddenValue = BitConverter.SingleToInt32Bits(value) ^ cryptoKey;
        }

        private float Value => BitConverter.Int32BitsToSingle(hiddenValue ^ cryptoKey);

        public static implicit operator ObscuredFloat(float value) => new ObscuredFloat(value);
        public static implicit operator float(ObscuredFloat value) => value.Value;

        public bool Equals(ObscuredFloat other) => Value.Equals(other.Value);
        public override bool Equals(object obj) => obj is ObscuredFloat o && Equals(o);
        public override int GetHashCode() => Value.GetHashCode();
        public int CompareTo(ObscuredFloat other) => Value.CompareTo(other.Value);
        public int CompareTo(object obj) => obj is ObscuredFloat o ? CompareTo(o) : Value.CompareTo(obj);

        public override string ToString() => Value.ToString();
        public string ToString(string format, IFormatProvider provider) => Value.ToString(format, provider);
    }

    [Serializable]
    public struct ObscuredDouble : IEquatable<ObscuredDouble>, IComparable<ObscuredDouble>, IComparable, IFormattable
    {
        private long cryptoKey;
        private long hiddenValue;

        private ObscuredDouble(double value)
        {
            cryptoKey = ObscuredKeys.NextLong();
            hiddenValue = BitConverter.DoubleToInt64Bits(value) ^ cryptoKey;
        }

        private double Value => BitConverter.Int64BitsToDouble(hiddenValue ^ cryptoKey);

        public static implicit operator ObscuredDouble(double value) => new ObscuredDouble(value);
        public static implicit operator double(ObscuredDouble value) => value.Value;

        public bool Equals(ObscuredDouble other) => Value.Equals(other.Value);
        public override bool Equals(object obj) => obj is ObscuredDouble o && Equals(o);
        public override int GetHashCode() => Value.GetHashCode();
        public int CompareTo(ObscuredDouble other) => Value.CompareTo(other.Value);
        public int CompareTo(object obj) => obj is ObscuredDouble o ? CompareTo(o) : Value.CompareTo(obj);

        public override string ToString() => Value.ToString();
        public string ToString(string format, IFormatProvider provider) => Value.ToString(format, provider);
    }

    [Serializable]
    public struct ObscuredBool : IEquatable<ObscuredBool>
    {
        private byte cryptoKey;
        private byte hiddenValue;

        private ObscuredBool(bool value)
        {
            cryptoKey = (byte)(ObscuredKeys.NextInt() | 1);
            hiddenValue = (byte)((value ? 1 : 0) ^ cryptoKey);
        }

        private bool Value => (hiddenValue ^ cryptoKey) != 0;

        public static implicit operator ObscuredBool(bool value) => new ObscuredBool(value);
        public static implicit operator bool(ObscuredBool value) => value.Value;

        public bool Equals(ObscuredBool other) => Value == other.Value;
        public override bool Equals(object obj) => obj is ObscuredBool o && Equals(o);
        public override int GetHashCode() => Value.GetHashCode();
        public override string ToString() => Value.ToString();
    }
}
