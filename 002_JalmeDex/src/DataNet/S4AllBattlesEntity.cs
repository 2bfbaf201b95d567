using UnityEngine;
using System.Collections.Generic;

namespace DataNet
{
    /// <summary>
    /// 所有成员战斗记录
    /// </summary>
    [System.Serializable]
    public class S4AllBattlesEntity
    {
        /// <summary>
        /// 联盟id
        /// </summary>
        public int clubId;
        /// <summary>
        /// 固定点标记
        /// </summary>
        public string markData;
        /// <summary>
        /// 成员数据
        /// </summary>
        public List<S4MemberBattleEntity> userDatas;
        /// <summary>
        /// Does nothing; markData and each member's data stay raw strings.
        /// </summary>
        public void Init()
        {
            
        }
    }

    /// <summary>
    /// 成员战斗信息
    /// </summary>
    [System.Serializable]
    public class S4MemberBattleEntity
    {
        /// <summary>
        /// 成员id
        /// </summary>
        public int memberId;
        /// <summary>
        /// 数据
        /// </summary>
        public string data;
    }
}
