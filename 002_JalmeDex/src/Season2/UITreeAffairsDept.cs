/*
 * Affairs department on the timed tree: each elapsed interval adds money equal to count times the
 * design's value at the current exp level, truncated, so count 3 at value 12.5 adds 37.
 */
using UnityEngine;

namespace Season2 {
    public class UITreeAffairsDept : ATreeTimeBarDept {
        protected override float GetTimeInterval() {
            return ((AffairsDeptDesign)deptDesign).interval;
        }
        protected override void ShowTimeSpeedUpTip() {
            JalmeDex.Ex.showTip(JalmeDex.Ex.local("s2_timespeed_affairs"));
        }

		protected override void CalEffect ()
		{
            // This version only refreshes the listener, recomputes the countdown from leftSeconds
            // and calls DoRefresh; it leaves lastCalTime as it is and calls no ApplyEffect itself.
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
            AffairsDeptDesign design = (AffairsDeptDesign)deptDesign;

            var dept = Season2Data.Data.groups[groupIndex].depts[deptIndex];
            int lv = (int)design.CalExpLv(dept);
            float value = design.GetValueByLv(lv);

            Season2Dao.AddMoney((int)(count * value));
            Season2Dao.Save(false);
        }
    }
}
