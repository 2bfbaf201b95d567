/*
 * Holds a promise callback and where it should run; Invoke captures the result in a closure and
 * queues it on SGThread's main or async queue instead of calling it inline.
 */
using System;

namespace FENNERA
{
    internal class SGPromiseItem<I>
    {
        private readonly Action<I> callback;
        private readonly bool isMain;

        internal SGPromiseItem(bool isMain, Action<I> callback)
        {
            this.isMain = isMain;
            this.callback = callback;
        }

        internal void Invoke(I result)
        {
            Action wrappedCallback = () => this.callback.Invoke(result);
            if (this.isMain)
            {
                SGThread.EnqueueMain(wrappedCallback);
            }
            else
            {
                SGThread.EnqueueAsync(wrappedCallback);
            }
        }
    }
}
