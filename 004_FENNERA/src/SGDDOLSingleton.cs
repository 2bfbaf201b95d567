/*
 * Provides one shared hidden GameObject that survives scene loads, plus a generic base that makes
 * each subclass T a single component on it. Instance finds the object by name or creates it, then
 * returns the existing T component or adds one.
 */
using UnityEngine;

namespace FENNERA
{
    public class SGDDOLSingleton : MonoBehaviour
    {
        /// <summary>
        /// 嘉奖DDOL的单利对象
        /// </summary>
        /// <returns>单利对象</returns>
        public static GameObject SingletonGameObject()
        {
            // 通过对象名找场景中的gameobject
            GameObject result = GameObject.Find("SGSDKDDOL");
            // GameObject.Find only returns active objects, so an inactive object with this name is
            // not reused.
            if (null == result)
            {
                result = new GameObject("SGSDKDDOL");
                result.hideFlags = HideFlags.HideInHierarchy; //隐藏对象
                DontDestroyOnLoad(result); // 切换场景的时候 不移除对象；
            } 
            return result;
        }
    }
    
    public abstract class SGDDOLSingleton<T> : MonoBehaviour where T : SGDDOLSingleton<T>
    {
        protected static T _instance;
        public static T Instance
        {
            get
            {
                // Outside play mode nothing is created, and Instance returns the cached value,
                // which may be null.
                if (_instance == null && Application.isPlaying)
                {
                    GameObject singleton = SGDDOLSingleton.SingletonGameObject();
                    //从容器中找是挂载的需要的对象脚本
                    _instance = singleton.GetComponent<T>(); 
                    //如果没有对应的挂载脚本 手动添加
                    if (null == _instance)
                    {
                        _instance = singleton.AddComponent<T>(); 
                    }
                }
                return _instance;
            }
        }

        protected SGDDOLSingleton()
        {
            
        }
    }
}
