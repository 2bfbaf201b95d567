/*
 * Picks a random list element with probability proportional to a per-index weight.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Season6
{
    public static class ListExtend
    {
        //根据概率选择某个（权重越高越容易选中）
        public static T SelectOneByWeight<T>(this List<T> list, Func<int, float> weightFun)
        {
            if (list == null || list.Count == 0) { return default(T); }
            //计算权重总和
            float sum = 0;
            for (int i = 0; i < list.Count; i++)
            {
                sum += weightFun(i);
            }
            // weightFun is called twice per index, so it must return the same value both times.
            // Example: weights 1 and 3 give a sum of 4; a draw below 1 picks index 0, otherwise
            // index 1.
            var value = UnityEngine.Random.Range(0f, sum);
            float temp = 0;
            for (int i = 0; i < list.Count; i++)
            {
                temp += weightFun(i);
                if (value < temp)
                {
                    return list[i];
                }
            }
            return default(T);
        }
    }
}
