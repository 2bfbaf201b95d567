/*
 * A trap skill that can never be used and is not an action skill; its only behaviour is adding the
 * buffs listed in _addBuffs to a given role.
 */
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkill_ObjTrap : Game_RoleSkill
    {
        public RefGameObject[] _addBuffs = null;

        public override bool canUse()
        {
            return false;
        }

        public override bool isActionSkill()
        {
            return false;
        }

        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            return false;
        }


        /// <summary>
        /// Adds each loaded buff prefab to target, passing target again as the second argument.
        /// </summary>
        void exTriggerAddBuff(Game_Role target)
        {
            foreach (var rInfo in _addBuffs)
            {
                target.addBuff(rInfo.loaded, target, null, 0, 0f, true, false, 0, false, null);
            }
        }
    }
}
