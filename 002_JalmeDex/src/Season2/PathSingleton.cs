/*
 * Loads a MonoBehaviour singleton described by a PathAttribute on its class. Load first looks for
 * an object already in the scene, unless the attribute skips that search or has what it finds
 * destroyed. Only if nothing remains does it load the prefab at the attribute's path through
 * ResLoader. The prefab is then returned as is, or instantiated globally through Glb or with
 * Instantiate, and with the default arguments the copy is left inactive. A class without the
 * attribute can still be returned when it is found in the scene; otherwise an error is logged and
 * null is returned.
 */
using System;
using CommonCode;
using DG.Tweening;
using UnityEngine;

namespace Season2
{
    /// <summary>
    /// Allowed once per class; with the constructor defaults, a bare path argument means
    /// instantiate the prefab and leave the copy inactive.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class,AllowMultiple = false)]
    public class PathAttribute:Attribute
    {
        private bool _needInstantiate;
        private bool _noActive;
        private string _path;

        public string Path
        {
            get
            {
                return _path;
            }

            set
            {
                _path = value;
            }
        }

        public bool NeedInstantiate
        {
            get
            {
                return _needInstantiate;
            }

            set
            {
                _needInstantiate = value;
            }
        }

        /// <summary>
        /// Read-only, so only the constructor's noActive argument sets it; in Load a true
        /// KeepActive wins over it.
        /// </summary>
        public bool NoAcitve
        {
            get
            {
                return _noActive;
            }
        }

        /// <summary>
        /// 通过Glb的全局实例创建，多次加载得到同一个实例
        /// </summary>
        public bool IsGlb { get; private set; }

        public bool IsAddRoot { get; private set; }

        /// <summary>
        /// 创建后保持激活，优先于noActive
        /// </summary>
        public bool KeepActive { get; private set; }

        /// <summary>
        /// 加载时销毁场景中已有的实例
        /// </summary>
        public bool DeleteOld { get; private set; }

        /// <summary>
        /// 加载时不查找场景中已有的实例，总是新建
        /// </summary>
        public bool AlwaysCreate { get; private set; }

        public bool IsOverlay { get; private set; }

        public bool IsFullScreen { get; private set; }

        public PathAttribute(string path,bool needInstantiate=true,bool noActive=true,bool isGlb=false,bool isAddRoot=false,
            bool keepActive=false,bool deleteOld=false,bool alwaysCreate=false,bool isOverlay=false,bool isFullScreen=false)
        {
            _path = path;
            _needInstantiate = needInstantiate;
            _noActive = noActive;
            IsGlb = isGlb;
            IsAddRoot = isAddRoot;
            KeepActive = keepActive;
            DeleteOld = deleteOld;
            AlwaysCreate = alwaysCreate;
            IsOverlay = isOverlay;
            IsFullScreen = isFullScreen;
        }
    }
    
    public class PathSingletonLoader
    {
        public static T Load<T>() where T:MonoBehaviour
        {
            // An object already in the scene wins over the path, unless the attribute asks to
            // always create a new one or to delete the old one.
            PathAttribute pathAtt = (PathAttribute)Attribute.GetCustomAttribute(typeof(T), typeof(PathAttribute));
            // With AlwaysCreate the scene search is skipped, so instance is null and the DeleteOld
            // branch below never runs.
            T instance = pathAtt != null && pathAtt.AlwaysCreate ? null : MonoBehaviour.FindObjectOfType<T>();
            if (instance != null && pathAtt != null && pathAtt.DeleteOld)
            {
                // Destroy only takes effect at the end of the frame, so the old object still
                // exists while its replacement is loaded below.
                GameObject.Destroy(instance.gameObject);
                instance = null;
            }
            if (instance == null)
            {
                // Reads the attribute a second time and logs an error if it is missing, in which
                // case null is returned.
                PathAttribute att = GetAssetPathAtt<T>();
                if (att != null)
                {
                    var prefab = ResLoader.Load<T>(att.Path);
                    if (att.NeedInstantiate)
                    {
                        // With IsGlb, Glb.glbInst gets the prefab's GameObject and the component
                        // is taken from what it returns; repeated loads then give the same
                        // instance.
                        instance = att.IsGlb ? Glb.glbInst(prefab.gameObject).GetComponent<T>() : GameObject.Instantiate(prefab);
                        if (att.NoAcitve && !att.KeepActive)
                        {
                            instance.gameObject.SetActive(false);

                        }
                    }
                    else
                    {
                        // Without instantiation the loaded prefab asset itself is returned, not a
                        // copy in the scene.
                        instance = prefab;
                    }
                }
            }

            return instance;
        }

        /// <summary>
        /// Inherit is false, so a PathAttribute on a base class is not found here.
        /// </summary>
        private static PathAttribute GetAssetPathAtt<T>()
        {
            Type t = typeof(T);
            object[] attrs = t.GetCustomAttributes(typeof(PathAttribute),false);
            if (attrs.Length > 0)
            {
                // AllowMultiple is false, so the array holds at most one attribute.
                return (PathAttribute)attrs[0];
            }
            Debug.LogError(t+"必须添加PathAttribute注解");
            return null;
        }
    }
}
