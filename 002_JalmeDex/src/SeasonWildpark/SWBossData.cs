/*
 * Converts boss JSON config into serializable runtime records and finds a boss by id. LoadCfg
 * builds one SWBossInfo per JSON entry, and each entry turns its Json_Level into a Data_Level.
 */
using System;
using CommonCode;
using FMODUnity;
using JalmeDex;
using UnityEngine;
using Ex = CommonCode.Ex;

namespace SeasonWildpark
{
    [Serializable]
    public class SWBossData
    {
        public SWBossInfo[] _bossInfo;

        public void LoadCfg(SWBossData_Json cfg)
        {
            SWBossInfo[] bossInfos = new SWBossInfo[cfg._bossInfo.Length];
            for (int i = 0; i < cfg._bossInfo.Length; i++)
            {
                bossInfos[i] = new SWBossInfo();
                bossInfos[i].LoadCfg(cfg._bossInfo[i]);
            }

            // An empty config leaves any earlier _bossInfo in place.
            if (bossInfos.Length == 0)
            {
                return;
            }
            _bossInfo = bossInfos;
        }

        public SWBossInfo GetBossInfo(int bossId)
        {
            // Matches on _bossId; SWBattleManager.Enter returns early when this gives null.
            SWBossInfo bossInfo = Ex.find(_bossInfo, val => val._bossId == bossId);
            return bossInfo;
        }
    }

    [Serializable]
    public class SWBossInfo
    {
        public int _bossId;
        public float _time;
        public SWBossPropertyLevelInfo[] _bossPropertyInfo;
        public Data_Level _level;
        [EventRef]
        public string _bgm;

        public void LoadCfg(SWBossInfo_Json cfg)
        {
            _bossId = cfg._bossId;
            _time = cfg._time;
            // The array is assigned, not copied, so the JSON object and this record share the same
            // instance.
            _bossPropertyInfo = cfg._bossPropertyInfo;
            _level = new Data_Level(cfg._level);
            _bgm = cfg._bgm;
        }

    }

    [Serializable]
    public class SWBossPropertyLevelInfo
    {
        public int _startLevel;
        public SWBossPropertyInfo[] _propertyInfo;
    }

    [Serializable]
    public class SWBossPropertyInfo
    {
        public string _type;
        public float _value;
        public float _addValue;

        public eRolePropType rType => Ex.toEnum<eRolePropType>(_type);
    }
}
