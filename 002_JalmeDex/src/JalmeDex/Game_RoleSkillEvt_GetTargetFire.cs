/*
 * Resolves a target and forwards the configured _fire event key through skill.fireEvts. It uses
 * the given target first, then the AI's current target, then a random role on the opposite layer
 * within the skill's attack distance around the caster. It returns without firing when _fire is
 * unset per Ex.isNull or when no candidate exists.
 */
using System.Linq;
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>skill/rune[getTarget][fire]</summary>, if target null will get target by self ai otherwise throw ray auto get,get no return
    public class Game_RoleSkillEvt_GetTargetFire : Game_RoleSkillEvt
    {
        [SerializeField] private string _fire;
        
        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            if (Ex.isNull(_fire))
            {
                return;
            }
            var r = target;
            if (r == null)
            {
                r = role.rAi.rwTarget;
                if (r == null)
                {
                    // Used only when neither the caller nor the AI supplied a target. It is
                    // evaluated from the caster's current position at fire time.
                    var roles = skill.getTargetListByArea(role.getOppositeLayerE(), skill.getAtkDis(),
                        role.rTrans.position).ToList();
                    if (roles.Count == 0)
                    {
                        return;
                    }
                    r = roles.randGet();
                }
            }
            
            if (r == null)
            {
                return;
            }


            skill.fireEvts(_fire, role, r, skill, exData);
        }
    }
}
