/*
 * Runs a task activity that keeps a point balance and claimed milestone rewards on top of task
 * progress and completion. Progress is stored per task ID in a JSON hashtable, and completion
 * flags and reward claims are kept in two more hashtables. The point balance is stored as an
 * encoded int. While the activity runs, CheckRefreshData clears all four and stamps the last time
 * once a day has passed. CheckRedDot reads them to decide whether anything is ready to claim.
 */
using System;
using System.Collections;
using UnityEngine;
using CommonCode;


/// <summary>
/// 节日活动 - 任务2
/// </summary>
namespace JalmeDex
{
	[Serializable]
	public class Game_ActivityTask2 : Game_Activity
	{
		protected string _keyTaskProgress = "taskProgress";

		protected string _keyTaskComplete = "taskComplete";

		protected string _keyTaskLastTime = "taskLastTime";

		protected string _keyTaskCoin = "tastCoin";

		protected string _keyTaskAward = "taskAward";

		public TaskSkin _uiSkin;

		public TaskDataCfg[] _taskCfg;

		public TaskAwardDataCfg[] _taskAwardCfg;

		/// <summary>
		/// The same key is passed to Sec_Bit.encode when rwTaskCoin is written and to
		/// Sec_Bit.decode when it is read.
		/// </summary>
		private const int _secKey_s = 1060;

		public Game_ActivityTask2()
		{
			_saveKey = "_key_Task2Activity";
		}

		public void SetActivityTaskProgress(Vals_Task.eTaskType type, int progress, int taskCondition = 0,
											bool isAllProgress = false)
		{
			// Configs are matched by type and skipped when their _taskCondition exceeds
			// taskCondition. Each matching config re-reads and rewrites the progress table, so
			// configs sharing an ID share one counter.
			var taskCfgs = _taskCfg.findAll((val) => { return val.rTaskType == type; });
			if (taskCfgs == null || taskCfgs.Count <= 0)
				return;
			for (var index = 0; index < taskCfgs.Count; index++)
			{
				var taskCfg = taskCfgs[index];
				if (taskCondition < taskCfg._taskCondition)
					continue;

				string taskProgStr = Game_SaveLoad.GetActivitiesData<string>(_saveKey, _keyTaskProgress, string.Empty);
				Hashtable taskProgHash = GetHash(taskProgStr);
				int curProg = 0;
				if (taskProgHash.ContainsKey(taskCfg._taskID.ToString()))
				{
					curProg = (int) taskProgHash[taskCfg._taskID.ToString()];
				}

				// Adds progress by default; isAllProgress keeps the maximum instead. For example,
				// a saved 2 with progress 4 becomes 6, or 4 with isAllProgress.
				if (!isAllProgress)
				{
					curProg += progress;
				}
				else
				{
					curProg = Ex.max(progress, curProg);
				}

				taskProgHash[taskCfg._taskID.ToString()] = curProg;
				Game_SaveLoad.SetActivitiesData(_saveKey, _keyTaskProgress, JsonRW.saveStr(taskProgHash));
			}
		}

		/// <summary>
		/// The lookup takes a raw ID, so CheckRedDot can query it without a config object. A
		/// missing entry reads as 0.
		/// </summary>
		public int GetActivityTaskProgress(int taskID)
		{
			string taskProgStr = Game_SaveLoad.GetActivitiesData<string>(_saveKey, _keyTaskProgress, string.Empty);
			Hashtable taskProgHash = GetHash(taskProgStr);
			int curProg = 0;
			if (taskProgHash.ContainsKey(taskID.ToString()))
			{
				curProg = (int) taskProgHash[taskID.ToString()];
			}

			return curProg;
		}

		public void SetTaskComplete(int taskID)
		{
			string data = Game_SaveLoad.GetActivitiesData<string>(_saveKey, _keyTaskComplete, string.Empty);
			Hashtable taskCompleteHash = GetHash(data);
			taskCompleteHash[taskID.ToString()] = true;
			Game_SaveLoad.SetActivitiesData(_saveKey, _keyTaskComplete, JsonRW.saveStr(taskCompleteHash));
		}

		public bool GetTaskComplete(int taskID)
		{
			string data = Game_SaveLoad.GetActivitiesData<string>(_saveKey, _keyTaskComplete, string.Empty);
			Hashtable taskCompleteHash = GetHash(data);
			if (!taskCompleteHash.ContainsKey(taskID.ToString()))
				return false;
			return (bool) taskCompleteHash[taskID.ToString()];
		}

		public void SetTaskAward(int taskAwardID)
		{
			string data = Game_SaveLoad.GetActivitiesData<string>(_saveKey, _keyTaskAward, string.Empty);
			Hashtable taskAwardHash = GetHash(data);
			taskAwardHash[taskAwardID.ToString()] = true;
			Game_SaveLoad.SetActivitiesData(_saveKey, _keyTaskAward, JsonRW.saveStr(taskAwardHash));
		}

		public bool GetTaskAward(int taskAwardID)
		{
			string data = Game_SaveLoad.GetActivitiesData<string>(_saveKey, _keyTaskAward, string.Empty);
			Hashtable taskAwardHash = GetHash(data);
			if (!taskAwardHash.ContainsKey(taskAwardID.ToString()))
				return false;
			return (bool) taskAwardHash[taskAwardID.ToString()];
		}

		public int rwTaskCoin
		{
			get
			{
				// When nothing is saved, the default is the encoded form of 0, so an unset balance
				// decodes to 0.
				return Sec_Bit.decode(Game_SaveLoad.GetActivitiesData<int>(_saveKey, _keyTaskCoin, Sec_Bit.encode(0, _secKey_s)), _secKey_s);
			}
			set
			{
				Game_SaveLoad.SetActivitiesData(_saveKey, _keyTaskCoin, Sec_Bit.encode(value, _secKey_s));
			}
		}

		public override void CheckRefreshData()
		{
			if (rIsStartingActivity)
			{
				// While the activity runs, progress, completion, claims and points are cleared
				// once a day has passed since the stored last time.
				CheckActivityRefresh(_keyTaskLastTime, 1, ClearTaskData);
			}
		}

		public void ClearTaskData()
		{
			Game_SaveLoad.ClearActivityData(_saveKey, _keyTaskComplete);
			Game_SaveLoad.ClearActivityData(_saveKey, _keyTaskProgress);
			Game_SaveLoad.ClearActivityData(_saveKey, _keyTaskAward);
			// The point balance is cleared together with the tasks, so unspent points do not carry
			// into the next period.
			Game_SaveLoad.ClearActivityData(_saveKey, _keyTaskCoin);
			SetActivityLastTime(_keyTaskLastTime, Game_SaveLoad.rTimeOnServer);
		}

		public bool CheckRedDot()
		{
			// Task configs come from this instance, while completion, progress and points are read
			// through Vals_GameActivity.Inst.rTask2ActivitiesCfg.
			foreach (Game_ActivityTask2.TaskDataCfg cfg2 in this._taskCfg)
			{
				if (!Vals_GameActivity.Inst.rTask2ActivitiesCfg.GetTaskComplete(cfg2._taskID))
				{
					int activityTaskProgress = Vals_GameActivity.Inst.rTask2ActivitiesCfg.GetActivityTaskProgress(cfg2._taskID);
					// A task counts when it is not completed and its progress has reached the
					// target; for example, target 5 with progress 5.
					if (cfg2._taskTarget <= activityTaskProgress)
					{
						return true;
					}
				}
			}
			foreach (Game_ActivityTask2.TaskAwardDataCfg taskAwardDataCfg in this._taskAwardCfg)
			{
				// A reward counts when the balance reaches its _taskCoin threshold and it has not
				// been claimed. For example, a balance of 120 against thresholds 100 and 200 flags
				// only the first.
				if (Vals_GameActivity.Inst.rTask2ActivitiesCfg.rwTaskCoin >= taskAwardDataCfg._taskCoin && !Vals_GameActivity.Inst.rTask2ActivitiesCfg.GetTaskAward(taskAwardDataCfg._taskAwardId))
				{
					return true;
				}
			}
			return false;
		}

		[Serializable]
		public class TaskDataCfg
		{
			public int _taskID;
			public string _taskType;
			public int _taskTarget;
			public int _taskCondition;

			public int _taskCoin;//获取积分数量

			public Vals_Task.eTaskType rTaskType => _taskType.toEnum<Vals_Task.eTaskType>("");
		}

		[Serializable]
		public class TaskAwardDataCfg
		{
			public int _taskAwardId;

			public int _taskCoin;

			public CompositeItemData _item;
		}

		public enum TaskSkin
		{
			capsuleToys,// 扭蛋娃娃机 ui样式
			cookingWorkshop// 月亮饼 ui样式
			,
			wheelDiscContest// 嗨嗨转盘 ui样式
		}
	}
}
