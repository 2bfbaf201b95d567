/*
 * Adapts a function of one item into both comparer interfaces; each Compare returns the function
 * applied to its first argument, cast to T in the non-generic form.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace FENNERA
{
    /// <summary>
    /// 排序
    /// </summary>
    internal class SGToolsComparer<T> : IComparer, IComparer<T>
    {
        protected readonly Func<T, int> Func;

        internal SGToolsComparer(Func<T, int> func)
        {
            Func = func;
        }

        public int Compare(object x, object y)
        {
            return Func.Invoke((T)x);
        }

        public int Compare(T x, T y)
        {
            return Func.Invoke(x);
        }
    }
}
