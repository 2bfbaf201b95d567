/*
 * Passes a target at random with a chance built from a base rate plus increments per skill power
 * and per ascend level; a total of zero or less, or of one or more, lets every target pass.
 */
using UnityEngine;
using JalmeDex;

namespace MiroVex
{
    public class ReciveMsgCondition_RandRate : ReciveMsgCondition
    {
        [SerializeField] private float _randRate;
        [SerializeField] private float _randRatePerPower;
        [SerializeField] private float _randRatePerAscend;
        protected override bool OnCheck(Game_Role caster, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            var power = _skill.rRunData.getProp(eRoleSkillPropType.power);
            var ascend = _skill.rRunData.getPropInt(eRoleSkillPropType.ascend);
            // Example: 0.2 + 0.01 × power 10 + 0.05 × ascend 2 = 0.4, so a roll above 0.4 rejects
            // the target.
            var rate = _randRate + _randRatePerPower * power + ascend * _randRatePerAscend;
            if (rate > 0)
            {
                var randRate = UnityEngine.Random.Range(0f, 1f);
                if (randRate > rate)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
