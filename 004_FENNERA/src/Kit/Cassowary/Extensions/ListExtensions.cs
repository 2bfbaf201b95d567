using System;
using System.Collections.Generic;

namespace FENNERA.Kit.Cassowary.Extensions
{
    /// <summary>
    /// Stack-style helpers on lists and arrays used across the kit.
    /// </summary>
    internal static class ListExtensions
    {
        /// <summary>
        /// The last item, or the default value when the list is empty or null.
        /// </summary>
        public static T LastItem<T>(this List<T> list)
        {
            if (list == null || list.Count == 0) return default;
            return list[list.Count - 1];
        }

        /// <summary>
        /// Removes and returns the last item, or the default value when the list is empty.
        /// </summary>
        public static T Pop<T>(this List<T> list)
        {
            if (list == null || list.Count == 0) return default;
            var item = list[list.Count - 1];
            list.RemoveAt(list.Count - 1);
            return item;
        }

        /// <summary>
        /// A sorted copy of the array; the array itself is not changed.
        /// </summary>
        public static T[] Commpare<T>(this T[] values, Func<T, T, int> func)
        {
            return SGTools.Commpare(values, func);
        }
    }
}
