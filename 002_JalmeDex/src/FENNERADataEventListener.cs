/*
 * Turns game events into analytics calls through the ExVersionFunManager singleton. init
 * subscribes three static handlers once per process, and nothing here removes them. Purchases map
 * to Adjust keys by product-id substring. Role levels and cleared levels map to Adjust milestones.
 * Reaching a level also sends progression, statistics and Firebase floor events for the finished
 * level and the next one.
 */
using System;
using System.Collections.Generic;
using FENNERA;
using UnityEngine;

public class FENNERADataEventListener : MonoBehaviour
{
	private static bool _inited;

	public static void init()
	{
		if(_inited)	return;
		_inited = true;
		JalmeDex.Game_SaveLoad.onRoleLvUp += OnRoleLvUp;
		JalmeDex.Game_SaveLoad.onNewLevelReach += OnNewLevelReach;
		JalmeDex.Game_ExFunc.OnBuyItem += OnBuyItem;
	}

	/// <summary>
	/// Substrings are checked in this order and the first match wins, so an id containing both
	/// .gems and .monthly sends iap_gem. An id matching none of them sends nothing.
	/// </summary>
	static void OnBuyItem(string iapItem)
	{
		if (iapItem.Contains(".gems"))
		{
			SingletonUnity<ExVersionFunManager>.Instance.SendAdjustEvent(adjustKey.iap_gem);
		}
		else if (iapItem.Contains(".giftuncle"))
		{
			SingletonUnity<ExVersionFunManager>.Instance.SendAdjustEvent(adjustKey.iap_giftUncle);
		}
		else if (iapItem.Contains(".equips"))
		{
			SingletonUnity<ExVersionFunManager>.Instance.SendAdjustEvent(adjustKey.iap_newEquips);
		}
		else if (iapItem.Contains(".monthly"))
		{
			SingletonUnity<ExVersionFunManager>.Instance.SendAdjustEvent(adjustKey.iap_monGift);
		}
	}
	static void OnRoleLvUp(int lv)
	{
		// Only levels 3, 5, 8, 30, 45, 60 and 70 send an event; every other level is ignored.
		switch (lv)
		{
			case 3:
				SingletonUnity<ExVersionFunManager>.Instance.SendAdjustEvent(adjustKey.roleLv3);
				break;
			case 5:
				SingletonUnity<ExVersionFunManager>.Instance.SendAdjustEvent(adjustKey.roleLv5);
				break;
			case 8:
				SingletonUnity<ExVersionFunManager>.Instance.SendAdjustEvent(adjustKey.roleLv8);
				break;
			case 30:
				SingletonUnity<ExVersionFunManager>.Instance.SendAdjustEvent(adjustKey.roleLv30);
				break;
			case 45:
				SingletonUnity<ExVersionFunManager>.Instance.SendAdjustEvent(adjustKey.roleLv45);
				break;
			case 60:
				SingletonUnity<ExVersionFunManager>.Instance.SendAdjustEvent(adjustKey.roleLv60);
				break;
			case 70:
				SingletonUnity<ExVersionFunManager>.Instance.SendAdjustEvent(adjustKey.roleLv70);
				break;
			default:
				break;
		}
	}
	
	static void OnNewLevelReach(int lv)
	{
		JalmeDex.Game_ExFunc.sendProgressLevel(lv.ToString(), GAProgressionStatus.Complete);
		JalmeDex.Game_ExFunc.sendYbEventStatistics("levelFinish", new object[]{lv.ToString()});
		// Progress for the next level is reported only while lv is below the total level count.
		if(lv < Vals.Inst.getTotalLevelCount()){
			JalmeDex.Game_ExFunc.sendProgressLevel((lv+1).ToString(), GAProgressionStatus.Start);
			JalmeDex.Game_ExFunc.sendYbEventStatistics("levelStart", new object[]{(lv+1).ToString(), "normal"});
		}
		
		// `````````````````````````全新事件``````````````````
		List<FireBaseEventData> datas = new List<FireBaseEventData>();
		// SendFireBaseEvent puts the player-state fields first, so Result follows them in the sent
		// parameters.
		datas.Add(new FireBaseEventData()
		{
			name = "Result",
			value = "Success"
		});
		SingletonUnity<ExVersionFunManager>.Instance.SendFireBaseEvent(FireBaseKey.FloorEnd, datas.ToArray());
		// 新的关卡开始
		if(lv+1 < Vals.Inst.getTotalLevelCount())
		{
			// This bound is one tighter than the one above. With a total of 500, lv 499 still
			// sends the levelStart statistics for 500 but no FloorStart event.
			datas = new List<FireBaseEventData>();
			datas.Add(new FireBaseEventData()
			{
				name = "FloorEnter",
				value = lv+1
			});
			SingletonUnity<ExVersionFunManager>.Instance.SendFireBaseEvent(FireBaseKey.FloorStart, datas.ToArray());
		}

		// ---------------
		switch (lv)
		{
			// Each case value is one below the number in its key: lv 29 sends clearLevel30 and lv
			// 4 sends clearLevel5. Values not listed send nothing.
			case 29:
				SingletonUnity<ExVersionFunManager>.Instance.SendAdjustEvent(adjustKey.clearLevel30);
				break;
			case 4:
				SingletonUnity<ExVersionFunManager>.Instance.SendAdjustEvent(adjustKey.clearLevel5);
				break;
			case 9:
				SingletonUnity<ExVersionFunManager>.Instance.SendAdjustEvent(adjustKey.clearLevel10);
				break;
			case 13:
				SingletonUnity<ExVersionFunManager>.Instance.SendAdjustEvent(adjustKey.clearLevel14);
				break;
			case 49:
				SingletonUnity<ExVersionFunManager>.Instance.SendAdjustEvent(adjustKey.clearLevel50);
				break;
			case 99:
				SingletonUnity<ExVersionFunManager>.Instance.SendAdjustEvent(adjustKey.clearLevel100);
				break;
			case 199:
				SingletonUnity<ExVersionFunManager>.Instance.SendAdjustEvent(adjustKey.clearLevel200);
				break;
			case 249:
				SingletonUnity<ExVersionFunManager>.Instance.SendAdjustEvent(adjustKey.clearLevel250);
				break;
			case 299:
				SingletonUnity<ExVersionFunManager>.Instance.SendAdjustEvent(adjustKey.clearLevel300);
				break;
			case 349:
				SingletonUnity<ExVersionFunManager>.Instance.SendAdjustEvent(adjustKey.clearLevel350);
				break;
			case 399:
				SingletonUnity<ExVersionFunManager>.Instance.SendAdjustEvent(adjustKey.clearLevel400);
				break;
			case 449:
				SingletonUnity<ExVersionFunManager>.Instance.SendAdjustEvent(adjustKey.clearLevel450);
				break;
			case 499:
				SingletonUnity<ExVersionFunManager>.Instance.SendAdjustEvent(adjustKey.clearLevel500);
				break;
			default:
				break;
		}
	}
}
