/*
 * A moving whirlwind advances along its right vector, slides along walls, and steers back toward
 * the nearest standable grid when it leaves the map. On each check interval it force-freezes the
 * opposing roles within its radius. Each role it grabs is driven by its own coroutine, which
 * circles the role around the moving centre while it rises and then hovers. The coroutine ends
 * when the whirlwind ends, the role leaves _hitList or the role dies; the role is then thrown with
 * a fly freeze and takes overlap damage plus time-based force damage. Start sets the lifetime and
 * ResetCast restores state for reuse.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using UnityEngine;
using XftWeapon;

namespace JalmeDex
{
    public class Game_CastObj_DarkTornado_Legacy : Game_CastObj  // 黑暗旋风
    {
        [SerializeField] private bool _fitTerrain;
        /// <summary>
        /// Lifetime in seconds. A negative value runs without end, while a value near zero leaves
        /// _realTime unset, so the end branch runs at once.
        /// </summary>
        [SerializeField] private float _time = 5;
        [SerializeField] private float _checkInv = 0.5f;
        /// <summary>
        /// _xPower and _zPower scale the x and z components of the final throw direction.
        /// </summary>
        [SerializeField] private float _xPower = 10;
        [SerializeField] private float _zPower = 10;
        /// <summary>
        /// When set, the check interval is also divided by the caster's attack speed.
        /// </summary>
        [SerializeField] private bool _useRoleAtkSpd;
        [SerializeField] private float _moveSpeed;
        
        [Header("---Rotation Config---")]
        [SerializeField] private float _rotateSpeed;
        [SerializeField] private float _rotateHeight;
        [SerializeField] private float _riseSpeed;
        [SerializeField] private float _fallDuration;
        [SerializeField] private Game_RoleSkillEvt_CamShakeCfg _shakeCfg;
        [SerializeField] private ValMinMax _hoverHeightOffset;   //停留时的高度浮动
        [SerializeField] private float _hoverSpeed;
        
        /// <summary>
        /// Number of roles grabbed so far. It is passed to getOverlapDamage and reset only by
        /// ResetCast.
        /// </summary>
        private int _monNum;
        /// <summary>
        /// Roles currently under control. A role's coroutine keeps running only while the role is
        /// in this list, and the fly callback removes it after dealing damage.
        /// </summary>
        private List<Game_Role> _hitList = new List<Game_Role>();
        private float _realTime;

        private float _timeStamp;
        private float _checkTimeStamp;
        
        private bool _eternity;
        private bool isEnd;

        private Vector3 resPos;
        private Tuple<Vector3, Vector3> info;

        private float _radius;
        private eLayer _checkLayer;
        /// <summary>
        /// -1 means the unscaled interval has not been saved yet. The first onInit stores it so
        /// ResetCast can undo the divisions; otherwise each reuse would shrink the interval again.
        /// </summary>
        private float _origCheckInv = -1f;
        
        public override void onInit()
        {
            if(_caster == null || _trans == null) return;
            // Sets the facing; movement later follows rTrans.right.
            rTrans.right = _exData.getVal(0, _caster.rwDir);
            
            if (_origCheckInv < 0) _origCheckInv = _checkInv;
            if (_fitTerrain)
            {
                _trans.position = Game_ExFunc.fitOnTerrain(_trans.position, _trans.position.y);
            }
            
            // The skill radius drives both the visual scale and the hit radius.
            _radius = _skill.rRunData.getProp(eRoleSkillPropType.radius);
            _trans.localScale = Vector3.one * _radius;
            _checkLayer = Game_ExFunc.getOppositeLayerE(_caster);
            if (_useRoleAtkSpd)
            {
                // Example: 0.5 s with an attack speed of 2 and an animation scale of 1 becomes
                // 0.25 s; the result is then floored at 0.1 s.
                float atkSpd = Ex.getProp(_caster.getFData(), eRolePropType.atkSpd, _caster);
                _checkInv /= atkSpd;
            }
            
            _skill.calculateSkillSpd();
            _checkInv /= _skill.getAniScale();
            _checkInv = CommonCode.Ex.max(_checkInv, 0.1f);
        }

        public void Start()
        {
            if (_time > 0.001f)
            {
                _realTime = _time;
            }
            else if(_time < 0)
            {
                _eternity = true;
            }
            
            isEnd = false;
            _timeStamp = 0;
        }

        public override void ResetCast()
        {
            base.ResetCast();
            _hitList.Clear();
            _monNum = 0;
            // Undoes the speed divisions from the previous onInit; clearing isEnd and the timers
            // makes Update move and check again.
            if (_origCheckInv > 0) _checkInv = _origCheckInv;
            isEnd = false;
            _timeStamp = 0;
            _checkTimeStamp = 0;
        }

        private void Update()
        {
            if (isEnd) return;
            
            if (_timeStamp < _realTime || _eternity)   //运动状态
            {
                _timeStamp += Glb.rGameDTime;
                if (_moveSpeed > 0)
                {
                    // With no stand grid underneath, the whirlwind heads horizontally toward the
                    // closest grid centre. If no map is near, the frame returns early and skips
                    // the hit check.
                    if (Game_TileMap.getStandGrid(_trans.position) == null)   //出界处理（寻回合理位置）
                    {
                        Game_TileMap tileMap = Game_TileMap.getCloseMap(_trans.position);
                        if(tileMap == null) return;
                        Vector3 dir = tileMap.getClosetStandGrid(_trans.position).rCenterPos - _trans.position;
                        dir.y = 0;
                        resPos = _trans.position + dir.normalized * _moveSpeed * Glb.rGameDTime;
                    }
                    else    //常态处理（碰壁检查）
                    {
                        resPos = _trans.position + rTrans.right * _moveSpeed * Glb.rGameDTime;
                        // A blocked step is replaced by the wall-slide result, which also turns
                        // the facing along the wall.
                        if (!Game_ExFunc.checkStandPosValid(resPos))
                        {
                            info = Game_ExFunc.moveWithWall(_trans.position, rTrans.right, _moveSpeed*Glb.rGameDTime);
                            if (info != null)
                            {
                                resPos = info.Item1;
                                rTrans.right = info.Item2;
                            }
                        }
                    }
                    _trans.position = resPos;
                }
                
                //轮巡检查
                if (_checkTimeStamp > 0)
                {
                    _checkTimeStamp -= Glb.rGameDTime;
                    // While counting down, this return ends the frame after the movement step.
                    return;
                }

                _checkTimeStamp = CommonCode.Ex.max(_checkInv, 0.1f);
                hitCheck();
            }
            else   //结束状态
            {
                onEndDestroy(this, _trans.position);
                isEnd = true;
            }
        }

        private void hitCheck()
        {
            if(_caster == null) return;
            // A global stop flag for damage also suppresses grabbing.
            if (Game_GlbRtData._gStopCalDamage) return;

            Vector3 centerPos = Game_ExFunc.fitOnTerrain(_trans.position);
            Game_Role[] targets = _skill.getTargetListByArea(_checkLayer, _radius, centerPos);
            if (targets.Length != 0)
            {
                foreach (Game_Role target in targets)
                {
                    // Roles that are already frozen by any effect are skipped.
                    if(target == null || !target.rIsAlive || target.rFreezeStatus != eRoleFreezeType.none) continue;
                    target.freeze(_skill, eRoleFreezeType.forceEx, true, this);
                    // freeze may hand control to another affector, so only roles whose affector
                    // became this object are controlled.
                    if (target.rForceAffector == this)
                    {
                        // The list check keeps a role from being grabbed twice.
                        if (!_hitList.Contains(target))
                        {
                            _hitList.Add(target);
                            Glb.startCo(controlRole(target));
                            _monNum++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 对怪物目标的关键逻辑
        /// </summary>
        /// <param name="hitOne"></param>
        private IEnumerator controlRole(Game_Role hitOne)
        {
            hitOne.changeAni(hitOne.getBaseAni(eAniTypeBase.hitFly), true);
            float forceTime = 0f;
            Vector3 centerPos = Game_ExFunc.fitOnTerrain(_trans.position);
            Vector3 hitPos = hitOne.transform.position;
            
            // The orbit radius uses the full 3D distance, including any height difference.
            float rotateRadius = (centerPos - hitPos).magnitude;
            float x, z;
            Vector3 v = hitPos - centerPos;
            v.y = 0;
            // Vector3.Angle returns 0 to 180°, so points with smaller z are mirrored. For v =
            // (0,0,-1), 90° becomes 270°, and cos/sin then reproduce the starting point.
            float initDegree = Vector3.Angle(Vector3.right, v);
            if (hitPos.z < centerPos.z) initDegree = 360 - initDegree;

            float newY = hitPos.y;
            float changeAngle = 0;
            bool getHeightPoint = false;
            bool hoverUp = true;
            
            Vector3 lastPosition = hitPos;
            while (!isEnd && _hitList.Contains(hitOne) && hitOne && hitOne.rIsAlive)
            {
                centerPos = Game_ExFunc.fitOnTerrain(_trans.position);
                forceTime += Glb.rGameDTime;
                // The orbit angle grows by _rotateSpeed degrees per game second.
                changeAngle += _rotateSpeed * Glb.rGameDTime;

                x = rotateRadius * Mathf.Cos((changeAngle + initDegree) * Mathf.Deg2Rad) + centerPos.x;
                z = rotateRadius * Mathf.Sin((changeAngle + initDegree) * Mathf.Deg2Rad) + centerPos.z;

                // Once the role is above _rotateHeight, getHeightPoint stays true and the height
                // bobs between _rotateHeight plus the min and max offsets at _hoverSpeed. Before
                // that, the role rises at _riseSpeed.
                if (newY > _rotateHeight) getHeightPoint = true;
                if (getHeightPoint)
                {
                    if (hoverUp)
                    {
                        if (newY > _rotateHeight + _hoverHeightOffset._max)
                        {
                            hoverUp = false;
                        }
                        else
                        {
                            newY += _hoverSpeed * Glb.rGameDTime;
                        }
                    }
                    else
                    {
                        if (newY < _rotateHeight + _hoverHeightOffset._min)
                        {
                            hoverUp = true;
                        }
                        else
                        {
                            newY -= _hoverSpeed * Glb.rGameDTime;
                        }
                    }
                }
                else
                {
                    newY += _riseSpeed * Glb.rGameDTime;
                }
                
                // The orbit radius drifts toward half the whirlwind radius at 1 unit per second.
                // With a radius of 4 and a start of 3, it shrinks to about 2 and then oscillates
                // around it.
                if (rotateRadius > _radius / 2)
                {
                    rotateRadius -= Glb.rGameDTime;
                }
                else
                {
                    rotateRadius += Glb.rGameDTime;
                }

                // The previous position is kept so the final throw can follow the last frame's
                // motion.
                lastPosition = hitOne.transform.position;
                hitPos = new Vector3(x, newY, z);
                Vector3 dir = hitPos - lastPosition;
                // Each step is run through wall sliding from the role's current position, so a
                // role is not placed inside geometry.
                Tuple<Vector3, Vector3> res = Game_ExFunc.moveWithWall(lastPosition, dir.normalized, dir.magnitude);
                if (res != null) hitPos = res.Item1;
                hitOne.transform.position = hitPos;
                
                yield return null;
            }

            if (hitOne != null) //结束并击飞
            {
                hitOne.freeze(_skill, eRoleFreezeType.forceEx, false, this);
                // Fall time scales with current height. With _fallDuration 1, a height of 3 and
                // _rotateHeight 2, it is 1.5 s.
                float falltime = _fallDuration * (hitPos.y / _rotateHeight);
                // Normalising happens before y is zeroed, so the horizontal part can be shorter
                // than 1 before the powers scale it.
                Vector3 xzDir = (hitPos - lastPosition);
                xzDir = xzDir.normalized;
                xzDir.x *= _xPower;
                xzDir.z *= _zPower;
                xzDir.y = 0;
                hitOne.freeze(_skill, eRoleFreezeType.fly, true, xzDir, falltime, 0f, true, new Action(() =>    //击飞开始
                {
                    // Inside the callback given to the fly freeze, a role whose terrain position
                    // is not standable is snapped to the closest stand grid centre.
                    if(!Game_ExFunc.checkStandPosValid(Game_ExFunc.fitOnTerrain(hitOne.rTrans.position)))
                    {
                        Game_TileMap closeMap = Game_TileMap.getCloseMap(hitOne.rTrans.position);
                        if (closeMap != null)
                        {
                            Vector3 targetPos = closeMap.getClosetStandGrid(hitOne.rTrans.position).rCenterPos;
                            hitOne.rTrans.position = targetPos;
                        }
                    }
                    // Unity's null check on a destroyed whirlwind. In that case no damage is dealt
                    // and the role stays in _hitList.
                    if (this != null)   //除非子弹提前被摧毁，否则计算伤害
                    {
                        // Damage is the overlap damage for the total grabbed count plus force
                        // damage that grows with the time held.
                        float dmg = _skill.getOverlapDamage(_monNum) + calculateForceDamage_x(forceTime);
                        Game_RoleSkill.onHit(_caster, hitOne, _skill, dmg);
                        _hitList.Remove(hitOne);
                    }
                }), false);
            }
        }

        private float calculateForceDamage_x(float time)
        {
            float dPer = Ex.getProp(_skill.rRunData, eRoleSkillPropType.forceDamage_x);
            if (dPer < 0.001f) return 0;  // 如果没有这个属性，就不参与计算
            // Example: a rate of 10 held for 3 s gives 30, unless the global cap is lower.
            return CommonCode.Ex.min(dPer * time, (float)Vals.Inst._exVals._forceDamage_xMax);
        }
    }
}
