/*
 * Base for effects that load one prefab per subclass and create a fresh copy each time one is
 * played. T1 is the subclass itself, so each closed generic type keeps its own static _prefab. The
 * prefab getter reads the Path attribute on T1, loads that resource on first use, and keeps it
 * until Release clears it.
 */
using System;
using System.Reflection;
using CommonCode;
using Season2;
using UnityEngine;

namespace Season4
{
    public class ANoCacheEffect<T1,T2> where T1 : ANoCacheEffect<T1,T2> where T2 : CommonObjEffect
    {
        protected static T2 _prefab;

        private static T2 prefab
        {
            get
            {
                // A missing attribute or a failed load leaves _prefab null, so every later access
                // tries again and logs again.
                if (_prefab == null)
                {
                    var assetPathAtt = GetAssetPathAtt<T1>();
                    if (assetPathAtt == null)
                    {
                        return null;
                    }

                    _prefab = ResLoader.Load<T2>(assetPathAtt.Path);
                    if (_prefab == null)
                    {
                        Debug.LogError("[ANoCacheEffect] [" + typeof(T1).Name + "] 加载失败: " + assetPathAtt.Path);
                    }
                }

                return _prefab;
            }
        }

        private static PathAttribute GetAssetPathAtt<T>()
        {
            var type = typeof(T);
            var objects = type.GetCustomAttributes(typeof(PathAttribute), false);
            if (objects.Length > 0)
            {
                // Only the first Path attribute declared directly on the type is used, because
                // inherited attributes are not searched.
                return (PathAttribute)objects[0];
            }
            
            Debug.LogError(type + "必须添加PathAttribute注解");
            return null;
        }

        public static void Release()
        {
            _prefab = null;
        }
        
        public static CommonObjEffect PlayEffectAtPos(Vector3 pos,Transform parent)
        {
            if (prefab == null)
            {
                Debug.LogError("[ANoCacheEffect] [" + typeof(T1).Name + "] prefab 为 null，无法播放特效");
                return null;
            }

            try
            {
                // The copy is parented, scaled to one and placed at the world position before it
                // is shown. Any exception is logged and gives null.
                var effect = UnityEngine.Object.Instantiate(prefab);
                effect.transform.SetParent(parent);
                effect.transform.localScale = Vector3.one;
                effect.transform.position = pos;
                effect.gameObject.SetActive(true);
                effect.Show();
                return effect;
            }
            catch (Exception e)
            {
                Debug.LogError(string.Format("[ANoCacheEffect] [{0}] PlayEffectAtPos 异常: {1}", typeof(T1).Name, e));
                return null;
            }
        }
    }
}
