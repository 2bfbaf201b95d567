/*
 * Serves per-season honor reward tables and honor icon tables, both filled in through serialized
 * fields, from one instance that Inst loads from resources on first access and then caches.
 * Rewards are looked up by season ID. Icons are looked up either by season ID plus level, or by a
 * string ID searched across every season.
 */
using UnityEngine;
using Spine.Unity;
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using CommonCode;
using DG.Tweening;

public class Vals_HonorAward : MonoBehaviour
{
    [SerializeField] public RefGameObject ui_HonorRewardBox;

        [System.Serializable]
    public class honorAwardSingle
    {
        public string _rewardType;
        public string _rewardname;
        public ObscuredInt _rewardnumber;
    }

    [System.Serializable]
    public class honorAwardDataCfg
    {
        public int _level;
        public honorAwardSingle[] _reward;
    }

    /// <summary>
    /// Reward tables with one entry per season; GetData(int) searches it by _seasonID and
    /// GetDataLeng reports its size.
    /// </summary>
    [SerializeField] honorAwardData[] _data;
    [System.Serializable]
    public class honorAwardData
    {
        public int _seasonID = 1;
        public honorAwardDataCfg[] _data;
    }

    [System.Serializable]
    public class honorIcon
    {
        public int _seasonID = 1;
        public honorIconData[] _data;
    }

    [System.Serializable]
    public class honorIconData
    {
        public int _level;
        public Sprite _icon;
        public string _name;
        public string _desc;
        public string _id = "1_4";
    }

    [SerializeField] honorIcon[] _iconData;

    public honorAwardData GetData(int season)
    {
        return _data.find(val => val._seasonID == season);
    }

    public int GetDataLeng()
    {
        return _data.Length;
    }

    /// <summary>
    /// Two-step lookup: first the season's icon table, then the entry with the given level. A null
    /// season table returns null, and ?. turns a null level entry into a null sprite.
    /// </summary>
    public Sprite GetIcon(int season, int level)
    {
        var iconData = _iconData.find(val => val._seasonID == season);
        if (iconData == null)
        {
            return null;
        }

        var temp = iconData._data.find(val => val._level == level);
        return temp?._icon;
    }


    /// <summary>
    /// Scans seasons in array order and each season's entries in order, so if an ID repeats across
    /// seasons the first match wins; null when nothing matches.
    /// </summary>
    public honorIconData GetData(string id)
    {
        foreach (var honorIcon in _iconData)
        {
            foreach (var iconData in honorIcon._data)
            {
                if (iconData._id == id)
                {
                    return iconData;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Same scan as GetData(string), but hands back only the sprite.
    /// </summary>
    public Sprite GetIcon(string id)
    {
        foreach (var honorIcon in _iconData)
        {
            foreach (var iconData in honorIcon._data)
            {
                if (iconData._id == id)
                {
                    return iconData._icon;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Cached instance; Inst loads the asset named "Vals_HonorAward" only while this is null.
    /// </summary>
    private static Vals_HonorAward _instance;
    public static Vals_HonorAward Inst
    {
        get
        {
            if (_instance == null)
            {
                _instance = ResLoader.Load<Vals_HonorAward>("Vals_HonorAward");
            }

            return _instance;
        }
    }
    
}
