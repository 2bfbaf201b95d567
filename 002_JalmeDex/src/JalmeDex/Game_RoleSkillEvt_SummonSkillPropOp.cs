/*
 * Permanently edits the base data of target.rwSummonSkill with each entry of _skillModData. Each
 * modifier value is raised by the summon skill's power when that is positive. Ex.calModVal then
 * turns it into a delta against the current base value, which is added and written back. Repeated
 * fires therefore compound. The target itself is dereferenced without a null check.
 */
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// 操纵召唤者的召唤物的技能数据
    /// </summary>
    public class Game_RoleSkillEvt_SummonSkillPropOp : Game_RoleSkillEvt
    {
        [SerializeField] private Game_RoleSkill_PropMod[] _skillModData;

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            if (null == target.rwSummonSkill) return;
            var data = target.rwSummonSkill.rBaseData;
            // Power comes from the summon skill's run data, not from the skill that fired.
            float power = Ex.getProp(target.rwSummonSkill.rRunData, eRoleSkillPropType.power);
            foreach (var mod in _skillModData)
            {
                float modVal = mod._prop._val;
                if(power > 0)
                {
                    // Scaled by one plus power: a value of 0.2 with power 0.5 becomes 0.3.
                    modVal = modVal + modVal * power;
                }
                eRoleSkillPropType propType = mod._prop._type;
                float modify = Ex.calModVal(Ex.getProp(data, propType),  mod._op, modVal);
                // For zCd the delta is computed from the cd base value but still added to zCd.
                if (propType == eRoleSkillPropType.zCd)
                    modify = Ex.calModVal(Ex.getProp(data, eRoleSkillPropType.cd), mod._op, modVal);
                float baseVal = Ex.getProp(data, propType) + modify;
                Ex.setProp(data, propType, baseVal);
            }
        }
    }
}
