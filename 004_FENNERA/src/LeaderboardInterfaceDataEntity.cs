/*
 * Leaderboard reply shapes: a ban detail, the board's configuration, a list of members with the
 * caller's own entry, a single member with its report limit, and that limit on its own. LBDetail
 * and LBBanDetail define ToString; the first goes through LitJson and the second uses a fixed key
 * list. The rest are plain field holders.
 */
using FENNERA.LitJson;
using UnityEngine.Scripting;

namespace FENNERA {
    public class LBBanDetail {
        [Preserve]
        public string uid;

        [Preserve]
        public long stopAt;

        [Preserve]
        public long stopCD;

        public override string ToString () {
            // Example: uid "a", stopAt 10 and stopCD 5 give "uid:a , stopAt:10 , stopCD:5".
            return string.Format (@"uid:{0} , stopAt:{1} , stopCD:{2}", uid, stopAt, stopCD);
        }
    }

    public class LBDetail {

        [Preserve]
        public string id;

        [Preserve]
        public string name;

        [Preserve]
        public long subId;

        [Preserve]
        public long startAt;

        [Preserve]
        public long startCD;

        [Preserve]
        public long reportDuration;

        [Preserve]
        public long reportCD;

        [Preserve]
        public long aliveDuration;

        [Preserve]
        public long aliveCD;

        [Preserve]
        public uint loopMax;

        [Preserve]
        public uint loopTimes;

        [Preserve]
        public bool isAsc;

        [Preserve]
        public long scoreMin;

        [Preserve]
        public long scoreMax;

        [Preserve]
        public uint membersMax;

        [Preserve]
        public uint pageSize;

        [Preserve]
        public uint reportLimitADay;

        /// <summary>
        /// Preserve on this override keeps the method itself from being stripped.
        /// </summary>
        [Preserve]
        public override string ToString () {
            // Serializes the object to JSON with LitJson's JsonMapper.
            return JsonMapper.ToJson(this);
        }
    }

    public class LBListReply {

        [Preserve]
        public LBMember[] members;

        [Preserve]
        public LBMember caller;
    }

    public class LBMember {

        [Preserve]
        public string uid;

        [Preserve]
        public long score;

        [Preserve]
        public uint rank;

        [Preserve]
        public string attachment;
    }

    public class LBMemberReply {

        [Preserve]
        public LBMember member;

        [Preserve]
        public LBReportLimit reportLimit;
    }

    public class LBReportLimit {

        [Preserve]
        public uint count;

        [Preserve]
        public long tomorrowCD;
    }

}
