/*
 * Dictionary-like containers stored as two parallel public lists, a shape that JsonUtility can
 * serialize, unlike Dictionary. Concrete subclasses fix the key and value types for serialized
 * fields. Every lookup is a linear search over keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Season4
{
    public abstract class ADicEntity<TKey, TValue>
    {
        public virtual void Clear()
        {
            this.keys.Clear();
            this.values.Clear();
        }

        public bool ContainsKey(TKey key)
        {
            return keys.Contains(key);
        }

        /// <summary>
        /// Checks ContainsKey before indexing, so a missing key gives default(TValue) and false
        /// instead of throwing.
        /// </summary>
        public bool TryGet(TKey key, out TValue value)
        {
            if (ContainsKey(key))
            {
                value = this[key];
                return true;
            }
            value = default(TValue);
            return false;
        }

        public TValue this[TKey key]
        {
            // A missing key makes IndexOf return -1, and values[-1] throws. Use TryGet or
            // ContainsKey first.
            get
            {
                int index = this.keys.IndexOf(key);
                return this.values[index];
            }
            // Replaces the value in place, or appends the key and the value together, so both
            // lists stay the same length and aligned by index.
            set
            {
                int index = this.keys.IndexOf(key);
                if (index >= 0)
                {
                    this.values[index] = value;
                    return;
                }
                this.keys.Add(key);
                this.values.Add(value);
            }
        }

        /// <summary>
        /// keys[i] pairs with values[i]. Changing one list directly without the other breaks that
        /// pairing.
        /// </summary>
        public List<TKey> keys = new List<TKey>();
        public List<TValue> values = new List<TValue>();
    }

    [Serializable]
    public class S4String2IntDicEnttiy : ADicEntity<string, int>
    {
    }

    [Serializable]
    public class S4IntDicEnttiy : ADicEntity<int, int>
    {
    }

    [Serializable]
    public class S4PointDicEnttiy : ADicEntity<string, float>
    {

    }

    [Serializable]
    public class S4MemberBattlePEnttiy : S4PointDicEnttiy
    {
        /// <summary>
        /// FinishOneBattle sets this to nowMapId before uploading the points.
        /// </summary>
        public string mapId;
    }

    [Serializable]
    public class S4ContinueBattlePEntity
    {
        public int gpIndex;
        public int count;
    }
}
