/*
 * One user's score in an event, with the event id, a ban flag and a tag.
 */
using UnityEngine;

namespace DataNet
{
    /// <summary>
    /// 赛事排位
    /// </summary>
    [System.Serializable]
    public class SeasonCompetUserRankDataEntity
    {
        public int userId;
        public int competId;
        public int score;
        public bool ban;
        public string tag;
    }
}
