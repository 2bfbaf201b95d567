/*
 * Shows the limited-purchase activity's date range when enabled, and its button closes the
 * activity and battle UIs and opens the shop on a fixed tab.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using CommonCode;
namespace JalmeDex
{
	public class Ui_ActivityLimitIap:MonoBehaviour
	{
		[SerializeField]
		private Text _timeText;
		[SerializeField]
		private Text _descText;
		void OnEnable()
		{
			// The description is shown only while the weekly gift activity config reports that it
			// is running.
			_descText.gameObject.SetActive(Vals_GameActivity.Inst.rWeekGiftIapCfg.rIsStartingActivity);
			var cfg = Vals_GameActivity.Inst.rLimitIapCfg;
			DateTime startTime = DateTime.Parse(cfg._startTime);
			string startTimeStr = startTime.Month.ToString()+"."+startTime.Day.ToString();
			DateTime endTime = DateTime.Parse(cfg._endTime);
			// As elsewhere, the shown end date is one day before the configured end.
			endTime = endTime.AddDays(-1);
			string enddateTime = endTime.Month.ToString() + "." + endTime.Day.ToString();
			Ex.textSet(_timeText,string.Format(Ex.local("ui_newYearTime"),startTimeStr,enddateTime));
			_timeText.MyBestFit();
		}
		//商店
		public void ui_onBtnSkipShop()
		{
			// Both UIs are closed or hidden before the shop opens, so the shop is not layered
			// under them.
			if (Glb<Ui_GameActivity>.hasInst)
			{
				Glb<Ui_GameActivity>.Inst.ui_destroy();
			}
			if(Glb<Ui_Battle>.hasInst)
			{
				Glb<Ui_Battle>.Inst.gameObject.SetActive(false);
			}

			// Asks the loaded shop instance to switch to tab 4; DontRequireReceiver means no error
			// if nothing handles "changeTab".
			Glb.glbInst(Vals.Inst._ui_refs._uiShop.loaded).SendMessage("changeTab",4,SendMessageOptions.DontRequireReceiver);
			Game_ExFunc.sendGa("gameActivity",new string[]{"LimitIap","Jump"});
			// Sets time scale close to zero rather than exactly zero.
			Game_ExFunc.timeScaleSet(0.000001f);
		}
	}
}
