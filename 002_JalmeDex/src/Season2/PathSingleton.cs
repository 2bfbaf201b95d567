using System;
using CommonCode;
using DG.Tweening;
using UnityEngine;

namespace Season2
{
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

        public bool NoAcitve
        {
            get
            {
                return _noActive;
            }
        }

        /// <summary>
        /// Defaults: instantiate the prefab and leave the copy inactive.
        /// </summary>
        public PathAttribute(string path,bool needInstantiate=true,bool noActive=true)
        {
            _path = path;
            _needInstantiate = needInstantiate;
            _noActive = noActive;
        }
    }
    
    public class PathSingletonLoader
    {
        public static T Load<T>() where T:MonoBehaviour
        {
            // An object already in the scene wins over the path, so the attribute is only read
            // when none is found.
            T instance = MonoBehaviour.FindObjectOfType<T>();
            if (instance == null)
            {
                PathAttribute att = GetAssetPathAtt<T>();
                if (att != null)
                {
                    var prefab = ResLoader.Load<T>(att.Path);
                    if (att.NeedInstantiate)
                    {
                        instance = GameObject.Instantiate(prefab);
                        if (att.NoAcitve)
                        {
                            instance.gameObject.SetActive(false);

                        }
                    }
                    else
                    {
                        // Without instantiation the prefab asset itself is returned, so changes to
                        // it affect the asset rather than a scene copy.
                        instance = prefab;
                    }
                }
            }

            return instance;
        }

        private static PathAttribute GetAssetPathAtt<T>()
        {
            Type t = typeof(T);
            object[] attrs = t.GetCustomAttributes(typeof(PathAttribute),false);
            if (attrs.Length > 0)
            {
                return (PathAttribute)attrs[0];
            }
            // Types lacking the attribute log an error and Load returns null.
            Debug.LogError(t+"必须添加PathAttribute注解");
            return null;
        }
    }
}
