/*
 * Keeps an ordered, duplicate-free list of listeners and calls an action on each of them. All list
 * access is guarded by locking the list itself. Both notify methods work on a Snapshot copy, so
 * the lock is not held while listener code runs, and a listener may register or unregister others
 * mid-notification without changing the current pass. SyncExecuteAll runs the action on the
 * calling thread, one listener at a time. ExecuteConcurrencyAll routes each call through its own
 * SGPromise chain and settles a single promise once every call has finished.
 */
using System;
using System.Collections.Generic;

namespace FENNERA.Executor
{
    /// <summary>
    /// 监听执行器：按注册顺序通知全部监听者
    /// </summary>
    public class ListenerExecutor<T>
    {
        /// <summary>
        /// 监听者集合
        /// </summary>
        private readonly List<T> listenerList = new List<T>();

        /// <summary>
        /// 监听者数量
        /// </summary>
        public int Count
        {
            get
            {
                lock (listenerList)
                {
                    return listenerList.Count;
                }
            }
        }

        /// <summary>
        /// 是否已经注册
        /// </summary>
        public bool IsRegister(T listener)
        {
            lock (listenerList)
            {
                return listenerList.Contains(listener);
            }
        }

        /// <summary>
        /// 注册监听(重复注册忽略)
        /// </summary>
        public void Register(T listener)
        {
            // Null is ignored, and Contains uses default equality, so a listener registered twice
            // keeps its first position.
            if (listener == null) return;
            lock (listenerList)
            {
                if (listenerList.Contains(listener)) return;
                listenerList.Add(listener);
            }
        }

        /// <summary>
        /// 反注册监听
        /// </summary>
        public void UnRegister(T listener)
        {
            lock (listenerList)
            {
                // Removing a listener that is not registered does nothing.
                listenerList.Remove(listener);
            }
        }

        /// <summary>
        /// 反注册所有监听
        /// </summary>
        public void Clear()
        {
            lock (listenerList)
            {
                listenerList.Clear();
            }
        }

        private List<T> Snapshot()
        {
            lock (listenerList)
            {
                // The notify loops iterate this copy, so registrations made during a pass take
                // effect on the next one.
                return new List<T>(listenerList);
            }
        }

        /// <summary>
        /// 顺序同步通知全部监听者; 一个监听者的异常只记录日志，其余的照常执行
        /// </summary>
        public void SyncExecuteAll(Action<T> handle)
        {
            foreach (var listener in Snapshot())
            {
                try
                {
                    // Each call has its own try, so one throwing listener is logged with its type
                    // name and the loop moves on to the next.
                    handle(listener);
                }
                catch (Exception e)
                {
                    SGLog.Error("ListenerExecutor.SyncExecuteAll item", listener?.GetType().Name);
                    SGLog.Error("ListenerExecutor.SyncExecuteAll err", e.ToString());
                }
            }
        }

        /// <summary>
        /// 并发通知全部监听者(主线程), 全部完成后结束; 失败的监听者汇总为异常
        /// </summary>
        public SGPromise<bool> ExecuteConcurrencyAll(Action<T> handle)
        {
            var listeners = Snapshot();
            // With no listeners there is nothing to wait for, so an already resolved promise is
            // returned.
            if (listeners.Count == 0) return SGPromise<bool>.Resolve(true);
            SGPromise<bool> promise = new SGPromise<bool>();
            ExecutorErr errStack = new ExecutorErr();
            // Counts the calls still outstanding; each completion decrements it, and only the last
            // one settles the promise.
            int pending = listeners.Count;
            foreach (var listener in listeners)
            {
                // Each listener gets its own resolved promise chain, so an exception from handle
                // reaches WhenComplete as ex rather than stopping the loop.
                SGPromise<bool>.Resolve(true).Then((value) =>
                {
                    handle(listener);
                    return true;
                }, true).WhenComplete((result, ex) =>
                {
                    if (ex != null)
                    {
                        SGLog.Error("ListenerExecutor.ExecuteConcurrencyAll err", ex.ToString());
                        errStack.AddException(ex);
                    }
                    if (--pending > 0) return;
                    // Example: with three listeners where the second throws, the first two
                    // completions return early, and the third rejects with an SGException built
                    // from the one collected exception.
                    if (errStack.Count > 0)
                        promise.reject(new SGException(errStack.Stack()));
                    else
                        promise.resolve(true);
                }, true);
            }
            return promise;
        }
    }
}
