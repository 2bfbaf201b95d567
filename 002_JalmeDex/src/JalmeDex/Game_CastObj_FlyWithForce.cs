/*
 * Flies a projectile in a straight, level line and drags every role it catches along with it, then
 * throws them upward when the flight ends. onInit sets position, size and duration and starts a
 * linear tween whose value is unused. The tween only acts as a per-frame timer lasting flyTimec,
 * while each step moves by speed times frame time. Each step sweeps for opposite-layer roles,
 * freezes them under this object's force, checks scene colliders and wall bounces, moves, and
 * pulls captured roles toward it. Completion, whether by time or by hitting an obstacle, releases
 * the captured roles at the final ground point, spawns the end effect and destroys the object.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using CommonCode;
namespace JalmeDex
{
    /// <summary>
    /// 有牵引力的飞行物，必定击飞
    /// </summary>
    public class Game_CastObj_FlyWithForce : Game_CastObj
    {
        [SerializeField] float _checkInv = 0.5f;
        [SerializeField] float _flySpeed = 100f;
        [SerializeField] float _checkSize = 3f;
        [SerializeField] float _flyHeight = 1.5f;
        [SerializeField] RefGameObject _fxOnEnd;
        float _forceDamage_x;
        /// <summary>
        /// Roles currently being dragged. A role joins only when its force affector is this object,
        /// and every later step visits it until completion.
        /// </summary>
        List<Game_Role> _timeDic = new List<Game_Role>();
        /// <summary>
        /// Time of each role's last recorded contact, measured in the flight's own moveTime;
        /// checkHit uses it.
        /// </summary>
        Dictionary<Game_Role, float> _hitList = new Dictionary<Game_Role, float>(8);

        public override void onInit()
        {
            // Moves the start point through findMovePos, using the caster's position, before
            // anything else reads it.
            _trans.position = Game_ExFunc.findMovePos(_trans.position, _caster.rTrans.position);
            _forceDamage_x = _skill.rRunData.getProp(eRoleSkillPropType.forceDamage_x);

            Vector3 dir = _exData.getVal<Vector3>(0, Vector3.up);
            // Height is dropped and the direction normalised so the flight is level and each step
            // covers exactly deltaLen.
            dir.y = 0;
            dir.Normalize();
            rTrans.right = dir;
            float size = _skill.rRunData.getProp(eRoleSkillPropType.size);
            float speedFac = _skill.rRunData.getProp(eRoleSkillPropType.speed_x);
            float flyLen = _skill.getFlyDis();
            Game_Role skipRole = _exData.getVal<Game_Role>(1, null);
            bool divide = false;
            if (_skill.rRunData.getPropInt(eRoleSkillPropType.divide) > 0 && skipRole != null)
            {
                divide = true;
            }
            float checkSize = _checkSize * (1 + size);
            if (divide)
            {
                checkSize *= Vals.Inst._exVals._divideCheckSize;
            }
            float speedFactor = 1 + speedFac;
            float scale = 1 + size;
            if (divide)
            {
                scale *= Vals.Inst._exVals._divideScale;
            }
            _trans.localScale *= scale;
            // This duration lets the per-step motion cover flyLen: flyLen 30, _flySpeed 100 and
            // speed_x 0.5 give 30 / 150 = 0.2 s.
            float flyTimec = flyLen / (_flySpeed * (1 + speedFac));
            Tweener lifeTween = null;
            eLayer checkLayer = Game_ExFunc.getOppositeLayerE(_caster);
            Vector3 lastPos = _trans.position + Vector3.up * _flyHeight;
            float moveTime = 0;
            lifeTween = DOTween.To(() => { return 0f; }, (val) =>
            {
                moveTime += Glb.rGameDTime;
                float deltaLen = _flySpeed * speedFactor * Glb.rGameDTime;
                Vector3 deltaOff = dir * deltaLen;

                Vector3 movePos = _trans.position + deltaOff;
                movePos = movePos.fitOnTerrain();

                // 不会检测被穿过的目标
                Game_Role[] targets = _skill.getTargetListByForward(
                    checkLayer,
                    _trans.position,
                    checkSize,
                    dir,
                    deltaLen,
                    true);

                // 检测障碍
                RaycastHit[] hitList = Physics.SphereCastAll(_trans.position, checkSize,
                    dir, deltaLen, eLayer.scene.toBit());

                if (targets.Length != 0)
                {
                    foreach (var target in targets)
                    {
                        if (target == null || !target.rIsAlive)
                        {
                            continue;
                        }
                        checkHit(target, moveTime);
                        target.freeze(_skill, eRoleFreezeType.forceEx, true, this);
                        // The freeze call decides the affector. Only roles that now report this
                        // object are added, once each, and switched to the hit-fly animation.
                        if (target.rForceAffector == (object)this && !_timeDic.Contains(target))
                        {
                            _timeDic.Add(target);
                            target.changeAni(target.getBaseAni(eAniTypeBase.hitFly), true, true);
                        }
                    }
                }

                if (hitList.Length != 0)
                {
                    foreach (var hit in hitList)
                    {
                        // Scene colliders tagged as terrain do not stop the flight. Any other
                        // scene hit reports onHit at the contact point, or at the object's
                        // position when Unity reports a zero point, as it does for colliders
                        // already overlapping at the start of the cast.
                        if (hit.collider.gameObject.tag != eTag.col_terrain.ToString())
                        {
                            Vector3 hitPos =
                                hit.point == Vector3.zero ? rTrans.position : hit.point;
                            onHit(this, hitPos, null);
                            if (lifeTween != null)
                            {
                                // Complete runs OnComplete right away, so captured roles are
                                // released at this step's position.
                                lifeTween.Complete();
                            }
                            return;
                        }
                    }
                }

                rTrans.right = dir;

                // 检查反弹：如果在有效地砖上，则无事发生；否则则需要修正飞行轨迹
                Game_TileMap.getStandGrid(movePos);
                // When the next point is not a valid standing spot, moveWithWall supplies a new
                // position and facing. If it returns null, the step is skipped and the object
                // stays where it is this frame.
                if (!Game_ExFunc.checkStandPosValid(movePos))
                {
                    // 是否需要反弹
                    var r = Game_ExFunc.moveWithWall(
                        _trans.position, rTrans.right, deltaLen);
                    if (r == null)
                    {
                        return;
                    }
                    movePos = r.Item1;
                    rTrans.right = r.Item2;
                }

                // The flight height is added back after the ground fit, and lastPos keeps this
                // raised point for the landing.
                movePos.y += _flyHeight;
                _trans.position = movePos;
                lastPos = movePos;

                foreach (var target in _timeDic)
                {
                    if (target == null || !target.rIsAlive) {
                        continue;
                    }
                    if (target.rwFakeKill) { continue; }

                    // Keeps 90% of each dragged role's offset, so a role 5 units away ends the
                    // step 4.5 units away. Dead or fake-killed roles are not pulled.
                    Vector3 targetPos = movePos + (target.rTrans.position - movePos) * 0.9f;
                    target.rTrans.position = Game_ExFunc.fitOnTerrainNear(targetPos);
                }
            }, 1f, flyTimec)
                .SetEase(Ease.Linear)
                .OnComplete(() =>
                {
                    // The landing point is the last raised position lowered by the flight height.
                    // Each captured role is placed there, has its force freeze released, gets an
                    // upward fly freeze and is hit once more.
                    lastPos.y -= _flyHeight;
                    foreach (var target in _timeDic)
                    {
                        if (target == null || !target.rIsAlive) { continue; }
                        if (target.rwFakeKill) { continue; }

                        // 还原位置
                        target.rTrans.position = lastPos;
                        // 还原动画表现
                        target.freeze(_skill, eRoleFreezeType.forceEx, false, this);
                        target.freeze(_skill, eRoleFreezeType.fly, true, Vector3.up, 0.2f);
                        onHit(this, transform.position, target);
                    }
                    Instantiate(_fxOnEnd.loaded, _trans.position, Quaternion.identity);

                    if (this != null)
                    {
                        Ex_GameObject.safeDestory(gameObject);
                    }
                });
            rLifeTweenList.Add(lifeTween);
        }

        /// <summary>
        /// First contact only records the time and deals no hit. Later contacts hit only once more
        /// than _checkInv has passed since the last recorded one. With _checkInv 0.5 and first
        /// contact at 0.1 s, the first hit lands on the first step after 0.6 s, and each later hit
        /// comes at least 0.5 s after the one before.
        /// </summary>
        private void checkHit(Game_Role target, float currTime)
        {
            if (_hitList.ContainsKey(target))
            {
                if (currTime - _hitList[target] > _checkInv)
                {
                    _hitList[target] = currTime;
                    onHit(this, base.transform.position, target);
                }
            }
            else
            {
                _hitList.Add(target, currTime);
            }
        }
    }
}
