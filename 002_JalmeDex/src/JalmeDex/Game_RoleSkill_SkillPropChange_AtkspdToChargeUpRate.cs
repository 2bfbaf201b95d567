/*
 * Scales the inherited property change by attack speed. getOverlap multiplies the role's atkSpd by
 * one plus the cast skill's atk_spd, passes it through Ex.min with atkSpdMin and Ex.max with 0.1,
 * then returns it times 100, truncated.
 */
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSKill_SkillPropChange_AtkspdToChargeUpRate : Game_RoleSkill_SkillPropChange
    {
        private Game_RoleSkill _castSkill;
        public override int getOverlap(params object[] data)
        {
            // With no cast skill the stack count is 0, so getChangedVal adds no delta.
            if (_castSkill == null)
            {
                return 0;
            }
            float coe = 1 + _castSkill.rRunData.getProp(eRoleSkillPropType.atk_spd);
            float limitMin = rRunData.getProp(eRoleSkillPropType.atkSpdMin);

            return (int)(CommonCode.Ex.max(CommonCode.Ex.min(_role.getFData(false).getProp(eRolePropType.atkSpd, _role) * coe, limitMin), 0.1f) * 100);
        }
    }
}
