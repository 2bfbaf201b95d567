/*
 * The user's own rank and id, plus the ranking rows around that position.
 */
using UnityEngine;
using System.Collections.Generic;
namespace DataNet
{
    /// <summary>
    /// 附近排行
    /// </summary>
    [System.Serializable]
    public class SeasonNearbyRankEntity
    {
        public int rank;
        public int userId;
        public List<SeasonRankUserEntity> list;
    }
}
