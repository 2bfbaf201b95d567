/*
 * Resolves a single MonoBehaviour of type T on demand. The getter caches the first one found in
 * the scene, or creates a GameObject named after T to host it. InstanceIsNull reads only the
 * cache, so it never finds or creates anything.
 */
using UnityEngine;

namespace Season2
{
    public abstract class ASingleton<T> : MonoBehaviour where T : ASingleton<T>
    {
        private static T _instance;

        public static T instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<T>();
                    if (_instance == null)
                    {
                        var go = new GameObject(typeof(T).Name);
                        _instance = go.AddComponent<T>();
                    }
                }
                return _instance;
            }
        }

        public static bool InstanceIsNull()
        {
            return _instance == null;   
        }
    }
}
