/*
 * Base for dept designs whose levels grant skills, with skillLvs holding an array of skill object
 * references for each level. Save data goes through the base methods unchanged, and the effect
 * text shows the level number, lv plus one, instead of an lvValues entry.
 */
using CommonCode;
using JalmeDex;
using UnityEngine;

namespace Season2
{
    public abstract class ASkillsDeptDesign : ADeptDesign
    {
        [System.Serializable]
        public class SkillDeptLvData
        {
            public RefGameObject[] skills;
        }
        public SkillDeptLvData[] skillLvs;

        public override void ReadDeptData(DeptDataDomain data)
        {
            base.ReadDeptData(data);
        }

        public override void WriteDeptData(DeptDataDomain data)
        {
            base.WriteDeptData(data);
        }

        public override string GetEffectDes(int lv)
        {
            var effDes = ("s2_dept_"+name+"_effectDes").local();
            effDes = effDes.Replace("${value}", (lv+1).ToString());
            
            return effDes;
        }
        public override string GetEffectDesNew(int lv, Color c)
        {
            var effDes = ("s2_dept_"+name+"_effectDes").local();
            effDes = effDes.Replace("${value}", (lv+1).ToString());
            // Unlike the base, the whole sentence goes through rich(c), not just the value.
            return effDes.rich(c);
        }
    }
}
