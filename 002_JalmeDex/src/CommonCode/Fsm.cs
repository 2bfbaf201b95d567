/*
 * Builds objects by name and runs finite state machines on them. On the first Factory.create call,
 * every loaded assembly is scanned for IProduct implementations that have a static method named
 * create. Each one found is registered under its type name without the namespace. Fsm<T> is one
 * static machine per state base type T, and FsmObj<T> is a machine owned by an instance. Both
 * fetch states by name through Factory and keep them in a cache keyed by name, and on change they
 * call end on the old state before start on the new one. Coroutines run on a MonoBehaviour: for
 * Fsm<T> a hidden object created on first use, for FsmObj<T> the one passed to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace CommonCode {
    //自动侦测实现IState的类，作为Fsm状态
    public static class Factory {
        /// <summary>
        /// Table from name to constructor; created by the first addFactory call, so it stays null
        /// until something registers.
        /// </summary>
        private static Dictionary<string, FactoryFunc> _factoryList;
        /// <summary>
        /// Set after initFactoryList finishes scanning, so later create calls skip the scan.
        /// </summary>
        private static bool _isInit;
        /// <summary>
        /// Shape every registered create method must match: it takes the argument array and returns
        /// the product. During the scan, a static create with a different signature makes
        /// Delegate.CreateDelegate throw.
        /// </summary>
        public delegate IProduct FactoryFunc(object[] msg);
        public static void addFactory(string productType, FactoryFunc factoryFunc)
        {
            if (_factoryList == null)
                _factoryList = new Dictionary<string, FactoryFunc>();

            // Keys are short type names: "Game.States.Idle" becomes "Idle", and a name with no dot
            // is kept whole.
            int index = productType.LastIndexOf('.');
            if (index != -1)
            {
                index += 1;
                productType = productType.Substring(index, productType.Length - index);
            }

            // Two products with the same short name, even in different namespaces, make
            // registration throw.
            if (_factoryList.ContainsKey(productType)) {
                throw new UnityException(string.Format("repeat add {0} whit {1}", factoryFunc, productType));
            }

            _factoryList[productType] = factoryFunc;
        }

        public static IProduct create(string productType, params object[] msg)
        {
            // On first create, every loaded assembly is scanned once for IProduct types that have
            // a static create(object[]).
            if (!_isInit)
            {
                initFactoryList();
            }

            if (_factoryList == null)
                return null;

            FactoryFunc func;
            // An unknown name gives null rather than an exception; callers such as getState decide
            // what that means.
            if (!_factoryList.TryGetValue(productType, out func))
                return null;

            return func(msg);
        }

        private static void initFactoryList()
        {
            var iProductType = typeof(IProduct);

            foreach (var tmpAssembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (var tmpType in tmpAssembly.GetTypes())
                {
                    // Skips the interface itself. Abstract classes and other interfaces that
                    // derive from IProduct still pass this test, but they are registered only if a
                    // static create is found.
                    if (iProductType.IsAssignableFrom(tmpType) && iProductType != tmpType)
                    {
                        BindingFlags bindFlags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
                        // Looks up a static method named create, public or not; types without one
                        // are skipped silently.
                        MethodInfo method = tmpType.GetMethod("create", bindFlags);
                        if (method == null)
                            continue;

                        FactoryFunc prodFun = (FactoryFunc)Delegate.CreateDelegate(typeof(FactoryFunc), null, method);
                        addFactory(tmpType.ToString(), prodFun);
                    }
                }
            }

            _isInit = true;
        }
    }

    internal class StateUpdater : MonoBehaviour { }
    /// <summary>
    /// Each closed type Fsm&lt;X&gt; has its own static fields, so T keeps separate global machines
    /// apart.
    /// </summary>
    public static class Fsm<T> where T : IState {
        /// <summary>
        /// When false, leaving a state drops it from the cache, so returning to it later builds a
        /// fresh instance through Factory. When true, the old instance is reused with its fields
        /// intact.
        /// </summary>
        public static bool _cacheMode = false;        //可选择缓存状态机
        private static IState _curState;
        private static Dictionary<string, IState> _stateList = new Dictionary<string, IState>(32);
        private static StateUpdater _updater;

        //当关闭模式时，直接清除状态
        public static bool change(string stateName, params object[] data) {
            // First transition: a missing state is fatal here, while later transitions report it
            // by returning false.
            if (_curState == null) {
                IState state = getState(stateName);
                if (state == null)
                    throw new UnityException("no init state : " + stateName);

                state.start(data);
                _curState = state;
            }
            else {
                IState state = getState(stateName);                    //判断状态机是否存在

                if (state == null)                              //不存在
                    return false;
                // Re-entering the current state is refused, so end and start are not called on it.
                if (state == _curState)                         //跟当前状态一样
                    return false;

                if (!_cacheMode) {
                    // The cache entry is removed by the state's short type name, which matches the
                    // key only when callers pass the short class name to change.
                    var tmpName = _curState.GetType().ToString();
                    var tmpIndex = tmpName.LastIndexOf('.');
                    if (tmpIndex != -1) {
                        tmpIndex += 1;
                        tmpName = tmpName.Substring(tmpIndex, tmpName.Length - tmpIndex);
                    }

                    _stateList.Remove(tmpName);
                }

                // Order matters: end runs on the outgoing state before start runs on the incoming
                // one, and _curState is updated only after start returns.
                _curState.end();
                state.start(data);
                _curState = state;
            }

            return true;
        }

        public static IState rCurState => _curState;

        /// <summary>
        /// Returns the cached state, or creates one through Factory with no arguments. It throws
        /// when Factory returns null for the name or when the product is not a T, and caches a new
        /// instance under the name given.
        /// </summary>
        public static IState getState(string stateName) {
            var ret = _stateList.getVal(stateName, null);
            if (ret == null) {
                ret = Factory.create(stateName) as IState;
                if (!(ret is T))
                    throw new UnityException(stateName + " is not " + typeof(T));

                _stateList[stateName] = ret;
            }

            return ret;
        }

        /// <summary>
        /// Ends the current state, destroys the coroutine host object and empties the cache,
        /// leaving the machine ready for a new first change.
        /// </summary>
        public static void clearStates() {
            if (_curState != null) {
                _curState.end();
                _curState = null;
            }

            if (_updater != null) {
                Ex_GameObject.safeDestory(_updater.gameObject);
                _updater = null;
            }

            _stateList.Clear();
        }

        /// <summary>
        /// Created on first coroutine use as a GameObject named after T, e.g.
        /// "BattleState_Updater".
        /// </summary>
        private static StateUpdater Updater {
            get {
                if (_updater == null) {
                    var obj = new GameObject(typeof(T) + "_Updater");
                    _updater = obj.AddComponent<StateUpdater>();
                }

                return _updater;
            }
        }
        public static void startCo(System.Collections.IEnumerator co) {
            Updater.StartCoroutine(co);
        }

        public static void endCo(System.Collections.IEnumerator co) {
            Updater.StopCoroutine(co);
        }
    }
    //给FsmObj用
    [System.Serializable]
    public class FsmObj<T> {
        /// <summary>
        /// Optional host for coroutines; when it is null, startCo and endCo do nothing.
        /// </summary>
        private MonoBehaviour _updater;
        private IState _curState;
        /// <summary>
        /// Unlike Fsm&lt;T&gt;, states are never evicted here, so every state entered stays cached
        /// for the object's life.
        /// </summary>
        private Dictionary<string, IState> _stateList = new Dictionary<string, IState>(32);

        public FsmObj(MonoBehaviour updater = null) {
            _updater = updater;
        }

        public bool change(string stateName, params object[] data) {
            if (_curState == null) {
                IState state = getState(stateName);
                if (state == null)
                    throw new UnityException("no init state : " + stateName);

                state.start(data);
                _curState = state;
            }
            else {
                IState state = getState(stateName);                    //判断状态机是否存在

                if (state == null)                              //不存在
                    return false;
                if (state == _curState)                         //跟当前状态一样
                    return false;

                _curState.end();
                state.start(data);
                _curState = state;
            }

            return true;
        }

        public IState rCurState => _curState;

        /// <summary>
        /// Same lookup rules as Fsm&lt;T&gt;.getState, but the cache belongs to this instance.
        /// </summary>
        public IState getState(string stateName) {
            var ret = _stateList.getVal(stateName, null);
            if (ret == null) {
                ret = Factory.create(stateName) as IState;
                if (!(ret is T))
                    throw new UnityException(stateName + " is not " + typeof(T));

                _stateList[stateName] = ret;
            }

            return ret;
        }

        public void startCo(System.Collections.IEnumerator co) {
            if (_updater != null)
                _updater.StartCoroutine(co);
        }

        public void endCo(System.Collections.IEnumerator co) {
            if (_updater != null)
                _updater.StopCoroutine(co);
        }
    }
}
