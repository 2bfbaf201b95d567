/*
 * Active skill that cycles the role's base skill through `_baseSkillList` and then acts on the
 * AI's current target. `canUse` is gated on the disable flag, cooldown and mana unless a form type
 * is set. In that case both `canUse` and `use` defer to `_role.action`. On key-down, `use` needs a
 * target, spends mana, and finds the first entry whose resource name occurs in the current base
 * skill's name. It then installs the next entry, wrapping around. With entries A, B, C, a current
 * skill matching B switches to C, matching C switches to A, and matching nothing also gives A.
 */
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// <para>
    /// 主动技能――补师切符
    /// </para>
    /// </summary>
    public class Game_RoleSkill_SwitchBaseSkill : Game_RoleSkill
    {
        [Header("--Skill--")]
        [SerializeField] private RefGameObject[] _baseSkillList;

        protected void Update()
        {
            updateCd();
        }

        public override bool isActionSkill()
        {
            return false;
        }

        public override bool canUse()
        {
            if (getFormType() != eRoleSkill_FormType.none)
                return true;

            // A property value above 0.5 is treated as the flag being set.
            if (Ex.getProp(_role.getFData(false), eRolePropType.disableActionSkill, _role) > 0.5f)
                return false;

            if (!isCdOK())
                return false;

            if (!isManaOk())
                return false;

            return true;
        }

        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            if (getFormType() != eRoleSkill_FormType.none)
            {
                if (!_role.action(this))
                    return false;

                return true;
            }

            if (isKeyDown)
            {
                // Without an AI or a target, the press fails before any mana is spent.
                Game_Role target = _role.rAi == null ? null : _role.rAi.rwTarget;
                if (target == null)
                    return false;

                costMana();

                int index = 0;

                if (_baseSkillList.Length > 0)
                {
                    for (int i = 0; i < _baseSkillList.Length; i++)
                    {
                        // Matching is a substring test on the skill object's name, so the first
                        // entry whose resource name appears anywhere in it wins.
                        if (_role.rBaseSkill.name.Contains(_baseSkillList[i].rResName))
                        {
                            if (i + 1 == _baseSkillList.Length)
                            {
                                index = 0;
                                break;
                            }

                            index = i + 1;
                            break;
                        }
                    }
                    _role.wBaseSkill = _baseSkillList[index].loaded;
                }
                else
                {
                    return false;
                }

                // The action is performed with the new base skill already in place.
                return _role.action(this, target);
            }

            return false;
        }
    }
}
