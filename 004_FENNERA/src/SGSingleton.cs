using UnityEngine;
using System;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace FENNERA {
    /// <summary>
    /// thread safe singleton
    /// </summary>
    public abstract class SGSingleton<T> where T : new() {
        /// <summary>
        /// instance
        /// </summary>
        protected static T _instance = default(T);

        /// <summary>
        /// singleton thread lock
        /// </summary>
        private static readonly object syslock = new object();

        /// <summary>
        /// set once Init has finished
        /// </summary>
        private static volatile bool _ready;
                
        /// <summary>
        /// singleton instance
        /// </summary>
        public static T Instance {
            get {
                // Double-checked lock: the outer check avoids locking after creation, the inner
                // one prevents two instances.
                if (!_ready) {
                    lock (syslock) {
                        if (_instance == null) {
                            _instance = new T();
                           // Init is found by reflection because it is protected; Preserve keeps
                           // it from being stripped. Init may read Instance on this thread and get
                           // this instance; other threads wait on the lock until Init finishes.
                           typeof(T).GetMethod("Init",BindingFlags.NonPublic|BindingFlags.Instance|BindingFlags.IgnoreCase).Invoke(_instance,BindingFlags.NonPublic|BindingFlags.Instance,Type.DefaultBinder,null,null);
                           _ready = true;
                        }
                    }
                }
                return _instance;
            }
        }
            
        /// <summary>
        /// construct
        /// </summary>
        protected SGSingleton() {
            
        }
        /// <summary>
        /// init
        /// </summary>
        [UnityEngine.Scripting.Preserve]
        protected virtual void Init() { }


    }
}
