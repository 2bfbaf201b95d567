/*
 * Weighted random picking from a serialized list of value and weight pairs. The single-draw
 * RandData adds up the weights of the allowed entries and walks the list to find the entry the
 * random number lands in. The multi-draw overload calls it repeatedly and can ban each pick so
 * that no value repeats. The empty subclasses fix the type arguments for GameObject references and
 * strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonCode;
using UnityEngine;

namespace SeasonActivity
{
    [Serializable]
    public partial class SARandPool<T,TVal> where T : SARandData<TVal>
    {
        public T[] _valArray;

        /// <summary>
        /// Draws count values and drops any draw that yields null, so the result can be shorter
        /// than count. With isOnly set, entries A (weight 1) and B (weight 3) and a count of 3 give
        /// two values, because the third draw finds every entry banned.
        /// </summary>
        public TVal[] RandData(int count,bool isOnly = false,TVal[] banVal = null)
        {
            if (_valArray == null)
            {
                Debug.LogError("SARandPool:数据为空");
                return null;
            }
            // The ban list is a copy, so adding picks to it leaves the caller's array unchanged.
            var banValList = banVal==null?new List<TVal>():new List<TVal>(banVal);
            var resultData = new List<TVal>();
            for (int newCount = 0; newCount < count; newCount++)
            {
                var newData = RandData(banValList.ToArray());
                if (newData != null)
                {
                    resultData.Add(newData);
                    if (isOnly)
                    {
                        banValList.Add(newData);
                    }
                }
            }
            
            if (resultData.Count < 0) return null;
            return resultData.ToArray();
        }

        /// <summary>
        /// Draws one value by weight among the entries whose value is not in banVal; entries with
        /// no weight are never drawn. Returns the default value when nothing can be drawn.
        /// </summary>
        public TVal RandData(TVal[] banVal)
        {
            if (_valArray == null)
            {
                return default(TVal);
            }
            var comparer = EqualityComparer<TVal>.Default;
            int total = 0;
            foreach (var data in _valArray)
            {
                if (data != null && data._rate > 0 && (banVal == null || !banVal.Contains(data._val, comparer)))
                {
                    total += data._rate;
                }
            }
            if (total <= 0)
            {
                return default(TVal);
            }
            // rand falls in 0 to total-1. With A at 1 and B at 3, a 0 picks A, and 1 to 3 pick B
            // once A's 1 has been subtracted.
            int rand = UnityEngine.Random.Range(0, total);
            foreach (var data in _valArray)
            {
                // This is the same filter as the summing loop, so the walk covers exactly the
                // weights that were counted into total.
                if (data != null && data._rate > 0 && (banVal == null || !banVal.Contains(data._val, comparer)))
                {
                    if (rand < data._rate)
                    {
                        return data._val;
                    }
                    rand -= data._rate;
                }
            }
            return default(TVal);
        }
    }

    [Serializable]
    public class SARandData<T>
    {
        public T _val;
        /// <summary>
        /// Weight of the entry; zero or a negative value keeps it out of every draw.
        /// </summary>
        public int _rate;
    }

    [Serializable]
    public class SARefRandData : SARandData<RefGameObject>
    {
        
    }

    [Serializable]
    public class SARefRandPool : SARandPool<SARefRandData, RefGameObject>
    {
        
    }
    
    [Serializable]
    public class SAStrRandData : SARandData<string>
    {
        
    }

    [Serializable]
    public class SAStrRandPool : SARandPool<SAStrRandData,string>
    {
        
    }
}
