/*
 * Filters on the incoming skill: its allowed rune types, whether it is this condition's own skill,
 * and whether it is the owner's base skill. A null skill always fails, and each configured filter
 * must pass.
 */
using JalmeDex;
using UnityEngine;

namespace JalmeDex
{
    /**
    * @brief 技能相关
    */
    public class ReciveMsgCondition_Skill : ReciveMsgCondition
    {
        [SerializeField]
        string _skillRuneType;
        [SerializeField]
        bool _mustSkillSelf;       // 必须是技能自己发的技能
        [SerializeField]
        bool _mustBaseSkill;       // 必须是自己的基础技能
        [SerializeField]
        bool _skipSelfSkill;       // 跳过自己的技能
        protected override bool OnCheck(Game_Role caster, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            if (skill == null)
                return false;

            if (CommonCode.Ex.isNotNull(_skillRuneType))
            {
                // The configured rune type must appear in the skill's allowed rune-type words.
                if (!CommonCode.Ex.containWords(skill.rRuneTypeAllowed, _skillRuneType))
                {
                    return false;
                }
            }

            // _skipSelfSkill and _mustSkillSelf set together can never both pass.
            if (_skipSelfSkill && skill == _skill)
            {
                return false;
            }

            if (_mustSkillSelf && skill != _skill)
            {
                return false;
            }

            if (_mustBaseSkill && skill != _role.rBaseSkill)
            {
                return false;
            }

            return true;
        }
    }
}
