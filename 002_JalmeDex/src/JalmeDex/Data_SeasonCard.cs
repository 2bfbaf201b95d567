/*
 * Reads season card levels from JSON rows and turns each row into a SeasonCardCfg, which holds
 * level, reward counts and experience needs as DInt and parses reward type and quality into enums.
 * Data_SeasonCard groups those levels into a common and a high track. It answers lookups by level
 * value, walking each track in array order.
 */
using System;
using UnityEngine;
using CommonCode;
namespace JalmeDex
{
    #region Json -----------------------------------------------------------|
    [Serializable]
    public class Json_SeasonCard
    {
        public int _level;              //当前级级数
        public int _awardType;          //奖励类型
        public string[] _awradData;     //奖励数据
        public int[] _num;              //奖励数量
        public string _quality;         //箱子品质
        public int [] _datalevel;       //需要合成经验值
        public int _boxQuality;         //箱子颜色品质

    }
    #endregion
    #region SeasonCardCfg Json映射 ---------------------------------------|

    [Serializable]
    public class SeasonCardCfg
    {
        public DInt _level;                     //当前级级数
        public DInt[] _num;                     //奖励数量
        public string[] _awradData;             //奖励数据
        public DInt[] _datalevel;               //需要合成经验值
        public eAwardType _awardType;           //奖励类型
        public eItemQuality _quality;           //箱子品质
        public int _boxQuality;                 //箱子颜色品质

        /// <summary>
        /// _datalevel is converted as is, while a missing _num or _awradData becomes an empty
        /// array. The level is passed to toEnum as a label for the quality parse.
        /// </summary>
        public SeasonCardCfg(Json_SeasonCard cfg)
        {
            this._datalevel = cfg._datalevel.toDint();
            this._level = cfg._level;
            _num = (cfg._num == null) ? new DInt[0] : cfg._num.toDint();
            _awradData = cfg._awradData ?? new string[0];
            _awardType = (eAwardType)cfg._awardType;
            _quality = Ex.toEnum<eItemQuality>(cfg._quality, "SeasonCard Level："+cfg._level);

            _boxQuality = cfg._boxQuality;
        }
    }

    #endregion

    #region Data_SeasonCard -----------------------------------|
    //Season卡超集
	[Serializable]
	public class Json_DataSeasonCard
	{
        public int seasonCardId;                //卡牌id
        public int seasonCardNum;               //卡牌数量(本界面中，此数据暂时无效)
        public Json_SeasonCard[] commonCard;    //SeasonCard的普通卡集合
        public Json_SeasonCard[] highCard;      //SeasonCard的高级卡集合
    }

	[Serializable]
	public class Data_SeasonCard
    {
        public int seasonCardNum;               //卡牌数量
        public SeasonCardCfg[] commonCard;      //SeasonCard的普通卡集合
        public SeasonCardCfg[] highCard;        //SeasonCard的高级卡集合

        public Data_SeasonCard(SeasonCardCfg[] common, SeasonCardCfg[] high, int seasonNum)
        {
            this.commonCard = common;
            this.highCard = high;
            this.seasonCardNum = seasonNum;
        }

        //未完成卡是否等级满了isAll 第二个参数都是普通卡
        public int FindLevelIndex(int level, bool _isCommon = true,bool isAll = false )
        {
            var _sc = _isCommon ? commonCard : highCard;
            for (int i = 0; i < _sc.Length; i++)
            {
                if (level == _sc[i]._level)
                    return i;
                else if (isAll && level < _sc[i]._level && i - 1 >= 0)
                    return i - 1;
            }
            return -1;//_isCommon 找到返回等级下标，否则返回 -1
        }

        public int FindNextLevel(int level, bool _isCommon = true)
        {
            if (level<0)
                return -1;
            var _sc = _isCommon ? commonCard : highCard;
            var _level = 0;
            for (int i = 0; i < _sc.Length; i++)
            {
                if (level == _sc[i]._level)
                {
                    _level = i + 1;
                    break;
                }
            }
            if (_level >= _sc.Length)
                return -1;
            else
                return (int)_sc[_level]._level;
        }
    }
    #endregion
}
