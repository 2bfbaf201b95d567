/*
 * Holds season-one configuration data: JSON-shaped classes for season settings, items and pot
 * formulas, and S1Data, the runtime copy behind read-only properties. S1Data keeps the speed-up
 * cost as an ObscuredInt, the AntiCheat library's integer type that is stored in memory in an
 * altered form. getUncleGifts picks one of two gift lists by group.
 */
using System;
using UnityEngine;
using CommonCode;
using CodeStage.AntiCheat.ObscuredTypes;


namespace Season1
{
    /// <summary>
    /// 配表数据
    /// Json数据结构
    /// </summary>
    [System.Serializable]
    public class JsonS1Data
    {
        public long _challengeDays;         //挑战天数
        public int[] _achvLvScores;         //成就等级 分数配置
        public float _dropRate;             //超量成就后 成就碎片 转换道具的概率

        public int _speedUpCost;            // 加速花费 惊奇币

        public jsonReward[] _rewards_all;     //所有成就里的奖励列表
        public jsonReward[] _rewards_new;     //已完成成就为解锁奖励队列
        public uncleGift[] _uncleGifts1;
        public uncleGift[] _uncleGifts2;
    }


    /// <summary>
    /// 配表数据
    /// Json数据结构
    /// </summary>
    [System.Serializable]
    public class JsonItemData
    {
        public string _id = string.Empty;        //道具名
        public string _name = string.Empty;      //展示名称
        public int _sortOrder = 0;           //排序
        public string _desc = string.Empty;      //一句话描述
        public string _icon = string.Empty;      //图标
        public eItemType_S1 _type = 0;       //道具类型
        public string _func = string.Empty;      //详细效果描述
    }

   

    /// <summary>
    /// 配表数据
    /// Json数据结构
    /// </summary>
    [System.Serializable]
    public class JsonFormulaData
    {
        public string _id = string.Empty;        //道具名
        public string _name = string.Empty;      //道具名
        public string _desc = string.Empty;      //一句话描述
        public string _spec = string.Empty;      //详细效果描述
        public int _potid = 0;             //锅的种类
        public string[] _mats;             //材料
        public eTimeType _time = default;  //时间
        public eStirType _stir = eStirType.CW;//搅拌方式
        public eFireType _fire = 0;        //火力
        public string _result = string.Empty;    //结果
    }


    


    /// <summary>
    /// 配表数据
    /// 运行数据结构
    /// </summary>
    [System.Serializable]
    public class S1Data
    {
        [SerializeField]
        private long m_lChallengeDays;
        public long ChallengeDays { get { return m_lChallengeDays; } }

        /// <summary>
        /// The initializers, 10 here and 0.1 for the drop rate, apply only when serialized data
        /// does not overwrite these fields.
        /// </summary>
        [SerializeField]
        private ObscuredInt m_speedUpCost = 10;
        public ObscuredInt SpeedUpCost { get { return m_speedUpCost; } }

        [SerializeField]
        private int[] m_achvLvScores;
        public int[] AchvLvScores { get { return m_achvLvScores; } }

        [SerializeField]
        private float m_dropRate = .1f;
        public float DropRate { get { return m_dropRate; } }
        
        /// <summary>
        /// S1Data stores reward where JsonS1Data stores jsonReward, so the two classes are not
        /// field-for-field copies.
        /// </summary>
        [SerializeField]
        private reward[] m_rewards_all;
        /// <summary>
        /// The returned arrays are the stored arrays themselves, so a caller writing into them
        /// changes S1Data's contents.
        /// </summary>
        public reward[] RewardList_All { get { return m_rewards_all; } }

        [SerializeField]
        private reward[] m_rewards_new;
        public reward[] RewardList_New { get { return m_rewards_new; } }

        [SerializeField]
        private uncleGift[] m_uncleGifts1;
        [SerializeField]
        private uncleGift[] m_uncleGifts2;
        public uncleGift[] UncleGifts1 { get { return m_uncleGifts1; } }
        public uncleGift[] UncleGifts2 { get { return m_uncleGifts2; } }

        public uncleGift[] getUncleGifts(int groupId)
        {
            // Group 1 returns the first list. Any other value, including 0 or a negative number,
            // returns the second.
            if (groupId == 1)
                return m_uncleGifts1;
            else
                return m_uncleGifts2;
        }
    }
}
