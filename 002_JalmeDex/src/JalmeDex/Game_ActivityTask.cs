/*
 * Records progress and completion for configured activity tasks. Progress events are matched
 * against _taskCfg by task type. Each eligible task's counter is stored in a JSON hashtable keyed
 * by the task ID string, and completion flags live in a second hashtable. ClearTaskData resets
 * only the progress table, so completion flags survive it.
 */
using System;
using System.Collections;
using UnityEngine;
using CommonCode;


/// <summary>
/// 节日活动 - 任务
/// </summary>
namespace JalmeDex
{
	[Serializable]
	public class Game_ActivityTask : Game_Activity
	{
		public TaskDataCfg[] _taskCfg;

		[HideInInspector] public string _keyTaskProgress = "taskProgress";
		[HideInInspector] public string _keyTaskComplete = "taskComplete";

		public Game_ActivityTask()
		{
			_saveKey = "_key_TaskActivity";
		}

		public void ClearTaskData()
		{
			Game_SaveLoad.ClearActivityData(_saveKey, _keyTaskProgress);
		}

		/// <summary>
		/// 增加活动 - 任务进度
		/// </summary>
		/// <param name="type"></param>
		/// <param name="progress"></param>
		/// <param name="taskCondition"></param>
		/// <param name="isAllProgress"></param>
		public void SetActivityTaskProgress(Vals_Task.eTaskType type, int progress, int taskCondition = 0,
												bool isAllProgress = false)
		{
			// Every config of this type is visited. Configs whose _taskCondition exceeds the given
			// taskCondition are skipped; for example, a condition of 1 skips a config that needs
			// 2.
			var taskCfgs = _taskCfg.findAll((val) => { return val.rTaskType == type; });
			if (taskCfgs == null || taskCfgs.Count <= 0)
				return;
			for (var index = 0; index < taskCfgs.Count; index++)
			{
				var taskCfg = taskCfgs[index];
				if (taskCondition < taskCfg._taskCondition)
					continue;

				// The saved table is re-read and re-written for each config. As a result, two
				// configs sharing an ID both add to the same counter.
				string taskProgStr = Game_SaveLoad.GetActivitiesData<string>(_saveKey, _keyTaskProgress, string.Empty);
				Hashtable taskProgHash = GetHash(taskProgStr);
				int curProg = 0;
				if (taskProgHash.ContainsKey(taskCfg._taskID.ToString()))
				{
					curProg = (int) taskProgHash[taskCfg._taskID.ToString()];
				}

				// By default, progress is added. With isAllProgress, the larger of the two values
				// is kept instead: a saved 3 with progress 5 gives 8 normally, and 5 with
				// isAllProgress.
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

		public int GetActivityTaskProgress(TaskDataCfg taskCfg)
		{
			string taskProgStr = Game_SaveLoad.GetActivitiesData<string>(_saveKey, _keyTaskProgress, string.Empty);
			Hashtable taskProgHash = GetHash(taskProgStr);
			int curProg = 0;
			if (taskProgHash.ContainsKey(taskCfg._taskID.ToString()))
			{
				curProg = (int) taskProgHash[taskCfg._taskID.ToString()];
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
			// A task with no stored entry counts as not complete.
			if (!taskCompleteHash.ContainsKey(taskID.ToString()))
				return false;
			return (bool) taskCompleteHash[taskID.ToString()];
		}

		[Serializable]
		public class TaskDataCfg
		{
			public int _taskID;
			public string _taskType;
			public int _taskTarget;
			public int _taskCondition;

			public CompositeItemData _awardItem;

			public Vals_Task.eTaskType rTaskType => _taskType.toEnum<Vals_Task.eTaskType>("");
		}
	}
}
