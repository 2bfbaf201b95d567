/*
 * Fires the role's main skill from inside the tree and goes left when it did so; in every other
 * case it goes right. The skill must exist, not already be active, and report that it can be and
 * needs to be used.
 */
using UnityEngine;
using CommonCode;
namespace JalmeDex
{
    public class DTNode_CheckSkill : DTNode
    {
        public override eAIActionType exce(Game_RoleAi_SimulatePlayer agent)
        {
            var role = agent.getRole();
            var target = agent.rwTarget;
            if (role.rMainAttckSkill != null && !role.rMainAttckSkill.isActived())
            {
                // The reach is computed before the usability checks, even though it only matters
                // for the distance test.
                var atkDis = GetSkillAtkDis(role.rMainAttckSkill, role, target);
                if (role.rMainAttckSkill.canUse() && role.rMainAttckSkill.needUse())
                {
                    // Totem-form skills and skills whose rune types contain "sum" skip the
                    // distance test. Any other skill needs the target inside its reach.
                    if (role.rMainAttckSkill.getFormType() == eRoleSkill_FormType.totem ||
                        role.rMainAttckSkill.rRuneTypeAllowed.containWords("sum") ||
                        DTNode.CompareDistanc(role, target, atkDis))
                    {
                        role.rMainAttckSkill.use();
                        return exceLeft(agent);
                    }
                }
            }
            return exceRight(agent);
        }
    }
}
