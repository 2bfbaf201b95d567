/*
 * Associates sprites with S2PMap grids, pairing them by index across the serialized _sprites and
 * _s2pmaps arrays. The shared instance is loaded through ResLoader on first access. If the asset
 * is missing, it logs an error and returns null. Otherwise Init keys each map and its cell count
 * by sprite name, and Sprite2Points looks a map up by that name.
 */
using System.Collections.Generic;
using UnityEngine;
using CommonCode; 

/// <summary>
/// 在发布包体中可以通过这个类方便的设置透明遮罩
/// </summary>
[CreateAssetMenu(fileName = "ResourceTextureMap", menuName = "ResourceTextureMap")]
public class ResourceTextureMap : ScriptableObject 
{  
    [SerializeField] Sprite[]   _sprites    = new Sprite[0];
    [SerializeField] S2PMap[]   _s2pmaps     = new S2PMap[0];
    [SerializeField] List<byte[, ]> _points     = new List<byte[, ]>();
    [SerializeField] public   int         _scale      = 1;
    [SerializeField] float               _alphaBan   = 0.5f;
    Dictionary<string, S2PMap> _map      = new Dictionary<string, S2PMap>();
    Dictionary<string, int>    _mapCount = new Dictionary<string, int>();
    
    public static ResourceTextureMap instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = ResLoader.Load<ResourceTextureMap>("ResourceTextureMap");
                if (_instance == null)
                {
                    Debug.LogError($"[ResourceTextureMap] 加载失败，请检查资源是否存在: ResourceTextureMap");
                    return null;
                }
                _instance.Init();
            }
            return _instance;
        }
    }
    
    void Init ()
    {
        _map.Clear();
        // If the lengths differ, no entries are added, so every Sprite2Points call returns null.
        if(_sprites.Length != _s2pmaps.Length)
            return;
        for (int i = 0; i < _sprites.Length; i++)
        {
            // Sprites that share a name overwrite one another, so the last one wins.
            _map[_sprites[i].name] = _s2pmaps[i];
            _mapCount[_sprites[i].name] = _s2pmaps[i].map.Length;
        }      
    }
    
    public S2PMap Sprite2Points ( string spriteName )
    {
        S2PMap map = null;
        int count = 0;
        _map.TryGetValue(spriteName, out map);
        _mapCount.TryGetValue(spriteName, out count);
        return map;
    }
    
    static ResourceTextureMap _instance;
}


[System.Serializable]
public class S2PMap
{
    public int      x       = 0;
    public int      y       = 0;
    public int[]    map     = new int[0];
    /// <summary>
    /// map holds one int per cell. For example, oX 4 and oY 3 give 12 entries.
    /// </summary>
    public S2PMap ( int oX, int oY)
    {
        x = oX;
        y = oY;
        map = new int[x * y];
    }
}
