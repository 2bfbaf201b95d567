/*
 * Combines the user's rank and id with two ranking lists: the rows near the user and the main
 * leaderboard.
 */
using System.Collections.Generic;
namespace DataNet
{
    /// <summary>
    /// 排行榜和附近玩家对应的实体类
    /// </summary>
    [System.Serializable]
    public class SeasonRankAndNearbyEntity
    {
        public int rank;
        public int userId;
        public List<SeasonRankUserEntity> nearbyList;
        public List<SeasonRankUserEntity> rankList;
    }
}
