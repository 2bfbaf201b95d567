/*
 * Lazy singleton base for components. Instance returns the cached T if there is one; otherwise it
 * searches for an active T in the loaded scenes, and failing that it creates a GameObject named
 * after the type and adds a T to it.
 */
using UnityEngine;

public class SingletonUnity<T> : MonoBehaviour where T : Component
{
    private static T s_instance = null;

    /// <summary>
    /// Checks only the cache and never searches or creates, so it stays false until Instance has
    /// been read or set.
    /// </summary>
    public static bool hasInstance
    {
        get { return s_instance != null; }
    }
    public static T Instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = (T)FindObjectOfType(typeof(T));

                if (s_instance == null)
                {
                    var singleton = new GameObject(typeof(T).ToString());

                    s_instance = singleton.AddComponent<T>();
                }
            }

            return s_instance;
        }
    }
}
