/*
 * Keeps the season pass save state (level, experience, claimed rewards and per-task progress) in a
 * lazily created, scene-persistent singleton component that loads from and writes to a JSON string
 * held in Game_SaveLoad.rwSeasonCard. Reading instance or Data creates the component on first use.
 * Its Awake loads the record and discards it when it belongs to an earlier season, and the getter
 * hooks Save into Game_SaveLoad.onSave so that Save runs whenever that event is raised.
 * SetTaskProgress records task progress, FulfilTask claims task tiers, AddExp turns experience
 * into levels under a weekly cap, and the Check methods derive red-dot states by comparing this
 * save with SeasonCardConfig. The Serializable classes at the end are the shape that JsonRW reads
 * and writes.
 */
using System;
using System.Collections.Generic;
using CommonCode;
using DataNet;
using FENNERA;
using UnityEngine;

namespace JalmeDex
{
    public class SeasonCardSave : MonoBehaviour
    {
        /// <summary>
        /// The single live instance, set in the instance getter and cleared in Recycle.
        /// </summary>
        private static SeasonCardSave _instance;

        /// <summary>
        /// The whole save record, replaced by Load and serialised by Save; it is null only until
        /// Load has run.
        /// </summary>
        [SerializeField] protected SeasonCardSaveEntity _data;

        /// <summary> 每次加经验回调含两个数量的回调，第一个是原有经验值，第二个是加完后的经验值 </summary>
        public Action<int, int, bool> onAddExp;

        /// <summary>
        /// AddComponent runs Awake at once on the new active GameObject, so the data is already
        /// loaded when the getter returns; the onSave subscription is added only here, matching the
        /// removal in Recycle.
        /// </summary>
        public static SeasonCardSave instance
        {
            get
            {
                if (_instance == null)
                {
                    GameObject go = new GameObject("SeasonCardSave");
                    _instance = go.AddComponent<SeasonCardSave>();
                    Game_SaveLoad.onSave += _instance.Save;
                }

                return _instance;
            }
        }

        /// <summary>
        /// Goes through the instance getter, so reading it creates and loads the singleton when
        /// none exists.
        /// </summary>
        public static bool rHasInstance
        {
            get { return instance != null; }
        }

        /// <summary>
        /// Static shortcut to the live record; like rHasInstance it creates and loads the singleton
        /// if needed.
        /// </summary>
        public static SeasonCardSaveEntity Data
        {
            get { return instance ? instance._data : null; }
        }

        private void Awake()
        {
            // Keeps the component alive across scene loads, so the record survives scene changes
            // until Recycle destroys it.
            DontDestroyOnLoad(gameObject);
            ReLoad();
        }

        public void ReLoad()
        {
            Load();
        }

        /// <summary>
        /// Only updates the JSON string field on Game_SaveLoad; writing that field to storage
        /// happens outside this method.
        /// </summary>
        public void Save()
        {
            if (_data == null) return;
            Game_SaveLoad.rwSeasonCard = JsonRW.saveStr(_data);
        }

        /// <summary>
        /// A null result, or a record stamped with an older season than the current _seasonNumber,
        /// is replaced by a fresh entity stamped with the current season; for example a season 3
        /// record loaded while season 4 is current starts over at level 1 with no tasks or claims.
        /// </summary>
        private void Load()
        {
            var data = JsonRW.loadStr<SeasonCardSaveEntity>(Game_SaveLoad.rwSeasonCard);
            if (data == null || data._seasonNum < (int)Vals.Inst._exVals._seasonNumber)
            {
                data = new SeasonCardSaveEntity();
                data._seasonNum = (int)Vals.Inst._exVals._seasonNumber;
            }

            _data = data;
        }

        /// <summary>
        /// Unhooks Save from onSave before destroying the GameObject and clearing the field, so the
        /// next instance access builds and loads a fresh singleton.
        /// </summary>
        public static void Recycle()
        {
            if (_instance != null)
            {
                Game_SaveLoad.onSave -= _instance.Save;
                _instance.gameObject.safeDestory();
                _instance = null;
            }
        }

        /// <summary>
        /// Routing destruction through Recycle removes the onSave subscription even when the
        /// GameObject is destroyed by other means.
        /// </summary>
        private void OnDestroy()
        {
            Recycle();
        }

        /// <summary>
        /// 设置任务进度
        /// </summary>
        /// <param name="type">任务类型</param>
        /// <param name="progress">进度值</param>
        /// <param name="taskCondition">任务完成时需要等量到的条件/比如1章1关 taskCondition即为1(注:这里是对章关进行的逻辑判定)</param>
        /// <param name="isAllProgress">progress为总进度值，如果已有进度就和已有进度进行对比，取大的作为进度值。默认false</param>
        public void SetTaskProgress(Vals_Task.eTaskType type, int progress, int taskCondition = 0,
            bool isAllProgress = false)
        {
            //日常
            var taskCfgList = SingletonConfig<SeasonCardConfig>.instance.rData._taskData._dayTask
                .findAll(val => val._taskType == type);
            // The same progress is applied to matching daily groups here and to matching weekly
            // groups below, so one event can advance a daily and a weekly task of the same type.
            SetTaskProgress(taskCfgList, type, progress, taskCondition, isAllProgress);

            //每周
            taskCfgList = SingletonConfig<SeasonCardConfig>.instance.rData._taskData._weekTask
                .findAll(val => val._taskType == type);
            SetTaskProgress(taskCfgList, type, progress, taskCondition, isAllProgress);
        }

        /// <summary>
        /// For each config group whose _taskRequire is at most taskCondition, finds or creates the
        /// saved entry with the group's _taskId and updates its progress; with the default
        /// taskCondition of 0 only groups requiring 0 or less are touched. Example: saved progress
        /// 5 and progress 3 give 8 when accumulating, and 5 when isAllProgress keeps the larger
        /// value.
        /// </summary>
        protected void SetTaskProgress(List<SeasonCardTaskGroup> taskCfgList, Vals_Task.eTaskType type, int progress,
            int taskCondition = 0,
            bool isAllProgress = false)
        {
            if (taskCfgList == null || taskCfgList.Count <= 0) return;


            //任务进度
            for (int i = 0; i < taskCfgList.Count; i++)
            {
                var taskCfg = taskCfgList[i];
                //判定任务进度
                if (taskCondition < taskCfg._taskRequire) continue;
                var taskList = _data._taskData._taskList;
                var current_progress = 0;
                var taskSave = taskList.Find(val => val._taskId == taskCfg._taskId);
                // New entries are appended to the saved list with progress 0 and _awardIndex -1,
                // so later lookups by id find them.
                if (taskSave == null)
                {
                    taskSave = new SeasonCardTaskInfoEntity();
                    taskList.Add(taskSave);
                    taskSave._taskId = taskCfg._taskId;
                }

                current_progress = taskSave._taskProgress;
                if (!isAllProgress) current_progress += progress;
                else current_progress = current_progress.max(progress);

                taskSave._taskProgress = current_progress;
            }
        }

        /// <summary>
        /// Returns the saved entry, or for an id with no progress yet a new entry that is not added
        /// to the list (progress 0, _awardIndex -1), so callers can read it without null checks,
        /// but changes to that new entry are not stored.
        /// </summary>
        public SeasonCardTaskInfoEntity GetTaskSave(int taskId)
        {
            var taskSave = Data._taskData._taskList.Find(val => val._taskId == taskId);
            return taskSave == null ? new SeasonCardTaskInfoEntity() { _taskId = taskId } : taskSave;
        }

        /// <summary>
        /// 检查任务是否满足，并完成任务
        /// </summary>
        /// <param name="taskId"></param>
        /// <returns></returns>
        public bool FulfilTask(int taskId)
        {
            // _awardIndex is the index in _taskInfo of the last claimed tier (-1 for none), so the
            // tier to claim is _awardIndex + 1; the claim succeeds only if that tier exists and
            // progress reaches its _taskAmount. Example: amounts [5, 10], _awardIndex -1 and
            // progress 7 claim tier 0 and set the index to 0; the next call then needs progress
            // 10.
            var taskSave = _data._taskData._taskList.Find(val => val._taskId == taskId);
            if (taskSave == null) return false;
            // The daily config is searched first, then the weekly one; an id found in neither
            // fails.
            var taskCfg = SingletonConfig<SeasonCardConfig>.instance.rData._taskData._dayTask
                .find(val => val._taskId == taskId);
            taskCfg ??= SingletonConfig<SeasonCardConfig>.instance.rData._taskData._weekTask
                .find(val => val._taskId == taskId);
            if (taskCfg == null) return false;
            if (taskSave._awardIndex + 1 >= taskCfg._taskInfo.Length) return false;
            if (taskCfg._taskInfo[taskSave._awardIndex + 1]._taskAmount > taskSave._taskProgress) return false;
            // Only the claim index moves here; this method grants no experience or item.
            taskSave._awardIndex++;
            // By integer division the analytics category is weekly for ids of 1000 and above and
            // Daily otherwise; the last field joins the endless record level and the role level.
            Game_ExFunc.sendGa("SeasonPass", taskId / 1000 > 0 ? "weekly" : "Daily", taskId.ToString(),
                $"{Game_SaveLoad.rwEndlessRecordLevel}_{Game_SaveLoad.rwRoleLv}");
            return true;
        }

        /// <summary>
        /// Deletes every saved entry whose id is in the daily config, so those tasks restart from
        /// no entry; the counter advances only when an entry is kept, because RemoveAt shifts the
        /// next entry into slot i. Unlike ResetWeekTast it does not call Game_SaveLoad.save.
        /// </summary>
        public void ResetDayTask()
        {
            var dayTask = SingletonConfig<SeasonCardConfig>.instance.rData._taskData._dayTask;
            for (int i = 0; i < _data._taskData._taskList.Count;)
            {
                var task = _data._taskData._taskList[i];
                if (dayTask.findIndex(val => val._taskId == task._taskId) < 0)
                {
                    i++;
                    continue;
                }

                _data._taskData._taskList.RemoveAt(i);
            }
        }

        /// <summary>
        /// Same removal for weekly tasks, then clears the weekly experience counter that caps
        /// AddExp, and saves.
        /// </summary>
        public void ResetWeekTast()
        {
            var weekTask = SingletonConfig<SeasonCardConfig>.instance.rData._taskData._weekTask;
            for (int i = 0; i < _data._taskData._taskList.Count;)
            {
                var task = _data._taskData._taskList[i];
                if (weekTask.findIndex(val => val._taskId == task._taskId) < 0)
                {
                    i++;
                    continue;
                }

                _data._taskData._taskList.RemoveAt(i);
            }

            _data._awardData._weekGetExp = 0;
            Game_SaveLoad.save(false);
        }

        /// <summary>
        /// 领取奖励
        /// </summary>
        /// <param name="lv"></param>
        /// <param name="isHigh"></param>
        /// <param name="onEnd">是否领取成功</param>
        public void ReceiveAward(int lv, bool isHigh, Action<bool> onEnd)
        {
            // Only duplicates are rejected: success means lv was not yet in the chosen normal or
            // premium list and has now been added. The log line is sent before the check, so
            // rejected claims are logged too.
            var list = isHigh ? _data._awardData._highReceiveList : _data._awardData._normalReceiveList;
            Ex_DataNetOp.SendGameLog(LogTag.Action, "赛季通行证", $"领奖 {isHigh} {lv}");
            if (list.Contains(lv))
            {
                onEnd?.Invoke(false);
            }
            else
            {
                list.Add(lv);
                onEnd?.Invoke(true);
            }
        }

        /// <summary>
        /// True when the level's reward on the chosen track has already been claimed.
        /// </summary>
        public bool GetAwardstatus(int lv, bool isHigh)
        {
            var list = isHigh ? _data._awardData._highReceiveList : _data._awardData._normalReceiveList;
            return list.Contains(lv);
        }

        /// <summary>
        /// Weekly experience is capped at _weekGetExpMax: at or over the cap nothing is added,
        /// otherwise the amount is cut to what remains; for example cap 1000, 900 already gained
        /// and 300 offered adds only 100.
        /// </summary>
        public void AddExp(int exp)
        {
            if (_data._awardData._weekGetExp >= SingletonConfig<SeasonCardConfig>.instance.rData._awardData._weekGetExpMax)
            {
                Ex.showTip(CommonCode.Ex.local("ui_seasonCard_addExpMax"), Color.red);
                return;
            }

            if (SingletonConfig<SeasonCardConfig>.instance.rData._awardData._weekGetExpMax < _data._awardData._weekGetExp + exp)
            {
                exp = SingletonConfig<SeasonCardConfig>.instance.rData._awardData._weekGetExpMax - _data._awardData._weekGetExp;
                Ex.showTip(CommonCode.Ex.local("ui_seasonCard_addExpMax"), Color.red);
            }

            var oldExp = _data._awardData._exp;
            var newExp = oldExp + exp;
            bool isUpgrade = false;
            // Each level costs a fixed _upgradeExp, so whole multiples become levels and the
            // remainder stays as _exp; for example upgradeExp 100, old exp 80 and 250 added give
            // 330, which is three levels with exp 30 left. The level is clamped to _maxLv, but the
            // remainder is still kept.
            if (SingletonConfig<SeasonCardConfig>.instance.rData._awardData._upgradeExp <= newExp)
            {
                var upgradeLevel = newExp / SingletonConfig<SeasonCardConfig>.instance.rData._awardData._upgradeExp;
                newExp %= SingletonConfig<SeasonCardConfig>.instance.rData._awardData._upgradeExp;
                _data._awardData._lv += upgradeLevel;
                if (_data._awardData._lv > SingletonConfig<SeasonCardConfig>.instance.rData._awardData._maxLv)
                {
                    _data._awardData._lv = SingletonConfig<SeasonCardConfig>.instance.rData._awardData._maxLv;
                }

                isUpgrade = true;
            }

            // Counts the clamped amount, so reaching the cap stops further gains until
            // ResetWeekTast clears the counter.
            _data._awardData._exp = newExp;
            _data._awardData._weekGetExp += exp;

            // Listeners get the old exp, the remainder left after any level-up rather than the raw
            // sum, and whether at least one level was gained.
            onAddExp?.Invoke(oldExp, newExp, isUpgrade);
        }

        /// <summary>
        /// Nothing is flagged while the season card is locked; otherwise an unclaimed award or a
        /// claimable task tier is enough.
        /// </summary>
        public bool CheckRedDotState()
        {
            if (!Check.isNewSeasonCardUnlocked()) return false;
            if (CheckAwardRedDotState()) return true;
            if (CheckTaskRedDotState()) return true;
            return false;
        }

        public bool CheckAwardRedDotState()
        {
            //奖励检定
            //检查条件为是否有一级的等级是可领取并未领取的状态
            var data = SingletonConfig<SeasonCardConfig>.instance.rData._awardData;
            // Looks at every configured level up to the current one. An unclaimed normal reward is
            // enough, and with the premium track unlocked so is an unclaimed premium reward;
            // levels above the current one are skipped.
            foreach (var item in data._info)
            {
                if (Data._awardData._lv < item._lv) continue;
                var isNormalGet = instance.GetAwardstatus(item._lv, false);
                if (!isNormalGet) return true;
                if (Data._awardData._isUnlockHigh)
                {
                    var isHighGet = instance.GetAwardstatus(item._lv, true);
                    if (!isHighGet) return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 任务检查是否满足领取条件
        /// </summary>
        /// <returns></returns>
        public bool CheckTaskRedDotState()
        {
            //最大等级，经验上限，都不检查奖励，直接返回false
            var data = SingletonConfig<SeasonCardConfig>.instance.rData._awardData;
            if (Data._awardData._lv >= data._maxLv ||
                Data._awardData._weekGetExp >= data._weekGetExpMax)
            {
                return false;
            }

            var taskData = SingletonConfig<SeasonCardConfig>.instance.rData._taskData;
            foreach (var taskSave in Data._taskData._taskList)
            {
                var taskCfg = taskData._dayTask.find(val => val._taskId == taskSave._taskId);
                // A saved task found in neither the daily nor the weekly config is skipped.
                taskCfg ??= taskData._weekTask.find(val => val._taskId == taskSave._taskId);
                if (taskCfg == null) continue;
                // A task whose tiers are all claimed is skipped; otherwise the dot shows as soon
                // as progress reaches the next tier's amount, the same test FulfilTask uses.
                if (taskSave._awardIndex + 1 >= taskCfg._taskInfo.Length) continue;
                var nextIndex = taskSave._awardIndex + 1;
                if (taskSave._taskProgress >= taskCfg._taskInfo[nextIndex]._taskAmount) return true;
            }

            return false;
        }

        /// <summary>
        /// 检查过期的赛季通行证
        /// </summary>
        /// <returns></returns>
        public bool CheckOldSeasonCard()
        {
            // Walks the season cards from last to first, reading each card's stored "high" string
            // by its seasonCardNum; a card whose stored string tests isNull is skipped.
            var list = Vals.Inst.SeasonCardList;
            for (int i = list.Length - 1; i >= 0; i--)
            {
                var card = list[i];
                var saveStr = Game_SaveLoad.getSeasonCardVal("high", card.seasonCardNum, string.Empty);
                if (saveStr.isNull()) continue;

                // The stored string is split on commas into level numbers, and any high-card level
                // missing from it returns true; for example stored "1,2" with levels 1, 2 and 3
                // finds 3 missing.
                var saveDataList = saveStr.Split(',');
                foreach (var levelData in card.highCard)
                {
                    if (saveDataList.find(v => v == levelData._level.ToString()).isNull())
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Root of the JSON record; the nested objects are created with the entity, so a fresh record
    /// has level 1, no experience, no claims and no task entries.
    /// </summary>
    [Serializable]
    public class SeasonCardSaveEntity
    {
        /// <summary>
        /// 用于检查刷新是否跨越赛季,否则使用上一赛季存档记录会导致数据异常
        /// </summary>
        public int _seasonNum;

        public SeasonCardAwardEntity _awardData = new SeasonCardAwardEntity();
        public SeasonCardTaskEntity _taskData = new SeasonCardTaskEntity();
    }

    [Serializable]
    public class SeasonCardAwardEntity
    {
        /// <summary>
        /// Gates the premium track: premium rewards count for the award red dot and the
        /// level-purchase preview only when this is set.
        /// </summary>
        public bool _isUnlockHigh;
        /// <summary>
        /// Experience within the current level; AddExp keeps it below _upgradeExp by turning whole
        /// multiples into levels.
        /// </summary>
        public int _exp;
        /// <summary>
        /// Experience gained this week, compared with _weekGetExpMax by AddExp and by the task
        /// red-dot check, and cleared by ResetWeekTast.
        /// </summary>
        public int _weekGetExp;
        /// <summary>
        /// Levels start at 1 and are raised by AddExp and by the gem purchase in the buy view.
        /// </summary>
        public int _lv = 1;
        /// <summary>
        /// Levels whose normal reward has been claimed, filled by ReceiveAward; _highReceiveList
        /// does the same for the premium track.
        /// </summary>
        public List<int> _normalReceiveList = new List<int>();
        public List<int> _highReceiveList = new List<int>();
    }

    [Serializable]
    public class SeasonCardTaskEntity
    {
        public List<SeasonCardTaskInfoEntity> _taskList = new List<SeasonCardTaskInfoEntity>();
    }

    [Serializable]
    public class SeasonCardTaskInfoEntity
    {
        public int _taskId;
        public int _taskProgress;
        /// <summary>
        /// Index of the last claimed tier in the config's _taskInfo; -1 means none, so the first
        /// claim targets tier 0.
        /// </summary>
        public int _awardIndex = -1;
    }
}
