/*
 * Runs actions on Unity's main thread: any thread can queue an action with EnqueueMain, and the
 * component's Update drains the queue each frame on the thread recorded as main. EnqueueAsync
 * sends work to the thread pool instead.
 */
using System;
using System.Threading;
using System.Collections.Concurrent;
using UnityEngine;

namespace FENNERA
{
    /// <summary>
    /// SGThread
    /// </summary>
    public class SGThread : SGDDOLSingleton<SGThread>
    {
        private static int MainThreadId;        
        private ConcurrentQueue<Action> _actionQueue = new ConcurrentQueue<Action>();

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        static void Initialize()
        {
            // Recorded before the first scene loads and again in Start, both on Unity's main
            // thread, so IsMainThread works from startup.
            MainThreadId = Thread.CurrentThread.ManagedThreadId;
        }
        
        void Start(){
            MainThreadId = Thread.CurrentThread.ManagedThreadId;
        }

        void Update()
        {            
            // Drains until empty, so actions queued while draining also run this frame; a failing
            // action is logged and the rest still run.
            while (_actionQueue.TryDequeue(out Action action))            
            {            
                try            
                {
                    action?.Invoke();
                }
                catch (Exception ex)            
                {                
                    SGLog.Error("SGThread",$"executing action from queue: {ex}");
                }
            }
        }          
        
        /// <summary>
        /// is main thread
        /// </summary>
        public static bool IsMainThread
        {
            get
            {
                return Thread.CurrentThread.ManagedThreadId == MainThreadId;
            }
        }
        /// <summary>
        /// enqueue main thread
        /// </summary>
        public static void EnqueueMain(Action action)
        {
           Instance._actionQueue.Enqueue(action);
        }
        /// <summary>
        /// enqueue async thread
        /// </summary>
        public static void EnqueueAsync(Action action) {
            ThreadPool.QueueUserWorkItem(_ => action.Invoke());
        }
    }
}
