/*
 * Parliament department: each elapsed interval lowers dispute by count times the level value,
 * truncated before negating, so count 2 at 3.5 subtracts 7.
 */
using UnityEngine;

namespace Season2 {
    public class UITreeParliamentDept : ATreeTimeBarDept {

        protected override float GetTimeInterval() {
            return ((ParliamentDeptDesign)deptDesign).interval;
        }
        protected override void ShowTimeSpeedUpTip() {
            JalmeDex.Ex.showTip(JalmeDex.Ex.local("s2_timespeed_parliament"));
        }

		protected override void CalEffect ()
		{
            // Unlike the base CalEffect, this stores no lastCalTime and calls no ApplyEffect; it
            // refreshes the listener, resets the countdown from leftSeconds and redraws.
            MoneyAndDisputeListener.instance.Refresh();//刷新一下

			var dept = Season2Data.Data.groups[groupIndex].depts[deptIndex];
			
			float leftSeconds;
			int count;
			string calTime;
			float interval = GetTimeInterval ();
			DateUtil.CalTimeInterval (dept.lastCalTime, interval, out calTime, out leftSeconds, out count);
			
			_nextCalTime = Time.realtimeSinceStartup + leftSeconds;
			DoRefresh ();
		}

        protected override void ApplyEffect(int count) {
            if (count == 0) {
                return;
            }

            ParliamentDeptDesign design = (ParliamentDeptDesign)deptDesign;

            var dept = Season2Data.Data.groups[groupIndex].depts[deptIndex];
            int lv = (int)design.CalExpLv(dept);
            float value = design.GetValueByLv(lv);

            Season2Dao.AddDispute(-(int)(count * value));
            Season2Dao.Save(false);
        }
    }
}
