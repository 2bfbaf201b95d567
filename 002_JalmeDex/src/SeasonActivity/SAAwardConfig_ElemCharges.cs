/*
 * Holds the tunable settings for the elemental-charges season activity: trap sizing, per-wave
 * monster stat scaling and the reward list. When the award config starts up, it reads a hot-fix
 * JSON text. It replaces the serialized data only if that text parses, and then works out the
 * highest reward wave. GetAwardViewInfo turns the loaded reward entries into the single-tab view
 * model that the award screen uses.
 */
using CommonCode;
using JalmeDex;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SeasonActivity
{
    [Serializable]
    public class MireTrapInfo_ElemCharges
    {
        public float invTime;
        public float hintTime;
        public float baseRadius;
        public float addRadius;
        public float maxRadius;
        public float baseDuration;
        public float addDuration;
        public float maxDuration;
    }

    [Serializable]
    public class MonPropertyInfo_ElemCharges
    {
        public int _addWave;
        public MonPropertyData_ElemCharges[] _property;

        /// <summary>
        /// Sets each listed property on the monster for the given wave, growing in whole steps of
        /// _addWave waves from the base value.
        /// </summary>
        public void SetPropertyData(Game_Role mon, int wave)
        {
            // A zero or negative _addWave would break the step division below, so the monster
            // keeps its current stats and only an error is logged.
            if (_addWave <= 0)
            {
                Debug.LogError("_addWave数值异常，请检查配置！");
                return;
            }

            // Wave 1 is the base level. With _addWave 3, waves 1 to 3 give 0 steps, waves 4 to 6
            // give one step, and wave 7 gives (7-1)/3 = 2, since integer division drops the
            // remainder.
            int curTimes = CommonCode.Ex.max(wave - 1, 0) / _addWave;
            foreach (var item in _property)
            {
                // Each property grows linearly per step and is capped at _maxVal. For example,
                // with base 100, add 20 and max 150, step 2 gives 140, and step 3 gives 160, which
                // is capped to 150.
                float offset = item._baseVal + item._addVal * curTimes;
                mon.rLvData.setProp(item.rType, CommonCode.Ex.min(offset, item._maxVal));
            }
        }
    }

    [Serializable]
    public class MonPropertyData_ElemCharges
    {
        public string _type;
        public float _addVal;
        public float _baseVal;
        public float _maxVal;

        /// <summary>
        /// Parsed from the _type string on every read, so _type must name an eRolePropType member.
        /// </summary>
        public JalmeDex.eRolePropType rType => _type.toEnum<JalmeDex.eRolePropType>();
    }

    [CreateAssetMenu(fileName = "SAAwardConfig_ElemCharges", menuName = "SeasonActivity/SAAwardConfig_ElemCharges")]
    [ConfigPath("Config/SAAwardConfig_ElemCharges")]
    public class SAAwardConfig_ElemCharges : SingletonConfig<SAAwardConfig_ElemCharges>
    {
        public SAAwardConfigInfo_Sumo _data;

        protected override void OnInit()
        {
            HotReadData();
        }

        private void HotReadData()
        {
            var jsonStr = SingletonUnity<SG_HotFix>.Instance.SynRead("elemChargesAwardCfg.txt");
            if (jsonStr.isNotNull())
            {
                var json = JsonRW.loadStr<SAAwardConfigInfo_Sumo>(jsonStr);
                if (json == null) {
                    return;
                }
                _data = json;

                // 获取最大波数
                _data._awardMaxWave = 0;
                // The maximum is reset to 0 before the scan, so a reload never keeps an older,
                // larger value, and an empty reward list leaves it at 0.
                foreach (var waveInfo in _data._award)
                {
                    if (_data._awardMaxWave < waveInfo._wave)
                    {
                        _data._awardMaxWave = waveInfo._wave;
                    }
                }
            }
        }

        public List<SAAwardViewInfo> GetAwardViewInfo()
        {
            SAAwardViewInfo info = new SAAwardViewInfo();
            info._difficultyMode = eSADifficultyMode.Common;
            info._data = new SAAwardViewData[_data._award.Length];
            for (int j = 0; j < _data._award.Length; j++)
            {
                info._data[j] = new SAAwardViewData();
                info._data[j]._msg = _data._award[j]._wave.ToString();
                info._data[j]._items = _data._award[j]._awardData;
                info._data[j]._title = "ui_saAwardViewItemTitle_Sumo";
                // Only the last entry in the reward array gets the "high" style, whatever wave it
                // holds; every earlier entry is "normal".
                info._data[j]._msgStateId = j >= _data._award.Length - 1 ? "high" : "normal";
            }

            return new List<SAAwardViewInfo> { info };
        }
    }
}
