/*
 * When the target is fainted, plays a cast sound, shows an area effect and damages every role
 * within the skill's radius around the target.
 */
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// 目标昏迷时范围爆炸
    /// </summary>
    public class Game_RoleSkillEvt_AfterShock : Game_RoleSkillEvt
    {
        [SerializeField] RefGameObject _hitPfb;

        [Header("-audio-")]
        [SerializeField]
        Game_RoleAudio _sndCast;

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            if (target == null || target.rFreezeBuffType != eRoleFreezeBuffType.faint)
                return;

            Ex.fmod_play(_sndCast, role);

            var onHit = new System.Action<Game_Role, Game_Role[]>(delegate (Game_Role hitOne, Game_Role[] hitList)
            {
                // Damage for each hit role is taken from getOverlapDamage, using the number of
                // roles hit in this check.
                var power = skill.getOverlapDamage(hitList.Length);

                Game_RoleSkill.onHit(role, hitOne, skill, power, Vector3.one, null);
            });

            float radius = skill.rRunData.getProp(eRoleSkillPropType.radius);
            var center = Game_ExFunc.fitOnTerrain(target.rTrans.position);

            // getRepFx may swap the effect for a replacement; the effect is skipped when nothing
            // is loaded.
            RefGameObject fxReplace = skill.getRepFx(_hitPfb);

            if (fxReplace.loaded != null)
            {
                Game_ExFunc.instFxAOE(fxReplace.loaded, radius, center);
            }
            skill.checkArea(role, radius, center, null, onHit, true);
        }
    }
}
