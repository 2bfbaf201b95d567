/*
 * Serializable data shapes for one rewarded-ad placement and the player properties its buff
 * changes. The string type fields are parsed into enums on each read. GetBuffPropMod turns the
 * property list into two parallel arrays of property modifiers, and SG_AdsManager passes them,
 * together with the saved buff level, to Game_ExFunc.initADBuff.
 */
using CommonCode;
using System;
using UnityEngine;

namespace JalmeDex.Ads
{
    /// <summary>
    /// 激励广告配置数据
    /// </summary>
    [System.Serializable]
    public class SG_RewardedAdInfo
    {
        /// <summary>
        /// 类型
        /// </summary>
        public string _type;
        /// <summary>
        /// 每天的使用次数 0为无限
        /// </summary>
        public int _daysCount;
        /// <summary>
        /// 冷却秒数 0为无冷却
        /// </summary>
        public int _cd;
        /// <summary>
        /// 配置值
        /// </summary>
        public float _value;
        /// <summary>
        /// 配置的玩家属性
        /// </summary>
        public SG_RewardedAdBuffProp[] _buffPropData;
        /// <summary>
        /// 类型
        /// </summary>
        public eAdsRewardedIdType rType
        {
            get
            {
                // Parsed again on every read, so the string in the config must match an
                // eAdsRewardedIdType member name.
                return Ex.toEnum<eAdsRewardedIdType>(_type);
            }
        }

        /// <summary>
        /// 得到玩家属性修改数据
        /// </summary>
        public void GetBuffPropMod(out Game_Role_PropMod[] modData, out Game_Role_PropMod[] overlapData)
        {
            // Without property data both outputs are null rather than empty arrays.
            if (_buffPropData == null)
            {
                modData = null;
                overlapData = null;
                return;
            }
            // Both arrays share _buffPropData's indexes: entry i in each refers to the same
            // property type.
            modData = new Game_Role_PropMod[_buffPropData.Length];
            overlapData = new Game_Role_PropMod[_buffPropData.Length];
            for (int i = 0; i < _buffPropData.Length; i++)
            {
                modData[i] = new Game_Role_PropMod();
                // The base part is a multiply modifier using _baseValue; e.g. 1.2 on an attack
                // property scales it by that value.
                modData[i]._op = eOp.mul;
                modData[i]._prop = new Game_Role_Property();
                modData[i]._prop._type = _buffPropData[i].rPropType;
                modData[i]._prop._val = _buffPropData[i]._baseValue;
            }

            for (int i = 0; i < _buffPropData.Length; i++)
            {
                overlapData[i] = new Game_Role_PropMod();
                // The per-layer part is an add modifier using _overiapValue; how many layers apply
                // is decided by the level passed alongside it to initADBuff.
                overlapData[i]._op = eOp.add;
                overlapData[i]._prop = new Game_Role_Property();
                overlapData[i]._prop._type = _buffPropData[i].rPropType;
                overlapData[i]._prop._val = _buffPropData[i]._overiapValue;
            }
        }
    }

    /// <summary>
    /// 激励广告影响的玩家属性配置数据
    /// </summary>
    [Serializable]
    public class SG_RewardedAdBuffProp 
    {
        /// <summary>
        /// 玩家属性类型
        /// </summary>
        public string _propType;
        /// <summary>
        /// 玩家属性初始值
        /// </summary>
        public float _baseValue;
        /// <summary>
        /// 玩家属性每层增加值
        /// </summary>
        public float _overiapValue;
        /// <summary>
        /// 玩家属性最大层数
        /// </summary>
        public int _overiapMaxLv;
        /// <summary>
        /// 影响玩家属性
        /// </summary>
        public eRolePropType rPropType
        {
            get
            {
                // Parsed on each read, so _propType must match an eRolePropType member name.
                return Ex.toEnum<eRolePropType>(_propType);
            }
        }
    }


}
