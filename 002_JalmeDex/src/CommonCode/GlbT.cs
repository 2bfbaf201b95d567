/*
 * Finds and caches one MonoBehaviour per type T for global access, while GlbUpdater drives Glb's
 * periodic cleanup.
 */
using UnityEngine;

namespace CommonCode {
    //用于单例化不好做但是又需要全局化的对象
    //需要开启一个Updater
    internal class GlbUpdater : MonoBehaviour {
        private int m_gcFrame;
        private void LateUpdate() {
            // On every 30th frame, registry entries for destroyed objects are removed.
            if (++m_gcFrame % 30 == 0)
                Glb.gcCollect(true);
        }
    }

    //T做隔离符
    public static class Glb<T> where T : MonoBehaviour {
        public static T Inst {
            get {
                if (Glb._isQuiting)
                    return default(T);

                if (_glbInst == null) {
                    // Searches the children of the shared Glb object first, then any loaded object
                    // of type T. The result is cached, and a destroyed cached instance reads as
                    // null and is searched for again.
                    _glbInst = Glb.Obj.GetComponentInChildren<T>();
                    if (_glbInst != null)
                        return _glbInst;

                    _glbInst = GameObject.FindObjectOfType<T>();
                }

                return _glbInst;
            }
            set {
                if (Glb._isQuiting)
                    return;

                // A second, different non-null instance is ignored; assigning null clears the
                // slot.
                if (_glbInst != null && _glbInst != value && value != null)
                    return;
                _glbInst = value;
            }
        }
        public static bool hasInst {
            get {
                if (Glb._isQuiting)
                    return false;

                // Checks the cache only and never searches.
                return _glbInst != null;
            }
        }
        private static T _glbInst;   
    }
}
