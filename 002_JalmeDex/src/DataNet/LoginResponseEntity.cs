/*
 * A login reply: the account name, the platform, the last server name and a token string.
 */
using UnityEngine;

namespace DataNet
{
    [System.Serializable]
    public class LoginResponseEntity
    {
        public string accountName;
        public string platform;
        /// <summary>
        /// 服务器名
        /// </summary>
        public string lastServer;
        public string token;
    }
}
