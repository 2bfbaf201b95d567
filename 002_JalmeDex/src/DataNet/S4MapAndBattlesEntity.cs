using UnityEngine;
using System.Collections.Generic;

namespace DataNet
{
    /// <summary>
    /// 联盟地图和战斗信息
    /// </summary>
    [System.Serializable]
    public class S4MapAndBattlesEntity
    {
        /// <summary>
        /// 联盟id
        /// </summary>
        public int clubId;
        /// <summary>
        /// 是否完美通关
        /// </summary>
        public bool mapFinish;
        /// <summary>
        /// 地图数据
        /// </summary>
        public string mapData;
        /// <summary>
        /// 成员数据
        /// </summary>
        public List<S4MemberBattleEntity> userDatas;
        /// <summary>
        /// 固定点标记
        /// </summary>
        public string markData;
        /// <summary>
        /// Does nothing; mapData, markData and userDatas stay raw strings.
        /// </summary>
        public void Init()
        {
        }
    }
}
