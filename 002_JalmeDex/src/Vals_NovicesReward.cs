/*
 * Exposes novice reward settings from an inspector-edited prefab, loaded by name through ResLoader
 * and cached in a static field on first access. Rewards come as free and paid arrays of sets. Each
 * set carries localisation keys for its name and description, a video name, and items. Each item
 * is gated by an unlock level that defaults to 1.
 */
using System;
using JalmeDex;
using UnityEngine;
using CommonCode;

public class Vals_NovicesReward : MonoBehaviour
{
    [Serializable]
    public class NovicesRewardCfg
    {
        public NovicesRewardDataCfg[] _freeData;
        public NovicesRewardDataCfg[] _payData;
    }

    [Serializable]
    public class NovicesRewardItemCfg
    {
        public int _id = 0;
        public int _unlockLevel = 1; 
        public CompositeItemData _item;
    }

    [Serializable]
    public class NovicesRewardDataCfg
    {
        public string _nameLangID = string.Empty;
        public string _descLangID = string.Empty;
        public string _videoName = string.Empty;
        public NovicesRewardItemCfg[] _items;
    }
    
    private static Vals_NovicesReward _buf;
    public static Vals_NovicesReward Inst
    {
        get
        {
            if (_buf == null)
            {
                _buf = ResLoader.Load<Vals_NovicesReward>("Vals_NovicesReward");
            }

            return _buf;
        }
    }

    [SerializeField]
    private NovicesRewardCfg _cfg = null;
    public NovicesRewardCfg Cfg => _cfg;
}
