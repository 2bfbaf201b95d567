/*
 * One chat message row: its id, the sender's member id and name, the time and the text.
 */
using UnityEngine;

namespace DataNet
{
    /// <summary>
    /// 团队聊天记录
    /// </summary>
    [System.Serializable]
    public class S4ChatUserDomain
    {
        public int id;
        public int memberId;
        public string createTime;
        public string userName;
        public string content;
    }
}
