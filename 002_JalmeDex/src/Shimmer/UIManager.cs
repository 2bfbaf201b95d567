/*
 * Opens and closes UI panels keyed by their class name. Awake maps each type in
 * Helper.AssembliesTypes that carries UIAttribute, so InitAssembliesTypes must have run first. If
 * no live cached GameObject exists, Open<T> instantiates the prefab from the attribute's Path, or
 * ui/{name} when that is empty; it then calls InitView and exInit with the arguments. Close<T> and
 * Destroy call ui_destroy, destroy the GameObjects and empty the caches.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using CommonCode;
using Shimmer.Interface;

namespace Shimmer
{
    public class UIManager : Singleton<UIManager>, IAwake, IStart, IDestroy
    {
        private void RegisterUIAttribute()
        {
            _dicUIAttribute.Clear();
            foreach (var g in Helper.AssembliesTypes)
            {
                object[] _attributes = g.GetCustomAttributes(typeof(UIAttribute), false);
                if (_attributes.Length == 0) continue;
                var uiName = g.Name;
                UIAttribute _attribute = _attributes[0] as UIAttribute;
                // Types with the same Name in different namespaces collide here; the first one
                // registered wins, and later ones are logged and skipped.
                if (_dicUIAttribute.ContainsKey(g.Name))
                {
                    Debug.LogError("RegisterUIAttribute, 已经有这个UI了: " + uiName);
                    continue;
                }
                
                _dicUIAttribute.Add(uiName, _attribute);
            }
        }
        
        public void Awake()
        {
            RegisterUIAttribute();
        }

        public void Start()
        {
        }

        public override void Destroy()
        {
            // Each panel gets ui_destroy before any GameObject is destroyed; null GameObject
            // entries are skipped.
            foreach (var kv in _dicCacheClass.Values)
            {
                kv.ui_destroy();
            }
            _dicCacheClass.Clear();

            foreach (var kv in _dicCacheGo.Values)
            {
                if (kv != null)
                    GameObject.Destroy(kv);
            }
            _dicCacheGo.Clear();
            
            base.Destroy();
        }

        /// <summary>
        /// Returns null when nothing is registered yet or the name is unknown, logging only the
        /// unknown case.
        /// </summary>
        private UIAttribute GetUIAttribute(string name)
        {
            if (_dicUIAttribute == null || _dicUIAttribute.Count == 0)
            {
                return null;
            }

            if (!_dicUIAttribute.ContainsKey(name))
            {
                Debug.LogError("UI特性没有注册!!   _dicUIAttribute里面没有这个 " + name);
                return null;
            }
            
            return _dicUIAttribute[name];
        }

        private readonly Dictionary<string, UIAttribute> _dicUIAttribute = new Dictionary<string, UIAttribute>();

        /// <summary>
        /// Opening a panel that is already open reuses the cached instance and just reruns InitView
        /// and exInit.
        /// </summary>
        public void Open<T>(params object[] val) where T : Ui_Generic
        {
            string name = typeof(T).Name;
            
            //check cache gameobject 
            if (!_dicCacheGo.ContainsKey(name))
            {
                Create<T>(name);
            }
            else
            {
                // Unity's == null is also true for a destroyed GameObject, so a panel destroyed
                // elsewhere is rebuilt here.
                if (_dicCacheGo[name] == null)
                    Create<T>(name);
            }
            
            Ui_Generic ui = _dicCacheClass[name]; 
            ui.InitView();
            ui.exInit(val);
        }
        
        public void Close<T>() where T : Ui_Generic
        {
            string name = typeof(T).Name;
            //check cache gameobject 
            Ui_Generic ui;
            // Nothing happens when the panel is not open; the GameObject is destroyed only when
            // the class entry existed.
            if (_dicCacheClass.TryGetValue(name, out ui))
            {
                ui.ui_destroy();
                _dicCacheClass.Remove(name);
                if (_dicCacheGo.ContainsKey(name))
                {
                    GameObject go = _dicCacheGo[name];
                    if (go != null)
                    {
                        GameObject.Destroy(go);
                    }
                    _dicCacheGo.Remove(name);
                }
            }
        }
        
        private void Create<T>(string name)
        {
            var attribute = GetUIAttribute(name);
            //create ui gameobject 
            var path = "";
            // Example: UITips with an empty Path loads ui/UITips.
            if (string.IsNullOrEmpty(attribute.Path))
            {
                path = $"ui/{name}";
            }
            else
            {
                path = attribute.Path;
            }

            GameObject go = CommonCode.ResLoader.Load<GameObject>(path);
            go = GameObject.Instantiate(go);
            go.name = name;
            _dicCacheGo[name] = go;
            
            //cache ui class script
            Ui_Generic ui_cls = go.GetComponent<Ui_Generic>();
            ui_cls.UIPrefab = go.GetComponent<UIPrefab>();
            if (!_dicCacheClass.ContainsKey(name))
            {
                _dicCacheClass.Add(name, ui_cls);
            }
            else
            {
                _dicCacheClass[name] = ui_cls;
            }
        }
        
        private float _timer = 1f;
        private readonly float _popTime = 0.5f;

        private Dictionary<string, Ui_Generic> _dicCacheClass = new Dictionary<string, Ui_Generic>();

        /// <summary>
        /// Static, unlike _dicCacheClass, so the static IsExist can read it without an instance.
        /// </summary>
        private static Dictionary<string, GameObject> _dicCacheGo = new Dictionary<string, GameObject>();

        /// <summary>
        /// True while the name has a cache entry, even if that GameObject was destroyed elsewhere;
        /// Close&lt;T&gt; removes the entry.
        /// </summary>
        public static bool IsExist<T>()
        {
            string name = typeof(T).Name;
            return _dicCacheGo.ContainsKey(name);
        }
    }
}
