/*
 * Hits every living role on the opposing layer inside a strip in front of the caster. The skill is
 * asked for targets using the caster's position, its facing, the skill radius in the width slot
 * and the configured _length. Each hit is directed away from the caster, with the caster's facing
 * used when the two positions coincide.
 */
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    ///     距离范围伤害，角色自身前方范围检测
    /// </summary>
    public class Game_RoleSkillEvt_HitAreaWithLength : Game_RoleSkillEvt
    {
        [SerializeField] private RefGameObject _hitFx; //受击的特效

        /// <summary>
        /// Length of the forward strip, passed after the facing direction.
        /// </summary>
        [SerializeField] private float _length;

        [Header("-audio-")] [SerializeField] private Game_RoleAudio _sndHit;
        [SerializeField] private Game_RoleAudio _sndShout;

        
        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            if (role == null) return;

            Ex.fmod_play(_sndShout, role, Vector3.zero);
            role.notify("msg_enchant_cast", role,  target,  skill, role.rwDir);

            var radius = Ex.getProp(skill.rRunData, eRoleSkillPropType.radius);
            Ex.fmod_play(_sndHit, role, Vector3.zero);

            // Captured once so every hit direction in this call shares the same origin.
            var casterPos = role.rTrans.position;


            var hitList = skill.getTargetListByForward(Game_ExFunc.getOppositeLayerE(role), role.rTrans.position, radius,
                role.rwDir, _length);
            if (hitList.Length > 0)
            {
                foreach (var hitOne in hitList)
                {
                    if (hitOne == null || hitOne.rIsAlive == false)
                    {
                        continue;
                    }

                    var dir = hitOne.rTrans.position - casterPos;

                    if (dir == Vector3.zero)
                    {
                        dir = role.rwDir;
                    }

                    // The fourth argument is 0, and the same _hitFx is used for every role hit.
                    Game_RoleSkill.onHit(role, hitOne, skill, 0, dir, _hitFx);
                }
            }
        }
    }
}
