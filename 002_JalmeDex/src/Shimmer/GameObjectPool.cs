/*
 * Pools GameObject clones by asset name, taken as the last path segment, so LoadByPool can
 * reactivate a hidden clone instead of instantiating the prefab again. The first load of a name
 * loads the prefab through ResLoader, hides it and stores it as the pool's Source.
 * RecycleGameObject hides a clone and queues it with the time it came back, and every two seconds
 * Update destroys clones that have waited 30 seconds or more. Recycling matches by GameObject
 * name, so an object whose name fits no pool is destroyed instead of queued.
 */
using CommonCode;
using Spine.Unity;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
namespace Shimmer
{
    /// <summary>
    /// Clones and Times are parallel queues: each enqueue or dequeue on one is paired with the
    /// other, and CurrCount tracks their shared length.
    /// </summary>
    public class ItemPool
    {
        public int CurrCount;
        public Queue<GameObject> Clones;
        public Queue<float> Times;
        public GameObject Source;
        public ItemPool(GameObject source)
        {
            CurrCount = 0;
            Clones = new Queue<GameObject>();
            Times = new Queue<float>();
            Source = source;
        }
    }

    public class GameObjectPool : Singleton<GameObjectPool>, Interface.IAwake, Interface.IStart, Interface.IDestroy, Interface.IUpdate
    {
        private float _oldTime = -1;
        private float _newTime = -1;
        /// <summary>
        /// Seconds a clone may stay queued before Update destroys it.
        /// </summary>
        private float _autoRecycleTime = 30f;
        /// <summary>
        /// Maps each path to its asset name so the split runs once per path.
        /// </summary>
        private Dictionary<string, string> _dicCacheName = new Dictionary<string, string>();
        private Dictionary<string, ItemPool> _dicPools = new Dictionary<string, ItemPool>();

        public void Awake()
        {
            _oldTime = -1;
            _newTime = -1;
            _dicCacheName.Clear();
            _dicPools.Clear();
        }

        public void Update(float deltaTime)
        {
            _newTime = Time.realtimeSinceStartup;
            // -1 marks the first call, which only starts the two-second timer.
            if (_oldTime == -1)
            {
                _oldTime = _newTime;
            }

            //两秒之后执行
            if (_newTime - _oldTime < 2f)
            {
                return;
            }

            _oldTime = Time.realtimeSinceStartup;
            foreach (var item in _dicPools.Values)
            {
                var currCount = item.CurrCount;
                for (int i = 0; i < currCount; i++)
                {
                    // Queues hold clones in return order, so the front is always the oldest; with
                    // clones queued at 10 and 40 and _newTime at 45, only the first is destroyed
                    // and later passes keep finding the second too young.
                    if (_newTime - item.Times.Peek() >= _autoRecycleTime)
                    {
                        item.CurrCount--;
                        var clone = item.Clones.Dequeue();
                        item.Times.Dequeue();
                        GameObject.DestroyImmediate(clone);
                    }
                }
            }
        }

        public void Start()
        {
        }

        public override void Destroy()
        {
            base.Destroy();

            foreach (var item in _dicPools)
            {
                for (int i = 0; i < item.Value.CurrCount; i++)
                {
                    GameObject.DestroyImmediate(item.Value.Clones.Dequeue());
                }
                item.Value.CurrCount = 0;
                item.Value.Clones.Clear();
                item.Value.Times.Clear();
            }
            _dicPools.Clear();
        }

        /// <summary>
        /// Scratch fields reused by LoadByPool and reset at the start of each call.
        /// </summary>
        private GameObject _loadGo;
        private ItemPool _loadPool;

        /// <summary>
        /// Deactivates go and, if it has a SkeletonAnimation, sets its timeScale to 0 to halt the
        /// animation.
        /// </summary>
        void PoolHideDispose(GameObject go)
        {
            if (go == null)
            {
                return;
            }
            Helper.SetActive(go, false);
            var sa = go.GetComponent<SkeletonAnimation>();
            if (sa != null)
            {
                sa.timeScale = 0;
            }
        }

        GameObject CreatePool(string path, string assetName)
        {
            var source = ResLoader.Load<GameObject>(path);
            // Hiding the source means every clone instantiated from it also starts inactive until
            // LoadByPool activates it.
            PoolHideDispose(source);
            // Two paths that end in the same asset name share one pool, and its Source comes from
            // whichever path was loaded first.
            _dicPools.Add(assetName, new ItemPool(source));

            var go = GameObject.Instantiate(source);
            go.name = assetName;
            return go;
        }

        public GameObject LoadByPool(string path)
        {
            string assetName = "";
            if (!_dicCacheName.TryGetValue(path, out assetName))
            {
                assetName = path.Split('/').Last();
                _dicCacheName.Add(path, assetName);
            }

            //先清除之前的数据
            _loadGo = null;
            _loadPool = null;
            if (!_dicPools.TryGetValue(assetName, out _loadPool))
            {
                _loadGo = CreatePool(path, assetName);
            }
            else
            {
                var count = _loadPool.CurrCount;
                // Dequeues until a non-null clone appears; clones destroyed elsewhere compare
                // equal to null under Unity's overloaded == and are discarded along with their
                // times.
                for (int i = 0; i < count; i++)
                {
                    _loadPool.CurrCount--;
                    _loadPool.Times.Dequeue();
                    _loadGo = _loadPool.Clones.Dequeue();
                    if (_loadGo != null)
                    {
                        break;
                    }
                }

                if (_loadGo == null)// 物体已经被其它地方强制删除了
                {
                    _loadGo = GameObject.Instantiate(_loadPool.Source);
                    _loadGo.name = assetName;
                }
            }
            Helper.SetActive(_loadGo, true);
            return _loadGo;
        }

        private ItemPool _recyclePool;
        public void RecycleGameObject(GameObject go)
        {
            if (go == null) { return; }

            string assetName = go.name;
            // Unity's Instantiate appends "(Clone)" to names, and stripping it lets such an object
            // match its pool's key.
            if (assetName.Contains("(Clone)"))
            {
                assetName = assetName.Replace("(Clone)", "");
                //这里要，因为name有可能被修改，可能修改了名字进缓存池
                go.name = assetName;
            }

            _recyclePool = null;
            if (_dicPools.TryGetValue(assetName, out _recyclePool))
            {
                PoolHideDispose(go);
                _recyclePool = _dicPools[assetName];
                _recyclePool.CurrCount++;
                _recyclePool.Clones.Enqueue(go);
                // This timestamp is what Update compares against the 30-second expiry.
                _recyclePool.Times.Enqueue(Time.realtimeSinceStartup);
            }
            else
            {
                //没有池实例化出来的对象，回收的时候直接销毁
                GameObject.Destroy(go);
            }
        }
    }
}
