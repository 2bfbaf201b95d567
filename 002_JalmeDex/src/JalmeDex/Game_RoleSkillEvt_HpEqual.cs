/*
 * Sets each allied unit of the chosen role type to the same fraction of its maximum health as the
 * team member with the most current health, and plays an effect on each changed unit.
 */
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// 血量等比缩放:将友军中指定类型角色的血量占比与当前血量最高的角色同步
    /// </summary>
    public class Game_RoleSkillEvt_HpEqual : Game_RoleSkillEvt
    {
        [SerializeField] eRoleType _type = eRoleType.totem;
        [SerializeField] RefGameObject _hpEqualFxPfb;
        public override void fire(string key, Game_Role caster, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            var argTeam = caster.getSelfTeam();
            // Starts from the caster and picks the highest absolute current HP, not the highest
            // ratio; on a tie, the earlier role is kept.
            Game_Role maxHpRole = caster;
            foreach (var role in argTeam)
            {
                if (Ex.getProp(role.getFData(), eRolePropType.rtHp, role) >
                    Ex.getProp(maxHpRole.getFData(), eRolePropType.rtHp, maxHpRole))
                {
                    maxHpRole = role;
                }
            }

            var maxHpData = maxHpRole.getFData();
            // For example, 600 of 1000 gives 0.6, so a totem with 200 max HP is set to 120.
            var rateHp = Ex.getProp(maxHpData, eRolePropType.rtHp, maxHpRole) /
                         Ex.getProp(maxHpData, eRolePropType.hp, maxHpRole);
            foreach (var role in argTeam)
            {
                if (role.rMisc._roleType == _type)
                {
                    var curData = role.getFData();
                    Ex.setProp(curData, eRolePropType.rtHp, Ex.getProp(curData, eRolePropType.hp, role) * rateHp, false);
                    if(_hpEqualFxPfb.loaded != null)
                        Game_ExFunc.instFx(_hpEqualFxPfb.loaded, role.rTrans.position, 1);
                }
            }
        }
    }
}
