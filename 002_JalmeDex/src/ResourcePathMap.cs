/*
 * Maps asset GUIDs to paths using two parallel serialized lists, where index i of _guids pairs
 * with index i of _paths. The shared instance is loaded through ResLoader on first access, and
 * Init then builds the lookup dictionary from the lists, which GuidToPath depends on. The keyword
 * searches scan _paths directly and do not use the dictionary.
 */
using System.Collections.Generic;
using UnityEngine;
using CommonCode; 

[CreateAssetMenu(fileName = "ResourcePathMap", menuName = "ResourcePathMap")]
public class ResourcePathMap : ScriptableObject 
{  
    [SerializeField] private List<string> _guids = new List<string>();
    [SerializeField] private List<string> _paths = new List<string>();
    
    private Dictionary<string, string> _map = new Dictionary<string, string>();
    private static ResourcePathMap _instance;
    
    public static ResourcePathMap instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = ResLoader.Load<ResourcePathMap>("ResourcePathMap");
                // Init must run before any GuidToPath call, because the dictionary is not
                // serialized and starts empty.
                _instance.Init();
            }
            return _instance;
        }
    }

    void Init()
    {
        _map.Clear();
        for (int i = 0; i < _guids.Count; i++)
        {
            // A repeated GUID overwrites the earlier entry, so the last path wins. _paths must
            // hold at least as many entries as _guids, or the indexing throws.
            _map[_guids[i]] = _paths[i];
        }
    }

    public string GuidToPath(string guid)
    {
        string path = null;
        // An unknown GUID leaves path null, so the caller gets null rather than an exception.
        _map.TryGetValue(guid, out path);
        return path;
    }
    
    /// <summary>
    /// 搜索路径中包含指定关键词的资源
    /// </summary>
    /// <param name="keyword">搜索关键词</param>
    /// <param name="ignoreCase">是否忽略大小写，默认为true</param>
    /// <returns>匹配的路径列表</returns>
    public List<string> SearchByKeyword(string keyword, bool ignoreCase = true)
    {
        List<string> results = new List<string>();
        
        if (string.IsNullOrEmpty(keyword))
        {
            return results;
        }
        
        // For example, the keyword "ui" matches "Assets/UI/Bar" only when ignoreCase is true.
        var comparison = ignoreCase ? System.StringComparison.OrdinalIgnoreCase : System.StringComparison.Ordinal;
        
        foreach (string path in _paths)
        {
            if (path.IndexOf(keyword, comparison) >= 0)
            {
                results.Add(path);
            }
        }
        
        return results;
    }
    
    /// <summary>
    /// 搜索路径中包含指定关键词的资源（返回GUID和路径的配对）
    /// </summary>
    /// <param name="keyword">搜索关键词</param>
    /// <param name="ignoreCase">是否忽略大小写，默认为true</param>
    /// <returns>匹配的GUID和路径配对列表</returns>
    public List<KeyValuePair<string, string>> SearchByKeywordWithGuid(string keyword, bool ignoreCase = true)
    {
        List<KeyValuePair<string, string>> results = new List<KeyValuePair<string, string>>();
        
        if (string.IsNullOrEmpty(keyword))
        {
            return results;
        }
        
        var comparison = ignoreCase ? System.StringComparison.OrdinalIgnoreCase : System.StringComparison.Ordinal;
        
        for (int i = 0; i < _paths.Count; i++)
        {
            if (_paths[i].IndexOf(keyword, comparison) >= 0)
            {
                // The same index i reads the matching GUID, which relies on the two lists staying
                // aligned.
                results.Add(new KeyValuePair<string, string>(_guids[i], _paths[i]));
            }
        }
        
        return results;
    }
}
