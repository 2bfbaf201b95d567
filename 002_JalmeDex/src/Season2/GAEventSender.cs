/*
 * Sends one analytics event per season 2 dept whenever the game sends GA player info. Skill-type
 * depts report their dept name and the chosen skill's asset name. Other depts report only their
 * name, and depts with no design are skipped.
 */
using JalmeDex;
using UnityEngine;
using CommonCode;

namespace Season2 {
    public class GAEventSender : ABaseS2Listener {
        private static bool _inited;

        public static void Init() {
            if (_inited) {
                return;
            }
            // Set before the ban check, so Init never subscribes twice.
            _inited = true;
            if (ban) {
                return;
            }
            Game_ExFunc.onSendGAPlayerInfosEvent += SendEvents;
        }

        static void SendEvents() {
            Debug.Log("发送s2GA事件");
            foreach (GroupEntity group in Season2Data.Data.groups) {
                foreach (DeptEntity dept in group.depts) {
                    ADeptDesign design = SingletonConfig<Season2Config>.instance.GetDeptDesignByName(dept.deptName);
                    if (design == null) {
                        continue;
                    }
                    if (design is ASkillsDeptDesign) {
                        ASkillsDeptDesign asdd = (ASkillsDeptDesign)design;
                        int lv = (int)design.CalExpLv(dept);
                        // A skill dept with no pId sends no event at all.
                        if (!dept.pId.isNull()) {
                            // The pId is parsed as a number; int.Parse throws when it is not one.
                            int skillIndex = int.Parse(dept.pId);
                            // Levels past the end of the table are clamped: level 7 with five
                            // entries uses entry 4.
                            if (lv >= asdd.skillLvs.Length) {
                                lv = asdd.skillLvs.Length - 1;
                            }
                            if (lv < asdd.skillLvs.Length) {
                                ASkillsDeptDesign.SkillDeptLvData lvData = asdd.skillLvs[lv];
                                if (skillIndex < lvData.skills.Length) {
                                    string str = lvData.skills[skillIndex].rwAssetPath.Replace("pfb/skill/","");
                                    Game_ExFunc.sendGa("s2",new string[]{
                                        "dept",dept.deptName,str
                                    });
                                }
                            }
                        }
                    }
                    else {
                        Game_ExFunc.sendGa("s2",new string[]{
                            "dept",dept.deptName
                        });
                    }
                }
            }
        }
    }
}
