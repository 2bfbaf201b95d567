/*
 * Pool of copies of a base component, with free copies kept inactive under a pool parent
 * Transform. GetFromPool reuses the oldest free copy or instantiates an inactive one, and in both
 * cases sets the copy's release callback to OnRelease. OnRelease puts the copy back, or destroys
 * it when the pool is full or the parent is gone. Listen adds a ComponentPoolListener so the
 * parent GameObject is destroyed once a given object is.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
// ReSharper disable once CheckNamespace
namespace Season2
{
    //component类的对象池，Pop出来的对象会自动关联到poolparnet下
    public class ComponentPool<T> where T : UnityEngine.Component , IPoolObj
    {
        T _baseObj;
        Transform _poolParent;
        List<T> _pool;
        private int _maxSize;
        public ComponentPool(T baseObj,Transform parent,int maxSize = 32)
        {
            this._baseObj = baseObj;
            this._maxSize = maxSize;
            this._poolParent = parent;
            // A null parent gets a new root GameObject named after T.
            if(_poolParent == null)
                _poolParent = new GameObject(typeof(T).Name).transform;
            _pool = new List<T>();
        }
        
        /// <summary>
        /// This overload always creates a new root GameObject as the parent.
        /// </summary>
        public ComponentPool( T baseObj,string poolName = "_poolParent" , int maxSize = 32)
        {
            this._baseObj = baseObj;
            this._maxSize = maxSize;
            var poolGo = new GameObject(poolName);
            this._poolParent = poolGo.transform;
            _pool = new List<T>();
        }

        public void SetBaseObj(T baseObj)
        {
            this._baseObj = baseObj;    
        }

        public void SetParent(Transform parent)
        {
            _poolParent.SetParent(parent);
        }

        public void Listen(UnityEngine.Object target)
        {
            var listener = this._poolParent.GetComponent<ComponentPoolListener>();
            if (listener == null)
            {
                listener = this._poolParent.gameObject.AddComponent<ComponentPoolListener>();
            }
            listener.listenTarget = target;
        }

      
        public T GetFromPool()
        {
            // Once DestroyPool has run or the parent was destroyed, no copies are handed out.
            if (_poolParent == null)
            {
                return null;
            }
            T re;
            re = null;
            if (_pool.Count > 0)
            {
                re = _pool[0];
                _pool.RemoveAt(0);
            }
            else
            {
                re = UnityEngine.Object.Instantiate(_baseObj);
                re.gameObject.SetActive(false);
            }
            re.SetReleaseFun(OnRelease);
            return re;
        }
        
        void OnRelease(IPoolObj obj)
        {
            var instance = (T) obj;
            if (this._poolParent == null)
            {
                GameObject.Destroy(instance.gameObject);
                return;
            }
        
            // Contains keeps a double release from storing the same copy twice.
            if (_pool.Contains(instance)) return;
            // With the default maxSize of 32, copies released beyond 32 free ones are destroyed.
            if (_pool.Count >= _maxSize)
            {
                GameObject.Destroy(instance.gameObject);
            }
            else
            {
                instance.gameObject.SetActive(false);
                instance.transform.SetParent(_poolParent);
                _pool.Add(instance);
            }
        
        }


        public void ClearAll()
        {
            if (_pool != null)
            {
                foreach (var instance in _pool)
                {
                    if(instance!=null)
                        GameObject.Destroy(instance.gameObject);
                }
                _pool.Clear();
            }
        }

        /// <summary>
        /// After this the pool is unusable: GetFromPool returns null and released copies are
        /// destroyed.
        /// </summary>
        public void DestroyPool()
        {
            if (_poolParent != null)
            {
                GameObject.Destroy(_poolParent.gameObject);
                _poolParent = null;
            }
            ClearAll();
        }
    }
}
