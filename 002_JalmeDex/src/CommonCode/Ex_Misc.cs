/*
 * Small serializable data types: a reference wrapper for a value, an integer grid coordinate, a
 * float range that yields random values, and weighted random pickers over prefab references or
 * plain values. The pickers share one scheme. Each entry has a weight _rate, init turns the
 * weights into running totals in _rateVal, and a draw in [0, total) picks the first entry whose
 * running total exceeds it.
 */
using System;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using UnityEngine;
using System.Dynamic;
using JalmeDex;
using UnityEngine.Serialization;
using Debug = UnityEngine.Debug;

namespace CommonCode
{
    /// <summary>
    /// Wraps a value in a class instance, so several holders can share and change one value.
    /// </summary>
    [Serializable]
    public class RefVal<T>
    {
        public T _val;

        public RefVal(T val)
        {
            _val = val;
        }
    }

    [Serializable]
    public struct Vector2I
    {
        public int x;
        public int y;

        public Vector2I(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        /// <summary>
        /// Manhattan distance: from (1, 2) to (4, 0) it is 3 + 2 = 5.
        /// </summary>
        public int gridDis(Vector2I other)
        {
            return Math.Abs(other.x - this.x) + Math.Abs(other.y - this.y);
        }

        /// <summary>
        /// Equals and GetHashCode use ValueType's field-wise versions, while == and != below
        /// compare x and y directly.
        /// </summary>
        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public static bool operator ==(Vector2I lhs, Vector2I rhs)
        {
            return lhs.x == rhs.x && lhs.y == rhs.y;
        }

        public static bool operator !=(Vector2I lhs, Vector2I rhs)
        {
            return lhs.x != rhs.x || lhs.y != rhs.y;
        }

        public override string ToString()
        {
            return $"({x}, {y})";
        }
    }

    [Serializable]
    public class ValMinMax
    {
        public float _min;
        public float _max = 1;

        public ValMinMax(float min, float max)
        {
            this._min = min;
            this._max = max;
        }

        /// <summary>
        /// The float Random.Range includes both ends.
        /// </summary>
        public float RandVal => UnityEngine.Random.Range(_min, _max);

        /// <summary>
        /// Rounds both ends and adds 1, because the int Random.Range excludes its maximum. For
        /// example, _min 1.4 and _max 3.6 become Range(1, 5), giving 1 to 4 inclusive.
        /// </summary>
        public int RandValI => UnityEngine.Random.Range(UnityEngine.Mathf.RoundToInt(_min), UnityEngine.Mathf.RoundToInt(_max)+1);
        
        public float Dis => _max - _min;

        public static int randPositiveOrNegative()
        {
            // Draws above 0.5 give 1; all others, 0.5 included, give -1.
            bool isPositive = UnityEngine.Random.Range(0f, 1f) > 0.5f;
            return isPositive ? 1 : -1;
        }
    }

    [Serializable]
    public class RandRef
    {
        [NoLabel]
        public RefGameObject _objType = new RefGameObject();

        public int _rate = 1;

        /// <summary>
        /// Running weight total up to and including this entry; the owning pack fills it, and it is
        /// -1 until then.
        /// </summary>
        [HideInInspector]
        public int _rateVal = -1;
    }

    [Serializable]
    public class RandRefPack
    {
        [HideInInspector]
        public string _tag;
        public RandRef[] _refList;
        public bool _randOnce;

        [NonSerialized]
        int _totalRandVal = -1;
        [NonSerialized]
        RefGameObject _chooseOne;
        
        void init()
        {
            // Weights below 1 are raised to 1. For example, rates 2, 0 and 3 count as 2, 1 and 3,
            // giving running totals 2, 3 and 6 and a total of 6.
            _totalRandVal = 0;
            foreach (RandRef rand in _refList)
            {
                _totalRandVal += Mathf.Max(1, rand._rate);
                rand._rateVal = _totalRandVal;
            }
        }

        public RefGameObject randChoose()
        {
            if (_refList.Length == 0)
            {
                return null;
            }

            // The totals are built once, on first use, so later edits to _refList or the rates are
            // not picked up.
            if (_totalRandVal == -1)
            {
                init();
            }
            
            // With _randOnce, the first pick is kept and returned on every later call.
            if (_randOnce && (_chooseOne != null))
            {
                return _chooseOne;
            }
            // The draw falls in [0, total): with totals 2, 3 and 6, draws 0 to 1 pick the first
            // entry, 2 picks the second, and 3 to 5 pick the third.
            int rand = UnityEngine.Random.Range(0, _totalRandVal);
            foreach (RandRef refVal in _refList)
            {
                if (rand < refVal._rateVal)
                {
                    _chooseOne = refVal._objType;
                    return refVal._objType;
                }
            }
            return null;
        }

        public T randChoose<T>() where T : UnityEngine.Component
        {
            RefGameObject refObj = randChoose();
            // Reads the component from the loaded prefab, then calls ReleaseAfterRead on the
            // reference.
            T comp = refObj.loaded.GetComponent<T>();
            refObj.ReleaseAfterRead();
            return comp;
        }

    }

    [Serializable]
    public class RandVal<T>
    { 
        public T _val;
        public int _rate = 1;
        [HideInInspector] 
        public int _rateVal = -1;
    }

    [Serializable]
    public class RandValInt : RandVal<int>
    {
    }

    [Serializable]
    public class RandValFloat : RandVal<float>
    {
    }

    [Serializable]
    public class RandValStr : RandVal<string>
    {
    }

    [Serializable]
    public class RandValPack<T, TVal> where T : RandVal<TVal>
    {
        public T[] _valList;

        [NonSerialized]
        int _tolalRandVal = -1;

        public void init()
        {
            _tolalRandVal = 0;
            foreach (T rand in _valList)
            {
                _tolalRandVal += Mathf.Max(1, rand._rate);
                rand._rateVal = _tolalRandVal;
            }
        }
        
        /// <summary>
        /// Uses the same weighting as RandRefPack but over plain values, without the pick-once
        /// option; a null or empty list gives default(TVal).
        /// </summary>
        public TVal randChoose()
        {
            if (_valList == null || _valList.Length == 0)
            {
                return default(TVal);
            }

            if (_tolalRandVal == -1)
            {
                init();
            }

            int rand = UnityEngine.Random.Range(0, _tolalRandVal);
            foreach (T refVal in _valList)
            {
                if (rand < refVal._rateVal)
                {
                    return refVal._val;
                }
            }

            return default(TVal);
        }
    }

    [Serializable]
    public class RandIntPack : RandValPack<RandValInt, int>
    {
    }

    [Serializable]
    public class RandFloatPack : RandValPack<RandValFloat, float>
    {
    }

    [Serializable]
    public class RandStrPack : RandValPack<RandValStr, string>
    {
    }
}
