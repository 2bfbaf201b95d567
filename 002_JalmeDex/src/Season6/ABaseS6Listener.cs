/*
 * Gives Season 6 listeners a shared ban switch and a lazily created singleton per type; the first
 * read of instance adds a T component to one hidden GameObject that is kept across scene loads.
 */
using UnityEngine;

namespace Season6
{
    public abstract class ABaseS6Listener : MonoBehaviour
    {
        public static bool ban
        {
            get
            {
                return false;
            }
        }
        protected ABaseS6Listener()
        {
        }
    }

    /// <summary>
    /// Because T names the subclass itself, each closed type holds its own _instance.
    /// </summary>
    public abstract class AS6Listener<T> : ABaseS6Listener where T : AS6Listener<T>
    {
        protected static T _instance;

        public static T instance
        {
            get
            {
                if (AS6Listener<T>._instance == (null))
                {
                    string name = "_s6_listeners";
                    var go = GameObject.Find(name);
                    if (go == null)
                    {
                        go = new GameObject(name);
                        go.hideFlags = HideFlags.HideInHierarchy;
                        DontDestroyOnLoad(go);
                    }
                    AS6Listener<T>._instance = go.AddComponent<T>();
                }
                return AS6Listener<T>._instance;
            }
        }

        protected void Awake()
        {
            // Awake also records _instance, so a T added in any other way becomes the instance.
            AS6Listener<T>._instance = (T)(object)this;
            if (AS6Listener<T>.ban)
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
