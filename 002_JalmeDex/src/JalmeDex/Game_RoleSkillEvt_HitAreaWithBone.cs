/*
 * Deals damage either to one target in attack range or to the roles inside a circle around a named
 * bone of the caster. The skill's radius property picks the mode. Under 0.01, the flat distance
 * from the bone (or body centre) to the target is tested. Otherwise an angle filter and a per-hit
 * callback are handed to skill.checkArea. Both paths first play the shout and hit sounds and send
 * the cast notification.
 */
using System;
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    ///     骨骼位置，范围伤害，比如滚滚的滚动
    /// </summary>
    public class Game_RoleSkillEvt_HitAreaWithBone : Game_RoleSkillEvt
    {
        /// <summary>
        /// Effects picked at random for each hit; when the array is empty, the skill's own
        /// replacement hit effect is used instead.
        /// </summary>
        [SerializeField] private KeyRefGameObj[] _hitFx; //受击的特效

        /// <summary>
        /// Bone used as the check centre; when the role does not have it, rCenterPos is used.
        /// </summary>
        [SerializeField] private string _boneName;

        /// <summary>
        /// Largest angle in degrees between the caster's facing and the direction to a candidate;
        /// 0.1 or less turns the cone filter off.
        /// </summary>
        [SerializeField] private float _checkAngle;

        //比例 
        [SerializeField] private float _hitReduceRate;

        [Header("-audio-")] [SerializeField] private Game_RoleAudio _sndHit;
        [SerializeField] private Game_RoleAudio _sndShout;

        
        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            if (role == null) return;

            Ex.fmod_play(_sndShout, role, Vector3.zero);
            role.notify("msg_enchant_cast", role,  target,  skill, role.rwDir);

            //计算范围
            var radius = Ex.getProp(skill.rRunData, eRoleSkillPropType.radius);

            Ex.getScaleBaseRadius(skill);

            Ex.fmod_play(_sndHit, role, Vector3.zero);


            var checkPos = role.rCenterPos;
            if (role.hasBone(_boneName))
            {
                checkPos = role.getBonePos(_boneName);
            }

            //检测范围
            if (radius < 0.01f && target != null)
            {
                // Height is dropped so only horizontal distance counts, and squared values avoid a
                // square root: skill atkDis 0, role atkDis 2 and collider sizes 0.5 and 0.5 give a
                // reach of 3, so a target with sqrMag above 9 is missed.
                var dis = target.rTrans.position - checkPos;
                dis.y = 0;
                var sqrMag = dis.sqrMagnitude;

                //攻击距离
                var skillAtkDis = Ex.getProp(skill.rRunData, eRoleSkillPropType.atkDis);

                // A skill atkDis above 0.1 overrides the role's own atkDis; both collider sizes
                // are then added and the sum is floored at 1.
                var atkDis = skillAtkDis > 0.1f ? skillAtkDis : Ex.getProp(role.getFData(), eRolePropType.atkDis, role);
                atkDis += role.rMisc._colSize + target.rMisc._colSize;
                atkDis = Mathf.Max(1, atkDis);

                if (sqrMag > atkDis * atkDis)
                {
                    return;
                }


                //击中特效
                RefGameObject hitFx = null;
                if (_hitFx.Length > 0)
                {
                    hitFx = _hitFx.randGet()._val;
                }
                else
                {
                    hitFx = skill.getRepHitFx();
                }

                // Single-target mode passes 0 as the fourth argument, where the area callback
                // passes the overlap damage or the negated reduce rate.
                Game_RoleSkill.onHit(role, target, skill, 0, role.rwDir, hitFx);
            }
            else
            {
                // Rejects null or dead roles and, when an angle is set, roles outside the cone in
                // front of the caster; the cone is measured from the caster's root position, not
                // from the bone.
                Func<Game_Role, bool> customHitCheckFuncOne = (hitOne) =>
                {
                    if (hitOne == null || hitOne.rIsAlive == false)
                    {
                        return false;
                    }

                    if (_checkAngle > 0.1f)
                    {
                        var dirOne = hitOne.rTrans.position - role.rTrans.position;
                        dirOne.y = 0;
                        dirOne.Normalize();
                        if (Vector3.Angle(dirOne, role.rwDir) > _checkAngle)
                        {
                            return false;
                        }
                    }

                    return true;
                };

                Action<Game_Role, Game_Role[]> onHitCalcFunOne = (hitOne, hitList) =>
                {
                    // The damage value depends on how many roles this area check returned.
                    var numDamage = skill.getOverlapDamage(hitList.Length);

                    RefGameObject hitFx = null;
                    if (_hitFx.Length > 0)
                    {
                        hitFx = _hitFx.randGet()._val;
                    }
                    else
                    {
                        hitFx = skill.getRepHitFx();
                    }


                    //方向
                    var dir = hitOne.rTrans.position - checkPos;
                    // A role standing exactly on the centre has no direction of its own, so the
                    // caster's facing is used for it.
                    if (dir == Vector3.zero)
                    {
                        dir = role.rwDir;
                    }

                    // With a reduce rate set, every role other than the chosen target gets the
                    // negated rate instead of the overlap damage; the chosen target keeps the
                    // overlap damage.
                    if (_hitReduceRate > 0.000001f && hitOne != target)
                    {
                        Game_RoleSkill.onHit(role, hitOne, skill, -_hitReduceRate,
                            dir, hitFx);
                    }
                    else
                    {
                        Game_RoleSkill.onHit(role, hitOne, skill, numDamage,
                            dir, hitFx);
                    }
                };
                skill.checkArea(role,
                    radius,
                    checkPos,
                    customHitCheckFuncOne,
                    onHitCalcFunOne, true
                );
            }
        }
    }
}
