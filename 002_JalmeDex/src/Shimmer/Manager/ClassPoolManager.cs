/*
 * Hands out and takes back pooled objects, with one ClassObjectPool per type, created on first
 * request. Spawn and Recycle also keep a per-type count of objects currently handed out, and log
 * errors on mismatches. Update asks every pool to auto-release at most once per ten seconds of
 * real time, and Destroy releases all pools. The Alloc overloads spawn an object and then
 * initialize it with up to three arguments; Release uninitializes and then recycles.
 */
using System;
using System.Collections.Generic;
using Shimmer.Interface;
using UnityEngine;

namespace Shimmer.Manager
{ 
    public class ClassPoolManager : Singleton<ClassPoolManager>, IAwake, IStart, IDestroy, IUpdate
    {
        protected Dictionary<Type,ClassObjectPool> _dicPools = new Dictionary<Type, ClassObjectPool>();
        /// <summary>
        /// Seconds of real time between auto-release passes; also passed to each pool's
        /// AutoRelease.
        /// </summary>
        private float _autoRecycleTime = 10;
        private float _oldTime;
        private float _newTime;

        public void Awake()
        {
            _dicPools.Clear();
            // -1 marks that no Update has run yet; the first Update starts the ten-second window
            // from its own time.
            this._oldTime = -1;
            _newTime = -1;
        }

        public void Start( ) 
        {

        }

        public void Update(float deltaTime) 
        {
            _newTime = Time.realtimeSinceStartup;
            if (_oldTime == -1)
            {
                _oldTime = _newTime;
            }
            
            if (_newTime - _oldTime >= _autoRecycleTime)
            {
                _oldTime = Time.realtimeSinceStartup;
                foreach (ClassObjectPool pool in _dicPools.Values)
                {
                    pool.AutoRelease(_newTime,_autoRecycleTime);
                }
            }
        }
 
        protected Dictionary<Type,int> _dicOldOutsideNum = new Dictionary<Type, int>();
        /// <summary>
        /// Count per type of objects spawned and not yet recycled.
        /// </summary>
        protected Dictionary<Type,int> _dicOutsideNum = new Dictionary<Type, int>();
        
        private void AddOutsideNum(Type t)
        {
            if (!_dicOutsideNum.ContainsKey(t))
            {
                _dicOutsideNum.Add(t,1);
                return;
            }
            _dicOutsideNum[t]++;
        }
        private void RemoveOutsideNum(Type t)
        {
            if (!_dicOutsideNum.ContainsKey(t))
            {
                Debug.LogError(" 没有呢???? "+t);
                return;
            }
            _dicOutsideNum[t]--;
        }
        
        public PoolObj Spawn(Type type)
        {
            PoolObj a = null;

            ClassObjectPool pool = null;
            if (!_dicPools.TryGetValue(type,out  pool))
            {
                var pool2 = new ClassObjectPool();
                _dicPools.Add(type,pool2);
                a = pool2.Spawn(type);
            }
            else
            {
                a = pool.Spawn(type);
            }
            AddOutsideNum(type);
            // An object returned by the pool must not still be flagged as recycled; this case is
            // only logged.
            if (a.IsRecycle())
            {
                Debug.LogError(" Spawn 已经被回收了呀 ??? ~~ "+a.GetType().Name);
            }
            (a as SHEntity)?.Initialize();
            return a;
        }

        public T Spawn<T>() where T : PoolObj
        {
            Type type = typeof(T);
            return this.Spawn(type) as T;
        }

        public void Recycle<T>(T t) where T : PoolObj
        {
            this.InteriorRecycle(t);
        }

        private void InteriorRecycle(PoolObj obj) 
        {
            // Recycling the same object twice does nothing the second time, so its count is
            // decremented only once.
            if (obj.IsRecycle())
            {
                return;
            }
            
            // The pool is looked up by the object's runtime type, not by the T it was requested
            // as.
            Type type = obj.GetType();
            ClassObjectPool pool = null;
            if (_dicPools.TryGetValue(type,out pool))
            {
                if (!pool.Recycle(obj))
                {
                    Debug.LogError(" InteriorRecycle失败 ");
                }
            }
            else
            {
                Debug.LogError(" 没有定义这个pool ??? Name is:"+type.Name);
            }
            RemoveOutsideNum(obj.GetType());
        }

        public override void Destroy()
        {
            foreach (ClassObjectPool pool in _dicPools.Values)
            {
                pool.AllRelease();
            }
            _dicPools.Clear();
            this._oldTime = -1;
            _newTime = -1;
            base.Destroy();
        }


        public T Alloc<T>() where T : PoolObj,IInitializable
        {
            var temp = Spawn<T>();
            temp.Initialize();
            return temp;
        }
        
        public T Alloc<T,T1>(T1 p1) where T : PoolObj,IInitializable<T1>
        {
            var temp = Spawn<T>();
            temp.Initialize(p1);
            return temp;
        }
        public T Alloc<T,T1,T2>(T1 p1,T2 p2) where T : PoolObj,IInitializable<T1,T2>
        {
            var temp = Spawn<T>();
            temp.Initialize(p1,p2);
            return temp;
        }
        public T Alloc<T,T1,T2,T3>(T1 p1,T2 p2,T3 p3) where T : PoolObj,IInitializable<T1,T2,T3>
        {
            var temp = Spawn<T>();
            temp.Initialize(p1,p2,p3);
            return temp;
        }

        /// <summary>
        /// UnInitialize runs before the object goes back to the pool, so it is reset before anyone
        /// can spawn it again.
        /// </summary>
        public void Release<T>(T t) where T : PoolObj,IUnInitialize
        {
            t.UnInitialize();
            Recycle(t);
        }

    }
} 
