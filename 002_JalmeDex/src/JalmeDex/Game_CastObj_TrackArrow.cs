/*
 * Drives a homing projectile that steers toward a target and hits it, then retargets while pierce
 * remains. onInit applies the size, pierce and divide settings. It then builds two closures,
 * attackFun (a hit sweep) and onTargetDied (handling a lost target), and passes them to
 * coTracking. coTracking turns, sweeps, moves and accelerates the projectile each frame. Both
 * closures and the coroutine share _target, _targetPos and rwCurPierce.
 */
using CommonCode;
using System;
using System.Collections;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// 火球追踪的实现,pierce->穿透,divide->分裂比率,size->尺寸比率
    /// </summary>
    public class Game_CastObj_TrackArrow : Game_CastObj
    {
        [SerializeField]
        private ValMinMax _flyInitSpeed;//飞行初始速度
        [SerializeField]
        private ValMinMax _flyAcceleration;//加速度
        [SerializeField]
        private ValMinMax _flyMaxSpeed;//飞行限制速度
        [SerializeField]
        private ValMinMax _rotationInit;//初始锁定速度
        [SerializeField]
        private ValMinMax _rotationAcceleration;//锁定加速度
        [SerializeField]
        private ValMinMax _rotationMax;//锁定速度
        [SerializeField]
        private ValMinMax _xOffset;//偏离x轴欧拉角
        [SerializeField]
        private ValMinMax _yOffset;//偏离y轴欧拉角
        [SerializeField]
        private float _checkSize = 0.2f;
        [SerializeField]
        private RefGameObject _tailFxPfb;
        [SerializeField]
        private RefGameObject _stackPfb;
        [SerializeField]
        private bool _targetNullDestroy;//无锁定目标时销毁

        /// <summary>
        /// _dir is the current flight direction and is not kept normalized. _targetPos is the last
        /// known aim point, used when the target is gone.
        /// </summary>
        private Vector3 _dir;
        private Vector3 _targetPos;

        /// <summary>
        /// Gathers enemies within the skill's attack distance of checkPos and picks one at random,
        /// excluding skipRole when one is given. The pick is then filtered through checkTarget. Any
        /// exception is logged and gives null.
        /// </summary>
        public Game_Role getTargetInNewRange(Vector3 checkPos, Game_Role skipRole = null)
        {
            try
            {
                float atkDis = _skill.getAtkDis();
                var solos = _skill.getTargetListByArea(_caster.getOppositeLayerE(), atkDis, checkPos);

                Game_Role hitOne = skipRole
                    ? CommonCode.Ex.randOther(skipRole, solos)
                    : solos.randGet();
                return checkTarget(hitOne);
            }
            catch (Exception e)
            {
                e.ToString().log();
            }

            return null;
        }

        private Game_Role checkTarget(Game_Role hitOne)
        {
            if (hitOne == null || hitOne.rIsAlive == false)
            {
                return null;
            }

            if (hitOne.rwStealth)
            {
                return null;
            }

            return hitOne;
        }

        public override void onInit()
        {
            if (_tailFxPfb.loaded != null)
            {
                var instObj = Instantiate(_skill.getRepFx(_tailFxPfb).loaded, rTrans);
                instObj.transform.localPosition = Vector3.zero;
            }

            // Slot 1 of the extra data carries a role to avoid. A split copy receives it and never
            // hits that role.
            Game_Role skipRole = _exData.getVal(1, (Game_Role)null);

            bool needDivide = false;
            int divideVal = _skill.rRunData.getPropInt(eRoleSkillPropType.divide);
            // A split copy that was aimed at the role it must skip picks a new random target
            // nearby.
            if (divideVal > 0 && skipRole != null)
            {
                needDivide = true;
                if (skipRole == _target)
                {
                    _target = getTargetInNewRange(_trans.position, skipRole);
                }
            }

            float sizeModifier = _skill.rRunData.getProp(eRoleSkillPropType.size);
            float speedModifier = _skill.rRunData.getProp(eRoleSkillPropType.speed_x);
            // Split copies start with zero pierce, so they stop after one hit.
            rwCurPierce = _skill.rRunData.getPropInt(eRoleSkillPropType.pierce);
            if (needDivide)
            {
                rwCurPierce = 0;
            }

            // Sweep width grows with the size property: 0.2 * (1 + 0.5) = 0.3. Split copies are
            // further scaled by the shared divide settings.
            float checkSize = _checkSize * (1 + sizeModifier);
            if (needDivide)
            {
                checkSize = checkSize * Vals.Inst._exVals._divideCheckSize;
            }

            float mulScale = 1 + sizeModifier;
            if (needDivide)
            {
                mulScale *= Vals.Inst._exVals._divideScale;
            }

            _trans.localScale *= mulScale;

            // Sweeps forward from the current position along _dir for flyLen, the distance about
            // to be travelled this frame. Only the current target counts, so other enemies in the
            // path are passed through.
            Action<float> attackFun = (float flyLen) =>
            {
                var solos = _skill.getTargetListByForward(_caster.getOppositeLayerE(),
                    _trans.position, checkSize,
                    _dir, flyLen);
                if (solos.Length > 0)
                {
                    foreach (var one in solos)
                    {
                        if (one == null)
                        {
                            continue;
                        }

                        if (one != _target)
                        {
                            continue;
                        }
                        
                        if (skipRole == one)
                        {
                            continue;
                        }

                        onHit(this, rTrans.position, one, _stackPfb);
                        // Pierce drops at most once per frame. The frame is recorded in
                        // lastHitFrame for the rIsNewHitFrame check.
                        if (rIsNewHitFrame)
                        {
                            rwCurPierce--;
                            lastHitFrame = Time.frameCount;
                        }

                        // With pierce 1, the first hit leaves 0 and retargets, and the second hit
                        // leaves -1 and destroys the projectile. With pierce 0, the first hit
                        // destroys it.
                        if (rwCurPierce >= 0)
                        {
                            Game_Role oldTarget = _target;
                            _target = getTargetInNewRange(rTrans.position, oldTarget);
                            if (_target == null)
                            {
                                Ex_GameObject.safeDestory(gameObject);
                                return;
                            }

                            _targetPos = _target.rHitPos;
                            return;
                        }
                        else
                        {
                            Ex_GameObject.safeDestory(gameObject);
                        }
                    }
                }
            };

            // Uses the same per-frame pierce counting as a hit. A lost target costs one pierce,
            // then either retargets anywhere within attack distance or ends and destroys the
            // projectile.
            Action onTargetDied = () =>
            {
                if (rIsNewHitFrame)
                {
                    rwCurPierce--;
                    lastHitFrame = Time.frameCount;
                }

                if (rwCurPierce >= 0)
                {
                    _target = getTargetInNewRange(rTrans.position);
                    if (_target == null)
                    {
                        onEnd(this, rTrans.position);
                        Ex_GameObject.safeDestory(gameObject);
                        return;
                    }

                    _targetPos = _target.rHitPos;
                }
                else
                {
                    onEnd(this, rTrans.position);
                    Ex_GameObject.safeDestory(gameObject);
                }
            };

            StartCoroutine(coTracking(attackFun, onTargetDied));
        }

        private IEnumerator coTracking(Action<float> attackFun, Action onTargetDied)
        {
            float flyVelocity = _flyInitSpeed.RandVal;
            float flyMaxSpeed = _flyMaxSpeed.RandVal;
            float flyAcceleration = _flyAcceleration.RandVal;
            float rotationInit = _rotationInit.RandVal;
            float rotationMax = _rotationMax.RandVal;
            float rotatinAcceleration = _rotationAcceleration.RandVal;

            // With no target, the projectile flies in the direction from extra-data slot 0 (right
            // by default) toward a point 30 units ahead.
            if (_target == null)
            {
                _dir = _exData.getVal(0, Vector3.right);
                _targetPos = rTrans.position + _dir * 30; //一直锁定这个方向直到撞到物体或者销毁
            }
            else
            {
                _dir = _caster.rwDir;
                _targetPos = _target.rHitPos;
            }

            // The launch direction is tilted toward straight up by a random fraction, then turned
            // left or right by a random yaw, so shots fan out before homing in.
            _dir = Vector3.Lerp(_dir, Vector3.up, _xOffset.RandVal);
            float yOffset = UnityEngine.Random.Range(0f, 1f) > 0.5f ? _yOffset.RandVal : -_yOffset.RandVal;
            _dir = Quaternion.Euler(0, yOffset, 0) * _dir.normalized;
            rTrans.right = _dir;

            while (true)
            {
                Vector3 curTargetPos = _targetPos;
                if (_caster == null || _caster.rIsAlive == false)
                {
                    onEnd(this, rTrans.position);
                    break;
                }

                if (_target == null || _target.rIsAlive == false ||
                    _target.rwFakeKill)
                {
                    // When the target is gone, the projectile keeps flying to the last aim point.
                    // onTargetDied runs only within 3 units of that point, or at once if
                    // _targetNullDestroy is set.
                    if ((curTargetPos - rTrans.position).sqrMagnitude < 3 * 3 || _targetNullDestroy)
                    {
                        onTargetDied?.Invoke();
                    }
                }
                else
                {
                    curTargetPos = _target.rHitPos;
                }

                Vector3 dirToTarget = curTargetPos - rTrans.position;
                //有角度误差才转
                if (Vector3.Angle(_dir.normalized, dirToTarget.normalized) > 3)
                {
                    _dir = Vector3.RotateTowards(_dir, dirToTarget, rotationInit * Glb.rGameDTime, 0);
                }

                float realSpeed = flyVelocity * Glb.rGameDTime;
                // The sweep runs before the move so it covers the stretch about to be travelled.
                attackFun.Invoke(realSpeed);
                rTrans.position += _dir.normalized * realSpeed;
                rTrans.right = _dir;

                // Speed and turn rate grow until they reach their maximums, and may overshoot by
                // one frame's increment.
                if (flyVelocity < flyMaxSpeed)
                {
                    flyVelocity += Glb.rGameDTime * flyAcceleration;
                }

                if (rotationInit < rotationMax)
                {
                    rotationInit += Glb.rGameDTime * rotatinAcceleration;
                }

                yield return null;
            }

            // Reached only through the break taken when the caster is gone or dead.
            Ex_GameObject.safeDestory(gameObject);
        }
    }
}
