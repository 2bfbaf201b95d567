namespace DataNet
{
    /// <summary>
    /// 联盟成员
    /// </summary>
    [System.Serializable]
    public class S4ClubUserEntity
    {
        public int id;
        public string userGId;
        public string userName;
        public string serverName;
        /// <summary>
        /// 用于比较成员是否修改过队伍
        /// </summary>
        public int teamVersion;
        /// <summary>
        /// 赛季总分数
        /// </summary>
        public int score;
        public int totalScore;
        /// <summary>
        /// onLine is not read from the reply; S4ClubMembersReplyEntity.Init sets it from this time.
        /// </summary>
        public string lastVisitTime;
        public string joinTime;
        /// <summary>
        /// 是否最近在线
        /// </summary>
        public bool onLine;
    }
}
