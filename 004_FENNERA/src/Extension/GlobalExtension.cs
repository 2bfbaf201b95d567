/*
 * Small extension helpers for dictionaries, arrays and strings.
 */
using System.Collections.Generic;

namespace FENNERA.Extension
{
    public static class DictionaryExtension
    {
        /// <summary>
        /// Copies every entry of other into dic, and other's value wins on a shared key. If either
        /// dictionary is null, nothing happens.
        /// </summary>
        public static void MergeDictionary<T, R>(this Dictionary<T, R> dic, Dictionary<T, R> other)
        {
            if (dic == null || other == null)
            {
                return;
            }

            foreach (var kv in other)
            {
                dic[kv.Key] = kv.Value;
            }
        }
    }
    
    public static class ListExtension
    {
        /// <summary>
        /// Returns a random element, or defVal when the array is empty. Each call creates a new
        /// System.Random.
        /// </summary>
        public static T RandGet<T>(this T[] list, T defVal = default)
        {
            if (list.Length == 0)
            {
                return defVal;
            }
            var index = new System.Random().Next(0, list.Length);
            return list[index];
        }
    }

    public static class StringExtension
    {
        /// <summary>
        /// Removes every trailing slash, one per recursive call. For example, "a//" becomes "a" and
        /// "/" becomes "". Null and empty strings come back unchanged.
        /// </summary>
        public static string FormatURL(this string url)
        {
            if (url == null || url.Length < 1)
            {
                return url;
            }
            else if (url.Substring(url.Length-1, 1) == "/")
            {
                url = url.Substring(0, url.Length - 1);
                return FormatURL(url);
            }
            else
            {
                return url;
            }
        }

        /// <summary>
        /// True for null or empty strings. Whitespace counts as not empty.
        /// </summary>
        public static bool IsNull(this string str)
        {
            return str == null || str.Length < 1;
        }
    }
}
