/*
 * Monitor department: each tick uncovers spies. FindASpy gathers every group leader who is a spy
 * and not yet leaked, every training department with a training member, and every unleaked spy
 * member across all groups. It then picks up to count distinct entries at random and passes each
 * to Season2Dao.FindASpy.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace Season2 {
    public class UITreeMonitorDept : ATreeTimeBarDept {

        protected override void ShowTimeSpeedUpTip() {
        }

        protected override float GetTimeInterval() {
            var dept = Season2Data.Data.groups[groupIndex].depts[deptIndex];

            MonitorDeptDesign design = (MonitorDeptDesign)deptDesign;
            int lv = (int)design.CalExpLv(dept);
            // The per-level value is read as minutes, so 5 becomes a 300 s interval; the level is
            // re-read on each call, so leveling changes the next interval.
            return design.GetValueByLv(lv) * 60;
        }

        protected override void ApplyEffect(int count) {
            FindASpy(count);
        }

        /// <summary>
        /// Reused between calls to avoid allocations; cleared on entry and exit.
        /// </summary>
        private List<SpyFindData> _tempList = new List<SpyFindData>();
        void FindASpy(int count) {
            _tempList.Clear();
            TrainDeptDesign trainDesign = SingletonConfig<Season2Config>.instance.GetDeptDesign<TrainDeptDesign>();
            for (int i = 0; i < Season2Data.Data.groups.Count; ++i) {
                var group = Season2Data.Data.groups[i];
                var leader = group.leader;
                if (leader.spy && !leader.leak) {
                    SpyFindData data;
                    data.groupIndex = i;
                    data.leader = true;
                    data.deptIndex = 0;
                    data.memberIndex = 0;
                    data.inTraining = false;
                    _tempList.Add(data);
                }

                for (int e = 0; e < group.depts.Count; ++e) {
                    var dept = group.depts[e];
                    if (dept.deptName == trainDesign.name) {
                        // A training department's member is added with inTraining set and
                        // memberIndex 0, without checking spy flags here.
                        if (dept.trainingMember != null) {
                            SpyFindData data;
                            data.groupIndex = i;
                            data.deptIndex = e;
                            data.memberIndex = 0;
                            data.leader = false;
                            data.inTraining = true;
                            _tempList.Add(data);
                        }
                    }
                    for (int k = 0; k < dept.members.Count; ++k) {
                        var m = dept.members[k];
                        if (m.spy && !m.leak) {
                            SpyFindData data;
                            data.groupIndex = i;
                            data.deptIndex = e;
                            data.memberIndex = k;
                            data.leader = false;
                            data.inTraining = false;
                            _tempList.Add(data);
                        }
                    }
                }
            }


            // Picks without replacement; once the list is empty the rest of count is dropped, so
            // count 3 with 2 candidates finds 2.
            for (int i = 0; i < count; ++i) {
                if (_tempList.Count > 0) {
                    int index = UnityEngine.Random.Range(0, _tempList.Count);
                    var data = _tempList[index];
                    _tempList.RemoveAt(index);

                    Season2Dao.FindASpy(data);
                }
            }

            _tempList.Clear();
        }
    }
}
