/*
 * Tests a skill against configured filters, all of which must pass: rune type words, runtime
 * properties compared with scaled base properties, banned name prefixes, having damage, being the
 * weapon skill, and the tag of the equipment the skill comes from. The weapon and equipment checks
 * use the mother skill when there is one, so a sub-skill is judged by its parent.
 */
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    public class Game_ConditionCheck_Skill : MonoBehaviour, IGame_ConditionCheck_Skill
    {
        [SerializeField] string _skillRuneType;
        [SerializeField] Game_RoleSkillCheckProp[] _skillProp;
        [SerializeField] RefGameObject[] _banSkills;
        [SerializeField] bool _skillHasDmg;
        [SerializeField] bool _isWeaponSkill;
        [SerializeField] string _skillEquipTag;

        public bool ICheckSkillCondition(Game_RoleSkill skill)
        {
            if (skill == null)
                return false;
            if (_skillRuneType.isNotNull())
            {
                if (!skill.rRuneTypeAllowed.containWords(_skillRuneType))
                    return false;
            }

            if (_skillProp.Length > 0)
            {
                if (!skillPropCheck(skill))
                    return false;
            }

            if (_banSkills.Length > 0)
            {
                foreach (var checkSkill in _banSkills)
                {
                    // Matching is by name prefix, so banning a resource name also bans skills
                    // whose names start with it.
                    if (skill.name.StartsWith(checkSkill.rResName))
                        return false;
                }
            }

            if(_skillHasDmg)
            {
                if(!skill.hasDmage)
                    return false;
            }

            // The Unity object test picks rwMotherSkill when it is set and not destroyed,
            // otherwise the skill itself.
            var mainSkill = skill.rwMotherSkill ? skill.rwMotherSkill : skill;

            if(_isWeaponSkill)
            {
                if (mainSkill != mainSkill.rRole.rMainAttckSkill)
                    return false;
            }

            if (_skillEquipTag.isNotNull())
            { 
                // A skill that does not come from an item fails the tag check.
                if(mainSkill.rwFromItemData == null)
                    return false;
                if (!(Game_Item.getPfb(mainSkill.rwFromItemData[0]) as Game_ItemEquip).rSubType.containWords(_skillEquipTag))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Each entry compares a runtime property with a base property times _baseRate, and every
        /// entry must pass.
        /// </summary>
        bool skillPropCheck(Game_RoleSkill checkSkill)
        {
            foreach (var skillProp in _skillProp)
            {
                var skillValue = Ex.getProp(checkSkill.rRunData, skillProp._rtPropType);
                var basePropValue = Ex.getProp(checkSkill.rRunData, skillProp._basePropType) * skillProp._baseRate;

                switch (skillProp._checkOp)
                {
                    case eCheckOp.equal:
                        {
                            // Equality compares floored values: 10.7 and 10.2 both floor to 10, so
                            // they count as equal.
                            int skillValueInt = skillValue.floor();
                            int basePropValueInt = basePropValue.floor();
                            if (skillValueInt != basePropValueInt)
                                return false;
                            break;
                        }
                    case eCheckOp.not_equal:
                        {
                            int skillValueInt = skillValue.floor();
                            int basePropValueInt = basePropValue.floor();
                            if (skillValueInt == basePropValueInt)
                                return false;
                            break;
                        }
                    // The ordered comparisons use the raw float values, without flooring.
                    case eCheckOp.over:
                        if (skillValue <= basePropValue)
                            return false;
                        break;
                    case eCheckOp.over_equal:
                        if (skillValue < basePropValue)
                            return false;
                        break;
                    case eCheckOp.below:
                        if (skillValue >= basePropValue)
                            return false;
                        break;
                    case eCheckOp.below_equal:
                        if (skillValue > basePropValue)
                            return false;
                        break;
                }
            }

            return true;
        }
    }
}
