/*
 * Holds the Marksman activity's score-award tables and the per-wave monster stat ranges. At init,
 * the award data is replaced by a hot-fix text file when one can be read and parsed. Difficulty
 * modes are stored as strings and converted to eSADifficultyMode on each lookup, so
 * GetAwardViewInfo and GetAwardInfo both match entries by the converted mode. GetAwardViewInfo
 * walks the enum values and turns each configured mode's score rows into display entries with
 * localized messages.
 */
using CommonCode;
using JalmeDex;
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

namespace SeasonActivity
{
    [Serializable]
    public class MonPropertyInfo_Marksman
    {
        public string _id;
        public MonPropertyData_Marksman[] _data;

        // 通过waves级别设置怪物属性
        public void SetMonProperty(Game_Role role, int curWave, int maxWave)
        {
            // Progress is curWave/maxWave capped at 1, and Mathf.Lerp also clamps t below 0. For
            // wave 5 of 10 and a range of 10 to 20, the value is 15; wave 12 of 10 stays at 20.
            float rLerp = CommonCode.Ex.min((float)curWave / maxWave, 1);
            foreach (var data in _data)
            {
                float rVal = Mathf.Lerp(data._minVal, data._maxVal, rLerp);
                role.rLvData.setProp(data.rType, rVal);
            }
        }
    }
    [Serializable]
    public class MonPropertyData_Marksman
    {
        public string _type;
        public float _minVal;
        public float _maxVal;

        /// <summary>
        /// Converted from _type on every read rather than cached.
        /// </summary>
        public eRolePropType rType => _type.toEnum<eRolePropType>();
    }
    [Serializable]
    public class SAAwardConfigInfo_Marksman
    {
        public SAAwardInfo_Marksman[] _award;
    }
    [Serializable]
    public class SAAwardInfo_Marksman
    {
        public string _difficultyMode;
        public SAAwardData_Marksman[] _data;
        public eSADifficultyMode rDifficultyMode => _difficultyMode.toEnum<eSADifficultyMode>();
    }
    [Serializable]
    public class SAAwardData_Marksman
    {
        public int _score;
        public string _scoreLangId;
        public CompositeItemData[] _awardData;
    }
    [CreateAssetMenu(fileName = "SAAwardConfig_Marksman", menuName = "SeasonActivity/SAAwardConfig_Marksman")]
    [ConfigPath("Config/SAAwardConfig_Marksman")]
    public class SAAwardConfig_Marksman : SingletonConfig<SAAwardConfig_Marksman>
    {
        public SAAwardConfigInfo_Marksman _data;

        protected override void OnInit()
        {
            HotReadData();
        }
        /// <summary>
        /// If the file text fails isNotNull or JsonRW yields null, the _data serialized in the
        /// asset stays in place; otherwise it is replaced as a whole.
        /// </summary>
        private void HotReadData()
        {
            string data = SingletonUnity<SG_HotFix>.Instance.SynRead("marksmanAwardCfg.txt");
            
            if (CommonCode.Ex.isNotNull(data))
            {
                SAAwardConfigInfo_Marksman obj = JsonRW.loadStr<SAAwardConfigInfo_Marksman>(data);
                if (obj is null) return;
                _data = obj;
            }
        }
        public List<SAAwardViewInfo> GetAwardViewInfo() 
        {
            List<SAAwardViewInfo> list = new List<SAAwardViewInfo>();
            // Enum.GetValues returns values in order of their underlying numbers, so the list
            // follows that order. Modes with no matching _award entry add nothing.
            foreach (eSADifficultyMode mode in Enum.GetValues(typeof(eSADifficultyMode)))
            {
                SAAwardInfo_Marksman curAwardInfo = _data._award.find((val) => { return val.rDifficultyMode == mode; });
                if (curAwardInfo != null)
                {
                    SAAwardViewInfo awardViewInfo = new SAAwardViewInfo();
                    awardViewInfo._difficultyMode = mode;
                    // One view row per score row, aligned by index with curAwardInfo._data.
                    awardViewInfo._data = new SAAwardViewData[curAwardInfo._data.Length];
                    for (int i = 0; i < curAwardInfo._data.Length; i++)
                    {
                        awardViewInfo._data[i] = new SAAwardViewData();
                        // The language key is localized when the list is built, so the stored text
                        // reflects the language at that moment.
                        awardViewInfo._data[i]._msg = curAwardInfo._data[i]._scoreLangId.local();
                        awardViewInfo._data[i]._items = curAwardInfo._data[i]._awardData;
                        awardViewInfo._data[i]._title = "ui_saAwardViewItemTitle_Marksman";
                        awardViewInfo._data[i]._msgStateId = i >= curAwardInfo._data.Length ? "high" : "normal";
                    }
                    list.Add(awardViewInfo);
                }
            }
            return list;
        }
        public SAAwardInfo_Marksman GetAwardInfo(eSADifficultyMode mode) 
        {
            // Uses the same mode match as GetAwardViewInfo and gives null when no entry carries
            // the mode.
            return _data._award.find((val) => { return val.rDifficultyMode == mode; });
        }
    }
}
