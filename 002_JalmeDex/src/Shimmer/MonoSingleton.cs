/*
 * Gives a MonoBehaviour type one shared instance. Instance looks for an existing component in the
 * scene, or creates a GameObject named after the type to host one, and returns null once
 * SingletonFactory.IsGameDispose is set. Awake registers the first instance, keeps its GameObject
 * across scene loads and calls Init. Dispose clears the instance and destroys its GameObject, so a
 * later Instance access finds or creates a new one.
 */
using UnityEngine;

namespace Shimmer
{
    public abstract class MonoSingleton<T> : MonoBehaviour where T : MonoSingleton<T>
    {
        protected MonoSingleton() { }

        private static T _instance;
        public static T Instance
        {
            get
            {
                if (SingletonFactory.IsGameDispose)
                {
                    return null;
                }
                if (MonoSingleton<T>._instance == null)
                {
                    MonoSingleton<T>._instance = FindObjectOfType(typeof(T)) as T;
                    if (MonoSingleton<T>._instance == null)
                    {
                        GameObject singleton = new GameObject(typeof(T).Name);
                        // AddComponent runs Awake at once on the new active GameObject, which
                        // registers the component and calls Init before this assignment.
                        MonoSingleton<T>._instance = singleton.AddComponent<T>();
                    }
                }
                return MonoSingleton<T>._instance;
            }
        }

        /// <summary>
        /// If a second instance wakes, the first stays as Instance and the second is destroyed
        /// without running Init.
        /// </summary>
        void Awake()
        {
            if (MonoSingleton<T>._instance == null)
            {
                MonoSingleton<T>._instance = this as T;
            }
            else if (MonoSingleton<T>._instance != this)
            {
                Destroy(this.gameObject);
                return;
            }
            DontDestroyOnLoad(this.gameObject);
            Init();
        }

        void Update()
        {

        }
        public virtual void Init()
        {

        }
        public virtual void Dispose()
        {
            _instance = null;
            Destroy(this.gameObject);
        }
    }
}
