/*
 * Sumo season-activity data: per-wave rules for monster count and property growth, plus a
 * singleton award config that loads its tiers from a hot-fix text file at init. Growth works in
 * steps of (wave - 1) / _addWave, so wave 1 always uses the base values.
 */
using CommonCode;
using JalmeDex;
using System;
using System.Collections.Generic;
using UnityEngine;
using static JalmeDex.Ex;

namespace SeasonActivity
{
    [Serializable]
    public class MonNumInfo_Sumo
    {
        public int _baseNum;
        public int _maxNum;
        public int _addWave;
        public int _addNum;
        
        public int GetNum(int wave)
        {
            // Example: base 5, add 2, addWave 3 and wave 7 give 5 + 2 * (6 / 3) = 9. An _addWave
            // of 0 throws on the division.
            return _baseNum + _addNum * (max(wave - 1, 0) / _addWave);
        }
    }
    
    [Serializable]
    public class MonPropertyInfo_Sumo
    {
        public int _addWave;
        public MonPropertyData_Sumo[] _property;

        public void SetPropertyData(Game_Role mon, int wave)
        {
            // A non-positive step logs an error and leaves the monster's properties unchanged.
            if (_addWave <= 0)
            {
                Debug.LogError("MonPropertyInfo_Sumo:_addWave数值异常，请检查配置！");
                return;
            }
            int t= max(wave - 1, 0) / _addWave;

            foreach (var p in _property)
            {
                float val = p._baseVal + p._addVal * t;
                // Each property grows linearly per step and is capped at _maxVal; base 100, add 20
                // and max 150 at t = 4 give 180, which is capped to 150.
                JalmeDex.Ex.setProp(mon.rLvData, p.rType, min(val, p._maxVal), false);
            }
        }
    }
    [Serializable]
    public class MonPropertyData_Sumo
    {
        public string _type;
        public float _addVal;
        public float _baseVal;
        public float _maxVal;

        /// <summary>
        /// Parses _type again on every read.
        /// </summary>
        public eRolePropType rType => _type.toEnum<eRolePropType>("");
    }

    [Serializable]
    public class SAAwardConfigInfo_Sumo
    {
        //波次奖励信息
        public SAAwardData_Sumo[] _award;
        public int _awardMaxWave;
        //额外奖励信息
        public int _exWave;
        public CompositeItemData[] _exAward;
    }
    [Serializable]
    public class SAAwardData_Sumo
    {
        public int _wave;
        public CompositeItemData[] _awardData;
    }

    [ConfigPath("Config/SAAwardConfig_Sumo")]
    [CreateAssetMenu(fileName = "SAAwardConfig_Sumo", menuName = "SeasonActivity/SAAwardConfig_Sumo")]
    public class SAAwardConfig_Sumo : SingletonConfig<SAAwardConfig_Sumo>
    {
        public SAAwardConfigInfo_Sumo _data;

        protected override void OnInit()
        {
            HotReadData();
        }

        private void HotReadData()
        {
            string dan_awards = SingletonUnity<SG_HotFix>.Instance.SynRead("sumoAwardCfg.txt");
            // An empty read or a failed parse keeps the data already serialized in the asset.
            if (dan_awards.isNotNull())
            {
                SAAwardConfigInfo_Sumo _cfg = JsonRW.loadStr<SAAwardConfigInfo_Sumo>(dan_awards);
                if (_cfg == null)
                {
                    return;
                }
                this._data = _cfg;
                // _awardMaxWave is recomputed as the largest _wave among the tiers rather than
                // taken from the file.
                _data._awardMaxWave = 0;
                foreach (var item in _data._award)
                {
                    if (_data._awardMaxWave < item._wave)
                        _data._awardMaxWave=item._wave;
                }
            }
        }

        public List<SAAwardViewInfo> GetAwardViewInfo()
        {
            // Builds a single Common-mode entry with one row per award tier, labelled by the
            // tier's wave number.
            SAAwardViewInfo mainInfo = new SAAwardViewInfo();
            mainInfo._difficultyMode = eSADifficultyMode.Common;
            mainInfo._data = new SAAwardViewData[_data._award.Length];
            for (int i = 0; i < _data._award.Length; i++)
            {
                mainInfo._data[i] = new SAAwardViewData();
                mainInfo._data[i]._msg = _data._award[i]._wave.ToString();
                mainInfo._data[i]._items = _data._award[i]._awardData;
                mainInfo._data[i]._title = "ui_saAwardViewItemTitle_Sumo";
                mainInfo._data[i]._msgStateId = i >= _data._award.Length ? "high" : "normal";
            }
            List<SAAwardViewInfo> result = new List<SAAwardViewInfo>();
            result.Add(mainInfo);
            return result;
        }
    }
}
