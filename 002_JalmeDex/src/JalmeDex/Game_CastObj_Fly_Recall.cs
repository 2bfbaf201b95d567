/*
 * Sends a projectile back toward its caster, accelerating each frame and hitting each enemy on the
 * way at most once until its pierce count is used up. onInit sets size, sweep width and pierce
 * from skill props and builds attackFun. coTracking calls attackFun every frame with the step
 * length before moving. The flight ends when the projectile is within the caster's collision size,
 * when the caster dies or is gone, or when pierce drops below zero.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using CommonCode;

namespace JalmeDex
{
    public class Game_CastObj_Fly_Recall : Game_CastObj
    {
        [SerializeField] private ValMinMax _flyInitSpeed;//飞行速度
        [SerializeField] private ValMinMax _flyAcceleration;//飞行加速度
        [SerializeField] private ValMinMax _flyMaxSpeed;//飞行最大速度                                

        /// <summary>
        /// At zero or less the shrink-out is skipped and the object ends at once on arrival.
        /// </summary>
        [SerializeField] private float _scaleFadeTime = 0;

        [SerializeField] private float _checkSize = 0.2f;
        [SerializeField] private float _delayTime = 0.3f;

        private Vector3 _dir;

        /// <summary>
        /// Holds the roles already struck during this flight, so a role the projectile keeps
        /// overlapping is hit only once.
        /// </summary>
        private List<Game_Role> _hitList = new List<Game_Role>();

        public override void onInit()
        {
            var skipRole = _exData.getVal<Game_Role>(1);
            bool muliModel = false;
            if (_skill.rRunData.getPropInt(eRoleSkillPropType.divide) > 0 && skipRole != null)
                muliModel = true;

            var size = _skill.rRunData.getProp(eRoleSkillPropType.size);
            var speed = _skill.rRunData.getProp(eRoleSkillPropType.speed_x);
            rwCurPierce = _skill.rRunData.getPropInt(eRoleSkillPropType.pierce);
            // Divide mode zeroes pierce, so the first hit ends the projectile.
            if (muliModel)
                rwCurPierce = 0;

            var checkSize = _checkSize * (1 + size);
            if (muliModel)
                checkSize = checkSize * Vals.Inst._exVals._divideCheckSize;
            var scale = 1 + size;
            if (muliModel)
                scale = scale * Vals.Inst._exVals._divideScale;
            _trans.localScale *= scale;

            var checkLayer = _caster.getOppositeLayerE();
            float moveTime = 0f;
            // Pierce counts the remaining extra hits: with pierce 2 the count goes 2, 1, 0, -1, so
            // the third hit destroys the object and the break skips any later targets.
            System.Action<float> attackFun = flyLen =>
            {
                var targetArray = _skill.getTargetListByForward(checkLayer, _trans.position, checkSize, _dir, flyLen);
                moveTime += Glb.rGameDTime;
                foreach (Game_Role target in targetArray)
                {
                    if (rwCurPierce < 0)
                        break;
                    if (target == skipRole) continue;
                    if (target == null) continue;
                    if (!target.rIsAlive) continue;
                    if (_hitList.Contains(target)) continue;
                    _hitList.Add(target);
                    onHit(this, _trans.position, target);
                    rwCurPierce -= 1;
                    if (rwCurPierce < 0)
                    {
                        endFx(false);
                        Ex_GameObject.safeDestory(gameObject);
                    }
                }
            };

            StartCoroutine(coTracking(attackFun));
        }

        IEnumerator coTracking(System.Action<float> attackFun)
        {
            // Speed, speed cap and acceleration are each rolled once per flight from their ranges.
            float flyVelocity = _flyInitSpeed.RandVal;
            float flyMaxSpeed = _flyMaxSpeed.RandVal;
            float flyAcceleration = _flyAcceleration.RandVal;

            _dir = _caster.rHitPos - rTrans.position;

            rTrans.right = _dir;
            // Faces the caster and holds still for _delayTime before homing starts.
            yield return new WaitForSeconds(_delayTime);
            while (this && _caster)
            {
                if (Vector3.Distance(rTrans.position, _caster.rHitPos) <= _caster.rMisc._colSize)
                {
                    break;
                }
                if (!_caster.rIsAlive)
                {
                    break;
                }
                // The direction is recomputed every frame, so the projectile follows a moving
                // caster.
                _dir = _caster.rHitPos - rTrans.position;
                var flyLen = flyVelocity * Glb.rGameDTime;
                // The sweep runs before the position update and covers the segment the projectile
                // is about to travel.
                attackFun(flyLen);
                rTrans.position += _dir.normalized * flyLen;

                rTrans.right = _dir;

                // Acceleration applies only while speed is below the cap, so the last step can
                // pass it: speed 9, cap 10, acceleration 20 and delta 0.1 give 11, after which
                // speed stays fixed.
                if (flyVelocity < flyMaxSpeed)
                {
                    flyVelocity += Glb.rGameDTime * flyAcceleration;
                }
                yield return null;
            }

            if (_scaleFadeTime > 0 && _trans != null)
            {
                // Shrinks the object to zero, then calls selfEnd and onEnd and destroys it.
                _trans.DOScale(0, _scaleFadeTime).OnComplete(() =>
                {
                    selfEnd();
                    onEnd(this, rTrans.position);
                    Ex_GameObject.safeDestory(gameObject);
                });
            }
            else
            {
                onEnd(this, rTrans.position);
                Ex_GameObject.safeDestory(gameObject);
            }
        }


    }
}
