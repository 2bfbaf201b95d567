/*
 * Appends to the target's _stopDel a handler spawning the stop effect at its hit position; each
 * fire adds another handler.
 */
using JalmeDex;
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkillEvt_StopRoleDel : Game_RoleSkillEvt
    {
        [SerializeField]
        private RefGameObject _stopFxPfb;

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            target._stopDel += () =>
            {
                if (_stopFxPfb.loaded)
                {
                    Game_ExFunc.instFx(_stopFxPfb.loaded, target.rHitPos);
                }
            };
        }
    }
}
