/*
 * A confirmation dialog that shows a live cost for a remaining time. Show records the deadline and
 * a level and starts listening; Update then recomputes the cost each frame and rewrites the text
 * only when the value changes. Ok passes the last shown cost to the callback.
 */
using System;
using CommonCode;
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;
using Ex = CommonCode.Ex;

namespace Season2
{
	[Path("Canvas_S2/TimeSpeedCanvas", true, true)]
	public class TimeSpeedCanvas : AComCanvas<TimeSpeedCanvas>
	{
		public Text desTxt;

		private float _nextClaTime;
		private bool _listen;
		private int _lastCost;

		private Action<int> _onOkCb;
		private int _lv;

		private string desKey = "s2_timespeed_des";
        
		public void Show(float leftTime,int lv, Action<int> okCb)
		{
			gameObject.SetActive(true);
			_onOkCb = okCb;
			_lv = lv;
			_nextClaTime = Time.realtimeSinceStartup + leftTime;
			_listen = true;
			// Setting -1 ensures the first Refresh writes the text, because every real cost is
			// zero or more.
			_lastCost = -1;
			Refresh();
		}

		private void Refresh()
		{
			if (_nextClaTime > Time.realtimeSinceStartup)
			{
				// Rounds the remaining time up to whole minutes: 125 s left gives t = 3. With a
				// per-minute rate of 10, the cost is 30.
				int t = Mathf.CeilToInt((_nextClaTime - Time.realtimeSinceStartup) / 60);
				// Clamps the level to the last table entry, so levels past the end use the highest
				// rate.
				if (_lv >= Vals.Inst._exVals._ghostGemPerM.Length)
				{
					_lv = Vals.Inst._exVals._ghostGemPerM.Length - 1;
				}
				int cost = (int) ((float) Vals.Inst._exVals._ghostGemPerM[_lv] * t);
				if (_lastCost != cost)
				{
					_lastCost = cost;
					string str = Ex.local(desKey);
					str = str.Replace("${count}", cost.ToString());
					desTxt.text = str;
				}
			}
			else
			{
				if (_lastCost != 0)
				{
					_lastCost = 0;
					string str = Ex.local(desKey);
					str = str.Replace("${count}", "0");
					desTxt.text = str;
				}
			}
		}

		public void Hide()
		{
			gameObject.SetActive(false);
			_listen = false;
		}

		/// <summary>
		/// Reports the cost last displayed, not a freshly computed one.
		/// </summary>
		public void Ok()
		{
			_onOkCb?.Invoke(_lastCost);
			Hide();
		}

		private void Update()
		{
			if (_listen)
			{
				Refresh();
			}
		}
	}
}
