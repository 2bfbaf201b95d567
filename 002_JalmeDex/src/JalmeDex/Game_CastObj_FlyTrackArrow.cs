/*
 * Fires a homing arrow that steers toward the level's player, sweeps ahead of itself each frame
 * and spends pierce on hits. onInit reads skill properties, replaces the target with the level's
 * player and builds two closures. One checks for hits along each frame's step; the other handles
 * reaching the spot where a dead target was. It then starts coTracking, which owns the frame loop:
 * it picks the aim point, turns the direction, calls the hit closure with the step length, then
 * moves. The loop ends when the lifetime runs out or the caster is gone, and selfEnd runs after
 * it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;
using CommonCode;

namespace JalmeDex
{
    /// <summary>
    /// 追踪箭雨
    /// </summary>
    public class Game_CastObj_FlyTrackArrow : Game_CastObj
    {
        [SerializeField] float _flySpeed;
        [SerializeField] float _rotationSpeed;
        [SerializeField] float _lifeTime;
        [SerializeField] float _checkSize = 0.2f;
        [SerializeField, HeaderAttribute("以下子弹石柱专用配置")]
        bool _checkAlly = false;
        [SerializeField]
        CommonCode.RefGameObject _delAllyBuff;
        [SerializeField]
        float _delBuffInv = 5f;
        float _lifeStamp = 0;
        Vector3 _dir;
        Vector3 _targetPos;

        public override void onInit()
        {
            _lifeStamp = 0;

            Game_Role skipRole = _exData.getVal<Game_Role>(1, null);
            bool divide = false;
            if (_skill.rRunData.getPropInt(eRoleSkillPropType.divide) > 0 && skipRole != null)
            {
                divide = true;
            }
            float size = _skill.rRunData.getProp(eRoleSkillPropType.size);
            float speedFac = _skill.rRunData.getProp(eRoleSkillPropType.speed_x);
            rwCurPierce = _skill.rRunData.getPropInt(eRoleSkillPropType.pierce);
            // Divided copies get no pierce, so their first hit on the target ends them.
            if (divide)
            {
                rwCurPierce = 0;
            }
            float checkSize = _checkSize * (1 + size);
            if (divide)
            {
                checkSize *= Vals.Inst._exVals._divideCheckSize;
            }
            float scale = 1 + size;
            if (divide)
            {
                scale *= Vals.Inst._exVals._divideScale;
            }
            _trans.localScale *= scale;

            // Whatever target init supplied is replaced here, so the hits below only ever count
            // against the level's player.
            _target = Game_Level.rwInst.rPlayer;

            Action<float> attackFun = (flyLen) =>
            {
                // Ally mode, for the bullet-pillar setup. When the arrow touches a living ally
                // other than the caster, that ally becomes immune to the caster, the configured
                // buff is stripped and the arrow is ended. The immunity is removed after
                // _delBuffInv seconds if the ally still exists.
                if(_checkAlly)
                {
                    Game_Role[] allys = _skill.getTargetListByForward(
                        Game_ExFunc.getSelfLayerE(_caster),
                        _trans.position,
                        checkSize,
                        _dir,
                        flyLen, true);
                    if (allys.Length != 0)
                    {
                        for (int i = 0; i < allys.Length; i++)
                        {
                            Game_Role target = allys[i];
                            if(target == null || target == _caster || target.rIsAlive == false)
                            {
                                continue;
                            }
                            target.addImmuneRole(_caster);
                            if(_delAllyBuff.loaded)
                            {
                                target.delBuff(_delAllyBuff.rResName);
                            }
                            Glb.startCo(Ex.delayCallAbs(_delBuffInv, () => {
                                if (target)
                                {
                                    target.removeImmuneRole(_caster);
                                }
                            }));
                            Ex_GameObject.safeDestory(gameObject);
                        }
                    }
                }
                Game_Role[] targets = _skill.getTargetListByForward(
                    Game_ExFunc.getOppositeLayerE(_caster),
                    _trans.position,
                    checkSize,
                    _dir,
                    flyLen, true);
                if (targets.Length != 0)
                {
                    for (int i = 0; i < targets.Length; i++)
                    {
                        Game_Role target = targets[i];
                        if (target == null)
                        {
                            continue;
                        }
                        // Other opposite-layer roles in the sweep are passed over; only the
                        // tracked target can be hit.
                        if (target != _target)
                        {
                            continue;
                        }

                        onHit(this, rTrans.position, target);
                        // Pierce drops at most once per frame. With pierce 1, the first hit leaves
                        // 0 and the arrow keeps flying, and a hit on a later frame takes it to -1
                        // and ends it.
                        if (rIsNewHitFrame)
                        {
                            rwCurPierce--;
                            lastHitFrame = Time.frameCount;
                        }
                        if (rwCurPierce < 0)
                        {
                            Ex_GameObject.safeDestory(gameObject);
                        }
                        else
                        {
                            if (_target == null)
                            {
                                Ex_GameObject.safeDestory(gameObject);
                                return;
                            }

                            // If the arrow survives, the aim point is refreshed to the target's
                            // current hit position and the rest of the list is skipped.
                            _targetPos = _target.rHitPos;
                            break;
                        }
                    }
                }
            };

            // coTracking calls this on every frame that the target is dead, fake-killed or missing
            // while the arrow is within 3 units of the last aim point. It spends pierce the same
            // way a hit does. It ends the arrow when pierce runs out or the target no longer
            // exists, and otherwise re-aims at the target's hit position.
            Action onTargetDied = () =>
            {
                if (rIsNewHitFrame)
                {
                    rwCurPierce--;
                    lastHitFrame = Time.frameCount;
                }
                if (rwCurPierce < 0)
                {
                    onEnd(this, rTrans.position, null, null, 0);
                    Ex_GameObject.safeDestory(gameObject);
                    return;
                }
                else
                {
                    if (_target == null)
                    {
                        onEnd(this, rTrans.position, null, null, 0);
                        Ex_GameObject.safeDestory(gameObject);
                        return;
                    }
                }

                // Only reached while pierce is left and the target still exists.
                _targetPos = _target.rHitPos;
            };

            StartCoroutine(coTracking(attackFun, onTargetDied));
        }

        IEnumerator coTracking(Action<float> attackFun, Action onTargetDied)
        {
            float flyVelocity = _flySpeed;
            float rotationInit = _rotationSpeed;
            // With no target, the arrow heads along the extra-data direction (default right)
            // toward a point 30 units ahead. Otherwise it starts along the caster's facing and
            // aims at the target.
            if(_target == null)
            {
                _dir = _exData.getVal<Vector3>(0, Vector3.right);
                _targetPos = rTrans.position + _dir * 30;
            }
            else
            {
                _dir = _caster.rwDir;
                _targetPos = _target.rHitPos;
            }
            rTrans.right = _dir;

            // _lifeStamp counts game time and the check uses <=, so the arrow lives about
            // _lifeTime seconds plus one frame.
            while (_lifeStamp <= _lifeTime)
            {
                _lifeStamp += Glb.rGameDTime;

                Vector3 targetPos = _targetPos;
                if (_caster == null || _caster.rIsAlive == false)
                {
                    onEnd(this, rTrans.position, null, null, 0);
                    break;
                }
                // While the target is unusable, the arrow keeps steering to the last stored aim
                // point instead of the target's position.
                if (_target == null || _target.rIsAlive == false || _target.rwFakeKill)
                {
                    // Comparing the squared distance against 3 × 3 avoids a square root; the
                    // radius is 3 units.
                    if ((targetPos - rTrans.position).sqrMagnitude < 3f * 3f)
                    {
                        if (onTargetDied != null)
                        {
                            onTargetDied();
                        }
                    }
                }
                else
                {
                    targetPos = _target.rHitPos;
                }

                Vector3 targetDir = (targetPos - rTrans.position);
                float angle = Vector3.Angle(_dir.normalized, targetDir.normalized);
                // Angles of 3 degrees or less are left alone. Vector3.RotateTowards takes radians,
                // so _rotationSpeed is in radians per second. With maxMagnitudeDelta 0 the
                // direction keeps its length.
                if (angle > 3f)
                {
                    // 以RotationSpeed的速度接近目标
                    _dir = Vector3.RotateTowards(_dir, targetDir, rotationInit * Glb.rGameDTime, 0);
                }

                // Hits are checked along the step before the move, so a target in the path is
                // found before the arrow passes it. At speed 20 and a 0.02 s frame, the sweep and
                // the move are both 0.4 units.
                float deltaLen = flyVelocity * Glb.rGameDTime;
                attackFun(deltaLen);

                rTrans.position += _dir.normalized * deltaLen;
                rTrans.right = _dir;

                yield return null;
            }

            selfEnd();
        }
    }
}
