/*
 * A homing arrow that sets off in a randomly skewed direction and then steers toward a target
 * every frame. Both its turn rate and its speed climb toward capped values during the flight.
 * coFly, started by the base class's Run, moves the arrow, and each frame onCheckHit sweeps the
 * step ahead, strikes only the current target and then picks a new one through OnCheckTarget.
 * _attackedRole is shared by onCheckHit and the CheckHitOne override, so roles already struck are
 * also left out of the base class's area search. When no target can be found and the skill
 * implements IRoleSkill_RecycleCast, the arrow is handed back to the skill and this flight
 * coroutine is stopped.
 */
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using UnityEngine;


namespace JalmeDex
{
    public class Game_CastObj_PhikarArrow : Game_CastObj_RecoveryArrow
    {
        //随机初始方向
        [SerializeField] private ValMinMax _randomStartDirX;
        //随机初始方向
        [SerializeField] private ValMinMax _randomStartDirY;
        //选中目标后的偏移后的转向角度
        [SerializeField] private ValMinMax _turningAngle;
        
        /// <summary>
        /// Cap for the turn rate; _addturningAngle is added per second until the cap is passed, so
        /// one step may overshoot it. The rate is fed to Vector3.RotateTowards, which reads it as
        /// radians per second.
        /// </summary>
        [SerializeField] private ValMinMax _turningAngleMax;
        
        [SerializeField] private ValMinMax _addturningAngle;
        
        /// <summary>
        /// Starting speed in units per second; the skill's speed_x prop is added to both this and
        /// _speedMax.
        /// </summary>
        [SerializeField] private ValMinMax _speed;
        
        [SerializeField] private ValMinMax _speedMax;
        
        [SerializeField] private ValMinMax _addSpeed;
        
        //距离碰撞大小
        [SerializeField] private float _checkSize = 0.2f;
        
        [SerializeField] private RefGameObject _stackPfb;
        /// <summary>
        /// Roles already struck in the current flight; cleared at the start of every coFly run.
        /// </summary>
        protected List<Game_Role> _attackedRole = new();
        protected override IEnumerator coFly()
        {
            // All random ranges are rolled once per flight, not per frame.
            _attackedRole.Clear();
            float curTurningAngle = _turningAngle.RandVal;
            float maxTurningAngle = _turningAngleMax.RandVal;
            float addTurningAngle = _addturningAngle.RandVal;
            float speed_x = Ex.getProp(_skill.rRunData, eRoleSkillPropType.speed_x, true);
            float curSpeed = _speed.RandVal + speed_x;
            float maxSpeed = _speedMax.RandVal + speed_x;
            float addSpeed = _addSpeed.RandVal;
            
            // A dead or fake-killed target is replaced by a random role in range before launch.
            if (_target == null || !_target.rIsAlive || _target.rwFakeKill)
            {
                _target = getTargetInNewRange(_trans.position);
            }

            Vector3 targetPos;
            if (_target == null)
            {
                // With no target, the heading comes from exData slot 0 (default right) and the
                // arrow aims at a point 30 units ahead.
                rwDir = _exData.getVal(0, Vector3.right);
                targetPos = rTrans.position + rwDir * 30;
            }
            else
            {
                // A normal cast starts from the caster's facing, while a recycle cast keeps its
                // current rwDir.
                if (!_isRecycleCast)
                {
                    rwDir = _caster.rwDir;
                }
                targetPos = _target.rHitPos;
            }
            
            

            // Lerp clamps t to 0..1, so a roll of 0 keeps the heading and 1 turns it fully to up.
            // The heading is then spun by ± the Y roll in degrees around the Y axis.
            rwDir = Vector3.Lerp(rwDir, Vector3.up, _randomStartDirX.RandVal); 
            float sign = (Random.Range(0f, 1f) > 0.5f ? 1f : -1f) * _randomStartDirY.RandVal;
            rwDir = Quaternion.Euler(0, sign, 0) * rwDir.normalized; //随机弹射方向
            rTrans.right = rwDir;
            
            while (true)
            {
                if (_caster == null || !_caster.rIsAlive)
                {
                    onEnd(this, rTrans.position);
                    break;
                }

                if (_target == null || !_target.rIsAlive || _target.rwFakeKill)
                {
                    // Without a live target, a new one is only sought once the arrow is within 3
                    // units of the aim point (3² = 9). If none is found, the aim point is pushed
                    // 30 units further along the heading so the arrow keeps flying.
                    if ((targetPos - rTrans.position).sqrMagnitude < 9)
                    {
                        OnCheckTarget();
                        if (_target == null)
                        {
                            targetPos = rTrans.position + rwDir * 30;
                        }
                    }
                }
                else
                {
                    targetPos = _target.rHitPos;
                }
                
                Vector3 dir = targetPos - rTrans.position; //当前飞行方向
                Vector3 forward = rwDir;
                float xWarp = Vector3.Angle(forward, dir);
                
                // Vector3.Angle gives degrees, so headings within 3° of the aim are left
                // unchanged.
                if (xWarp > 3)
                {
                    rwDir = Vector3.RotateTowards(rwDir, dir, curTurningAngle * Glb.rGameDTime, 0f);
                }

                // The hit sweep runs before the move, so it covers exactly the segment about to be
                // travelled.
                float len = curSpeed * Glb.rGameDTime;
                onCheckHit(len);
                rTrans.position += rwDir.normalized * len;
                rTrans.right = rwDir;
                

                if (curSpeed < maxSpeed)
                {
                    curSpeed += Glb.rGameDTime * addSpeed;
                }
                
                if (curTurningAngle < maxTurningAngle)
                {
                    curTurningAngle += Glb.rGameDTime * addTurningAngle;
                }

                yield return null;
            }
        }

        

        /// <summary>
        /// skipRole (exData slot 1) is the role a split arrow came from; it is never hit, and a
        /// split arrow aimed at it picks a new target first. Example: with _checkSize 0.2 and size
        /// 0.5, checkSize is 0.2 × 1.5 = 0.3 before the divide factor.
        /// </summary>
        public void onCheckHit(float len)
        {
            Game_Role skipRole = _exData.getVal<Game_Role>(1, null);
            bool divide = false;
            if (Ex.getPropInt(_skill.rRunData, eRoleSkillPropType.divide) > 0 && skipRole != null)
            {
                divide = true;
                if (skipRole == _target)
                {
                    _target = getTargetInNewRange(_trans.position, skipRole);
                }
            }
            
            float size = Ex.getProp(_skill.rRunData, eRoleSkillPropType.size);
            float checkSize = _checkSize  * (1 + size);
            if (divide)
            {
                checkSize *= Vals.Inst._exVals._divideCheckSize;
            }
            Game_Role[] arr = _skill.getTargetListByForward(Game_ExFunc.getOppositeLayerE(_caster), _trans.position, checkSize, rwDir, len);
            if (arr.Length > 0)
            {
                for (int i = 0; i < arr.Length; i++)
                {
                    Game_Role hitOne = arr[i];
                    if (_attackedRole.Contains(hitOne)) continue;
                    // Only the current target counts; other roles in the sweep are flown through.
                    if (hitOne == null || hitOne != _target || skipRole == hitOne) continue;
                    onHit(this, rTrans.position, hitOne, _stackPfb);
                    _attackedRole.Add(hitOne);
                    // Pierce drops at most once per hit frame, and the arrow is destroyed once
                    // pierce goes below zero.
                    if (rIsNewHitFrame)
                    {
                        rwCurPierce--;
                        lastHitFrame = Time.frameCount;
                    }
                    if (rwCurPierce < 0)
                    {
                        endFxAndDestroy();
                        return;
                    }
                }

                // Any non-empty sweep re-picks the target, so after a hit the arrow turns to
                // another role.
                OnCheckTarget(skipRole);
            }
        }

        /// <summary>
        /// Keeps roles already struck out of getTargetInNewRange's area search.
        /// </summary>
        protected override bool CheckHitOne(Game_Role hitOne)
        {
            return !_attackedRole.Contains(hitOne);
        }

        /// <summary>
        /// Ends the arrow when pierce is spent; otherwise it picks a random role in range. A pick
        /// equal to skipRole leaves the old _target in place, while a null pick with no skipRole
        /// clears it.
        /// </summary>
        public void OnCheckTarget(Game_Role skipRole = null)
        {
            if (rwCurPierce < 0)
            {
                onEnd(this, rTrans.position);
                endFxAndDestroy();
                return;
            }
            Game_Role target = getTargetInNewRange(rTrans.position, skipRole);
            if (skipRole == null || skipRole != target)
            {
                _target = target;
            }

            // No enemy left: the skill may take the arrow back, and this flight is stopped so the
            // two do not both drive it.
            if (_target == null)
            {
                //没有敌人再释放回旋箭到自己
                var recycleCast = _skill as IRoleSkill_RecycleCast;
                if (recycleCast != null)
                {
                    recycleCast.RecycleCast(this);
                    if (_coFly != null)
                    {
                        StopCoroutine(_coFly);
                    }
                }
            }
        }
    }
}
