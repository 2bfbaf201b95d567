/*
 * Applies a skill's hit to one role or to every role in an area. With a radius under 0.01 and a
 * target, it hits only that target after a range check. Otherwise it picks an area centre from the
 * caster or the target, optionally overridden by a position from exData. skill.checkArea then runs
 * the condtion filter and the result callback for each role found. The callback scales damage by
 * overlap, picks the attacker by _roleBase and adds stacks on success. _checkDelay defers the area
 * check, using the centre and radius fixed at fire time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CommonCode;
namespace JalmeDex
{
    public class Game_RoleSkillEvt_HitArea : Game_RoleSkillEvt
    {
        [SerializeField] KeyRefGameObj[] _hitFx;
        [SerializeField] eChooseTarget _posBase;
        [SerializeField] eChooseTarget _roleBase;
        [SerializeField] float _checkAngle;
        
        [SerializeField] float _hitReduceRate = 0;
        [SerializeField] RefGameObject _stackPfb;
        [SerializeField] bool _addColSize;
        [SerializeField] bool _limitBound = true;
        [SerializeField] bool _noTargetUseCaster;

        [Header("-audio-")]
        [SerializeField] Game_RoleAudio _sndHit;
        [SerializeField] Game_RoleAudio _sndShout;
        [SerializeField] Game_RoleAudio _sndSuccessfulHit;

        [SerializeField] float _checkDelay;
        [SerializeField] bool _useExDataPos;

        public override void fire(string key, Game_Role caster, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            if (caster == null)
            {
                return;
            }
            Ex.fmod_play(_sndShout, caster);
            caster.notify("msg_enchant_cast", caster, target, skill, caster.rwDir);
            // _limitBound is passed to the radius lookup here, whereas getAtkDis always passes
            // true.
            float radius = Ex.getProp(skill.rRunData, eRoleSkillPropType.radius, _limitBound);
            Ex.fmod_play(_sndHit, caster);
            if (radius < 0.01f && target != null)
            {
                hitSingle(caster, target, skill);
            }
            else
            {
                Vector3 hitGoundPos;
                Game_Role temp;
                //判定范围的基础目标
                if(_posBase == eChooseTarget.pick_caster && key != _key_trap)
                {
                    temp = caster;
                    if(_addColSize && target != null)
                    {
                        radius += caster.rMisc._colSize + target.rMisc._colSize;
                    }
                    
                }
                else
                {
                    temp = target;
                    // Target-centred areas fall back to the caster when _noTargetUseCaster is set
                    // and there is no target. They are dropped when the centre role is beyond
                    // attack range.
                    if (_noTargetUseCaster)
                    {
                        if (target == null)
                        {
                            temp = caster;
                        }
                    }
                    if (temp == null || caster == null)
                    {
                        return;
                    }
                    if(isOutDis(caster, temp, skill))
                    {
                        return;
                    }
                }
                if (temp == null)
                {
                    return;
                }
                hitGoundPos = temp.rTrans.position;
                
                if(_useExDataPos)
                {
                    //数据来自第一个带位置向量的传值
                    hitGoundPos = Ex.getVal(exData, 0, hitGoundPos);
                }

                //是否x度范围内
                Func<Game_Role, bool> condtion = (hitOne) =>
                {
                    if (hitOne == null || (!hitOne.rIsAlive))
                    {
                        return false;
                    }
                    // An angle of 0.1 or less disables the cone test. Otherwise the role must lie
                    // within _checkAngle of the caster's facing, as seen from the centre.
                    return _checkAngle <= 0.1f ? true : Game_ExFunc.CheckAngleBetween(hitGoundPos, hitOne, caster.rwDir, _checkAngle);
                };
                var pfbFx = _hitFx.Length != 0 ? Ex.randGet(_hitFx)._val : skill.getRepHitFx();
                Action<Game_Role, Game_Role[]> result = (hitOne, hitList) =>
                {
                    float hitRate = skill.getOverlapDamage(hitList.Length);

                    var hitVec = hitOne.rTrans.position - hitGoundPos;
                    // A role standing exactly on the centre has no direction, so the caster's
                    // facing is used as the hit direction.
                    if (hitVec == Vector3.zero)
                    {
                        hitVec = caster.rwDir;
                    }
                    bool suc = false;

                    // _roleBase decides which role counts as the attacker and receives the stack
                    // notification.
                    var hitRole = _roleBase == eChooseTarget.pick_caster ? caster : target;
                    // When a reduction is set, roles other than the primary target get
                    // -_hitReduceRate as the rate. The primary target always gets the overlap
                    // rate.
                    if (_hitReduceRate > 1e-6f && hitOne != target)
                    {
                        suc = Game_RoleSkill.onHit(hitRole, hitOne, skill, -_hitReduceRate, hitVec, pfbFx);
                    }
                    else
                    {
                        suc = Game_RoleSkill.onHit(hitRole, hitOne, skill, hitRate, hitVec, pfbFx);
                    }
                    if (suc)
                    {
                        Ex.fmod_play(_sndSuccessfulHit, caster);
                        if (_stackPfb.loaded != null)
                        {
                            List<GameObject> retList = hitOne.addArrowToStack(_stackPfb.loaded, caster.rwDir, skill);
                            hitRole.notify("msg_on_addArrowStack", hitRole, hitOne, skill, retList);
                            hitOne.notify("msg_on_addArrowStack", hitRole, hitOne, skill, retList);
                        }
                    }
                };
                // The deferred check is skipped if the skill object is gone by then.
                if (_checkDelay > 0f)
                {
                    Ex.delayCallLite(_checkDelay, () =>
                    {
                        if (skill != null)
                        {
                            skill.checkArea(caster, radius, hitGoundPos, condtion, result, true);
                        }
                    });
                    return;
                }
                skill.checkArea(caster, radius, hitGoundPos, condtion, result, true);
            }
        }

        void hitSingle(Game_Role caster, Game_Role target, Game_RoleSkill skill)
        {
            if (isOutDis(caster, target, skill))
            {
                return;
            }
            var pfbFx = _hitFx.Length != 0 ? Ex.randGet(_hitFx)._val : skill.getRepHitFx();
            Game_RoleSkill.onHit(caster, target, skill, 0, caster.rwDir, pfbFx);
        }

        bool isOutDis(Game_Role caster, Game_Role target, Game_RoleSkill skill)
        {
            var dirVec = target.rTrans.position - caster.rTrans.position;
            dirVec.y = 0;
            float dis = dirVec.sqrMagnitude;
            float useDis = getAtkDis(caster, target, skill);
            useDis *= useDis;
            return dis > useDis;
        }

        /// <summary>
        /// Attack distance is the skill's atkDis plus its radius; if that sum is 0.1 or less, the
        /// caster's own atkDis is used. Both collision sizes are added and the result is at least
        /// 1. For example, 1 + 2 + 0.5 + 0.5 = 4, so isOutDis rejects squared flat distances above
        /// 16.
        /// </summary>
        float getAtkDis(Game_Role caster, Game_Role target, Game_RoleSkill skill)
        {
            float atkDis = Ex.getProp(skill.rRunData, eRoleSkillPropType.atkDis, true) + Ex.getProp(skill.rRunData, eRoleSkillPropType.radius, true);
            float useDis = atkDis > 0.1f ? atkDis : Ex.getProp(caster.getFData(false), eRolePropType.atkDis, caster);
            useDis += caster.rMisc._colSize + target.rMisc._colSize;
            useDis = Mathf.Max(1, useDis);
            return useDis;
        }
    }
}
