/*
 * Carries the season settings in a JSON-friendly shape and copies them onto an S4ConfigData.
 * Scalars copy across directly. Arrays arrive as comma-separated strings that are split and
 * parsed. The battle reward tables are already objects and are handed over as they are. ParseTo
 * overwrites the target field by field, so a null or malformed string throws partway through,
 * after earlier fields have already been written.
 */
using System;
using System.Globalization;
using UnityEngine;

namespace Season4
{
    [Serializable]
    public class S4JsonConfigData
    {
        public string battleProgress;
        public float battleTimeH = 72;
        public int battleCountOfWeek = 3;
        public string battleCosts;
        public int maxLogCount = 50;
        public int maxPhysical = 150;
        public int rps = 300;
        public int markCost = 5;
        public int lookCost = 5;
        public int proxyCost = 100;
        public int proxyReward = 1;
        public float shopBuffTime = 7200;
        public int logNotEnoughTimeM = 180;
        public float battleBuffTime = 20;

        public string eliteCounts;
        public string roomCounts;
        public string titles;
        public string teamLvs;

        public string areaOcqRewards;
        public int mapOcqReward;
        public string ocqRewards0;
        public string ocqRewards1;
        public string ocqRewards2;

        public S4PointBattleRewardConfigSet[] battleRewards0 = new S4PointBattleRewardConfigSet[4];
        public S4PointBattleRewardConfigSet[] battleRewards1 = new S4PointBattleRewardConfigSet[4];
        public S4PointBattleRewardConfigSet[] battleRewards2 = new S4PointBattleRewardConfigSet[4];
        
        public void ParseTo(S4ConfigData data)
        {
            data.battleTimeH = battleTimeH;
            data.battleCountOfWeek = battleCountOfWeek;
            data.maxLogCount = maxLogCount;
            data.shopBuffTime = shopBuffTime;

            // Entries are split with no trimming or removal of empty entries, so a trailing comma
            // yields an empty entry that fails to parse. S4ConfigData reads slots 0 to 3, so four
            // values are needed.
            var realBattleProgress = battleProgress.Split(',');
            data.battleProgress = new float[realBattleProgress.Length];
            for (int i = 0; i < realBattleProgress.Length; i++)
            {
                // Parsed with the invariant culture, so the dot-decimal config values read the
                // same in every locale.
                data.battleProgress[i] = float.Parse(realBattleProgress[i], CultureInfo.InvariantCulture);
            }

            data.maxPhysical = maxPhysical;
            data.rps = rps;
            data.markCost = markCost;
            data.lookCost = lookCost;
            data.proxyCost = proxyCost;
            data.proxyReward = proxyReward;
            data.battleCosts = ParseDIntArray(battleCosts);
            data.logNotEnoughTimeM = logNotEnoughTimeM;
            data.roomCounts = ParseIntArray(roomCounts);
            data.areaOcqRewards = ParseIntArray(areaOcqRewards);
            data.mapOcqReward = mapOcqReward;
            data.ocqRewards0 = ParseIntArray(ocqRewards0);
            data.ocqRewards1 = ParseIntArray(ocqRewards1);
            data.ocqRewards2 = ParseIntArray(ocqRewards2);
            data.battleBuffTime = battleBuffTime;
            data.eliteCounts = ParseIntArray(eliteCounts);
            // The same array instances are assigned, not copies, so later changes to the reward
            // sets through either object show in both.
            data.battleRewards0 = battleRewards0;
            data.battleRewards1 = battleRewards1;
            data.battleRewards2 = battleRewards2;
            // titles and teamLvs must ascend for the threshold scans in S4ConfigData.
            data.titles = ParseIntArray(titles);
            data.teamLvs = ParseIntArray(teamLvs);
        }
        /// <summary>
        /// Parses each entry with int.Parse under the current culture, so "2,4,6,8" becomes {2, 4,
        /// 6, 8}.
        /// </summary>
        static int[] ParseIntArray(string str)
        {
            var rr = str.Split(',');
            int[] r = new int[rr.Length];
            for (int i = 0; i < rr.Length; i++)
            {
                r[i] = int.Parse(rr[i]);
            }
            return r;
        }
        static DInt[] ParseDIntArray(string str)
        {
            var rr = str.Split(',');
            DInt[] r = new DInt[rr.Length];
            for (int i = 0; i < rr.Length; i++)
            {
                // Each parsed int converts to DInt implicitly on assignment.
                r[i] = int.Parse(rr[i]);
            }
            return r;
        }
    }
}
