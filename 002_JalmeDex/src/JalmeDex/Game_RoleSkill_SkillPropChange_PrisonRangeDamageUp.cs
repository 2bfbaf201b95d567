/*
 * Limits the inherited mod to hits whose target, item 2 of data, has a buff tagged "prison". Fewer
 * than three items or a null target fails the check.
 */
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkill_SkillPropChange_PrisonRangeDamageUp : Game_RoleSkill_SkillPropChange
    {
        public override bool checkOrigCondition(params object[] data)
        {
            if (data.Length < 3)
            {
                return false;
            }
            Game_Role target = CommonCode.Ex.getVal<Game_Role>(data, 2, null);
            if (target == null)
            {
                return false;
            }

            if (target.hasBuffWithTag("prison"))
            {
                return true;
            }

            return false;
        }
    }
}
