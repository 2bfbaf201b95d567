/*
 * One season leaderboard row: the user id, name, score, rank position and tag.
 */
using UnityEngine;
using System;

namespace DataNet
{
    /// <summary>
    /// 赛季排行
    /// </summary>
    [System.Serializable]
    public class SeasonRankUserEntity
    {
        public int userId;
        public string userName;
        public int score;
        public int rank;
        public string tag;
    }
}
