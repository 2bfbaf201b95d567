/*
 * Deals area or single-target damage, but a struck role whose rtHp is at or below a share of its
 * hp is killed outright instead. With a skill radius under 0.01, only the given target is tested
 * against attack range. Otherwise a centre is taken from the caster or target, optionally at a
 * bone, and moved forward along the caster's facing. Each living opposing role in range and inside
 * the cone is then tested. Both paths share one kill lambda, which spawns an optional kill effect
 * and calls Game_Event.processDead.
 */
using System;
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// 伤害范围-检测地方HP比例
    /// </summary>
    public class Game_RoleSkillEvt_HitArea_CheckHP : Game_RoleSkillEvt
    {

        [SerializeField]
        private KeyRefGameObj[] _hitFx; //受击的特效

        /// <summary>
        /// Threshold share of hp: with hp 1000 and 0.2, a role at rtHp 200 or less is killed, while
        /// one at 201 takes a normal hit.
        /// </summary>
        [SerializeField]
        private float _HPRate = 0.2f;

       
        [SerializeField]
        private RefGameObject _killHitFx;//击杀时的受击特效
        
        //范围中心
        [SerializeField]
        eChooseTarget _posBase = eChooseTarget.pick_target;

        
        /// <summary>
        /// When empty, the centre role's root position is used instead of a bone position.
        /// </summary>
        [SerializeField]
        private string _boneName;//范围中心骨骼

        /// <summary>
        /// Moves the centre forward along the caster's facing; an offset of 2 places it 2 units
        /// ahead, and 0.0001 or less leaves it in place.
        /// </summary>
        [SerializeField]
        private float _checkPosOffsetOnDir;
        
        [Header("-audio-")] [SerializeField] private Game_RoleAudio _sndHit;
        [SerializeField] private Game_RoleAudio _sndShout;


        
        /// <summary>
        /// Largest angle in degrees from the caster's facing to a candidate; 0.1 or less disables
        /// the filter.
        /// </summary>
        [SerializeField]
        private float _checkAngle;

        //比例 
        [SerializeField]
        private float _hitReduceRate;

        
        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            if (role == null) return;

            Ex.fmod_play(_sndShout, role, Vector3.zero);
            role.notify("msg_enchant_cast", role,  target,  skill, role.rwDir);
            
            //计算范围
            var radius = Ex.getProp(skill.rRunData, eRoleSkillPropType.radius);

            Ex.getScaleBaseRadius(skill);



            Ex.fmod_play(_sndHit, role, Vector3.zero);

            
            //处决函数
            var killFunc = new Action<Game_Role>((hitOne) =>
            {
                // A kill skips onHit completely, so the effect picked from _hitFx is not used for
                // that role.
                if(_killHitFx.loaded != null) //如果有配置了专属的处决特效，则使用这个特效
                    Game_ExFunc.instFxHit(skill.getRepFx(_killHitFx),hitOne,role);
                
                Game_Event.processDead(role, hitOne, skill, eDamageType.anyType);
            });

            // A radius under 0.01 means single-target mode, which needs a target within the
            // caster's attack reach.
            if (radius < 0.01f)
            {
                #region 自身距离

                if (target == null)
                {
                    return;
                }

                var dis = target.rTrans.position - role.rTrans.position;
                dis.y = 0;
                var sqrMag = dis.sqrMagnitude;

                //攻击距离
                var skillAtkDis = Ex.getProp(skill.rRunData, eRoleSkillPropType.atkDis);

                var atkDis = skillAtkDis > 0.1f ? skillAtkDis : Ex.getProp(role.getFData(), eRolePropType.atkDis, role);
                atkDis += role.rMisc._colSize + target.rMisc._colSize;
                atkDis = Mathf.Max(1, atkDis);

                // The reach is the skill atkDis (or the role's atkDis when the skill's is 0.1 or
                // less) plus both collider sizes, floored at 1, and is compared squared against
                // the flat distance.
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
                
                //目标Hp
                var targetProp = target.getFData();
                var targetRtHp = Ex.getProp(targetProp, eRolePropType.rtHp, target);
                var targetHp = Ex.getProp(targetProp, eRolePropType.hp, target);
                
                // The comparison is strict, so a target whose rtHp is exactly hp × _HPRate is
                // killed.
                if (targetRtHp > targetHp * _HPRate)
                {
                    Game_RoleSkill.onHit(role, target, skill, 0, role.rwDir, hitFx);
                }
                else
                {
                    
                    killFunc(target);
                    

                }

                #endregion 
            }
            else
            {
                #region 打击范围判定
                
                Game_Role posRole = null;
                // When key equals _key_trap, the target becomes the centre even if pick_caster is
                // configured.
                if (_posBase == eChooseTarget.pick_caster && key != _key_trap)
                {
                    posRole = role;
                }
                else
                {
                    posRole = target;
                }

                if (posRole == null)
                {
                    return;
                }

                // An offset is applied after the bone lookup, so it moves from the bone position
                // when a bone is set.
                var checkPos = _boneName == "" ? posRole.rTrans.position : posRole.getBonePos(_boneName);

                if (_checkPosOffsetOnDir > 0.0001) //有中心偏移 
                {
                    checkPos = checkPos + _checkPosOffsetOnDir * role.rwDir.normalized;
                }

                var hitList = skill.getTargetListByArea(Game_ExFunc.getOppositeLayerE(role), radius,
                    checkPos);
                if (hitList.Length > 0)
                {
                    foreach (var hitOne in hitList)
                    {
                        if (hitOne == null || hitOne.rIsAlive == false)
                        {
                            continue;
                        }

                        if (_checkAngle > 0.1f)
                        {
                            // The cone is measured from the caster even when the area centre is on
                            // the target.
                            var dirOne = hitOne.rTrans.position - role.rTrans.position;
                            dirOne.y = 0;
                            dirOne.Normalize();
                            if (Vector3.Angle(dirOne, role.rwDir) > _checkAngle)
                            {
                                continue;
                            }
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

                        //方向
                        var dir = hitOne.rTrans.position - checkPos;
                        if (dir == Vector3.zero)
                        {
                            dir = role.rwDir;
                        }

                        //目标Hp
                        var targetProp = hitOne.getFData();
                        var targetRtHp = Ex.getProp(targetProp, eRolePropType.rtHp, hitOne);
                        var targetHp = Ex.getProp(targetProp, eRolePropType.hp, hitOne);
                        if (targetRtHp > targetHp * _HPRate)
                        {
                            // Roles other than the chosen target get the negated reduce rate when
                            // one is set; the chosen target always gets 0.
                            if (_hitReduceRate > 0.000001f && hitOne != target)
                            {
                                Game_RoleSkill.onHit(role, hitOne, skill, -_hitReduceRate,
                                    dir, hitFx);
                            }
                            else
                            {
                                Game_RoleSkill.onHit(role, hitOne, skill, 0,
                                    dir, hitFx);
                            }
                        }
                        else
                        {
                            killFunc(hitOne);
                        }
                    }
                }
                #endregion
            }
        }
    }
}
