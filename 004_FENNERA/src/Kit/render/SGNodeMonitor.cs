/*
 * Per-frame dispatcher and deferred destroyer. Callers, including finalizers, add GameObjects and
 * callbacks to "next" lists under one static lock. Each Update swaps those lists with the current
 * ones under the lock, then works outside it in a fixed order: destroy queued objects, run
 * start-of-frame actions, call the update callbacks with elapsed milliseconds, then run
 * end-of-frame actions. Anything queued while a list is running lands in the swapped-in list and
 * waits for the following Update.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FENNERA.Kit.render
{
    public sealed class SGNodeMonitor : SGDDOLSingleton<SGNodeMonitor>
    {
        private static readonly object _lock = new object();

        private static List<GameObject> DesotryObjs = new List<GameObject>(100);
        private static List<GameObject> nextDesotryObjs = new List<GameObject>(100);

        private List<Action> onBeforeUpdateAction = new List<Action>();
        private List<Action> nextBeforeUpdateAction = new List<Action>();

        private Action<int> onUpdateAction;

        private List<Action> onAfterUpdateAction = new List<Action>();
        private List<Action> nextAfterUpdateAction = new List<Action>();

        private void Update()
        {
            if (nextDesotryObjs.Count > 0)
            {
                lock (_lock)
                {
                    // Swapping keeps the lock short. The next list becomes current and the emptied
                    // current list becomes the next buffer, so no list is allocated per frame.
                    List<GameObject> temp = DesotryObjs;
                    DesotryObjs = nextDesotryObjs;
                    nextDesotryObjs = temp;
                }

                for (int i = 0; i < DesotryObjs.Count; ++i)
                {
                    UnityEngine.Object.Destroy(DesotryObjs[i]);
                }

                DesotryObjs.Clear();
            }

            if (nextBeforeUpdateAction.Count > 0)
            {
                lock (_lock)
                {
                    List<Action> temp = onBeforeUpdateAction;
                    onBeforeUpdateAction = nextBeforeUpdateAction;
                    nextBeforeUpdateAction = temp;
                }
            }

            if (nextAfterUpdateAction.Count > 0)
            {
                lock (_lock)
                {
                    List<Action> temp = onAfterUpdateAction;
                    onAfterUpdateAction = nextAfterUpdateAction;
                    nextAfterUpdateAction = temp;
                }
            }

            if (onBeforeUpdateAction.Count > 0)
            {
                for (int i = 0; i < onBeforeUpdateAction.Count; i++)
                {
                    onBeforeUpdateAction[i]();
                }

                // Cleared after running so that, after the next swap, it serves as an empty "next"
                // list.
                onBeforeUpdateAction.Clear();
            }

            if (onUpdateAction != null)
            {
                // Unscaled, so it ignores Time.timeScale, and truncated, so 0.0167 s gives 16.
                int deltaTime = (int)(Time.unscaledDeltaTime * 1000);
                onUpdateAction(deltaTime);
            }

            if (onAfterUpdateAction.Count > 0)
            {
                for (int i = 0; i < onAfterUpdateAction.Count; i++)
                {
                    onAfterUpdateAction[i]();
                }

                onAfterUpdateAction.Clear();
            }
        }

        public static void Destroy(GameObject gameObject)
        {
            lock (_lock)
            {
                nextDesotryObjs.Add(gameObject);
            }
        }

        public static void RequestStartNextFrame(Action action)
        {
            lock (_lock)
            {
                Instance.nextBeforeUpdateAction.Add(action);
            }
        }

        public static void RequestEndNextFrame(Action action)
        {
            lock (_lock)
            {
                Instance.nextAfterUpdateAction.Add(action);
            }
        }

        public static void RegisterUpdateAction(Action<int> action)
        {
            lock (_lock)
            {
                // Multicast: each registration adds a callback, and registering the same method
                // twice calls it twice per frame.
                Instance.onUpdateAction += action;
            }
        }
    }
}
