/*
 * Switches the caster's animation to a configured clip as a non-action skill that can always be
 * used. use changes the animation only when the clip name is set, and reports success either way.
 */
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkill_ChangeAni : Game_RoleSkill
    {
        [Header("------")]
        [SerializeField] string _clip;

        public override bool canUse()
        {
            return true;
        }

        public override bool isActionSkill()
        {
            return false;
        }

        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            if(Ex.isNotNull(_clip))
            {
                _role.changeAni(_clip, false, true);
            }

            return true;
        }
    }
}
