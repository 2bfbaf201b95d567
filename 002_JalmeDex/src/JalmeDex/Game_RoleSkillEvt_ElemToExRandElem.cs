/*
 * Converts an elemental hit on a living target into an extra hit of a different element. fire
 * reads the damage type from exData index 3 and the amount from index 1. It scales the amount by
 * _rate times the skill's power and stores the result as the skill's damage_ex_m dynamic value. It
 * then flags the new element and calls onHit with zero base damage.
 */
using UnityEngine;
using CommonCode;
using DG.Tweening;

namespace JalmeDex
{
    /// <summary>
    /// 将元素伤害转换为随机的其他元素伤害
    /// </summary>
    public class Game_RoleSkillEvt_ElemToExRandElem : Game_RoleSkillEvt
    {
        [SerializeField]
        private float _rate;

        private Game_RoleSkill _skill;

        private void Start()
        {
            this._skill = GetComponent<Game_RoleSkill>();
        }

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            if (target == null || target.rIsAlive == false)
            {
                return;
            }

            // Power is read from _skill found in Start, not from the skill parameter.
            float power = Ex.getProp(_skill.rRunData, eRoleSkillPropType.power);

            float rate = this._rate * power;

            if (exData.Length < 4)
            {
                return;
            }

            // Non-elemental types at or below anyType end the conversion with no hit.
            eDamageType damageType = exData.getVal(3, eDamageType.anyType);

            if (damageType <= eDamageType.anyType)
            { 
                return;
            }

            eRoleSkillPropType toType = eRoleSkillPropType.atkFire;
            var elem = new eRoleSkillPropType[] {
                        eRoleSkillPropType.atkFire, 
                        eRoleSkillPropType.atkIce, 
                        eRoleSkillPropType.atkThunder, 
                        eRoleSkillPropType.atkPoison,
                        };

            // Example: _rate 0.2 and power 2 give 0.4; an amount of 50 then yields 20. The result
            // is raised to at least 1.
            float rtDmagePower = rate * exData.getVal(1, 0);
            rtDmagePower = rtDmagePower.max(1);
            // Earlier dynamic values are cleared so a previous conversion's element or amount does
            // not carry into this hit.
            this._skill.clearDynamicVal();
            this._skill.addDynamicVal(eRoleSkillPropType.damage_ex_m, rtDmagePower);

            // Each of the four elements passes itself and the four-element list to randOther; any
            // other damage type leaves toType at atkFire.
            switch (damageType)
            {
                case eDamageType.fire:
                    toType = CommonCode.Ex.randOther(eRoleSkillPropType.atkFire, elem);
                    break;
                case eDamageType.ice:
                    toType = CommonCode.Ex.randOther(eRoleSkillPropType.atkIce, elem);
                    break;
                case eDamageType.thunder:
                    toType = CommonCode.Ex.randOther(eRoleSkillPropType.atkThunder, elem);
                    break;
                case eDamageType.poison:
                    toType = CommonCode.Ex.randOther(eRoleSkillPropType.atkPoison, elem);
                    break;
            }

            // The chosen element is marked with a value of 1 alongside the extra damage before the
            // hit is made.
            this._skill.addDynamicVal(toType, 1);

            Game_RoleSkill.onHit(role, target, _skill, 0, default(Vector3));

            return;
        }
    }
}
