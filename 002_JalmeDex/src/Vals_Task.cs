/*
 * Tracks progress for area tasks and a rolled set of daily tasks, and pays out their rewards. Task
 * settings come from a serialized component asset (cfg) or from the hot-fix text areaTask.txt,
 * converted from the Json_* shapes into typed TaskCfg trees. InitTask indexes every unlocked task
 * not yet marked completed by its eTaskType in _taskEvent. Game code reports actions through
 * TaskEvent or MultipleConditionsEvent, which write progress into Game_SaveLoad, drop tasks that
 * reach their target from the index and raise the finished count. Progress, completion flags and
 * the daily roll live in Game_SaveLoad, so this class holds only indexes and caches that InitTask
 * and RefreshFinishedWorkCount rebuild.
 */
using System;
using System.Collections.Generic;
using CommonCode;
using JalmeDex;
using UnityEngine;
using UnityEngine.Serialization;


public class Vals_Task : MonoBehaviour
{
	/// <summary>
	/// Members are matched by name against the taskType strings in the settings through toEnum, so
	/// a rename breaks parsing of existing text. The enum itself keys _taskEvent and is forwarded
	/// to the activity and season card trackers.
	/// </summary>
	public enum eTaskType
	{
		none = 0,
		intensifyEquip = 1, //强化装备
		inlayRune = 2, //镶嵌符文
		buyRandShop = 3, //随机商店购买次数
		offlineEarnings = 4, //离线收益
		eqiupUpgradeQuality = 5, //装备升级
		dungeonEquip = 6, //副本收集装备
		dungeonRune = 7, //副本收集符文
		dungeonStars = 8,
		upgradeRune = 9, //升级符文
		decomposition = 10, //发动装备分解
		handbookExchange = 11, //图鉴兑换
		roleScoreHit = 12, //角色评分精准度
		dungeonEnchant = 13, //副本收集附魔
		arena = 14, //竞技场
		arenaFinalAward = 15, //竞技场冲榜
		arenaRank = 16, //竞技场排名
		SpeedKills = 17, //推进副本速度
		dungeonMedicine = 18, //副本药品
		dungeonSmelt = 19, //副本药剂
		magicDevelop = 20, //打开幻境失衡界面
		magicReality = 21, //副本内展示界面
		recipeBook = 22,
		useSmelt = 23, //副本内打开熔炉
		decompositionSmelt = 24, //获取10个熔炉道具
		enchantEquip = 25,
		rescueSpecter = 26,
		stronghold = 27,
		seasonChallenges = 28, //完成的赛季挑战领奖
		elementResistance = 29, //符合角色属性功能
		dungeon = 30, //点击难度按钮
		reapSeasonMat = 31, //使用自动收获庄稼
		makingPotions = 32, //使用药草制作药剂
		ChallengeS6Mining = 33, //S6只在第一关进入副本挖矿才可作为挑战进度
		challengeDungeon = 34, //挑战副本
		knightTeamLv = 35,
		s7challenge = 36, //参与S7挑战
		s7challengeVictory = 37, //通关S7挑战 算成就和任务
		intensifyRune = 38, //强化符文
		addLootTime = 39, //添加游荡传送门次数
		upgradeEquip = 40, //升级装备
		reachLevel = 41, //获得指定主角等级
		showPropList = 42, //出现属性列表界面
		s6makeSmelt = 43, //使用熔炉打造装备
		s6upGoblinLv = 44, //强化地精
		s4challenge = 45, //进入S4挑战画面
		useEquip = 46,    //激活套装组
		usePerk = 47,    //使用天赋
		enterRandShop = 48,    //进入随机商店
		upgradeWeaponEquip = 49,    //升级武器装备
		upgradeArmourEquip = 50,    //升级防具装备
		receiveGuideMan = 51,    //领取引导小人
		dailyLogin = 52,    //登录游戏
		killMon = 53,    //击杀怪物
		gashaponMachine = 54,    //打开转蛋机
		forgeEquip = 55,    //锻造装备
		sBox = 56,    //珍稀箱子
		s3Boss = 57,
		cookingWorkshopOpenJar = 58,    //打开瓶子
		useBDRecommendation = 59,    //使用编队推荐按钮
        wheelDiscContestUseDice = 60,
        /// <summary>
        /// The entry of this type in a task list is the meta task whose target AreaTaskCfg rewrites
        /// to the number of other tasks in that list.
        /// </summary>
        totalTask = 61,    //纯粹用来记录任务总数的Id,不可改顺序,新增紧跟上一个
    }
    
	/// <summary>
	/// Matched by name against rewardType strings in the settings; GetTaskAward switches on it, and
	/// none falls through without granting anything.
	/// </summary>
	public enum eRewardType
	{
		none = 0,
		highDropRate = 1,		//高品质概率
		offline = 2,		//离线时长
		dungeonShard = 3,		//副本残骸
		guideMan = 4,		//引导小人
		freeRevive = 5,		//免费复活
		gold = 6,		//金币
		coin = 7,		//勇气币
		gem = 8,		//红宝石
		item = 9,		//道具
		equip = 10,		//武器
		enchant = 11,		//附魔
		potion = 12,		//药剂
		hole = 13,      //坑位
	}
    
    /// <summary>
    /// Settings source used by most methods here: on first access the "Vals_Task" resource is
    /// loaded, then overlaid with the hot-fix file if that file has content.
    /// </summary>
    public static Vals_Task cfg
    {
        get
        {
            if (_buf == null)
            {
                _buf = ResLoader.Load<Vals_Task>("Vals_Task");
                _buf.HotFixUpdateCfg();
            }
            return _buf;
        }
    }

    private static Vals_Task _buf;

    /// <summary>
    /// Runtime object, created on a new GameObject on first access. It loads hot-fix settings into
    /// its own _areaTask and builds the task index. Most methods read settings through cfg instead;
    /// ClearSeasonTask and GetTaskRewardsCfg read this object's own _areaTask.
    /// </summary>
    public static Vals_Task Inst
    {
        get
        {
            if (_inst == null)
            {
                _inst = new GameObject("Vals_Task").AddComponent<Vals_Task>();
                _inst.HotFixUpdateCfg();
                _inst.InitTask();
            }
            return _inst;
        }
    }

    /// <summary>
    /// Lets callers test for the runtime object without the side effect of creating and
    /// initialising it through Inst.
    /// </summary>
    public static bool hasInst => _inst != null;

    private static Vals_Task _inst;

    /// <summary>
    /// Receives a task id each time TaskEvent or AddTaskProgress writes that task's progress;
    /// MultipleConditionsEvent writes progress without raising it.
    /// </summary>
    public Action<int> onTaskEvent;
    
    /// <summary>
    /// Shape of one task entry as JsonRW reads it; taskType and the reward types stay strings until
    /// TaskCfg converts them.
    /// </summary>
    public class Json_TaskCfg
    {
        public int taskId;
        public string taskType;
        public int taskRequire;
        public int taskAmount;
        public Json_TaskRewardsCfg[] taskRewardList;
    }

    /// <summary>
    /// One group of tasks with the player level that unlocks it; randNum is how many tasks the
    /// daily roll draws from a group.
    /// </summary>
    public class Json_AreaTaskCfg
    {
        public int unLockLevel;
        public int randNum;
        public Json_TaskCfg[] taskList;
    }
    
    /// <summary>
    /// Raw reward entry; item names an item or a loot pool, depending on rewardType.
    /// </summary>
    public class Json_TaskRewardsCfg
    {
        public string rewardType;
        public int rewardAmount;
        public string item;
        public int itemLv;
        public string eqQuality;
    }
    
    /// <summary>
    /// Raw entry of the top-level reward list that GetTaskRewardsCfg searches by type.
    /// </summary>
    public class Json_QuestRewardsCfg
    {
        public string rewardType;
        public int rewardAmount;
        public int amountNeeded;
        public int unlockLevel;
    }
    
    /// <summary>
    /// Root of areaTask.txt: the ordered area groups, the daily group and the reward list.
    /// </summary>
    public class Json_Task
    {
        public Json_AreaTaskCfg[] areaTask;
        public Json_AreaTaskCfg dayTask;
        public Json_QuestRewardsCfg[] reward;
    }
    
    /// <summary>
    /// Runtime task. With _taskAmount 1 and _taskRequire above 0 it is a threshold task whose
    /// progress is the best reported value, capped at _taskRequire. Otherwise it is a counter that
    /// must reach _taskAmount, and _taskRequire is the minimum value a report must carry to count.
    /// </summary>
    [Serializable]
    public class TaskCfg
    {
        public DInt _taskId;
        public eTaskType _taskType;
        public DInt _taskRequire;
        public DInt _taskAmount;
        public TaskRewardsCfg[] _taskRewardList;

        public TaskCfg(Json_TaskCfg cfg)
        {
            this._taskId = cfg.taskId;
            this._taskType = CommonCode.Ex.toEnum<eTaskType>(cfg.taskType);
            this._taskRequire = cfg.taskRequire;
            this._taskAmount = cfg.taskAmount;
            // taskRewardList must be present in the settings; an empty array gives a task with no
            // rewards.
            this._taskRewardList = new Vals_Task.TaskRewardsCfg[cfg.taskRewardList.Length];
            for (int i = 0; i < cfg.taskRewardList.Length; i++)
            {
                this._taskRewardList[i] = new Vals_Task.TaskRewardsCfg(cfg.taskRewardList[i]);
            }
        }
    }
    
    [Serializable]
    public class AreaTaskCfg
    {
        public DInt _unLockLevel;
        public DInt _randNum;
        public TaskCfg[] _taskList;

        /// <summary>
        /// Builds one group and fixes the target of its totalTask entry before converting it.
        /// </summary>
        public AreaTaskCfg(Json_AreaTaskCfg cfg)
        {
            this._unLockLevel = cfg.unLockLevel;
            this._randNum = cfg.randNum;
            this._taskList = new Vals_Task.TaskCfg[cfg.taskList.Length];
            for (int i = 0; i < cfg.taskList.Length; i++)
            {
                if (CommonCode.Ex.toEnum<eTaskType>(cfg.taskList[i].taskType) == eTaskType.totalTask)
                {
                    if (cfg.randNum == 0)
                    {
                        // With randNum 0 every other task in the list counts: a list of 6 entries
                        // gives the totalTask entry a target of 5. With randNum 3 the target is 3,
                        // the number of tasks the daily roll draws.
                        cfg.taskList[i].taskAmount = cfg.taskList.Length - 1;
                    }
                    else
                    {
                        // This writes into the Json object as well, so the TaskCfg built on the
                        // next line sees the rewritten amount.
                        cfg.taskList[i].taskAmount = this._randNum;
                    }
                }
                this._taskList[i] = new Vals_Task.TaskCfg(cfg.taskList[i]);
            }
        }
    }
    
    [Serializable]
    public class TaskRewardsCfg
    {
        public eRewardType _rewardType;
        public DInt _rewardAmount;
        public string _item;
        public DInt _itemLv;
        /// <summary>
        /// Parsed from eqQuality by name; GetTaskAward uses it as the quality of generated
        /// equipment.
        /// </summary>
        public eItemQuality _eqQuality;

        public TaskRewardsCfg(Json_TaskRewardsCfg cfg)
        {
            this._rewardType = CommonCode.Ex.toEnum<eRewardType>(cfg.rewardType);
            this._rewardAmount = cfg.rewardAmount;
            this._item = cfg.item;
            this._itemLv = cfg.itemLv;
            this._eqQuality = CommonCode.Ex.toEnum<eItemQuality>(cfg.eqQuality);
        }
    }
    
    /// <summary>
    /// Runtime form of a top-level reward entry; amountNeeded and unlockLevel are only stored here.
    /// </summary>
    [Serializable]
    public class QuestRewardsCfg
    {
        public eRewardType _rewardType;
        public DInt _rewardAmount;
        public DInt _amountNeeded;
        public DInt _unlockLevel;

        public QuestRewardsCfg(Json_QuestRewardsCfg cfg)
        {
            this._rewardType = CommonCode.Ex.toEnum<eRewardType>(cfg.rewardType);
            this._rewardAmount = cfg.rewardAmount;
            this._amountNeeded = cfg.amountNeeded;
            this._unlockLevel = cfg.unlockLevel;
        }
    }

    /// <summary>
    /// Whole converted settings tree. The constructor dereferences areaTask, dayTask and reward, so
    /// each must exist in the Json.
    /// </summary>
    [Serializable]
    public class AreaTask
    {
        public AreaTaskCfg[] _areaTask;
        public AreaTaskCfg _dayTask; 
        public QuestRewardsCfg[] _reward;


        public AreaTask(Json_Task cfg)
        {
            this._areaTask = new AreaTaskCfg[cfg.areaTask.Length];
            for (int i = 0; i < cfg.areaTask.Length; ++i)
            {
                this._areaTask[i] = new Vals_Task.AreaTaskCfg(cfg.areaTask[i]);
            }
            
            this._dayTask = new AreaTaskCfg(cfg.dayTask);

            this._reward = new QuestRewardsCfg[cfg.reward.Length];
            for (int i = 0; i < cfg.reward.Length; ++i)
            {
                this._reward[i] = new Vals_Task.QuestRewardsCfg(cfg.reward[i]);
            }
        }
    }

    /// <summary>
    /// On the cfg asset this holds the inspector data; HotFixUpdateCfg replaces it whenever the
    /// hot-fix file has content.
    /// </summary>
    [SerializeField]
    private AreaTask _areaTask;

    public AreaTask rAreaTask => _areaTask;

    /// <summary>
    /// Parses areaTask.txt into a fresh tree. If the file reads as null or empty, the current
    /// _areaTask is kept unchanged.
    /// </summary>
    public void HotFixUpdateCfg()
    {
        string str = SG_HotFix.Instance.SynRead("areaTask.txt");
        if (CommonCode.Ex.isNotNull(str))
        {
            var load = JsonRW.loadStr<Json_Task>(str);
            _areaTask = new AreaTask(load);
        }
    }

    /// <summary>删除任务已完成次数存档</summary>
    public void DelAreaTaskProgress(int id)
    {
        // Negative ids are ignored here, in CompleteTask and in AddTaskProgress.
        if (id >= 0)
        {
            Game_SaveLoad.DelAreaTaskProgress(id);
        }
    }
    
    /// <summary>
    /// Once flagged, InitTask, InitDayTaskList and RefreshFinishedWorkCount skip the task.
    /// </summary>
    public void CompleteTask(int id)
    {
        if (id >= 0)
        {
            Game_SaveLoad.SetTaskCompleted(id, true);
        }
    }

    /// <summary>
    /// Adds one to the saved progress without comparing against _taskAmount, removing the task from
    /// _taskEvent or touching the finished count; listeners on Inst are told the id.
    /// </summary>
    public void AddTaskProgress(int id)
    {
        if (id >= 0)
        {
            Game_SaveLoad.SetAreaTaskProgress(id, Game_SaveLoad.GetAreaTaskProgress(id) + 1);
            if (Inst.onTaskEvent != null)
            {
				Inst.onTaskEvent(id);
            }
        }
    }

    /// <summary>
    /// Current daily tasks: the drawn tasks first, then the group's totalTask entry last. Filled by
    /// RandomDayTaskList or restored from the save in InitDayTaskList.
    /// </summary>
    public List<Vals_Task.TaskCfg> rwDayTaskRandomList = new List<TaskCfg>();
    public void clearOffline()
    {
        Game_SaveLoad.rwDoubleOffline = 0;
    }
    
    /// <summary>
    /// Rolls a new daily set from the daily group in cfg, replacing both the in-memory list and the
    /// saved id list, then saves at once.
    /// </summary>
    public void RandomDayTaskList()
    {
        Game_SaveLoad.rwCurTaskBanList = null;
        Inst.rwDayTaskRandomList.Clear();
        var cfgT = Vals_Task.cfg.rAreaTask._dayTask;
        List<string> saveInfo = new List<string>();
        // The totalTask entry is passed to the draw as its second argument and is added separately
        // after the drawn tasks.
        var cfgs = cfgT._taskList.find(task => task._taskType == eTaskType.totalTask);
        var list = cfgT._taskList.getRandItemsSingle((int)cfgT._randNum, new []{cfgs});
        Inst.rwDayTaskRandomList.AddRange(list);
        Inst.rwDayTaskRandomList.Add(cfgs);
        // Only the drawn ids are saved; InitDayTaskList appends the totalTask entry again when it
        // restores the list.
        foreach (var task in list)
        {
            saveInfo.Add(task._taskId.ToString());
        }

        Game_SaveLoad.rwDayTaskRandomList = saveInfo.ToArray();
        Game_SaveLoad.save(true, null, null);
    }

    private void InitDayTaskList()
    {
        // Daily tasks open one level early: with _unLockLevel 5 and rwReachLevel 4 the test 5 <= 5
        // passes.
        var cfgT = Vals_Task.cfg.rAreaTask._dayTask;
        //是否开启
        if (cfgT._unLockLevel<= Game_SaveLoad.rwReachLevel + 1)
        {
            // The list is rebuilt only when empty, so repeated InitTask calls keep the same roll.
            if (Inst.rwDayTaskRandomList.Count == 0)
            {
                if (Game_SaveLoad.rwDayTaskRandomList != null)
                {
                    // Saved ids are compared as strings against each task id's ToString.
                    foreach (var taskID in Game_SaveLoad.rwDayTaskRandomList)
                    {
                        // An id that no longer exists in the settings is skipped here.
                        var savedTask = cfgT._taskList.find(task => task._taskId.ToString()==taskID);
                        if (savedTask != null)
                        {
                            Inst.rwDayTaskRandomList.Add(savedTask);
                        }
                    }
                    Inst.rwDayTaskRandomList.Add(cfgT._taskList.find(task => task._taskType == eTaskType.totalTask));
                }
                else
                {
                    RandomDayTaskList();        
                }
            }

            // Registers each daily task not yet marked completed under its type, the same way
            // InitTask does for area tasks.
            for (int i = 0; i < Inst.rwDayTaskRandomList.Count; i++)
            {
                Vals_Task.TaskCfg task = Inst.rwDayTaskRandomList[i];
                int num = Game_SaveLoad.GetAreaTaskProgress(task._taskId);
                if (!Game_SaveLoad.GetTaskCompleted(task._taskId))
                {
                    if (_taskEvent.ContainsKey(task._taskType))
                    {
                        // Skips a task already in the type's list, so calling this again adds no
                        // duplicates.
                        if (_taskEvent[task._taskType].IndexOf(task) < 0)
                        {
                            _taskEvent[task._taskType].Add(task);
                        }
                    }
                    else
                    {
                        List<Vals_Task.TaskCfg> taskList = new List<Vals_Task.TaskCfg>();
                        taskList.Add(task);
                        _taskEvent.Add(task._taskType, taskList);
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Rebuilds the type index from saved state: unlocked area tasks, then the daily set, then the
    /// finished count. Inst calls it on creation and rCurFinishedTaskCount calls it while
    /// isRefreshTask is set.
    /// </summary>
    public void InitTask()
    {
        //更新状态时有可能会默认刷新
        if (Game_SaveLoad.checkTaskDailyReset())
        {
            // Returning here leaves isRefreshTask set, so the next read of rCurFinishedTaskCount
            // runs InitTask again.
            return;
        }
        // The index is rebuilt from scratch because tasks removed by TaskEvent must not return
        // until saved state says so.
        _taskEvent.Clear();
        for (int areaI = 0; areaI < cfg._areaTask._areaTask.Length; areaI++)
        {
            //不解锁的
            if (cfg._areaTask._areaTask[areaI]._unLockLevel>Game_SaveLoad.rwReachLevel + 1)
            {
                // The loop stops at the first locked group, so later groups are never indexed;
                // groups must be ordered by rising _unLockLevel.
                break;
            }
            for (int taskI = 0; taskI < cfg._areaTask._areaTask[areaI]._taskList.Length; taskI++)
            {
                TaskCfg task = cfg._areaTask._areaTask[areaI]._taskList[taskI];
                int num = Game_SaveLoad.GetAreaTaskProgress(task._taskId);
                if (!Game_SaveLoad.GetTaskCompleted(task._taskId))
                {
                    if (_taskEvent.ContainsKey(task._taskType))
                    {
                        if (_taskEvent[task._taskType].IndexOf(task) < 0)
                        {
                            _taskEvent[task._taskType].Add(task);
                        }
                    }
                    else
                    {
                        List<TaskCfg> taskList = new List<TaskCfg>();
                        taskList.Add(task);
                        _taskEvent.Add(task._taskType, taskList);
                    }
                }
                
            }
        }

        InitDayTaskList();
        // On the first full build, any running guide-man timer coroutine is stopped.
        if (isRefreshTask&&Vals_GuideMan.Inst._coGuideManTime!=null)
        {
            Vals_GuideMan.Inst.StopCoroutine(Vals_GuideMan.Inst._coGuideManTime);
        }

        isRefreshTask = false;
        // The finished count is recomputed only after the index and the daily list are in place,
        // because it reads rwDayTaskRandomList.
        RefreshFinishedWorkCount();
    }
    
    /// <summary>
    /// Reports one game action. require is the measured value a task must meet, allCount is an
    /// absolute total that replaces the saved progress (-1 means add count instead). After the
    /// index update, the report is always forwarded to activities and the season card, even when no
    /// task of the type is open.
    /// </summary>
    public void TaskEvent(eTaskType type, int require = 0, int allCount = -1, int count = 1)
    {
        if (ExistsTask(type))
        {
            // Set when a daily reset is pending and daily tasks are unlocked, so counter updates
            // below show the refresh tip.
            bool isShowRefresh = false;
            //超过要显示的
            if (Game_SaveLoad.checkTaskDailyReset()&& Game_SaveLoad.rwReachLevel+1>= Vals_Task.cfg.rAreaTask._dayTask._unLockLevel)
            {
                isShowRefresh = true;
            }
            
            List<TaskCfg> taskList = _taskEvent[type];
            for (int i = 0; i < taskList.Count; i++)
            {
                // With the default require of 0, only tasks whose _taskRequire is 0 or lower pass
                // here.
                if (require >= taskList[i]._taskRequire)
                {
                    int realCount = 0;
                    // Threshold task reached: progress becomes the larger of the new and saved
                    // value, capped at the requirement. For example require 90, saved 70,
                    // _taskRequire 80 gives min(max(90, 70), 80) = 80.
                    if (require > 0 && taskList[i]._taskAmount == 1)
                    {
                        var task = taskList[i];
                        realCount = require;
                        int oldCount = Game_SaveLoad.GetAreaTaskProgress(task._taskId);
                        Game_SaveLoad.SetAreaTaskProgress(task._taskId, CommonCode.Ex.min(CommonCode.Ex.max(realCount, oldCount), task._taskRequire));
                        if (Inst.onTaskEvent != null)
                        {
							Inst.onTaskEvent(task._taskId);
                        }
                        // The finished count is raised unless RefreshFinishedWorkCount already
                        // listed this id, so a task counted there is not counted twice.
                        if (_curFinishedTaskIdList.IndexOf(task._taskId) == -1)
                        {
                            ++wCurFinishedTaskCount;
                        }
                        if (taskList.Contains(task))
                        {
                            taskList.Remove(task);
                        }
                        // Stepping back keeps the loop on the entry that moved into slot i after
                        // the removal.
                        --i;
                    }
                    else
                    {
                        // Counter mode. Relative: saved 8 plus count 1 gives 9. Absolute:
                        // dungeonStars passes allCount 25, which replaces the saved value.
                        if (allCount == -1)
                        {
                            realCount = Game_SaveLoad.GetAreaTaskProgress(taskList[i]._taskId);
                            realCount += count;
                        }
                        else
                        {
                            realCount = allCount;
                        }

                        // A target of 10 reached with realCount 12 saves 10, so progress never
                        // passes the target; the task leaves the index and counts as finished.
                        if (realCount >= taskList[i]._taskAmount)
                        {
                            Game_SaveLoad.SetAreaTaskProgress(taskList[i]._taskId, CommonCode.Ex.max(CommonCode.Ex.min(realCount, taskList[i]._taskAmount), 0));
                            if (Inst.onTaskEvent != null)
                            {
								Inst.onTaskEvent(taskList[i]._taskId);
                            }
                            if (_curFinishedTaskIdList.IndexOf(taskList[i]._taskId) == -1)
                            {
                                ++wCurFinishedTaskCount;
                            }
                            taskList.RemoveAt(i);
                            --i;
                        }
                        else
                        {
                            // Below target the value is saved as is, floored at 0, and the task
                            // stays in the index.
                            Game_SaveLoad.SetAreaTaskProgress(taskList[i]._taskId, CommonCode.Ex.max(realCount, 0));
                            if (Inst.onTaskEvent != null)
                            {
								Inst.onTaskEvent(taskList[i]._taskId);
                            }
                        }

                        // The tip is shown once for each matching counter task, not once per call.
                        if (isShowRefresh)
                        {
                            JalmeDex.Ex.showTip("tip_task_refresh".local(), Color.yellow);
                        }
                    }
                }
                else
                {
                    // A threshold task that is below its requirement still saves the best value so
                    // far, and it bumps the finished count only once it is complete. It is
                    // removed only once require reaches _taskRequire.
                    if (require > 0 && taskList[i]._taskAmount == 1)
                    {
                        var task = taskList[i];
                        int realCount = require;
                        int oldCount = Game_SaveLoad.GetAreaTaskProgress(task._taskId);
                        Game_SaveLoad.SetAreaTaskProgress(task._taskId, CommonCode.Ex.min(CommonCode.Ex.max(realCount, oldCount), task._taskRequire));
                        if (Inst.onTaskEvent != null)
                        {
							Inst.onTaskEvent(task._taskId);
                        }
                        if (require >= task._taskRequire && _curFinishedTaskIdList.IndexOf(task._taskId) == -1)
                        {
                            ++wCurFinishedTaskCount;
                        }
                        if (require>= task._taskRequire)
                        {
                            taskList.RemoveAt(i);
                            --i;
                        }
                    }
                }
            }
        }

        // Runs on every report, whether or not a task of this type was open.
        Game_SaveLoad.checkDailyReset();
        // Activities receive the same amount: the absolute total when allCount was given,
        // otherwise the increment, with a flag telling them which.
        int thisCount = count;
        if (allCount != -1)
        {
            thisCount = allCount;
        }
        if (Vals_GameActivity.Inst.rExchangeActivityCfg.rIsStartingActivity)
        {
            Vals_GameActivity.Inst.rExchangeActivityCfg.SetExchangeActivityTaskProgress(type, thisCount, require,allCount!=-1);
        }
        if (Vals_GameActivity.Inst.rTaskActivitiesCfg.rIsStartingActivity)
        {
            Vals_GameActivity.Inst.rTaskActivitiesCfg.SetActivityTaskProgress(type, thisCount, require,allCount!=-1);
        }
        if (Vals_GameActivity.Inst.rTask2ActivitiesCfg.rIsStartingActivity)
        {
            Vals_GameActivity.Inst.rTask2ActivitiesCfg.SetActivityTaskProgress(type, thisCount, require,allCount!=-1);
        } 
        // The season card is updated without a start check, unlike the activities above.
        SeasonCardSave.instance.SetTaskProgress(type, thisCount, require,allCount!=-1);
        if (!Game_SaveLoad._rtIsFirstGameStart)
        {
            // Outside the first game start, the save is written only when
            // CommonCode.Ex.isLocked("lockTaskSave") returns true.
            if (CommonCode.Ex.isLocked("lockTaskSave"))
            {
                Game_SaveLoad.save(false, null, null);
            }
        }
    }

    /// <summary>
    /// Re-measures player state that isn't tied to a single action and reports it. The first two
    /// checks need a level with a player and are skipped in the arena.
    /// </summary>
    public void CheckEvent(bool isCheckAll = true)
    {
        if (Game_Level.rwInst != null && Game_Level.rwInst.rPlayer != null)
        {
            Game_Role role = Game_Level.rwInst.rPlayer;
            if (!Game_SaveLoad.rwIsInArena)
            {
                // Hit rate becomes a percentage integer: 0.855 becomes 85 after the cast truncates
                // it.
                int num = (int)(role.getFData().getProp(eRolePropType.hitRate, role)*100);
                Inst.TaskEvent(eTaskType.roleScoreHit, num);
                
            }
            if (!Game_SaveLoad.rwIsInArena)
            {
                // The four resistances, also as percentages, go to MultipleConditionsEvent, where
                // a task counts how many of them meet its requirement.
                int[] items = new int[4];
                items[0] = (int)(role.getFData().getProp(eRolePropType.resistFire, role)*100);
                items[1] = (int)(role.getFData().getProp(eRolePropType.resistIce, role)*100);
                items[2] = (int)(role.getFData().getProp(eRolePropType.resistThunder, role)*100);
                items[3] = (int)(role.getFData().getProp(eRolePropType.resistPoison, role)*100);

                Inst.MultipleConditionsEvent(eTaskType.elementResistance, items);
            }
        }
        // Stars are reported as an absolute total and level as a measured value; dailyLogin adds
        // the default count of 1.
        Inst.TaskEvent(eTaskType.dungeonStars, 0, Vals.Inst.getTotalDunegonStars());
        Inst.TaskEvent(eTaskType.reachLevel, Game_SaveLoad.rwReachLevel);
        Inst.TaskEvent(eTaskType.dailyLogin);
        

        // The remaining checks read the save or parse stored data, and callers can skip them with
        // isCheckAll false.
        if (isCheckAll)
        {
            CheckUsePerk();
            CheckArenaRank();
            CheckUseEquip();
            CheckArena();
            CheckInlayRune();
        }
    }
    
    /// <summary>
    /// Normal perk points spent plus the points of the selected weapon perk, reported as an
    /// absolute total.
    /// </summary>
    void CheckUsePerk()
    {
        int value = Game_SaveLoad.rUsedNormalPerkPoint + (int)Game_SaveLoad.rWeaponPerkPoint(Game_SaveLoad.rwUseWeaponPerk);
        Inst.TaskEvent(eTaskType.usePerk, 0, value);
    }

    void CheckArenaRank()
    {
        Inst.TaskEvent(eTaskType.arenaRank, Game_SaveLoad.rArenaLv);
    }

    /// <summary>
    /// Counts filled group equipment slots as an absolute total.
    /// </summary>
    void CheckUseEquip()
    {
        int num = 0;
        object[] equips = Game_SaveLoad.rAllGroupEquips;
        for (int i = 0; i < equips.Length; i++)
        {
            string text = equips[i] as string;
            // Slot 1 is skipped when it holds the same string as slot 0, so ["a", "a", "b", ""]
            // counts 2.
            if (i == 1 && equips[0] as string == text)
            {
                continue;
            }
                
            if (CommonCode.Ex.isNotNull(text))
            {
                num++;
            }
        }
        Inst.TaskEvent(eTaskType.useEquip, 0, num);
    }
    
    /// <summary>
    /// Counts cleared arena map nodes that carry role info, reported as an absolute total; with no
    /// map data the report is 0.
    /// </summary>
    public void CheckArena()
    {
        //竞技场
        int num = 0;
        if (CommonCode.Ex.isNotNull(Game_SaveLoad.rwArenaMapData))
        {
            string value = Game_SaveLoad.rwArenaMapData;
            if (CommonCode.Ex.isNull(value))
            {
                return;
            }
            // If the map data doesn't parse, the method returns without reporting, so the saved
            // arena progress is left alone.
            JalmeDex.ArenaMapSave arenaMap = JsonRW.loadStr<JalmeDex.ArenaMapSave>(value);
            if (arenaMap == null)
            {
                return;
            }
            foreach (var temp in arenaMap._saveNodesStr)
            {
                JalmeDex.Ui_Arena_MapNodeSave node = JsonRW.loadStr<JalmeDex.Ui_Arena_MapNodeSave>(temp);
                if (node._isComplete && node._roleInfo != null)
                {
                    ++num;
                }
            }
        }
        Inst.TaskEvent(eTaskType.arena, 0, num);
    }

    /// <summary>
    /// Counts filled rune slots across the group equipment and reports the total; with no equipment
    /// array or an empty one nothing is reported.
    /// </summary>
    private void CheckInlayRune()
    {
        object[] equips = Game_SaveLoad.rAllGroupEquips;
        if (equips != null && equips.Length != 0)
        {
            int inlayRuneCount = 0;
            string lastGroupEquipGUID = string.Empty;
            foreach (object obj in equips)
            {
                string equip = obj as string;
                // Only an entry equal to the last non-empty one is skipped: ["x", "x", "y"] reads
                // x once, but ["x", "y", "x"] reads x twice.
                if (lastGroupEquipGUID != equip && !equip.isNull())
                {
                    // Element 1 of the equipment's item data is parsed as its save record to reach
                    // the rune slots.
                    foreach (string a in Game_ItemEquip_Save.loadStr(equip.toItemData()[1])._rune)
                    {
                        if (a.isNotNull())
                        {
                            ++inlayRuneCount;
                        }
                    }
                    lastGroupEquipGUID = equip;
                }
            }
            Inst.TaskEvent(eTaskType.inlayRune, 0, inlayRuneCount);
        }
    }

	/// <summary>
	/// Deletes saved progress for every task in this object's daily group, then rolls and saves a
	/// new daily set.
	/// </summary>
	public void ClearSeasonTask()
	{
		foreach(var task in _areaTask._dayTask._taskList)
		{
            Game_SaveLoad.DelAreaTaskProgress(task._taskId);
        }

		Inst.RandomDayTaskList();
    }

	/// <summary>
	/// Scores one report against several values. A task's progress is how many values meet its
	/// _taskRequire, capped at _taskAmount. This path raises no onTaskEvent and is not forwarded to
	/// activities.
	/// </summary>
	public void MultipleConditionsEvent(eTaskType type, int[] require)
	{
		if (ExistsTask(type))
		{
			bool isShowRefresh = false;
			//超过要显示的
			if (Game_SaveLoad.checkTaskDailyReset()&& Game_SaveLoad.rwReachLevel+1>= Vals_Task.cfg.rAreaTask._dayTask._unLockLevel)
			{
				isShowRefresh = true;
			}
			List<TaskCfg> tasks = _taskEvent[type];
			for (int i = 0; i < tasks.Count; i++)
			{
				int count = 0; 
				// Resistances [30, 55, 60, 10] against _taskRequire 50 give a count of 2; with
				// _taskAmount 2 the task finishes and leaves the index.
				for (int j = 0; j < require.Length; j++)
				{
					if (require[j] >= tasks[i]._taskRequire)
					{
                       count++;
					}
				}

				if (count >= tasks[i]._taskAmount)
				{
                    Game_SaveLoad.SetAreaTaskProgress(tasks[i]._taskId, CommonCode.Ex.max( CommonCode.Ex.min(count,tasks[i]._taskAmount),0));
					if (_curFinishedTaskIdList.IndexOf(tasks[i]._taskId) == -1)
					{
						++wCurFinishedTaskCount;
					}
                    tasks.RemoveAt(i);
					--i;
				}
				else
				{
                    // A lower count than before overwrites the saved value; the count is not kept
                    // at its best.
                    Game_SaveLoad.SetAreaTaskProgress(tasks[i]._taskId, CommonCode.Ex.max( count,0));
				}
				if (isShowRefresh)
				{
					JalmeDex.Ex.showTip("tip_task_refresh".local(), Color.yellow);
				}
			}

			// Unlike TaskEvent, this saves whenever an open task of the type exists, except on the
			// first game start.
			if (!Game_SaveLoad._rtIsFirstGameStart)
			{
				Game_SaveLoad.save(false, null, null);
			}
		}
	}
	/// <summary>
	/// Also shows the refresh tip when a daily reset is pending and daily tasks are unlocked. A
	/// type keeps its key after all its tasks are removed, so true can mean an empty list.
	/// </summary>
	public bool ExistsTask(eTaskType type)
	{
        if (Game_SaveLoad.checkTaskDailyReset()&& Game_SaveLoad.rwReachLevel+1>= Vals_Task.cfg.rAreaTask._dayTask._unLockLevel)
        {
            JalmeDex.Ex.showTip("tip_task_refresh".local(), Color.yellow);
        }
        return _taskEvent.ContainsKey(type);
	}

	/// <summary>
	/// Returns the first top-level reward entry of the given type from this object's own settings.
	/// </summary>
	public Vals_Task.QuestRewardsCfg GetTaskRewardsCfg(Vals_Task.eRewardType type)
	{
        return this._areaTask._reward.find((Vals_Task.QuestRewardsCfg val) => val._rewardType == type);
    }

    /// <summary>
    /// Open tasks by type. InitTask and InitDayTaskList fill it; TaskEvent and
    /// MultipleConditionsEvent remove tasks that reach their target.
    /// </summary>
    private Dictionary<eTaskType, List<TaskCfg>> _taskEvent = new Dictionary<eTaskType, List<TaskCfg>>();

    /// <summary>
    /// Ids that RefreshFinishedWorkCount found finished and not yet completed; the event methods
    /// check it before raising the count.
    /// </summary>
    private List<int> _curFinishedTaskIdList = new List<int>();
    /// <summary>
    /// -1 means not yet computed; rCurFinishedTaskCount recomputes on that value.
    /// </summary>
    private int _curFinishedTaskCount = -1;
    /// <summary>
    /// Number of tasks whose progress meets the target but which are not yet marked completed. A
    /// pending rebuild (isRefreshTask) runs InitTask first, which also recomputes.
    /// </summary>
    public int rCurFinishedTaskCount
    {
        get
        {
            if (isRefreshTask)
            {
                InitTask();
            }
            if (this._curFinishedTaskCount==-1)
            {
                RefreshFinishedWorkCount();
            }
            return this._curFinishedTaskCount;
        }
    }
    private int wCurFinishedTaskCount
    {
        get
        {
            return this._curFinishedTaskCount;
        }
        set
        {
            this._curFinishedTaskCount = value;
        }
    }

    /// <summary>
    /// Starts true so the first read of rCurFinishedTaskCount or the first InitTask does a full
    /// build; Clear sets it again.
    /// </summary>
    public bool isRefreshTask = true;
    
    /// <summary>
    /// Forces the index and the finished count to be rebuilt on the next read of
    /// rCurFinishedTaskCount.
    /// </summary>
    public void Clear()
    {
        isRefreshTask = true;
        _curFinishedTaskCount = -1;
    }

    /// <summary>
    /// Recounts from saved progress rather than the index, so tasks already removed from _taskEvent
    /// are still counted.
    /// </summary>
    public void RefreshFinishedWorkCount()
    {
        int num = 0;
        // Unlike InitTask, this walks every area group, including locked ones.
        for (int areaI = 0; areaI < cfg._areaTask._areaTask.Length; areaI++)
        {
            var areaT = cfg._areaTask._areaTask[areaI];
            for (int taskI = 0; taskI < areaT._taskList.Length; taskI++)
            {
                TaskCfg task = areaT._taskList[taskI];
                if (!Game_SaveLoad.GetTaskCompleted(task._taskId) && IsTaskFinished(task))
                {
                    _curFinishedTaskIdList.Add(task._taskId);
                    ++num; 
                }
            }
        }
        
        // The daily list includes its totalTask entry, so a finished meta task counts too.
        for (int i = 0; i < Inst.rwDayTaskRandomList.Count; i++)
        {
            Vals_Task.TaskCfg task = Inst.rwDayTaskRandomList[i];
            if (!Game_SaveLoad.GetTaskCompleted(task._taskId) && IsTaskFinished(task))
            {
                _curFinishedTaskIdList.Add(task._taskId);
                ++num; 
            }
        }
        this.wCurFinishedTaskCount = num;
    }
    
    /// <summary>
    /// Threshold task: _taskRequire 80, _taskAmount 1, progress 85 gives true. Counter task:
    /// _taskAmount 10, progress 7 gives false.
    /// </summary>
    public bool IsTaskFinished(TaskCfg task)
    {
        int num = Game_SaveLoad.GetAreaTaskProgress(task._taskId);
        if (task._taskAmount == 1 && task._taskRequire > 0)
        {
            if (task._taskRequire <= num)
            {
                return true;
            }
        }
        else
        {
            if (task._taskAmount <= num)
            {
                return true;
            }
        }
        return false;
    }
    
    /// <summary>
    /// Grants each reward of the task in list order and logs each one. It returns false when a
    /// capped reward doesn't fit; rewards earlier in the list stay granted, and later ones are not
    /// reached.
    /// </summary>
    public static bool GetTaskAward(Vals_Task.TaskCfg data)
    {
        foreach (Vals_Task.TaskRewardsCfg taskRewardsCfg in data._taskRewardList)
        {
            switch (taskRewardsCfg._rewardType)
            {
                case Vals_Task.eRewardType.highDropRate:
                    Game_SaveLoad.rwHighDropRate += taskRewardsCfg._rewardAmount;
                    if (Ui_Battle.hasInst)
                    {
                        Ui_Battle.Inst.checkShowHighDropRate();
                    }
                    break;
                case Vals_Task.eRewardType.offline:
                    Game_SaveLoad.rwDoubleOffline += taskRewardsCfg._rewardAmount;
                    break;
                case Vals_Task.eRewardType.dungeonShard:
                    // For example a shard total of 48, a cap of 50 and a reward of 3 give 51 > 50,
                    // so the tip shows and the method stops.
                    if (Game_SaveLoad.getTotalShardNums() + taskRewardsCfg._rewardAmount > Game_SaveLoad._maxShardNum)
                    {
                        JalmeDex.Ex.showTip("ui_tip_dungeonShardFull".local(), Color.yellow);
                        return false;
                    }
                    else
                    {
                        // Shards are added one at a time, once per unit of the amount.
                        for (int j = 0; j < taskRewardsCfg._rewardAmount; j++)
                        {
                            Game_ExFunc.addDungeonShard(1);    
                        }
                    }
                    break;
                case Vals_Task.eRewardType.guideMan:
                    Game_SaveLoad.rwGuideManTime += taskRewardsCfg._rewardAmount;
                    // A guide man appears at once only in battle, with a level loaded and outside
                    // the arena; otherwise only the saved time grows.
                    if (Ui_Battle.hasInst && Game_Level.rwInst && !Game_SaveLoad.rwIsInArena)
                    {
                        Vals_GuideMan.Inst.CreateGuideMan();
                    }
                    break;
                case Vals_Task.eRewardType.freeRevive:
                    Game_SaveLoad.rwFreeRevive += taskRewardsCfg._rewardAmount;
                    break;
                case Vals_Task.eRewardType.gold:
                    // The old total is kept so the drop effect can show the change from the old
                    // value to the new one.
                    int gold = Game_SaveLoad.rwGold;
                    Game_SaveLoad.rwGold += taskRewardsCfg._rewardAmount;
                    if (GameRolesManager.rwPlayer)
                    {
                        Game_Event.dropGoldGemCoin(Game_Level.rwInst.rPlayer,0,gold,Game_SaveLoad.rwGold,24,0,0.1f,2f,16f);
                    }
                    break;
                case Vals_Task.eRewardType.coin:
                    int coin = Game_SaveLoad.rwCoin; 
                    Game_SaveLoad.rwCoin = Game_SaveLoad.rwCoin + taskRewardsCfg._rewardAmount;
                    // The coin grant is registered with the cheat check after the balance changes;
                    // for gems this happens before.
                    Ex_CheatCheck.Inst.legalAddCoin(taskRewardsCfg._rewardAmount);  
                    if (GameRolesManager.rwPlayer)
                    {
                        Game_Event.dropGoldGemCoin(Game_Level.rwInst.rPlayer,2,coin,Game_SaveLoad.rwCoin,24,0,0.1f,2f,16f);
                    }
                    break;
                case Vals_Task.eRewardType.gem:
                    int gem = Game_SaveLoad.rwGem;
                    Ex_CheatCheck.Inst.legalAddSource(eCheckType.gem, taskRewardsCfg._rewardAmount);
                    Game_SaveLoad.rwGem += taskRewardsCfg._rewardAmount;
                    if (GameRolesManager.rwPlayer)
                    {
                        Game_Event.dropGoldGemCoin(GameRolesManager.rwPlayer,1, gem,Game_SaveLoad.rwGem,24,0,0.1f,2f,16f);
                    }
                    break;
                case Vals_Task.eRewardType.item:
                    for (int j = 0; j < taskRewardsCfg._rewardAmount; j++)
                    {
                        // A rune is generated at _itemLv for each unit; other items are added by
                        // name.
                        if (Game_Item.getPfb(taskRewardsCfg._item).rType == eItemType.rune)
                        {
                            Game_SaveLoad.addItem(Game_ItemRune.genNewRune(taskRewardsCfg._item, taskRewardsCfg._itemLv));
                        }
                        else
                        {
                            Game_SaveLoad.addItem(taskRewardsCfg._item);
                        }
                    }
                    break;
                case Vals_Task.eRewardType.equip:
                    for (int j = 0; j < taskRewardsCfg._rewardAmount; j++)
                    {
                        // Each unit rolls the pool named by _item and builds equipment at _itemLv
                        // and _eqQuality; a roll with no loaded result grants nothing for that
                        // unit.
                        var g = Vals.Inst.RandLootItem(taskRewardsCfg._item);
                        if (g != null && !(g.loaded == null))
                        {
                            Game_SaveLoad.addItem(Game_ItemEquip.genNewEquip(g.loaded.name
                                , taskRewardsCfg._itemLv
                                , taskRewardsCfg._eqQuality
                                , "", null, null, false, 0, false));
                        }
                    }
                    break;
                case Vals_Task.eRewardType.enchant:
                    for (int j = 0; j < taskRewardsCfg._rewardAmount; j++)
                    {
                        var g = Vals.Inst.RandLootItem(taskRewardsCfg._item);
                        if (g != null && !(g.loaded == null))
                        {
                            Game_SaveLoad.addItem(g.loaded.name);
                        }
                    }
                    break;
                case Vals_Task.eRewardType.potion:
                    // Potions go into season data in one call with the whole amount.
                    Season.SeasonDataOp.addItem(taskRewardsCfg._item, taskRewardsCfg._rewardAmount);
                    break;
                case Vals_Task.eRewardType.hole:
                    // The hole cap comes from the season 6 config; like shards, going over it
                    // stops the method with false.
                    if (Season6.S6Data.Data.rwHole+taskRewardsCfg._rewardAmount>(int)SingletonConfig<Season6.S6Config>.instance.data.maxHole)
                    {
                        JalmeDex.Ex.showTip("ui_tip_s6HoleFull".local(), Color.yellow, true);
                        return false;
                    }
                    else
                    {
                        Season6.S6Dao.AddHoe(taskRewardsCfg._rewardAmount);
                    }
                    break;
            }
            // Sends an analytics event for each reward granted, including types that matched no
            // case, labelled with role id, amount and server name.
            Game_ExFunc.sendGa("game", new []
            {
                "TaskReward",
                taskRewardsCfg._rewardType.ToString(),
                $"{Game_SaveLoad.rwRoleId}_{taskRewardsCfg._rewardAmount}_{Ex_DataNetOp.getServerName()}"
            });
        }
        return true;
    }
}
