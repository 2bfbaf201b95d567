/*
 * Holds configuration for a weekly purchasable gift activity: the array of gift entries and the
 * sub-key for their status. The save key is set in the constructor.
 */
using System;
using UnityEngine;
using CommonCode;


/// <summary>
/// 节日活动 - 周礼包
/// </summary>
namespace JalmeDex
{
	[Serializable]
	public class Game_ActivityWeekGiftIap : Game_Activity
	{
		public WeekGiftIapDataCfg[] _data;

		[HideInInspector] public string _keyAddWeekGiftCountStatus = "addWeekGiftCountStatus";

		public Game_ActivityWeekGiftIap()
		{
			_saveKey = "_key_WeekGiftIap";
		}
	}

	[Serializable]
	public class WeekGiftIapDataCfg
	{
		public string _type = "";

		public int _exBuyCount;

		public bool _isExGiveAway;

		public string[] _item;
	}
}
