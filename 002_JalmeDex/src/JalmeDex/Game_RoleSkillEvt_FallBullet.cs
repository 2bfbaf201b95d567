/*
 * Drops a series of strikes from above around a chosen centre. fire starts coCast only when the
 * target is alive and _castNum is at least 1. coCast picks the centre and shows a range hint for
 * _delayTime, optionally strikes the whole range once, then makes _castNum strikes at random
 * offsets, waiting a random _castInv between them. castToPos shows a hint, and after _hintTime it
 * shakes the camera and plays the hit sound. It then either hits the area at once or, when
 * _manualDuration is positive, tweens the effect down from _manaulHeight and hits on landing. In
 * both cases, when _flyEndFire is set, a follow-up event fires at the strike point if nothing was
 * hit or _isIgnoreHit is on.
 */
using System;
using System.Collections;
using CommonCode;
using DG.Tweening;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// 释放技能时产生数量多个子弹从天而降
    /// </summary>
    public class Game_RoleSkillEvt_FallBullet : Game_RoleSkillEvt
    {
        /// 下落范围，&lt;=0 = 使用技能距离
        [SerializeField] private int _fallRange = -1;

        /// <summary>
        /// Below 1, fire returns without casting.
        /// </summary>
        [SerializeField] private int _castNum;
        [SerializeField] private ValMinMax _castInv;
        [SerializeField] private float _delayTime;
        [SerializeField] private float _hintTime;
        [SerializeField] private eChooseTarget _posBase = eChooseTarget.pick_target;
        [SerializeField] private bool _resetBasePos;
        [SerializeField] private bool _hitAtkDisArea;
        [SerializeField] private bool _isInNearMap;
        [SerializeField] private RefGameObject _atkDisHintFxPfb;
        [SerializeField] private RefGameObject _hintPfb;
        [SerializeField] private RefGameObject _objPfb;
        [SerializeField] private RefGameObject _objGroundPfb;
        [SerializeField] private RefGameObject _hitPfb;
        [SerializeField] private string _flyEndFire;
        [SerializeField] private bool _isIgnoreHit;
        [SerializeField] private Game_RoleSkillEvt_CamShakeCfg _shakeCfg;
        [SerializeField] private Game_RoleAudio _sndHit;

        /// <summary>
        /// At or below 0.0001, strikes hit immediately; above it, this is the fall tween's length
        /// in seconds.
        /// </summary>
        [SerializeField] private float _manualDuration = -1;
        [SerializeField] private float _manaulHeight = 10f;
        /// <summary>
        /// Only the latest range hint is kept, so that OnDestroy or coCast can end it.
        /// </summary>
        private Game_Fx _atkDisHintFx;

        private void OnDestroy()
        {
            if (_atkDisHintFx)
                _atkDisHintFx.selfEnd();
        }

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill,
            params object[] exData)
        {
            if (target == null || !target.rIsAlive)
            {
                return;
            }

            if (_castNum < 1)
            {
                return;
            }

            StartCoroutine(coCast(role, target, skill));
        }

        private IEnumerator coCast(Game_Role role, Game_Role target, Game_RoleSkill skill)
        {
            // Defaults to the skill's attack distance; a positive _fallRange replaces it, while
            // the default -1 keeps atkDis.
            var flyDis = skill.rRunData.getProp(eRoleSkillPropType.atkDis);
            if (_fallRange > 0)
            {
                flyDis = _fallRange;
            }

            // pick_target uses the target's position, falling back to the caster if the target
            // reference is null; every other choice uses the caster.
            var castPos = _posBase == eChooseTarget.pick_target
                ? target != null
                    ? target.rTrans.position
                    : role.rTrans.position
                : role.rTrans.position;

            if (_atkDisHintFxPfb.loaded != null)
            {
                _atkDisHintFx = Game_ExFunc.instFxAOE(_atkDisHintFxPfb.loaded, flyDis, castPos);
            }

            yield return new WaitForSeconds(_delayTime);
            if (_atkDisHintFx)
                _atkDisHintFx.selfEnd();
            if (_hitAtkDisArea)
            {
                // One strike covering the whole range, with effects sized by flyDis.
                castToPos(role, skill, castPos, flyDis, _objPfb);
            }


            // Without _resetBasePos, offsets accumulate, so each strike moves on from the previous
            // point; with it, every strike is offset from the original centre.
            var startCastPos = castPos;
            for (var i = 0; i < _castNum; i++)
            {
                if (_resetBasePos)
                {
                    castPos = startCastPos;
                }

                // A random direction whose length lies between 20% and 100% of flyDis; flyDis 10
                // gives 2 to 10 units.
                var dirBase = Vector3.right.rotateY(UnityEngine.Random.Range(-180f, 180));
                dirBase *= UnityEngine.Random.Range(flyDis * 0.2f, flyDis);
                castPos += dirBase;
                castPos = castPos.fitOnTerrain();
                if (_isInNearMap)
                {
                    castPos = Game_ExFunc.getStandPosInNearMap(castPos);
                }

                // Random strikes use the skill radius, not flyDis, for their effects.
                var radius = skill.rRunData.getProp(eRoleSkillPropType.radius);
                castToPos(role, skill, castPos, radius, _objPfb);

                // No wait is added after the last strike.
                if (i != _castNum - 1)
                    yield return new WaitForSeconds(_castInv.RandVal);
            }

            yield return null;
        }

        private void castToPos(Game_Role role, Game_RoleSkill skill, Vector3 targetPos, float radius,
            RefGameObject objFxPfb)
        {
            Game_Fx fxHint = null;
            if (_hintPfb.loaded != null)
            {
                fxHint = Game_ExFunc.instFxAOE(_hintPfb.loaded, radius, targetPos);
            }

            // The whole strike is deferred by _hintTime. Exceptions are logged inside the
            // callback, so a failure ends only this strike.
            CommonCode.Ex.delayCallLite(_hintTime, () =>
            {
                try
                {
                    if (fxHint != null)
                    {
                        fxHint.gameObject.SetActive(false);
                        fxHint.selfEnd();
                    }

                    Glb<Game_CamMgr>.Inst.hitShake(_shakeCfg._time, _shakeCfg._power, _shakeCfg._shakeRate);
                    Ex.fmod_play(_sndHit, role);

                    if (_manualDuration <= 0.0001f)
                    {
                        if (objFxPfb.loaded != null)
                        {
                            Game_ExFunc.instFxAOE(objFxPfb.loaded, radius, targetPos);
                        }

                        var hasHit = false;
                        // The damage area always uses the skill's radius property; the radius
                        // argument sizes only the effects.
                        skill.checkArea(role, skill.rRunData.getProp(eRoleSkillPropType.radius), targetPos,
                            null,
                            delegate(Game_Role hitOne, Game_Role[] hitList)
                            {
                                // The damage rate depends on how many roles were caught in the
                                // area, and the push direction runs from the strike centre to the
                                // victim.
                                var skillDamageRate = skill.getOverlapDamage(hitList.Length);
                                var offDir = hitOne.rTrans.position - targetPos;

                                if (_hitPfb.loaded != null)
                                    Game_ExFunc.instFxHit(_hitPfb.loaded, hitOne, role);

                                var hasLocalHit = Game_RoleSkill.onHit(role, hitOne, skill, skillDamageRate, offDir);
                                // Becomes true once any onHit reports a hit and stays true after
                                // that.
                                if (!hasHit)
                                {
                                    hasHit = hasLocalHit;
                                }
                            });
                        if (CommonCode.Ex.isNotNull(_flyEndFire))
                        {
                            // With _isIgnoreHit the follow-up always fires; otherwise a single hit
                            // is enough to suppress it.
                            hasHit = !_isIgnoreHit && hasHit;
                            if (!hasHit)
                                skill.fireEvts(_flyEndFire, role, null, skill, targetPos);
                        }
                    }
                    else
                    {
                        var posWarp = targetPos + Vector3.up * _manaulHeight;
                        // Without an object prefab, this branch spawns nothing and deals no
                        // damage.
                        if (objFxPfb.loaded != null)
                        {
                            var fx = Game_ExFunc.instFxAOE(objFxPfb.loaded, radius, posWarp);
                            // The damage check runs only in the tween's OnComplete, after the
                            // effect has travelled from posWarp down to targetPos.
                            fx.transform.DOMove(targetPos, _manualDuration)
                                .OnComplete(() =>
                                {
                                    try
                                    {
                                        // The falling effect is hidden and ended 0.05 seconds
                                        // after landing.
                                        CommonCode.Ex.delayCallLite(0.05f, () =>
                                        {
                                            if (fx != null)
                                            {
                                                fx.gameObject.SetActive(false);
                                                fx.selfEnd();
                                            }
                                        });

                                        // An optional ground effect marks the landing point.
                                        if (_objGroundPfb.loaded != null)
                                        {
                                            Game_ExFunc.instFxAOE(_objGroundPfb.loaded, radius, targetPos);
                                        }

                                        var hasHit = false;
                                        skill.checkArea(role, skill.rRunData.getProp(eRoleSkillPropType.radius),
                                            targetPos, null,
                                            delegate(Game_Role hitOne, Game_Role[] hitList)
                                            {
                                                var skillDamageRate = skill.getOverlapDamage(hitList.Length);
                                                var offDir = hitOne.rTrans.position - targetPos;

                                                if (_hitPfb.loaded != null)
                                                    Game_ExFunc.instFxHit(_hitPfb.loaded, hitOne, role);

                                                var hasLocalHit = Game_RoleSkill.onHit(role, hitOne, skill,
                                                    skillDamageRate, offDir);
                                                if (!hasHit)
                                                {
                                                    hasHit = hasLocalHit;
                                                }
                                            });
                                        if (CommonCode.Ex.isNotNull(_flyEndFire))
                                        {
                                            hasHit = !_isIgnoreHit && hasHit;
                                            if (!hasHit)
                                                skill.fireEvts(_flyEndFire, role, null, skill, targetPos);
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        Debug.LogException(e);
                                    }
                                });
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            });
        }
    }
}
