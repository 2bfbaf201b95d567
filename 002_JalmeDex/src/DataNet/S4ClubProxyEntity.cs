using UnityEngine;
using System;

namespace DataNet
{
    /// <summary>
    /// Names must match the status text the server sends, because Init parses by name; renaming a
    /// member breaks parsing.
    /// </summary>
    public enum ClubProxyStatus
    {
        /// <summary>
        /// 申请
        /// </summary>
        Applying,
        /// <summary>
        /// 已申请成功 
        /// </summary>
        Agreed,
        /// <summary>
        /// 申请被取消 或 拒绝
        /// </summary>
        Rejected,
    }

    [System.Serializable]
    public class S4ClubProxyEntity
    {
        public int id;
        public int fromId;
        public int toId;
        public int gpIndex;
        public ClubProxyStatus state;
        [HideInInspector]
        public string status;
        public void Init()
        {
            // Case-sensitive; throws on null or unknown text. A numeric string also parses, even
            // one outside the defined members.
            state = (ClubProxyStatus)Enum.Parse(typeof(ClubProxyStatus), status);
        }
    } 
}
