/*
 * Mirrors the main-skill node but for the role's base skill, which it uses and then goes left.
 * Unlike that node it does not check whether the skill is already active. Totem skills and "sum"
 * rune skills ignore range; others need the target within CompareDistanc's reach.
 */
using UnityEngine;
using CommonCode;
namespace JalmeDex
{
    public class DTNode_InBaseAttackRange : DTNode
    {
        public override eAIActionType exce(Game_RoleAi_SimulatePlayer agent)
        {
            var role = agent.getRole();
            var target = agent.rwTarget;
            if (role.rBaseSkill != null)
            {
                var atkDis = GetSkillAtkDis(role.rBaseSkill, role, target);
                if (role.rBaseSkill.canUse() && role.rBaseSkill.needUse())
                {
                    if (role.rBaseSkill.getFormType() == eRoleSkill_FormType.totem ||
                        role.rBaseSkill.rRuneTypeAllowed.containWords("sum") ||
                        DTNode.CompareDistanc(role, target, atkDis))
                    {
                        role.rBaseSkill.use();
                        return exceLeft(agent);
                    }
                }
            }
            return exceRight(agent);
        }
    }
}
