/*
 * Instantly kills the target when fired, then reports the kill with the skill's owner as killer.
 * The kill is skipped for a missing or dead target, and for bosses or players when the matching
 * flag is set. It is also skipped when the target's ignore-skill-tag status matches one of the
 * skill's rune types, and, with _isCheckIgnoreDamage, when the target is currently ignoring
 * damage.
 */
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// 死亡触发技能
    /// </summary>
    public class Game_RoleSkillEvt_Deadly : Game_RoleSkillEvt
    {
        [SerializeField] protected bool _isCheckIgnoreDamage = false;
        [SerializeField] bool _skipBoss;
        [SerializeField] bool _skipPlayer;

        public override void fire(string key, Game_Role role, Game_Role target,
            Game_RoleSkill skill, params object[] exData)
        {
            if(target == null || !target.rIsAlive)
            {
                return;
            }
            if(_skipBoss && target.rMisc._roleType == eRoleType.boss)
            {
                return;
            }
            if (_skipPlayer && target.rMisc._roleType == eRoleType.player)
            {
                return;
            }
            // The status value is matched against the skill's rune types only when it holds a
            // value.
            string rt = target.rFinalSpStatus[(int)eRoleSpStatusPropType.ignoreSkillTag]._val;
            if (rt.isNotNull())
            {
                if (skill.rRuneTypeAllowed.hasMatchWords(rt))
                {
                    return;
                }
            }
            if (_isCheckIgnoreDamage)
            {
                if (target.rwIgnoreDamage)
                {
                    return;
                }
            }
            target.kill(Vector3.up,eKillType.normal);
            Game_Event.onRoleKilled(role,target);
        }

    }
}
