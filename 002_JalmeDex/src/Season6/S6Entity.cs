/*
 * Holds one account's season 6 save state as a class that JsonUtility converts to and from JSON.
 * It covers tool and ore counts, depth, floor data, goblin levels and lists, guide flags and date
 * strings. The tool counts are private serialized DInt fields behind properties. Their setters cap
 * the value and report the change to CheckManager before storing it. Date checks compare the
 * stored strings with the server time from Game_SaveLoad to decide daily purchase counts and
 * weekly rewards.
 */
using System;
using System.Collections.Generic;
using CommonCode;
using DataNet;
using JalmeDex;
using UnityEngine;
using Ex = CommonCode.Ex;

namespace Season6
{
    [Serializable]
    public class S6Entity
    {
        [SerializeField] private DInt hole;
        [SerializeField] private DInt drillBit;
        [SerializeField] private DInt bomb;
        [SerializeField] private DInt sweepCount;

        /// <summary>
        /// Indexed by the ore type as an int; the accessors below do no range check.
        /// </summary>
        [SerializeField] private DInt[] oreCounts = new DInt[4];

        /// <summary>
        /// The setter caps the value at maxHole with no lower bound. It reports new minus old to
        /// CheckManager before overwriting the field, because the delta needs the old value.
        /// </summary>
        public DInt rwHole
        {
            get => hole;
            set
            {
                var realVal = (int)value;
                realVal = Ex.min(realVal, (int)S6Config.instance.data.maxHole);
                CheckManager.instance.AddCount(CheckManager.eCheckType.hole, (DInt)realVal - (int)hole, "");
                hole = (DInt)realVal;
            }
        }

        public DInt rwDrillBit
        {
            get => drillBit;
            set
            {
                var realVal = (int)value;
                realVal = Ex.min(realVal, (int)S6Config.instance.data.maxDrillBit);
                CheckManager.instance.AddCount(CheckManager.eCheckType.drillBit, (DInt)realVal - (int)drillBit, "");
                drillBit = (DInt)realVal;
            }
        }

        public DInt rwBomb
        {
            get => bomb;
            set
            {
                var realVal = (int)value;
                realVal = Ex.min(realVal, (int)S6Config.instance.data.maxBomb);
                CheckManager.instance.AddCount(CheckManager.eCheckType.bomb, (DInt)realVal - (int)bomb, "");
                bomb = (DInt)realVal;
            }
        }

        /// <summary>
        /// Capped by MineBoosterIapConfig instead of S6Config, and every assignment is also logged
        /// with the old value, the change and the new value.
        /// </summary>
        public DInt rwSweepCount 
        {
            get => sweepCount;
            set
            {
                var realVal = (int)value;
                realVal = Ex.min(realVal, MineBoosterIapConfig.Data._maxSweepCount);
                var oldVal = (int)sweepCount;
                CheckManager.instance.AddCount(CheckManager.eCheckType.s6SweepCount, realVal - oldVal, "");
                sweepCount = (DInt)realVal;
                Ex_DataNetOp.SendGameLog(LogTag.Resource, "S6扫荡卡", $"Old:{oldVal},Change:{realVal - oldVal},New:{sweepCount}");
            }
        }

        public DInt maxDepth;

        public string lastGetHoleTime;

        public bool finishGuid;

        public S6FloorDataEntity floorData = new S6FloorDataEntity();
        public List<S6GoblinEntity> goblinDatas = new List<S6GoblinEntity>();
        public List<int> battleGoblins = new List<int>();

        public bool finishToolGuide;

        public bool finishSweepGuide;

        public string lastBuyHoleTime;

        public int buyHoleCount;
        public int cpNum2;
        public int mineBoosterIapNum;
        /// <summary>
        /// Left out of the JSON by NonSerialized, unlike hasCp2.
        /// </summary>
        [NonSerialized] public bool hasCp = true;

        public bool hasCp2 = false;
        [NonSerialized] public bool hasCompensate = true;
        public int oreLeng => oreCounts.Length;

        /// <summary>
        /// Returns the larger of the stored record and the role's current row; for example,
        /// maxDepth 40 with the role at row 45 gives 45.
        /// </summary>
        public int GetMaxDepth()
        {
            var currPos = floorData.roleNodePos.y;
            if (currPos < (int)maxDepth)
            {
                return (int)maxDepth;
            }
            else
            {
                return currPos;
            }
        }

        /// <summary>
        /// Returns 0 when the last purchase falls on a different server day from now, so the stored
        /// counter only stands for today's purchases.
        /// </summary>
        public int GetTodayBuyHoleCount()
        {
            var serverTime = Game_SaveLoad.rDateNow;
            var lastBuyHoleTime = Season2.DateUtil.ParseDateTimeOrZero(this.lastBuyHoleTime);

            if (!Season2.DateUtil.IsSameDay(serverTime, lastBuyHoleTime))
            {
                return 0;
            }
            else
            {
                return buyHoleCount;
            }
        }

        /// <summary>
        /// When skip-guide is on, this also writes finishGuid, so the flag stays set in saved data.
        /// The tool and sweep checks below return true without writing.
        /// </summary>
        public bool IsFinishGuid()
        {
            if (Game_SaveLoad.isSkipGuide)
            {
                finishGuid = true;
                return true;
            }
            return finishGuid;
        }

        public bool IsfinishToolGuide()
        {
            if (Game_SaveLoad.isSkipGuide)
            {
                return true;
            }
            return finishToolGuide;
        }

        public bool IsfinishSweepGuide()
        {
            if (Game_SaveLoad.isSkipGuide)
            {
                return true;
            }
            return finishSweepGuide;
        }

        /// <summary>
        /// Allows a claim only when season 6 is unlocked and the last claim was not in the same
        /// week as the server date.
        /// </summary>
        public bool CanGetWeekHoleReward()
        {
            if (!Check.isS6Unlocked())
            {
                return false;
            }
            
            var serverDate = Game_SaveLoad.rDateNow;
            var preTime = Season2.DateUtil.ParseDateTimeOrZero(lastGetHoleTime);
            if (Season4.S4Util.IsSameWeek(preTime, serverDate))
            {
                return false;
            }

            return true;
        }

        public int GetOreCount(int oreIndex)
        {
            return (int)oreCounts[oreIndex];
        }

        public int GetOreCount(S6OreType type)
        {
            var index = (int)type;
            return (int)oreCounts[index];
        }

        /// <summary>
        /// Reports the difference between the new and old counts before overwriting, as the tool
        /// setters do, but applies no clamp.
        /// </summary>
        public void SetOreCount(S6OreType type, int count)
        {
            var index = (int)type;
            CheckManager.instance.AddCount(CheckManager.eCheckType.ore, (DInt)count - (int)oreCounts[index], "");
            oreCounts[index] = (DInt)count;
        }

        public void SetOreCount(int index, int count)
        {
            CheckManager.instance.AddCount(CheckManager.eCheckType.ore, (DInt)count - (int)oreCounts[index], "");
            oreCounts[index] = (DInt)count;
        }

        /// <summary>
        /// Reports count itself as the change and adds it with no floor or cap.
        /// </summary>
        public void AddOreCount(int index, int count)
        {
            CheckManager.instance.AddCount(CheckManager.eCheckType.ore, count, "");
            oreCounts[index] += count;
        }

        /// <summary>
        /// The first matching entry wins, and a goblin with no entry counts as level 1.
        /// </summary>
        public int GetGoblinDataLv(int goblinIndex)
        {
            foreach (var goblinData in goblinDatas)
            {
                if (goblinData.index == goblinIndex)
                {
                    return goblinData.lv;
                }
            }

            return 1;
        }

        /// <summary>
        /// Updates the first entry with this index, or appends a new one when none exists, so this
        /// method never adds a second entry for an index.
        /// </summary>
        public void SetGoblinDataLv(int goblinIndex, int lv)
        {
            S6GoblinEntity existGoblinData = null;
            foreach (var goblinData in goblinDatas)
            {
                if (goblinData.index == goblinIndex)
                {
                    existGoblinData = goblinData;
                    break;
                }
            }

            if (existGoblinData == null)
            {
                existGoblinData = new S6GoblinEntity();
                existGoblinData.index = goblinIndex;
                goblinDatas.Add(existGoblinData);
            }

            existGoblinData.lv = lv;
        }
    }
}
