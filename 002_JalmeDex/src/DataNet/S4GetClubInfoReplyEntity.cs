using UnityEngine;

namespace DataNet
{
    /// <summary>
    /// 联盟信息
    /// </summary>
    [System.Serializable]
    public class S4GetClubInfoReplyEntity
    {
        /// <summary>
        /// Reply to a club info request; time is the server's timestamp as a string.
        /// </summary>
        public int memberId;
        /// <summary>
        /// 当前用户状态
        /// </summary>
        public int status;
        /// <summary>
        /// 返回的时间
        /// </summary>
        public string time;
        /// <summary>
        /// 联盟id
        /// </summary>
        public int clubId;
        /// <summary>
        /// 联盟详细信息
        /// </summary>
        public S4ClubInfoEntity club;

    }
}
