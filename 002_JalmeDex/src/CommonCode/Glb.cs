/*
 * Keeps one shared "Glb" GameObject and attaches global services to it. These are a coroutine
 * host, polling coroutines keyed by name, one instance per prefab, and a registry of objects to
 * destroy in bulk. The object is created on first use from a "Glb" prefab when ResLoader finds
 * one, or otherwise as an empty GameObject. The GlbUpdater component added to it runs the
 * coroutines and also removes destroyed entries from the registry every 30 frames.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace CommonCode {
    // 引擎辅助类，也可以理解成全局类。总控类。托管一些杂事
    public static class Glb {
        /// <summary>
        /// Read by Glb&lt;T&gt;, which returns no instance while it is true.
        /// </summary>
        public static bool _isQuiting;
        // 辅助obj游戏对象
        private static GameObject _glbObj;
        internal static GameObject Obj {
            // get方法堆叠warning。只要避免连续调用就好。
            get {
                // Unity's overloaded null check also treats a destroyed object as missing, so a
                // destroyed Glb object is rebuilt on next access.
                if (_glbObj == null) {
                    GameObject prefab = ResLoader.Load<GameObject>("Glb");
                    if (prefab != null) {
                        _glbObj = UnityEngine.Object.Instantiate(prefab);
                        _glbObj.name = "Glb";
                    } else {
                        // Without the prefab, the updater reference, the coroutine keys and the
                        // prefab instances are dropped before an empty object is made.
                        reset();
                        _glbObj = new GameObject("Glb");
                    }
                }
                return _glbObj;
            }
        }
        // 辅助更新器
        private static GlbUpdater _updater;
        private static GlbUpdater Updater {
            get {
                if (_updater == null) {
                    // The component is added once per Glb object; if that object is recreated,
                    // _updater reads as destroyed and the component is added again.
                    _updater = Obj.AddComponent<GlbUpdater>();
                };

                return _updater;
            }
        }

        public static bool IsExistSubstitute = false;
        public static float SubstituteShowPress = 0;
        // the level being played; null while a level is unloaded and the next one loads
        public static Game_Cell rwCurLevel { get; set; }
        private static void reset() {
            _glbObj = null;
            _updater = null;
            // 函数列表也清空
            _coFuncList.Clear();
            _instBuf.Clear();
        }

        /*
         *协程组管理：
         *保证同名的协同只有一个在启动生命周期内
         */
        private static Hashtable _coFuncList = new Hashtable (128); // 任务缓存池
        // 开始协程
        public static void startCo(IEnumerator co) {
            // Unity cannot start a coroutine on an inactive object, so the request is dropped
            // instead.
            if (!Updater.gameObject.activeInHierarchy) {
                return;
            }
            Updater.StartCoroutine(co);
        }
        // 结束协程
        public static void endCo(IEnumerator co) {
            Updater.StopCoroutine(co);
        }
        // 结束所有协程
        public static void stopAllCo() {
            Updater.StopAllCoroutines();
        }
        // 执行函数
        public static void coFunc(String key, Func<bool> func, float inv = -1f) {
            // Runs func until it returns true, with at most one coroutine per key: calling again
            // with the same key stops the earlier one first. An inv below zero polls every frame;
            // otherwise it polls every inv seconds, so inv 0.5 checks twice a second.
            IEnumerator oldCo = _coFuncList[key] as IEnumerator;
            if (oldCo != null) {
                // 停掉上个协常
                Updater.StopCoroutine(oldCo);
            }
            var co = coFuncRun(key, func, inv);
            _coFuncList[key] = co;
            Updater.StartCoroutine(co);
        }
        // stop 函数
        public static void coFuncStop(String key) {
            // Stops the coroutine but leaves its entry in the table; a later coFunc with the same
            // key replaces it.
            IEnumerator oldCo = _coFuncList[key] as IEnumerator;
            if (oldCo != null) {
                // 停掉上个协常
                Updater.StopCoroutine(oldCo);
            }
        }
        // stop 匹配 key
        public static void coFuncStop_KeyMatch(string str) {
            // Iterates a copy because entries are removed inside the loop, which a Hashtable
            // enumerator does not allow. Matching is by substring, so "enemy" stops both "enemy_1"
            // and "boss_enemy".
            foreach (DictionaryEntry node in _coFuncList.Clone() as Hashtable) {
                string key = node.Key as string;
                IEnumerator co = node.Value as IEnumerator;
                if (key.Contains(str)) {
                    _coFuncList.Remove(key);
                    if (co != null) {
                        // 停掉上个协常
                        Updater.StopCoroutine(co);
                    }
                }
            }
        }
        private static IEnumerator coFuncRun(String key, Func<bool> func, float inv) {
            if (inv < 0.0f) {
                while (true) {
                    if (func.Invoke()) {
                        break;
                    }
                    yield return null;
                }
            } else {
                // One WaitForSeconds object is reused for every wait in this run.
                WaitForSeconds wait = new WaitForSeconds(inv);
                while (true) {
                    if (func.Invoke()) {
                        break;
                    }
                    yield return wait;
                }
            }
            // 成功后从列表里移除。freeze则不会执行此代码。
            _coFuncList.Remove(key);
        }
        /*
         * pfb实例化操作
         *管理pfb到its inst的依赖关系，避免重复实例化
         */
        private static Hashtable _instBuf = new Hashtable(128);
        private static GameObject Inst(GameObject pfb) {
            // A destroyed instance reads as null here, so it is instantiated again and the entry
            // is overwritten.
            var res = _instBuf[pfb] as GameObject;
            if (res == null) {
                res = UnityEngine.Object.Instantiate(pfb);
                _instBuf[pfb] = res;
            }

            return res;
        }
        // 获取prefab对应的其实例化对象
        public static GameObject getGlbInst(this GameObject pfb) {
            // Only looks up; returns null when the prefab was never instantiated through glbInst.
            return _instBuf[pfb] as GameObject;
        }
        // 实例化对象，如果原来已实例化则返回该实例化对象
        public static GameObject glbInst(this GameObject pfb) {
            return Inst(pfb);
        }
        public static void glbInstDel(this GameObject pfb) {
            GameObject go = _instBuf[pfb] as GameObject;
            if (go != null) {
                _instBuf[pfb] = null;
                _instBuf.Remove(pfb);
                UnityEngine.Object.Destroy(go);
            }
        }
        /// <summary>
        /// Copies the instances out, clears the table, then destroys each one that still exists.
        /// </summary>
        public static void glbInstClear() {
            List<GameObject> gameObjectLis = new List<GameObject>();
            foreach (DictionaryEntry node in _instBuf) {
                var go = node.Value as GameObject;
                gameObjectLis.Add(go);
            }

            _instBuf.Clear();
            foreach (var go in gameObjectLis) {
                if (go != null) {
                    Ex_GameObject.safeDestory(go);
                }
            }
            
            gameObjectLis.Clear();
        }

        /// <summary>
        /// Smoothed frame time rather than raw Time.deltaTime.
        /// </summary>
        public static float rGameDTime {
            get { return Time.smoothDeltaTime; }
        }
       
        /*
         * gameobj gc register
         */
        private static HashSet<GameObject> _customGc = new HashSet<GameObject>();
        /// <summary>
        /// Registers obj for bulk destruction by gcCollect(false). Null is ignored, and registering
        /// twice has no effect because the set holds each object once.
        /// </summary>
        public static void gcReg(this GameObject obj) {
            if (obj == null) {
                return;
            }
            _customGc.Add(obj);
        }
        public static void gcRemove(this GameObject obj) {
            if (obj == null) {
                return;
            }
            _customGc.Remove(obj);
        }
        /// <summary>
        /// With bClearNull true, only entries whose objects were already destroyed are dropped and
        /// nothing is destroyed. With false, every registered object is destroyed and the set is
        /// emptied.
        /// </summary>
        public static void gcCollect(bool bClearNull = false) {
            if (bClearNull) {
                _customGc.RemoveWhere((val => val == null));
            } else {
                foreach (var val in _customGc) {
                    Ex_GameObject.safeDestory(val);
                }
                _customGc.Clear();
            }
        }
    }
}
