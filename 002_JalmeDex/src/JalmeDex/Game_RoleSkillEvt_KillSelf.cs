/*
 * Kills or removes the role that owns the skill, right away or after _delayTime. For a boss, the
 * player must still be alive when that condition is enabled. _killSelf makes it run only once. The
 * flag is set before the boss check, so a boss call that is turned back blocks later calls as
 * well. It is reset only when a dead-skill trigger takes over the death, which lets the event fire
 * again.
 */
using CommonCode;
using System;
using UnityEngine;
/// <summary>
/// 角色销毁
/// </summary>

namespace JalmeDex
{
    public class Game_RoleSkillEvt_KillSelf : Game_RoleSkillEvt
    {
        [SerializeField]
        private bool _distory;  //立即销毁
        [SerializeField]
        private float _delayTime;//延式销毁
        [SerializeField]
        private bool _PlayerDeadCondition;//击杀触发条件——人物死亡
        [SerializeField]
        private bool _processDead;//是否处理死亡
        [SerializeField]
        private bool _msgLevel;

        /// <summary>
        /// The one-shot guard explained above.
        /// </summary>
        private bool _killSelf = false;
        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            if (_killSelf)
                return;
            _killSelf = true;
            if ( _PlayerDeadCondition ) {
                Game_Role player = Game_Level.rwInst.rPlayer;
                if ( role.rMisc._roleType == eRoleType.boss ) {
                    if ( player == null || !player.rIsAlive )
                        return;
                }
            }
            Action Invoker = delegate () {
                if (role == null)
                    return;
                // Runtime HP is forced to -1 before any death handling, whichever path follows.
                role.getFData().setProp( eRolePropType.rtHp, -1 );
                if (_processDead) {
                    role.changeAni(role.rAniComp._dead[0], false, true);
                    role.rwIsKilled = true;
                    // When a dead-skill trigger answers true, that trigger takes over the death,
                    // so no kill messages are sent and the guard is reopened for another attempt.
                    if ( role.checkDeadSkillTrigger( true, new object[] { Vector3.up * 3, role } ) ) {
                        _killSelf = false;
                        return;
                    }
                }
                if (_msgLevel) {
                    Game_Level.rwInst.onMsg("msg_on_kill", role, role);
                }
                // The role is passed as both killer and victim in the local and the global kill
                // messages.
                role.notify("msg_on_kill", role, role, this, role.rwDir);
                Game_Event.glbNotify("glbMsg_on_kill", role, role, this);
                role.rEvtManager.onDead( role, skill );
                // Removal with del skips the kill call and onRoleKilled, while the messages and
                // onDead above are still sent.
                if (_distory) {
                    role.del();
                } else {
                    role.kill(Vector3.up * 3,skill.rKillType);
                    Game_Event.onRoleKilled( role, role, 0, eDamageType.anyType );
                }
            };
            // Delays at or below 0.0001 s run at once; the null check inside the delegate covers a
            // role destroyed during the delay.
            if (_delayTime > 0.0001f) {
                this.delayCall(_delayTime, Invoker);
            } else {
                Invoker();
            }
        }
    }
}
