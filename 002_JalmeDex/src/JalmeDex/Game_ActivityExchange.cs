/*
 * Tracks each player's state for the exchange event in the activity save store: task progress,
 * task completion counts, earned consume items and how many times each exchange was redeemed. Each
 * counter lives in a JSON-encoded table under this activity's save key. Code reads it with
 * GetActivitiesData, parses it with GetHash, changes it by string key and writes it back with
 * SetActivitiesData. Reporting progress through SetExchangeActivityTaskProgress turns completed
 * targets into consume items drawn by weight from ExchangeActivity_ConsumeCfg.RandItem, and adds
 * them to the consume counts. CheckRefreshData clears task data and exchange counts on separate
 * schedules, while neither path clears consume counts.
 */
using System.Collections.Generic;
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// 交换有礼活动
    /// </summary>
    [System.Serializable]
    public partial class Game_ActivityExchange: Game_Activity
    {
        /// <summary>
        /// End of the exchange window. rIsOpenExchangeActivity and the displayed end date read this
        /// field rather than _endTime.
        /// </summary>
        public string _exchangeEndTime;
        /// <summary>
        /// Configuration tables: task definitions and exchange offers, each with its own refresh
        /// period, plus the consume-item weights.
        /// </summary>
        public ExchangeActivity_Task _taskCfg;
        public ExchangeActivity_Exchange _exchangeCfg;
        public ExchangeActivity_ConsumeCfg _consumeCfg;

        /// <summary>
        /// Sub-keys under _saveKey, each naming one JSON table or timestamp in this activity's save
        /// data. The progress and complete-count tables are cleared together, the exchange-count
        /// table on its own schedule, and the consume-count table by neither.
        /// </summary>
        [HideInInspector]
        public string _keyTaskProgress = "taskProgress";
        [HideInInspector]
        public string _keyCompleteCount = "completeCount";
        [HideInInspector]
        public string _keyExchangeCount = "exchangeCount";
        [HideInInspector]
        public string _keyConsumeCount = "consumeCount";
        [HideInInspector]
        public string _keyTaskLastTime = "taskLastTime";
        [HideInInspector]
        public string _keyExChangeLastTime = "exChangeLastTime";

        public Game_ActivityExchange()
        {
            // All stored counters and timestamps for this activity are grouped under this key.
            _saveKey = "_key_ExchangeActivity";
        }
        public bool rIsOpenExchangeActivity
        {
            get
            {
                // With the switch off the result is false and no dates are parsed.
                if (!_activitySwitch)
                {
                    return _activitySwitch;
                }
                System.DateTime startDt =  System.DateTime.Parse(_startTime);
                System.DateTime endDt =  System.DateTime.Parse(_exchangeEndTime);
                // DateTime(long) takes ticks, so rTimeOnServer is a tick count; both ends of the
                // window are inclusive.
                System.DateTime nowDt = new System.DateTime(Game_SaveLoad.rTimeOnServer);
                var isAtTime = startDt <= nowDt && nowDt <= endDt;
                if (isAtTime)
                {
                    // The activity code is checked only while the current time is inside the
                    // window.
                    this.CheckActivityCode();
                }
                return isAtTime;
            }
        }
        /// <summary>
        /// 获得时间
        /// </summary>
        /// <returns></returns>
        public string GetStrExchangeActivityTime()
        {
            // Both strings must be present, although the end date shown is taken from
            // _exchangeEndTime.
            if (CommonCode.Ex.isNotNull(_startTime) && CommonCode.Ex.isNotNull(_endTime))
            {
                System.DateTime startDt1 =  System.DateTime.Parse(_startTime);
                string beginDt = startDt1.Month + "." + startDt1.Day;
                System.DateTime startDt =  System.DateTime.Parse(_exchangeEndTime);
                // The displayed end is the day before _exchangeEndTime, written as month.day
                // without padding, so an end on the 1st of a month shows the last day of the
                // previous month.
                startDt=startDt.AddDays(-1);
                string endDt = startDt.Month + "." + startDt.Day;
                return string.Format(CommonCode.Ex.local("ui_newYearTime"),beginDt, endDt);
            }
            return "";
        }

        public override void CheckRefreshData()
        {
            // Refresh checks run only while the activity is running. Tasks and exchanges each pass
            // their own last-time key, refresh-day period and clear callback, so they reset
            // independently.
            if(rIsStartingActivity)
            {
                CheckActivityRefresh(_keyTaskLastTime, _taskCfg._refreshDay, ClearExchangeTaskData);
                CheckActivityRefresh(_keyExChangeLastTime, _exchangeCfg._refreshDay, ClearExchangeData);
            }
        }

        public void ClearExchangeTaskData()
        {
            Game_SaveLoad.ClearActivityData(_saveKey, _keyCompleteCount);
            Game_SaveLoad.ClearActivityData(_saveKey, _keyTaskProgress);
            // Stamps the reset with current server time under the task last-time key, the same key
            // CheckRefreshData hands to the refresh check.
            this.SetActivityLastTime(_keyTaskLastTime, Game_SaveLoad.rTimeOnServer);
        }

        public void ClearExchangeData()
        {
            // Only the exchange counts are cleared; consume items already earned stay.
            Game_SaveLoad.ClearActivityData(_saveKey, _keyExchangeCount);
            this.SetActivityLastTime(_keyExChangeLastTime, Game_SaveLoad.rTimeOnServer);
        }

	    /// <summary>
	    /// Replaces the stored count for itemID with the given total, clamped to zero. Callers pass
	    /// the new total, as SetExchangeActivityTaskProgress does after adding its awards.
	    /// </summary>
	    public void SetExchangeActivityConsumeCount(string itemID, int count)
	    {
            var activityData = Game_SaveLoad.GetActivitiesData(_saveKey, _keyConsumeCount, string.Empty);
            var hashTable = GetHash(activityData);

		    var itemCount = 0;
		    if (hashTable.ContainsKey(itemID))
		    {
			    itemCount = (int)hashTable[itemID];
		    }

		    // The result depends only on count: 7 stores 7 and -3 stores 0.
		    itemCount = CommonCode.Ex.max(count, 0);
		    hashTable[itemID] = itemCount;
            Game_SaveLoad.SetActivitiesData(_saveKey, _keyConsumeCount, JsonRW.saveStr(hashTable));
	    }

	    public int GetExchangeActivityConsumeCount(string itemID)
	    {
            // Ids never stored read as 0, and a negative stored value is reported as 0.
            var activityData = Game_SaveLoad.GetActivitiesData(_saveKey, _keyConsumeCount, string.Empty);
            var hashTable = GetHash(activityData);

            var itemCount = 0;
            if (hashTable.ContainsKey(itemID))
            {
                itemCount = (int)hashTable[itemID];
            }
            return CommonCode.Ex.max(itemCount, 0);
	    }

	    /// <summary>
	    /// Records one redemption of cfg under its exchange id as a string key. Once the count
	    /// reaches cfg._exchangeNum the call returns without writing, so this path never pushes the
	    /// count past the cap. No consume items are deducted here.
	    /// </summary>
	    public void SetExchangeActivityExchangeCount(ExchangeActivity_ExchangeCfg cfg)
	    {
            var activityData = Game_SaveLoad.GetActivitiesData(_saveKey, _keyExchangeCount, string.Empty);
            var hashTable = GetHash(activityData);

            var exchangeCount = 0;
            if (hashTable.ContainsKey(cfg._exchangeID.ToString()))
            {
                exchangeCount = (int)hashTable[cfg._exchangeID.ToString()];
            }

            if (exchangeCount >= cfg._exchangeNum)
            {
                return;
            }

            exchangeCount++;
            hashTable[cfg._exchangeID.ToString()] = exchangeCount;
            Game_SaveLoad.SetActivitiesData(_saveKey, _keyExchangeCount, JsonRW.saveStr(hashTable));
	    }

	    /// <summary>
	    /// Returns 0 for an exchange not redeemed since the last reset.
	    /// </summary>
	    public int GetExchangeActivityExchangeCount(ExchangeActivity_ExchangeCfg cfg)
	    {
            var activityData = Game_SaveLoad.GetActivitiesData(_saveKey, _keyExchangeCount, string.Empty);
            var hashTable = GetHash(activityData);

            var exchangeCount = 0;
            if (hashTable.ContainsKey(cfg._exchangeID.ToString()))
            {
                exchangeCount = (int)hashTable[cfg._exchangeID.ToString()];
            }
            return exchangeCount;
	    }

	    /// <summary>
	    /// Feeds progress into each task of the given type whose _taskCondition is at most
	    /// taskCondition and which hasn't reached its completion cap. With isAllProgress the stored
	    /// progress is replaced by progress rather than added to it. Each full _taskTarget counts
	    /// as one completion and pays _awardCount randomly drawn consume items.
	    /// </summary>
	    public void SetExchangeActivityTaskProgress(Vals_Task.eTaskType type, int progress, int taskCondition = 0, bool isAllProgress = false)
	    {
            var taskCfgs = CommonCode.Ex.findAll(_taskCfg._data, (ExchangeActivity_TaskCfg val) =>
            {
                return val.rTaskType == type;
            });
	        // When no task has this type, nothing is read or stored.
	        if (taskCfgs == null || taskCfgs.Count <= 0)
	        {
	            return;
	        }

	        for(var i =0;i < taskCfgs.Count; i++)
	        {
	            var taskCfg = taskCfgs[i];
	            // With the default taskCondition of 0, only tasks whose condition is 0 or lower
	            // qualify.
	            if (taskCondition >= taskCfg._taskCondition)
	            {
	                var completeCount = GetExchangeActivityTaskCompleteCount(taskCfg._taskID);
	                // Tasks already at their completion cap get no further progress.
	                if (completeCount >= taskCfg._completeCount)
	                {
	                    continue;
	                }

	                // The progress table is reread and written back within each iteration, so a
	                // later task in the list sees the earlier tasks' writes.
	                var activityData = Game_SaveLoad.GetActivitiesData(_saveKey, _keyTaskProgress, string.Empty);
	                var hashTable = GetHash(activityData);

	                var taskProgress = 0;
	                if (hashTable.ContainsKey(taskCfg._taskID.ToString()))
	                {
	                    taskProgress = (int)hashTable[taskCfg._taskID.ToString()];
	                }
	                if (!isAllProgress)
	                {
	                    taskProgress += progress;
	                }
	                else
	                {
	                    taskProgress = progress;
	                }
	                var awardConsumeItems = new Dictionary<string, int>();
	                // Example: target 3, cap 2, award count 2, stored progress 1 plus 7 gives 8.
	                // The first pass pays 2 items and leaves 5 with 1 completion. The second pays
	                // 2 more and leaves 2 with 2 completions, which hits the cap and stops the
	                // loop.
	                while (taskProgress >= taskCfg._taskTarget)
	                {
	                    for (var awardCount = taskCfg._awardCount; awardCount > 0; awardCount--)
	                    {
	                        // Draws from the consume table held by
	                        // Vals_GameActivity.Inst.rExchangeActivityCfg, not from this
	                        // instance's _consumeCfg.
	                        var rand = Vals_GameActivity.Inst.rExchangeActivityCfg._consumeCfg.RandItem();
	                        if (awardConsumeItems.ContainsKey(rand._consumeID))
	                        {
	                            awardConsumeItems[rand._consumeID]++;
	                        }
	                        else
	                        {
	                            awardConsumeItems.Add(rand._consumeID, 1);
	                        }
	                    }
	                    // The excess over the target carries into the next completion.
	                    taskProgress -= taskCfg._taskTarget;
	                    var newCompleteCount = GetExchangeActivityTaskCompleteCount(taskCfg._taskID) + 1;
	                    SetExchangeActivityTaskCompleteCount(taskCfg._taskID, newCompleteCount);
	                    // Stopping at the cap can leave progress at or above the target; later
	                    // calls then skip this task at the cap check above.
	                    if (newCompleteCount >= taskCfg._completeCount)
	                    {
	                        break;
	                    }
	                }
	                // Adds each drawn item's quantity to its stored total, then writes that total
	                // back through the overwrite setter.
	                foreach (var data in awardConsumeItems)
	                {
	                    int consumeCount = GetExchangeActivityConsumeCount(data.Key);
	                    consumeCount += data.Value;
	                    SetExchangeActivityConsumeCount(data.Key, consumeCount);
	                }
	                if (awardConsumeItems.Count > 0)
	                {
	                    // One tip per task that paid out, however many completions happened in
	                    // this call.
	                    Ex.showTip(CommonCode.Ex.local("tip_exchangeActivity_taskFinish"), Color.green);
	                }
	                // Leftover progress is saved even when nothing completed.
	                hashTable[taskCfg._taskID.ToString()] = taskProgress;
                    Game_SaveLoad.SetActivitiesData(_saveKey, _keyTaskProgress, JsonRW.saveStr(hashTable));
	            }
	        }
	    }

	    public int GetExchangeActivityTaskProgress(ExchangeActivity_TaskCfg taskCfg)
	    {
            var activityData = Game_SaveLoad.GetActivitiesData(_saveKey, _keyTaskProgress, string.Empty);
            var hashTable = GetHash(activityData);

            var taskProgress = 0;
            if (hashTable.ContainsKey(taskCfg._taskID.ToString()))
	        {
	            taskProgress = (int)hashTable[taskCfg._taskID.ToString()];
	        }
	        return taskProgress;
	    }

	    /// <summary>
	    /// Stores value as given, replacing any previous count for this task id.
	    /// </summary>
	    public void SetExchangeActivityTaskCompleteCount(int taskID, int value)
	    {
	        var activityData = Game_SaveLoad.GetActivitiesData(_saveKey, _keyCompleteCount, string.Empty);
            var hashTable = GetHash(activityData);

            var completeCount = 0;
            if (hashTable.ContainsKey(taskID.ToString()))
            {
                completeCount = (int)hashTable[taskID.ToString()];
            }

            completeCount = value;
            hashTable[taskID.ToString()] = completeCount;
            Game_SaveLoad.SetActivitiesData(_saveKey, _keyCompleteCount, JsonRW.saveStr(hashTable));
	    }

        /// <summary>
        /// Returns 0 when the task hasn't completed since the last reset.
        /// </summary>
        public int GetExchangeActivityTaskCompleteCount(int taskID)
        {
            var activityData = Game_SaveLoad.GetActivitiesData(_saveKey, _keyCompleteCount, string.Empty);
            var hashTable = GetHash(activityData);

            var completeCount = 0;
            if (hashTable.ContainsKey(taskID.ToString()))
            {
                completeCount = (int)hashTable[taskID.ToString()];
            }
            return completeCount;
        }
    }

    /// <summary>
    /// 任务
    /// </summary>
    [System.Serializable]
    public class ExchangeActivity_Task
    {
        public ExchangeActivity_TaskCfg[] _data;
        /// <summary>
        /// Refresh period handed to the refresh check for task data; defaults to 1.
        /// </summary>
        public int _refreshDay = 1;
    }

    [System.Serializable]
    public class ExchangeActivity_TaskCfg
    {
        public int _taskID; //任务ID
        public string _taskType;
        public Vals_Task.eTaskType rTaskType
        {
            get
            {
                // The enum is parsed from the string on every access.
                return CommonCode.Ex.toEnum<Vals_Task.eTaskType>(_taskType, "");
            }
        }
        public int _taskTarget; //任务目标
        public int _taskCondition; //任务条件
        public int _completeCount; //完成次数
        public int _awardCount; //奖励数
    }

    /// <summary>
    /// 交换
    /// </summary>
    [System.Serializable]
    public class ExchangeActivity_Exchange
    {
        public ExchangeActivity_ExchangeCfg[] _data;
        public int _refreshDay = 1;
    }
    [System.Serializable]
    public class ExchangeActivity_ExchangeCfg
    {
        public int _exchangeID;
        public string _consumeID;
        public int _consumeNum;
        public int _exchangeNum;
        public CompositeItemData _itemData;
    }

    [System.Serializable]
    public class ExchangeActivity_ConsumeCfg
    {
        public ExchangeActivity_ConsumeItemCfg[] _items;

        /// <summary>
        /// 随机一个消耗数据
        /// </summary>
        /// <returns></returns>
        public ExchangeActivity_ConsumeItemCfg RandItem()
        {
            // Returns null when there is nothing to pick.
            if (_items == null || _items.Length == 0)
            {
                return null;
            }
            var totalRate = 0;
            foreach (var data in _items)
            {
                totalRate += data._rate;
            }
            // The integer Random.Range excludes its upper bound. With weights 1 and 3 the total is
            // 4: roll 0 picks the first item, and rolls 1 to 3 pick the second.
            var randRate = Random.Range(0, totalRate);
            var tempRate = 0;
            foreach (var data in _items)
            {
                tempRate+= data._rate;
                if (tempRate > randRate)
                {
                    return data;
                }
            }
            // Reached when every weight is 0: the roll is 0 and no running sum exceeds it, so the
            // first item is returned.
            return _items[0];
        }
    }

    [System.Serializable]
    public class ExchangeActivity_ConsumeItemCfg
    {
        public string _consumeID;
        /// <summary>
        /// Weight relative to the other items in the same table.
        /// </summary>
        public int _rate;
    }

}
