/*
 * Declares an empty UI class derived from Ui_Generic_ex, plus the serializable season achievement
 * config. A season holds an array of groups and one separate newcomer group. Each group lists its
 * achievements and the items granted once all of them are claimed.
 */
using System;
using CommonCode;
using DG.Tweening;
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;

namespace Season
{
    public class SeasonAchievementUI : Ui_Generic_ex
    {
    }

    /// <summary>
    /// 单个赛季的配置
    /// </summary>
    [Serializable]
    public class SeasonAchvCfg
    {
        public SeasonAchvGroupData[] _groupData;
        public SeasonAchvGroupData _newPlayerGroupData;
    }

    /// <summary>
    /// 赛季成就组的数据
    /// </summary>
    [Serializable]
    public class SeasonAchvGroupData
    {
        public SeasonAchvData[] _data;
        public CompositeItemData[] _awarditems; //领取完所有成就后获得的物品奖励
    }

    /// <summary>
    /// 赛季成就数据
    /// </summary>
    [Serializable]
    public class SeasonAchvData
    {
        public string _desc;
        public int _rewardScore = 0;
        public string _strActiveType;
        /// <summary>
        /// Parsed from _strActiveType on every read.
        /// </summary>
        public eActiveAchvType _eActiveType => _strActiveType.toEnum<eActiveAchvType>();

        /// <summary>
        /// For CompletionAllGroupAchv, the target is the total achievement count across
        /// Vals_SeasonAchv.Inst.rGroupData; for example, groups of 3 and 5 give 8. Any other type
        /// returns _activeValue, which defaults to 1.
        /// </summary>
        public int rActiveValue
        {
            get
            {
                if(eActiveAchvType.CompletionAllGroupAchv == _eActiveType)
                {
                    var len = 0;
                    foreach(var group in Vals_SeasonAchv.Inst.rGroupData)
                    {
                        len += group._data.Length;
                    }
                    return len;
                }
                else
                {
                    return _activeValue;
                }
            }
        }

        /// <summary>
        /// 临时增加的
        /// </summary>
        public string _id = string.Empty;
        public int _activeValue = 1;
    }
}
