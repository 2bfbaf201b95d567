/*
 * Trial department: each tick awards random dungeon shards, the level value per interval, drawn
 * from the shard drop table at index dungeon clear count.
 */
using UnityEngine;

namespace Season2 {
    public class UITreeTrialDept : ATreeTimeBarDept {

        protected override void ShowTimeSpeedUpTip() {
        }

        protected override float GetTimeInterval() {
            return ((TrialDeptDesign)deptDesign).interval;
        }

        protected override void ApplyEffect(int count) {
            int btnId = Mathf.Min(Vals.Inst.getDungeonClearCount() + 2, Vals.Inst._rDungeonCount);
            Debug.Log("竞技场等级:" + btnId);
            // 竞技场只需要按照前一关的配置进行随机
            int pos = Vals.Inst.getDungeonClearCount();
            CommonCode.KeyValI[] condition = Vals.Inst._cfgShardDrops[pos]._shardDrop;

            DeptEntity dept = Season2Data.Data.groups[groupIndex].depts[deptIndex];
            TrialDeptDesign design = (TrialDeptDesign)deptDesign;
            int lv = (int)design.CalExpLv(dept);
            int value = (int)design.GetValueByLv(lv);

            // Offline catch-up is capped at maxOffLineTimeH hours of intervals; 8 h at a 600 s
            // interval allows 48, so at most 48 times value shards.
            float maxCount = design.maxOffLineTimeH * 3600 / design.interval;
            if (count > maxCount) {
                count = (int)maxCount;
            }
            int total = count * value;
            for (int i = 0; i < total; i++) {
                JalmeDex.Game_SaveLoad.addDungeonShard(Vals.Inst.randDungeonShard(condition)._id);
            }
            AddLog(total);
        }

        private void AddLog(int value) {
        }
    }
}
