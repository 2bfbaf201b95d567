/*
 * Runs a welfare activity whose status integers are stored in one JSON hashtable keyed by welfare
 * ID. CheckRefreshData passes the ClearActivityData callback to the overridden
 * CheckActivityRefresh. That override clears everything when a new activity run starts. Otherwise
 * it clears only the status table every _refreshDay days.
 */
using System;
using System.Collections;
using CommonCode;
using UnityEngine;


/// <summary>
/// 有奖励，先进战斗力，
/// </summary>
namespace JalmeDex
{
	[Serializable]
	public class Game_ActivityWelfare : Game_Activity
	{
		public WelfareActivity_Data[] _data = null;

		[HideInInspector] public string _keyStatus = "status";

		public int _refreshDay = 1;

		public Game_ActivityWelfare()
		{
			_saveKey = "_key_WelfareActivity";
		}

		/// <summary>
		/// 获得福利的类型是否显示在战斗内
		/// </summary>
		public bool WelfareTypeIsShowBattle(eWelfareActivityType type)
		{
			// Gold, gem and coin are always shown in battle. Dungeon shards are shown only once
			// the dungeon is unlocked, and any other type is not shown.
			var isCanShow = type == eWelfareActivityType.dungeonShard && Check.isDungeonUnlocked();
			return (type == eWelfareActivityType.gold ||
				type == eWelfareActivityType.gem ||
					type == eWelfareActivityType.coin ||
						isCanShow);
		}

		public override void CheckRefreshData()
		{
			if (rIsStartingActivity)
			{
				// The 0 passed here is not read. The override below uses _refreshDay instead.
				CheckActivityRefresh(_keyLastTime, 0, ClearActivityData);
			}
		}

		public void ClearActivityData()
		{
			Game_SaveLoad.ClearActivityData(_saveKey, _keyStatus);
			SetActivityLastTime(_keyLastTime, Game_SaveLoad.rTimeOnServer);
		}

		/// <inheritdoc />
		public override void CheckActivityRefresh(string lastTimeKey, int refreshDay, Action funcClear)
		{
			string dataStr = Game_SaveLoad.GetActivitiesData<string>(_saveKey, _keyStatus, string.Empty);
			Hashtable dataHash = GetHash(dataStr);

			TimeSpan new_time = TimeSpan.FromTicks(Game_SaveLoad.rTimeOnServer);
			TimeSpan lastday = TimeSpan.FromTicks(GetActivityLastTime(lastTimeKey));
			// The configured start time must be a string that DateTime.Parse accepts; otherwise
			// this call throws.
			TimeSpan activityStartDay =
				TimeSpan.FromTicks(System.DateTime.Parse(Vals_GameActivity.Inst.rWelfareActivityCfg._startTime).Ticks);

			// If the last refresh predates the start day, this is a new activity run, so
			// everything is cleared.
			if (activityStartDay.Days > lastday.Days)
			{
				funcClear.Invoke();
				return;
			}

			if (_refreshDay <= 0) //_refreshDay标志0 为每次开启活动
				return;
			// For example, a last refresh on day 100 with _refreshDay 1 clears on day 101. With
			// _refreshDay 2, it waits until day 102.
			if (lastday.Days + _refreshDay <= new_time.Days)
			{
				Game_SaveLoad.ClearActivityData(_saveKey, _keyStatus);
				SetActivityLastTime(lastTimeKey, Game_SaveLoad.rTimeOnServer);
			}
		}

		public void SetWelfareActivityStatus(int welfareID, int status)
		{
			string dataStr = Game_SaveLoad.GetActivitiesData<string>(_saveKey, _keyStatus, string.Empty);
			Hashtable dataHash = GetHash(dataStr);
			// Empty or unloadable saved text starts a fresh synchronized table with capacity 128
			// before the status is written.
			if (dataStr.isNull())
			{
				dataHash = new Hashtable(128).sync();
			}
			else
			{
				dataHash = JsonRW.loadStr<Hashtable>(dataStr);
				if (dataHash == null)
				{
					dataHash = new Hashtable(128).sync();
				}
			}

			dataHash[welfareID.ToString()] = status;

			Game_SaveLoad.SetActivitiesData(_saveKey, _keyStatus, JsonRW.saveStr(dataHash));
		}

		public int GetWelfareActivityStatus(int welfareID)
		{
			string dataStr = Game_SaveLoad.GetActivitiesData<string>(_saveKey, _keyStatus, string.Empty);
			Hashtable dataHash = GetHash(dataStr);

			if (dataHash.ContainsKey(welfareID.ToString()))
				return (int) dataHash[welfareID.ToString()];
			// -2 means no status has been stored for this ID.
			return -2;
		}
	}

	[Serializable]
	public class WelfareActivity_Data
	{
		public int _welfareID = 0;
		public string _type;
		public int _count = 0;
		public eWelfareActivityType rType => _type.toEnum<eWelfareActivityType>("");
		public string _onlyLangID = "";
	}
}
