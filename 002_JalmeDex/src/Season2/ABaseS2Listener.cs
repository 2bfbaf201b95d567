/*
 * Base classes for Season 2 listeners: every listener is a component on one hidden, persistent
 * host object, created on first access to its instance. Awake stores the component as the
 * singleton, subscribes its Refresh to the data-load event and then lets the subclass hook its own
 * events in OnAwake. banEffect tells callers when Season 2 bonuses should stop applying inside a
 * level.
 */
using CommonCode;
using JalmeDex;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace Season2 {
    /// <summary>
    /// 只管了额外逻辑部分 UI之类的不参与控制
    /// </summary>
    public abstract class ABaseS2Listener : MonoBehaviour {

        public static bool ban {
            get {
                return false;
            }
        }

        /// <summary>
        /// Outside a level, or with no player yet, effects stay on. Once in a level, they are off
        /// when status slot 30 holds "1" or when money is zero or negative.
        /// </summary>
        public static bool banEffect {
            get {
                if (Check.isInLevel() == false) {
                    return false;
                }
                if (Game_Level.rwInst.rPlayer == null) {
                    return false;
                }
                //已经通关了 不在继续赚钱
                if (Game_Level.rwInst.rPlayer.rFinalSpStatus[30]._val.Equals("1")) {
                    return true;
                }

                if (Season2Data.Data.money <= 0) {
                    return true;
                }

                return false;
            }
        }
    }

    public abstract class AS2Lisenter<T> : ABaseS2Listener where T : AS2Lisenter<T> {

        protected static T _instance;

        /// <summary>
        /// Every listener type shares the GameObject named "_s2_lisenters", so only one host exists
        /// no matter how many listener types are created. AddComponent runs Awake at once, so
        /// _instance is already set before the final assignment.
        /// </summary>
        public static T instance {
            get {
                if (_instance == null) {
                    string name = "_s2_lisenters";
                    var g = GameObject.Find(name);
                    if (g == null) {
                        g = new GameObject(name);
                        g.hideFlags = HideFlags.HideInHierarchy;
                        UnityEngine.Object.DontDestroyOnLoad(g);
                    }

                    _instance = g.AddComponent<T>();
                }
                return _instance;
            }
        }

        /// <summary>
        /// ban returns false here, so Awake always goes on to subscribe Refresh and call OnAwake.
        /// </summary>
        protected void Awake() {
            _instance = this as T;

            if (ABaseS2Listener.ban) {
                return;
            }

            DataLoadListener.onLoadDataEvent += Refresh;

            OnAwake();
        }

        protected abstract void Refresh();

        protected abstract void OnAwake();
    }



}
