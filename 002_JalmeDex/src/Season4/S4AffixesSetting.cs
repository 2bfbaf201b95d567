/*
 * Holds the season's tunable numbers and the lookups that turn a map point's area and type into a
 * reward, cost, count or title. Most getters share one scheme. An areaIndex of 0 or 1 picks the
 * matching array and any other value picks the third. Then Start and Village read slot 0, Tower
 * reads slot 1, Fort reads slot 2 and every other type reads slot 3. Battle rewards go one level
 * deeper, into an S4PointBattleRewardConfigSet whose time table is interpolated. S4AffixesSetting
 * is separate: it pulls an affix component from a referenced object chosen by a wrapped index.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using CommonCode;
namespace Season4
{
    [Serializable]
    public class S4AffixesSetting
    {
        public List<RefGameObject> list = new List<RefGameObject>();

        /// <summary>
        /// Any int is accepted. A negative index is made positive and then wrapped with modulo, so
        /// with 3 entries an index of -4 becomes 4 and then 1. Returns null when the list is empty,
        /// when the chosen entry's loaded object is null, or when that object has no AS4NodeAffix
        /// component.
        /// </summary>
        public AS4NodeAffix GetAffix(int index)
        {
            if (list.Count == 0)
                return null;
            if (index < 0)
                index = Mathf.Abs(index);
            index = index % list.Count;
            GameObject go = list[index].loaded;
            if (go != null)
            {
                return go.GetComponent<AS4NodeAffix>();
            }
            return null;
        }
    }
    [Serializable]
    public class S4ConfigData
    {
        [Header("一场战斗获得的进度,百分比")]
        public float[] battleProgress;

        [Tooltip("地图通关奖励")]
        public DInt mapOcqReward;
        [Header("一次冒险的持续时间，单位小时")]
        public float battleTimeH=72;
        [Tooltip("每周的探险次数")]
        public int battleCountOfWeek=3;
        public int maxLogCount = 50;
        public DInt maxPhysical = 150;
        public DInt rps = 5;
        public DInt markCost = 5;
        public DInt lookCost = 5;
        public DInt proxyCost = 100;
        public DInt proxyReward = 1;
        /// <summary>
        /// Read by GetBattleCost in slot order Start/Village, Tower, Fort, other. Ints convert to
        /// DInt implicitly here.
        /// </summary>
        public DInt[] battleCosts = new DInt[] { 2, 4, 6, 8 };
        public float shopBuffTime = 7200;
        [Tooltip("日志，时间不足检测,分钟")]
        public int logNotEnoughTimeM = 180;
        [Tooltip("嗜战buff时间")]
        public float battleBuffTime = 20;

        [Tooltip("各据点类型，幽灵触发的精英怪的数量")]
        public int[] eliteCounts = new int[4];

        public int[] roomCounts = new int[4];


        /// <summary>
        /// Score thresholds that GetTile and GetNextTitleLeftScore scan from the top. They need to
        /// ascend, and the index of the highest threshold reached becomes the title level.
        /// </summary>
        public int[] titles = new int[] { 0,5000,10000,16000,25000,36000,49000,64000,81000,100000 };
        /// <summary>
        /// Finish-count thresholds for GetTeamLv, read the same way as titles.
        /// </summary>
        public int[] teamLvs = new int[] { 0,1,4,9,16,25 };
        [Tooltip("各区域通关奖励")]
        public int[] areaOcqRewards = new int[3];
        /// <summary>
        /// These arrays and the battleRewards arrays below are read at slots 0 to 3 by the type
        /// switch, so each needs four entries.
        /// </summary>
        public int[] ocqRewards0 = new int[4];
        public int[] ocqRewards1 = new int[4];
        public int[] ocqRewards2 = new int[4];
        public S4PointBattleRewardConfigSet[] battleRewards0 = new S4PointBattleRewardConfigSet[4];
        public S4PointBattleRewardConfigSet[] battleRewards1 = new S4PointBattleRewardConfigSet[4];
        public S4PointBattleRewardConfigSet[] battleRewards2 = new S4PointBattleRewardConfigSet[4];

        /// <summary>
        /// Walks the thresholds from highest to lowest and stops at the first one the score
        /// reaches. With the default table, 12000 stops at 10000, which is index 2, and yields the
        /// key "s4_score_title2". A score below titles[0] leaves the level at 0.
        /// </summary>
        public string GetTile(int score)
        {
            int lv = 0;
            for (int i = titles.Length - 1; i >= 0; i--)
            {
                if (score >= titles[i])
                {
                    lv = i;
                    break;
                }
            }

            return Ex.local("s4_score_title"+lv.ToString());
        }

        /// <summary>
        /// Returns how many points remain to the next threshold and sets p to the share of the
        /// current band already covered. With score 12000 the band is 10000 to 16000, so p =
        /// 2000/6000 ≈ 0.33 and the result is 4000. At or above the last threshold, or below the
        /// first, it returns 0 with p = 0.
        /// </summary>
        public int GetNextTitleLeftScore(int score, out float p)
        {
            p = 0;
            // This early return also keeps titles[i + 1] in range inside the loop, because i can
            // then never be the last index.
            if (score >= titles[titles.Length - 1])
                return 0;
            for (int i = titles.Length - 1; i >= 0; i--)
            {
                if (score >= titles[i])
                {
                    float tankuai = score - titles[i];
                    int total = titles[i + 1] - titles[i];
                    p = tankuai / total;
                    return titles[i + 1] - score;
                }
            }
            return 0;
        } 


        
        /// <summary>
        /// Uses the same top-down scan as GetTile, over teamLvs. With the default table, 5 finishes
        /// reach 4 at index 2, giving the key "s4_team_lv2".
        /// </summary>
        public string GetTeamLv(int finishCount)
        {
            int lv = 0;
            for (int i = teamLvs.Length - 1; i >= 0; i--)
            {
                if (finishCount >= teamLvs[i])
                {
                    lv = i;
                    break;
                }
            }

            return Ex.local("s4_team_lv" + lv.ToString());
        }
        public int GetOcqReward(int areaIndex, MapPointType type)
        {
            int[] rs;
            if (areaIndex == 0)
                rs = ocqRewards0;
            else if (areaIndex == 1)
                rs = ocqRewards1;
            else
                rs = ocqRewards2;
            switch (type)
            {
                case MapPointType.Start:
                case MapPointType.Village://村庄
                    return rs[0];
                case MapPointType.Tower://哨塔
                    return rs[1];
                case MapPointType.Fort://要塞
                    return rs[2];
                default:
                    return rs[3];
            }
        }
        public S4PointBattleRewardConfigSet GetBattleRewardSet(int areaIndex, MapPointType type)
        {
            S4PointBattleRewardConfigSet[] rs;
            if (areaIndex == 0)
                rs = battleRewards0;
            else if (areaIndex == 1)
                rs = battleRewards1;
            else
                rs = battleRewards2;

            switch (type)
            {
                case MapPointType.Start:
                case MapPointType.Village://村庄
                    return rs[0];
                case MapPointType.Tower://哨塔
                    return rs[1];
                case MapPointType.Fort://要塞
                    return rs[2];
                default:
                    return rs[3];
            }

        }
        /// <summary>
        /// Picks the reward set the same way GetBattleRewardSet does and lets that set interpolate
        /// over time; that call always assigns p.
        /// </summary>
        public int GetBattleReward(int areaIndex, MapPointType type, float time, out float p)
        {
            S4PointBattleRewardConfigSet[] rs;
            if (areaIndex == 0)
                rs = battleRewards0;
            else if (areaIndex == 1)
                rs = battleRewards1;
            else
                rs = battleRewards2;

            switch (type)
            {
                case MapPointType.Start:
                case MapPointType.Village://村庄
                    return rs[0].GetReward(time, out p);
                case MapPointType.Tower://哨塔
                    return rs[1].GetReward(time, out p);
                case MapPointType.Fort://要塞
                    return rs[2].GetReward(time, out p);
                default:
                    return rs[3].GetReward(time, out p);
            }

        }
        public int GetRoomCount(MapPointType type)
        {
            switch (type)
            {
                case MapPointType.Start:
                case MapPointType.Village://村庄
                    return roomCounts[0];
                case MapPointType.Tower://哨塔
                    return roomCounts[1];
                case MapPointType.Fort://要塞
                    return roomCounts[2];
                default:
                    return roomCounts[3];
            }
        }
        public float GetBattleProgress(MapPointType pointType)
        {
            switch (pointType)
            {
                case MapPointType.Start:
                case MapPointType.Village://村庄
                    return battleProgress[0];
                case MapPointType.Tower://哨塔
                    return battleProgress[1];
                case MapPointType.Fort://要塞
                    return battleProgress[2];
                default:
                    return battleProgress[3];
            }
        }
        public int GetEliteCount(MapPointType pointType)
        {
            switch (pointType)
            {
                case MapPointType.Start:
                case MapPointType.Village://村庄
                    return eliteCounts[0];
                case MapPointType.Tower://哨塔
                    return eliteCounts[1];
                case MapPointType.Fort://要塞
                    return eliteCounts[2];
                default:
                    return eliteCounts[3];
            }
        }
        public int GetBattleCost(MapPointType pointType)
        {
            switch (pointType)
            {
                case MapPointType.Start:
                case MapPointType.Village://村庄
                    return battleCosts[0];
                case MapPointType.Tower://哨塔
                    return battleCosts[1];
                case MapPointType.Fort://要塞
                    return battleCosts[2];
                default:
                    return battleCosts[3];
            }
        }
    }
    [Serializable]
    public class S4BattleRewardConfigSet
    {
        /// <summary>
        /// One step of a reward table: money is paid when the time passed in is at or below this
        /// time.
        /// </summary>
        public float time;
        public int money;
    }
    [Serializable]
    public class S4PointBattleRewardConfigSet
    {
        public S4BattleRewardConfigSet[] list;
        /// <summary>
        /// Finds the first entry whose time is at or above the given time, assuming the entries
        /// ascend by time. At or before the first entry it pays that entry's money with p = 1.
        /// Between entries i-1 and i it lerps the money and lowers p linearly, with each step
        /// costing a = 1/Length. With four entries a = 0.25, and a time halfway between entries 1
        /// and 2 gives softTime 0.5 and p = 1 - 1.5 × 0.25 = 0.625. Past the last entry it pays the
        /// last money with p at the floor.
        /// </summary>
        public int GetReward(float time, out float p)
        {
            p = 0;
            int reward = 0;
            bool isFind = false;
            float a = 1f / (list.Length);
            // Floor for p, 30% of one step (0.075 with four entries). It is applied to every
            // result at the end.
            float minP = a * 0.3f;
            for (int i = 0; i <list.Length; i++)
            {
                S4BattleRewardConfigSet rs = list[i];
                if (time <= rs.time)
                {
                    isFind = true;
                    if (i==0)
                    {
                        p = 1f;
                        reward = rs.money;
                        
                    }
                    else
                    {
                        S4BattleRewardConfigSet ls = list[i - 1];
                        float softTime = (time - ls.time) / (rs.time - ls.time);

                        p = 1 - (i + softTime - 1) * a;
                        
                        // The cast truncates toward zero, so a lerped 12.9 pays 12.
                        reward = (int)Mathf.Lerp(ls.money, rs.money, softTime);
                    }
                    break;
                }
            }
            if (!isFind)
            {
                reward = list[list.Length - 1].money;
                p = minP;
            }
            p=Mathf.Max(p, minP);
            
            return reward;
        }
    }
}
