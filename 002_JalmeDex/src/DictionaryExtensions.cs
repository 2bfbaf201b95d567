/*
 * Dictionary helpers that check for a key before adding, removing, replacing or reading, so a
 * duplicate or missing key gives a result instead of an exception.
 */
using System.Collections.Generic;

public static class DictionaryExtensions
{
    // 尝试添加，如果键不存在则添加，并返回true，否则返回false
    public static bool TryAdd<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, TValue value)
    {
        if (dictionary.ContainsKey(key))
        {
            return false;
        }
        dictionary.Add(key, value);
        return true;
    }

    // 尝试移除，如果键存在则移除，并返回true，并输出值，否则返回false并将值设置为默认值
    public static bool Remove<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, out TValue value)
    {
        if (dictionary.TryGetValue(key, out value))
        {
            dictionary.Remove(key);
            return true;
        }
        value = default(TValue);
        return false;
    }

    /// <summary>
    /// Overwrites the value when the key exists and adds it otherwise; the end state is the same as
    /// dict[key] = value.
    /// </summary>
    public static void AddOrReplace<T,T1>(this Dictionary<T, T1> dict, T key, T1 value)
    {
        if (dict.ContainsKey(key))
        {
            dict[key] = value;
            return;
        }

        dict.Add(key, value);
    }

    public static T1 GetValue<T,T1>(this Dictionary<T, T1> dict, T key, T1 defaultValue)
    {
        // Unlike the other helpers here, a null dictionary yields defaultValue instead of
        // throwing.
        if (dict == null) return defaultValue;
        if (dict.TryGetValue(key, out var value))
        {
            return value;
        }
        return defaultValue;
    }
}
