/*
 * Serializable key–value pairs: KeyRef<T> stores a string key beside a value, and non-generic
 * subclasses fix T to resource references, colors and materials; NoLabel is a memberless marker
 * attribute for fields and properties.
 */
using System;
using UnityEngine;


namespace CommonCode {
    [Serializable]
    public class KeyRef<T> {
        public string _key;
        public T _val; 
    }

    [Serializable]
    public class KeyRefObj : KeyRef<RefObject> {
    }

    [Serializable]
    public class KeyRefAudio : KeyRef<RefAudioClip> {
    }
    
    [Serializable]
    public class KeyRefGameObj : KeyRef<RefGameObject> {
    }

    [Serializable]
    public class KeyRefColor : KeyRef<Color> {
    }
    
    [Serializable]
    public class KeyRefMat : KeyRef<Material> {
    }

    /// <summary>
    /// 标记 属性再编辑 时，不显示Infoview的提示label
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class NoLabel : System.Attribute {
    }
}
