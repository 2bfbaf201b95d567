/*
 * Hits the given target with the overlap damage and hit direction that the skill stored in its
 * temporary fire data, and passes the configured hit effect to onHit.
 */
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkillEvt_HitTarget : Game_RoleSkillEvt
    {
        [SerializeField] private RefGameObject _hitFxPfb;
        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            Game_RoleSkill.onHit(role, target, skill, skill.rwSkillTempFireData._overlapDamege, skill.rwSkillTempFireData._hitDir,
                _hitFxPfb);
        }
    }
}
