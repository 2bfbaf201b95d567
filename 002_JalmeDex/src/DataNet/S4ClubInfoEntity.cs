/*
 * Club details as sent by the server: the id, the version, the leader's id and server, the name,
 * the description, the hide flag, the member count, the creation time, a finish count and the map
 * begin time.
 */
namespace DataNet
{
    [System.Serializable]
    public class S4ClubInfoEntity
    {
        public int id;
        /// <summary>
        /// 版本号
        /// </summary>
        public int version;
        public string leaderId;
        public string leaderServer;
        public string clubName;
        /// <summary>
        /// 联盟简介
        /// </summary>
        public string info;
        /// <summary>
        /// 此联盟是否隐藏
        /// </summary>
        public bool hide;
        /// <summary>
        /// 联盟人数
        /// </summary>
        public int memberCount;
        
        public string createTime;
        public int finishCount;
        public string beginMapTime;
    }
}
