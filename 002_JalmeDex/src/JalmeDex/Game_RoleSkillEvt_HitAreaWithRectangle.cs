/*
 * Deals damage inside a rectangle projected forward from the caster or from one of its bones,
 * after an optional delay. The length comes from the skill radius or beam distance. The width
 * comes from a share of that length or from the skill size property. Centre, direction and sizes
 * are all fixed when fire runs. The delayed callback then collects targets, plays the hit sound
 * once and applies each hit with its own effect.
 */
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    ///     矩形范围伤害，矩形可控制长宽
    /// </summary>
    public class Game_RoleSkillEvt_HitAreaWithRectangle : Game_RoleSkillEvt
    {
        [SerializeField] private float _delayTime;
        [SerializeField] private RefGameObject _hitFxPfb; //受击的特效
        /// <summary>
        /// Width as a share of length: a length of 10 and a ratio of 0.3 give a strip 3 wide,
        /// unless _widthUseSize replaces the width.
        /// </summary>
        [SerializeField] [Range(0, 1)] private float _widthLengthRatio;
        [SerializeField] private bool _lengthUseBeamDis;
        [SerializeField] private bool _widthUseSize;
        /// <summary>
        /// When isNotNull rejects this value, the caster's root position and facing are used
        /// instead of a bone and a direction to the target.
        /// </summary>
        [SerializeField] private string _castBone; //矩形中心使用的骨骼点

        [Header("-audio-")] [SerializeField] private Game_RoleAudio _sndHit;
        [SerializeField] private Game_RoleAudio _sndShout;

        
        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            if (role == null) return;

            Ex.fmod_play(_sndShout, role, Vector3.zero);
            role.notify("msg_enchant_cast", role,  target,  skill, role.rwDir);

            var radius = Ex.getProp(skill.rRunData, eRoleSkillPropType.radius);
            if (_lengthUseBeamDis)
            {
                radius = Ex.getProp(skill.rRunData, eRoleSkillPropType.beamDis);
            }

            var castPos = CommonCode.Ex.isNotNull(_castBone) ? role.getBonePos(_castBone) : role.rTrans.position;

            var checkLayer = Game_ExFunc.getOppositeLayerE(role);

            var width = _widthLengthRatio * radius;

            if (_widthUseSize)
            {
                width = Ex.getProp(skill.rRunData, eRoleSkillPropType.size);
            }

            // With a bone, the strip points from the bone to the target's hit position rather than
            // along the facing; y is zeroed afterwards so the strip stays level.
            var backDir = !CommonCode.Ex.isNotNull(_castBone)
                ? role.rwDir
                : (target.rHitPos - castPos).normalized;
            backDir.y = 0;

            // Position and direction are Vector3 values copied into the closure, so movement
            // during the delay does not shift the rectangle; whether the hit roles are alive is
            // only checked when the callback runs.
            CommonCode.Ex.delayCall(_delayTime, () =>
            {
                var checkPos = castPos;

                var hitList =
                    skill.getTargetListByForward(checkLayer, checkPos, width, backDir, radius);

                if (hitList.Length > 0)
                {
                    // The hit sound plays once per check, and only when at least one role was
                    // found.
                    Ex.fmod_play(_sndHit, role, Vector3.zero);

                    foreach (var hitOne in hitList)
                    {
                        if (hitOne == null || hitOne.rIsAlive == false)
                        {
                            continue;
                        }

                        // The effect is spawned here directly, which is why onHit below is called
                        // without an effect argument.
                        if (_hitFxPfb.loaded)
                        {
                            RefGameObject reppedFx  = skill.getRepFx(_hitFxPfb);
                            Game_ExFunc.instFxHit(reppedFx.loaded,
                                hitOne, null);
                        }


                        //方向
                        var dir = hitOne.rTrans.position - checkPos;
                        if (dir == Vector3.zero)
                        {
                            dir = role.rwDir;
                        }

                        Game_RoleSkill.onHit(role, hitOne, skill, 0, dir);
                    }
                }
            });
        }
    }
}
