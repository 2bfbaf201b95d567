/*
 * Scene-level pool of prefab copies of T2, reached through a static instance on a GameObject of
 * type T1 that is found or created on first access. Awake loads the prefab from PrefabPath once
 * and creates the free list. GetFromPool takes a free copy, or instantiates an inactive one, and
 * points its release callback at OnRelease. OnRelease deactivates the copy and reparents it under
 * the pool, or destroys it when the pool is full or gone. CommonPoolObj is a concrete pooled
 * component with no extra behaviour.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// ReSharper disable once CheckNamespace
namespace Season2
{
    public abstract class AMonoPool<T1,T2> : MonoBehaviour
        where  T1 : AMonoPool<T1,T2> where T2 : Component, IPoolObj
    {
        private static T1 _instance;
        public static T1 instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<T1>();
                    if (_instance == null)
                    {
                        GameObject obj = new GameObject(typeof(T1).Name);
                        _instance = obj.AddComponent<T1>();
                    }
                    // Awake is called directly so the pool is ready before first use; the _pool
                    // check makes Unity's own later Awake call return early.
                    _instance.Awake();
                }
                return _instance;
            }
        }
        
        protected abstract String PrefabPath { get; }
        
        T2 _baseObj;

        List<T2> _pool;

        private int _size = 30;

        public int size
        {
            get => _size;

            set => _size = value;
        }

        void Awake()
        {
            if (_pool != null)
                return;
            if (_baseObj == null)
            {
                _baseObj = CommonCode.ResLoader.Load<T2>(PrefabPath);
            }
            _pool = new List<T2>();
            Init();
        }

        protected virtual void Init()
        {
            
        }

        public void Listen(UnityEngine.Object target)
        {
            var listener = this.transform.GetComponent<ComponentPoolListener>();
            if (listener == null)
            {
                listener = this.transform.gameObject.AddComponent<ComponentPoolListener>();
            }
            listener.listenTarget = target;
        }
        
        public T2 GetFromPool()
        {
            if (this == null)
            {
                return null;
            }
            T2 re;
            re = null;
            // Free copies are taken from the front of the list and returned to the back.
            if (_pool.Count > 0)
            {
                re = _pool[0];
                _pool.RemoveAt(0);
            }
            else
            {
                re = Instantiate(_baseObj);
                re.gameObject.SetActive(false);
            }
            re.SetReleaseFun(OnRelease);
            return re;
        }

        void OnRelease(IPoolObj obj)
        {
            var instance = (T2) obj;
            // The pool's GameObject has been destroyed, so the copy cannot be kept.
            if (this == null)
            {
                AMonoPool<T1, T2>.Destroy(instance.gameObject);
                return;
            }
        
            // A second release of a copy already in the free list is ignored.
            if(_pool.Contains(instance))return;
            // With the default size of 30, a 31st free copy is destroyed rather than stored.
            if (_pool.Count >= _size)
            {
                AMonoPool<T1, T2>.Destroy(instance.gameObject);
            }
            else
            {
                instance.gameObject.SetActive(false);
                instance.transform.SetParent(this.transform);
                _pool.Add(instance);
            }
        
        }
        
        
        public void ClearAll()
        {
            if (_pool != null)
            {
                foreach (var instance in _pool)
                {
                    if(instance != null)
                        AMonoPool<T1, T2>.Destroy(instance.gameObject);
                }
                _pool.Clear();
            }
           
        }
    }
   

    public class CommonPoolObj : AComponentPoolObj<CommonPoolObj>
    {
        
    }

}
