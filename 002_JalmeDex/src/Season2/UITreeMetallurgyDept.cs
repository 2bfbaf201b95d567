/*
 * Metallurgy department: each elapsed interval adds gold to the main game's save, count times the
 * level value truncated, so 2 intervals at 7.5 give 15; it shows no speed-up tip.
 */
using UnityEngine;

namespace Season2 {
    public class UITreeMetallurgyDept : ATreeTimeBarDept {

        protected override float GetTimeInterval() {
            return ((MetallurgyDeptDesign)deptDesign).interval;
        }
        protected override void ShowTimeSpeedUpTip() {
        }

        protected override void ApplyEffect(int count) {
            MetallurgyDeptDesign design = (MetallurgyDeptDesign)deptDesign;

            var dept = Season2Data.Data.groups[groupIndex].depts[deptIndex];
            int lv = (int)design.CalExpLv(dept);
            float value = design.GetValueByLv(lv);
            int gold = (int)(count * value);
            JalmeDex.Game_SaveLoad.rwGold += gold;
            AddLog(gold);
        }

        private void AddLog(int gold) {
        }
    }
}
