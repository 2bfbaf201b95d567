/*
 * A user's current event and its status. competId stays -1 unless the payload sets it.
 */
using UnityEngine;

namespace DataNet
{
    [System.Serializable]
    public class SeasonCompetUserInfoEntity
    {
        public int userId;
        //当前所在的赛事
        public int competId = -1;
        /// <summary>
        /// 赛事状态
        /// </summary>
        public string status;
    }

}
