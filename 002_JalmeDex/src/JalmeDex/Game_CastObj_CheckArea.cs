using System;
using System.Collections.Generic;
using UnityEngine;
using CommonCode;

namespace JalmeDex
{
    /// <summary>
    /// Zone that lasts a set, random or endless time and hits every enemy within the skill radius
    /// at fixed check intervals, optionally skipping an inner ring.
    /// </summary>
    public class Game_CastObj_CheckArea : Game_CastObj
    {
        //re: last time
        [SerializeField]
        protected float _time = 5;
        //re: the check time stamp interval
        [SerializeField]
        protected float _checkInv = 0.5f;
        //re： whether to add check to hit interval during multi-hit
        [SerializeField]
        protected bool _isCheckHitInv = false;
        //re: Does not hit the diameter of the circle, suitable for the mind body
        [SerializeField]
        private float _ringInner;
        //re: target instantiation
        [SerializeField]
        protected bool _warpToTarget = false;
        //re: is fit to terrain
        [SerializeField]
        protected bool _fitTerrain;
        //re:random time
        [SerializeField]
        protected ValMinMax _randomTime;
        //re: true will set to the skill range size.
        [SerializeField]
        protected bool _isAOEFx = false;
        //re: 是否参考角色攻击速度
        [SerializeField]
        private bool _useRoleAtkSpd = false;
        //re: Whether the caster is deleted or not will enter the castObj,
        //re: this point is dead and deleted immediately.
        [SerializeField]
        protected bool _bindCaster;
        //re： Whether the skill object will enter the castObj, which will be deleted immediately once it is dead.
        [SerializeField]
        protected bool _bindSkill = false;
        //re: when hit play or pause the effect
        [SerializeField]
        protected bool _isHitPlayFx = false;
        //re: delay the first check by one check interval
        [SerializeField]
        protected bool _firstReset = false;

        private Game_Fx fx;

        /// <summary>
        /// A missing caster or transform skips all setup, including the attack speed scaling and
        /// the first-check delay.
        /// </summary>
        public override void onInit()
        {

            if (_caster == null || _trans == null)
            {
                return;
            }

            if (_warpToTarget && _target)
            {
                _trans.position = _target.rTrans.position;
            }
            if (_fitTerrain)
            {
                _trans.position = _trans.position.fitOnTerrain(_trans.position.y);
            }

            if (_isAOEFx)
            {//设置大小
                _trans.localScale = Vector3.one * _skill.rRunData.getProp(eRoleSkillPropType.radius);
            }
            if (_useRoleAtkSpd)
            {
                float atkSpd = _caster.getFData().getProp(eRolePropType.atkSpd, _caster);
                // Attack speed 2 halves the interval: 0.5 becomes 0.25.
                _checkInv /= atkSpd;
            }

            // The interval never goes below 0.1 seconds, even after attack speed scaling.
            _checkInv = _checkInv.max(0.1f);

            if (_isHitPlayFx)
            {
                Game_Fx fx = gameObject.GetComponent<Game_Fx>();
                if (fx != null)
                {
                    fx.playOrPause(false);
                }
            }

            if (_firstReset)
                _checkTimeStamp = _checkInv;
        }

        #region 动态修改
        public float getRadius()
        {
            return _skill.rRunData.getProp(eRoleSkillPropType.radius);
        }

        public void setRealTime(float duration)
        {
            _realTime = duration;
        }
        #endregion

        /// <summary>
        /// the time value, the count value accumlate
        /// </summary>
        protected float _realTime = 0;
        protected float _timeStamp = 0;
        /// <summary>
        /// the interval check time stamp
        /// </summary>
        protected float _checkTimeStamp = 0;
        /// <summary>
        /// whether it is a finite or infinite value
        /// </summary>
        protected bool _eternity = false;
        /// <summary>
        /// whether it is ended or not
        /// </summary>
        protected bool isEnd = false;
        /// <summary>
        /// A _time above 0.001 is used directly, a negative one lasts forever, and anything from 0
        /// to 0.001 draws from _randomTime. It runs after onInit, so it overwrites any earlier
        /// setRealTime call.
        /// </summary>
        public void Start()
        {
            //re: the timestamp detection
            if (_time > 0.001f)
            {
                _realTime = _time;
            }
            else if (_time < 0)
            {//re: the negative value, infinity duration time.
                _eternity = true;
            }
            else
            {//re: 0, random time value duration
                _realTime = _randomTime.RandVal;
            }
            isEnd = false;
            _timeStamp = 0;
        }


        void Update()
        {
            if (isEnd) return;
            if (fx == null)
            {
                fx = this.gameObject.GetComponent<Game_Fx>();
            }
            // A bound caster or skill that is gone ends the zone at once without calling onEnd.
            if ((_bindCaster && (_caster == null || !_caster.rIsAlive)) ||
                (_bindSkill&&_skill==null))
            {
                //正常状态应该为删除此特效并设置gameObject无效，触发粒子播放完成后删除粒子脚本
                if (fx != null)
                {
                    fx.end();
                }
                else
                {
                    gameObject.safeDestory();
                }
                isEnd = true;
                return;
            }

            if (_timeStamp < _realTime || _eternity)
            {
                _timeStamp += Glb.rGameDTime;
                // The countdown drains first, so a check happens only once it reaches zero or
                // below.
                if (_checkTimeStamp > 0)
                {//re: checking detection takes the stamp to do the subtraction
                    _checkTimeStamp -= Glb.rGameDTime;
                    return;
                }

                // Without hit-interval mode the timer restarts on every check. In that mode it
                // restarts only when something was hit, so an empty zone checks every frame.
                if (!_isCheckHitInv)
                {
                    _checkTimeStamp = _checkInv.max(0.1f);
                }

                hitCheck();

                if (_isHitPlayFx && fx != null)
                {
                    fx.playOrPause(true);
                }
            }
            else
            {//re:over time end
                if (_trans != null)
                {
                    onEnd(this, _trans.position);
                }
                if (fx != null)
                {
                    fx.end();
                }
                else
                {
                    gameObject.safeDestory();
                }
                isEnd = true;
            }
        }

        /// <summary>
        /// A list shared by all instances and reused to avoid allocation; it is cleared after use,
        /// so checks must not overlap.
        /// </summary>
        private static List<Game_Role> _result;
        private void hitCheck()
        {
            if (_caster == null)
                return;

            //re: size is added to the skill attack radius
            float radius = _skill.rRunData.getProp(eRoleSkillPropType.radius);

            //re: the fit radius is recalculated
            float innerRadius = radius * _ringInner;
            float innerRadius2 = innerRadius * innerRadius;

            //re: check position x, y detect
            Vector3 checkPos = _trans.position.fitOnTerrain(float.MinValue);

            eLayer checkLayer = _caster.getOppositeLayerE();

            _skill.getTargetListByAreaNonAlloc(ref _result, checkLayer, radius, checkPos);
            var ret = _result;
            var hited = false;

            if (ret.Count > 0)
            {
                // The damage scale depends on how many targets are in range, including those later
                // skipped by the inner ring.
                float scaleFactor = _skill != null ? _skill.getOverlapDamage(ret.Count) : 0f;

                foreach (var role in ret)
                {
                    var result = role;
                    if (result == null || !result.rIsAlive)
                        continue;
                    // The ring only applies above 0.1. With radius 4 and ratio 0.5, targets closer
                    // than 2 on the ground plane are skipped.
                    if (_ringInner > 0.1f)//公式环
                    {
                        Vector3 disVec = result.rTrans.position - checkPos;
                        disVec.y = 0;//无视高度
                        if (disVec.sqrMagnitude < innerRadius2)
                        {
                            continue;//不考虑结果
                        }
                    }
                    onHit(this, result.rHitPos, result, null, scaleFactor);
                    hited = true;
                }
                _result.Clear();
            }
            //re: add check to hit time
            if (_isCheckHitInv && hited)
                _checkTimeStamp = _checkInv.max(0.1f);
        }
    }
}
