/*
 * Deals an explosion around the target when fired: every living role within the skill radius on
 * the target's own layer is hit by the caster. When the caster is the player, the radius grows by
 * the condition value "buffExplodeRange_x"; radius 4 with a value of 0.5 gives 6. Before each hit,
 * the target's fire damage times _damageRate, for example 200 × 0.1 = 20, is added to the skill's
 * damage_ex_p value, once per role hit.
 */
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkillEvt_FireDeathBomb : Game_RoleSkillEvt
    {
        [SerializeField] private float _damageRate = 0.1f;

        public override void fire(string key, Game_Role caster, Game_Role target, Game_RoleSkill skill,
            params object[] exData)
        {
            if (caster == null)
            {
                return;
            }

            var radius = skill.rRunData.getProp(eRoleSkillPropType.radius);
            if (caster == Game_Level.rwInst.rPlayer)
            {
                radius += radius *
                          Game_GlbRtData.rGlbRoleConditionData(caster, "buffExplodeRange_x", this.name);
            }

            // Uses the target's own layer, so the roles on the target's side are the ones caught.
            var layer = target.getSelfLayerE();
            var composeTargetPos = target.rTrans.position;
            var list = skill.getTargetListByArea(layer, radius, composeTargetPos);
            if (list == null || list.Length == 0)
            {
                return;
            }

            foreach (var hitOne in list)
            {
                if (hitOne == null || !hitOne.rIsAlive)
                {
                    continue;
                }

                calculateDamage(skill, target.getDamage(eElemType.fire));
                Game_RoleSkill.onHit(caster, hitOne, skill, 0);
            }
        }

        private void calculateDamage(Game_RoleSkill skill, float damage)
        {
            skill.addDynamicVal(eRoleSkillPropType.damage_ex_p, damage * _damageRate);
        }
    }
}
