/*
 * Training department: the bar runs only while the department is active, has training points left,
 * and has a training member below max property. Each tick moves points from the department's pool
 * into the member's trained property, capped by the pool and by the member's total property limit.
 */
using UnityEngine;

namespace Season2 {
    public class UITreeTrainDept : ATreeTimeBarDept {

        protected override void ShowTimeSpeedUpTip() {
            JalmeDex.Ex.showTip(JalmeDex.Ex.local("s2_timespeed_train"));
        }

        protected override void OnInit() {
            base.OnInit();
        }
        protected override float GetTimeInterval() {
            return ((TrainDeptDesign)deptDesign).interval;
        }

        protected override bool HasTimeBar() {
            DeptEntity dept = Season2Data.Data.groups[groupIndex].depts[deptIndex];
            if (dept.active && dept.trainPValue > 0 && dept.trainingMember != null && !dept.trainingMember.IsMaxProperty()) {
                return true;
            }
            return false;
        }

        protected override void ApplyEffect(int count) {
            if (count == 0) {
                return;
            }

            DeptEntity dept = Season2Data.Data.groups[groupIndex].depts[deptIndex];
            bool active = dept.active;
            if (!active) {
                return;
            }
            CavalierEntity trainingMember = dept.trainingMember;
            if (trainingMember == null) {
                return;
            }

            TrainDeptDesign design = (TrainDeptDesign)deptDesign;
            int lv = (int)design.CalExpLv(dept);
            int value = (int)design.GetValueByLv(lv);
            value *= count;
            // Gain is level value times count, capped by the remaining pool; value 5 with count 4
            // gives 20, cut to 12 if trainPValue is 12.
            value = Mathf.Min(value, dept.trainPValue);
            int waitToUse = trainingMember.property.GetValue(dept.trainP);

            int nowTotalValue = trainingMember.GetNowTotalPropertyValue();
            int maxValue = trainingMember.GetMaxPropertyValue();
            // Then capped by headroom to the max total, so a total of 95 of 100 cuts 12 to 5. Zero
            // headroom shows the full tip only while the train info canvas is open.
            if (value + nowTotalValue > maxValue) {
                value = maxValue - nowTotalValue;
                if (value <= 0 && TrainDeptInfoCanvas.IsShowing()) {
                    JalmeDex.Ex.showTip(JalmeDex.Ex.local("s2_train_propertyValueFull"));
                }
            }

            if (value > 0) {
                // The member's current value of the trained property grows by the gain, and the
                // pool shrinks by the same amount.
                int propertyValue = waitToUse + value;
                int nowTrainingValue = dept.trainPValue - value;

                if (nowTrainingValue < 0) {
                    return;
                }

                DeptDao.SetTrainPValue(groupIndex, deptIndex, nowTrainingValue);
                DeptDao.SetTrainMemberTrainProperty(groupIndex, deptIndex, propertyValue);

                Season2Dao.Save(false);
            }
        }

    }
}
