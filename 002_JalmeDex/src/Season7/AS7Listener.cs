/*
 * Gives each listener subclass a lazily created singleton. The first read of instance finds or
 * creates a hidden, scene-persistent host object named _s7_listeners and adds the subclass to it.
 * Awake records the component as the instance and then runs the subclass hook.
 */
using UnityEngine;

namespace Season7
{
    public abstract class AS7Listener<T> : ABaseS7Listener where T : AS7Listener<T>
    {
        protected static T _instance;

        public static T instance
        {
            get
            {
                if (_instance == null)
                {
                    string parentName = "_s7_listeners";
                    GameObject parent = GameObject.Find(parentName);
                    if (parent == null)
                    {
                        parent = new GameObject(parentName);
                        parent.hideFlags = HideFlags.HideInHierarchy;
                        DontDestroyOnLoad(parent);
                    }

                    _instance = parent.AddComponent<T>();
                }

                return _instance;
            }
        }

        protected void Awake()
        {
            // The instance is also set here, so a component added by any route becomes the
            // instance, and the latest Awake wins; ban reads false, so OnAwake always runs.
            _instance = this as T;
            if (ban)
            {
                return;
            }
            OnAwake();
        }

        protected virtual void OnAwake()
        {
        }
    }
}
