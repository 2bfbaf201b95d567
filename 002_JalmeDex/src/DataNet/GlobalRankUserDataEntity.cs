/*
 * A cross-server ranking record for one user: server, name, score, two levels, tag, a raw data
 * string and the creation time.
 */
using UnityEngine;

namespace DataNet
{
    [System.Serializable]
    public class GlobalRankUserDataEntity
    {
        public int userId;
        public string serverName;
        public string userName;
        public string data;
        public int score;
        public string tag;
        public int roleLv;
        public int lv;
        public string createTime;
    }
}
