/*
 * Serializable save record for one player's season: stamina, currencies, per-point progress, task
 * counters, buffs, shop purchases, guide keys and an embedded log. Set-like lists such as guides,
 * rewardTasks, eventPList and receiveOcqRewards avoid duplicates by checking Contains before Add.
 * Task counters live in taskProgress, keyed by the S4TaskType name. ClearForNewMapData resets
 * map-bound state but keeps currencies, club fields, guides and the weekly counters.
 */
using System;
using System.Collections.Generic;

namespace Season4
{
    [Serializable]
    public class S4SelfDataEntity
    {
        /// <summary>
        /// Season4Dao.TryLoadServerData compares this against a server copy's saveTime. A value of
        /// 0 lets the server copy win when the caller allows it.
        /// </summary>
        public long saveTime = 0;
        public DInt physical;
        public int maxPhy;
        public DInt money;
        public DInt totalMoney;
        public DInt teamMoney;
	    public string nowMapId;

        /// <summary>
        /// Progress per map point, keyed by the point's global index as a string. See GetProgress
        /// and SetProgress.
        /// </summary>
        public S4MemberBattlePEnttiy points = new S4MemberBattlePEnttiy();

        /// <summary>
        /// Tracks a single point at a time: the point of the current streak and its battle count.
        /// </summary>
        public S4ContinueBattlePEntity continueBCount = new S4ContinueBattlePEntity();

        public S4String2IntDicEnttiy taskProgress = new S4String2IntDicEnttiy();
        public List<int> difBattleDT = new List<int>();
        public List<string> rewardTasks = new List<string>();
        public List<int> eventPList = new List<int>();
        public List<int> proxyPosList = new List<int>();
        public List<int> agreeProxiedPoints = new List<int>();
        public List<int> refusedProxies = new List<int>();
        public List<int> agreeProxied = new List<int>();
        public List<S4SelfBuffEntity> buffs = new List<S4SelfBuffEntity>();

        public string lastRpTime;

        public List<int> receiveOcqRewards = new List<int>();

        public int clubId;
        public int status;

        public int lastBattleP;
        public int continueSameBPCount;

        public string lastRefreshMapCountTime;
        public int enterMapCount;
        public string lastEnterMapId;
        public List<string> comShoBuys = new List<string>();
        public int comShopVersion;
        public List<string> randShoBuys = new List<string>();
        public List<string> guides = new List<string>();

        public S4LogEntity log = new S4LogEntity();
	    
	    /// <summary>
	    /// While the skip-guide flag is set, this also records the key as complete. A later call
	    /// therefore still returns true after the flag is cleared.
	    /// </summary>
	    public bool isGuideComplete(string key)
        {
            if (JalmeDex.Game_SaveLoad.isSkipGuide)
            {
                setGuideComplete(key);
                return true;
            }
            return guides.Contains(key);
        }

        public void setGuideComplete(string key)
        {
            if (!guides.Contains(key))
            {
                guides.Add(key);
            }
        }

        /// <summary>
        /// Runs the weekly reset once per week. It stores the week's start, not now, so a second
        /// call in the same week sees the same week and returns false. It returns true only when
        /// enterMapCount and comShoBuys were actually reset.
        /// </summary>
        public bool RefreshBattleCountOfWeek()
        {
            DateTime now = JalmeDex.Game_SaveLoad.rDateNow;
            if (!S4Util.IsSameWeek(Season2.DateUtil.ParseDateTimeOrZero(lastRefreshMapCountTime), now))
            {
                DateTime start = S4Util.GetWeekStart(now);
                lastRefreshMapCountTime = Season2.DateUtil.FormateDateTime(start);
                enterMapCount = 0;
                comShoBuys.Clear();
                return true;
            }
            return false;
        }

        public bool HasReceiveTaskReward(string taskId)
        {
            return rewardTasks.Contains(taskId);
        }

        public void ReceiveTaskReward(string taskId)
        {
            if (!rewardTasks.Contains(taskId))
            {
                rewardTasks.Add(taskId);
            }
        }

        /// <summary>
        /// Overwrites the counter rather than adding to it. Callers use it when the count comes
        /// from a list size.
        /// </summary>
        public void SetTaskFinishedCount(S4TaskType type, int count)
        {
            string key = type.ToString();
            taskProgress[key] = count;
        }

        /// <summary>
        /// A missing key leaves lastCount at 0. For example, a first call with 3 stores 3, and a
        /// following call with 2 stores 5.
        /// </summary>
        public void AddTaskFinishedCount(S4TaskType type, int count)
        {
            int lastCount = 0;
            string key = type.ToString();
            taskProgress.TryGet(key, out lastCount);
            taskProgress[key] = lastCount + count;
        }

        public int GetTaskFinishedCount(S4TaskType type)
        {
            int value = 0;
            string key = type.ToString();
            taskProgress.TryGet(key, out value);
            return value;
        }

        public void AddTriggerEventPoint(int gpIndex)
        {
            if (!this.eventPList.Contains(gpIndex))
            {
                this.eventPList.Add(gpIndex);
            }
        }

        public bool HasTriggerEventPoint(int gpIndex)
        {
            return this.eventPList.Contains(gpIndex);
        }

        public void AddReceiveOcqReweardPoint(int gpIndex)
        {
            if (!this.receiveOcqRewards.Contains(gpIndex))
            {
                this.receiveOcqRewards.Add(gpIndex);

            }
        }

        public S4SelfBuffEntity GetBuff(int index)
        {
            foreach(var buff in this.buffs)
            {
                if(buff.index  == index)
                {
                    return buff;
                }
            }
            return null;
        }

        /// <summary>
        /// Resets state tied to the current map. Stamina is refilled to the configured maxPhysical,
        /// not to maxPhy. The embedded log's cache is cleared too.
        /// </summary>
        public void ClearForNewMapData()
        {
            this.points.Clear();
            this.physical = SingletonConfig<Season4Config>.instance.data.maxPhysical;
	        this.proxyPosList.Clear();
	        this.refusedProxies.Clear();
            this.agreeProxiedPoints.Clear();
            this.agreeProxied.Clear();
            this.buffs.Clear();
            this.log.ClearCache();

            this.eventPList.Clear();
            this.receiveOcqRewards.Clear();
            this.randShoBuys.Clear();

            this.taskProgress.Clear();
            this.rewardTasks.Clear();
            this.difBattleDT.Clear();

            // Only the count is zeroed; the tracked gpIndex stays. GetContinueBattleCount then
            // returns 0 for that point as well.
            continueBCount.count = 0;
            // Setting -1 means the next FinishOneBattle at any non-negative index starts a new
            // streak.
            lastBattleP = -1;
            continueSameBPCount = 0;
        }

        /// <summary>
        /// Returns the count only for the tracked point. For example, after
        /// SetContinueBattleCount(4, 2), index 4 gives 2 and index 5 gives 0.
        /// </summary>
        public int GetContinueBattleCount(int gpIdex)
        {
            if (continueBCount.gpIndex == gpIdex)
            {
                return continueBCount.count;
            }
            return 0;
        }
        /// <summary>
        /// Calling this with a different point replaces the tracked point, which drops the old
        /// point's count.
        /// </summary>
        public void SetContinueBattleCount(int gpIdex, int value)
        {
            continueBCount.gpIndex = gpIdex;
            continueBCount.count = value;
        }

        /// <summary>
        /// Reads by the index's string key; an unknown point reads as 0.
        /// </summary>
        public float GetProgress(int gpIdex)
        {
            if(points.ContainsKey(gpIdex.ToString()))
            {
                return points[gpIdex.ToString()];
            }
            return 0;
        }
        public void SetProgress(int gpIdex, float value)
        {
            points[gpIdex.ToString()] = value;
        }
    }
}
