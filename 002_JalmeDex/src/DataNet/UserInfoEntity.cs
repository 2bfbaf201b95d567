/*
 * A user's profile record: the id, global id, name, order number, info, device id, creation time
 * and a migrate user id.
 */
using UnityEngine;

namespace DataNet
{
    [System.Serializable]
    public class UserInfoEntity
    {
        public int id;
        public string globalId;
        public string userName;
        /// <summary>
        /// 官方会逐次赋给角色唯一的顺序标识
        /// </summary>
        public int userOrder;
        public string info;
        public string deviceId;
        public string createTime;
        public int migrateUserId;
    }
}
