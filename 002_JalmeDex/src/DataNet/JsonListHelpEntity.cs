/*
 * A generic holder with a single list field, which gives a JSON list payload a typed object to
 * parse into.
 */
using UnityEngine;
using System.Collections.Generic;

namespace DataNet
{
    /// <summary>
    /// 仅用于json解析的辅助类
    /// </summary>
    /// <typeparam name="T"></typeparam>
    [System.Serializable]
    public class JsonListHelpEntity<T>
    {
        public List<T> list;
    }
}
