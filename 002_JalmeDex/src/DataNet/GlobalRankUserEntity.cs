/*
 * A cross-server ranking row: user id, server, name, score, rank position, tag and creation time.
 */
using UnityEngine;

namespace DataNet
{
    [System.Serializable]
    public class GlobalRankUserEntity
    {
        public int userId;
        public string serverName;
        public string userName;
        public string createTime;
        public int score;
        public int rank;
        public string tag;
    }
}
