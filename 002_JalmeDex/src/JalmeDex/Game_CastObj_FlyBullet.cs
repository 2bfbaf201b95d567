/*
 * Drives a homing bullet that chases one locked enemy role, damages only that role, and on each
 * counted hit either spends a pierce and retargets or is destroyed. onInit sets the pierce count
 * and scales the bullet and its detection radius from the skill's size and divide values. It then
 * builds two closures and hands them to coTracking, which steers, accelerates and moves the bullet
 * every frame. attackFun sweeps ahead for the locked target. onTargetDied runs once that target is
 * gone and the bullet is near its last aim point. The lock dictionary and sort list are shared
 * with the cast event and are edited in place by unlockTarget.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using CommonCode;

namespace JalmeDex
{
public class Game_CastObj_FlyBullet : Game_CastObj
{
    /// <summary>
    /// Radius of the forward sweep; onInit multiplies it by (1 + size), so 0.2 with size 0.5 gives
    /// 0.3.
    /// </summary>
    [SerializeField] private float		_checkSize		= 0.2f; //对角色检测半径

    //-------------------------------------------
    [SerializeField] private ValMinMax	_flyInitSpeed	= null; //近似飞行速度
    /// <summary>
    /// Each ValMinMax here is rolled once per bullet through RandVal at the start of coTracking;
    /// speed grows by this acceleration per second until it reaches or passes the max.
    /// </summary>
    [SerializeField] private ValMinMax	_flyAcceleration=null;
    [SerializeField] private ValMinMax	_flyMaxSpeed	= null;

    /// <summary>
    /// Turn rate, fed to Vector3.RotateTowards as radians per second, growing by the acceleration
    /// until it reaches the max.
    /// </summary>
    [SerializeField] private ValMinMax	_rotationInit	= null;
    [SerializeField] private ValMinMax	_rotationAcceleration=null;
    [SerializeField] private ValMinMax	_rotationMax	= null;

    /// <summary>
    /// _xOffset is a Lerp factor that tilts the launch direction toward world up; _yOffset is a yaw
    /// in degrees applied with a random sign.
    /// </summary>
    [SerializeField] private ValMinMax	_xOffset		= null;
    [SerializeField] private ValMinMax	_yOffset		= null;

    [SerializeField] private RefGameObject _tailFxPfb	= null; //拖尾

    /// <summary>
    /// Remaining lock count per role, shared with the cast event; the dictionary and _sortList must
    /// be assigned before the first hit, since unlockTarget dereferences both.
    /// </summary>
    Dictionary<Game_Role, int> _targetDict; //剩余锁定
    List<Game_Role> _sortList; //这些数据会进行修改,子弹维护好他们

    Game_RoleSkillEvt_CastFlyBullet	_castEvt;
    Vector3                         _dir;
    Vector3 _targetPos;

    #region 外设属性
    public Dictionary<Game_Role, int> wTargetDict { set { _targetDict = value; } }
    public List<Game_Role> wSortList              { set { _sortList = value; } }

    public Game_RoleSkillEvt_CastFlyBullet          wCastEvt            { set { _castEvt = value; } }
    #endregion
    /// <summary>
    /// Does nothing for roles absent from the dictionary. A destroyed or dead role is dropped from
    /// both collections; otherwise its lock count drops by one, clamped at zero, so 1 becomes 0 and
    /// 0 stays 0.
    /// </summary>
    void unlockTarget(Game_Role target)
    {
        //锁定数--
        if (_targetDict.ContainsKey(target))
        {
            //判断是否有失效
            if (target == null || !target.rIsAlive)
            {
                _targetDict.Remove(target);
                _sortList  .Remove(target);
                return;
            }

            //普通锁定数--操作
            _targetDict[target] = (_targetDict[target] - 1).max(0);
        }
    }
	
    public override void onInit()
    {
        if (_tailFxPfb.loaded != null)
        {
            // The tail effect is parented to the bullet at local zero so it follows the bullet.
            GameObject go = GameObject.Instantiate(_skill.getRepFx(_tailFxPfb).loaded, rTrans);
            go.transform.localPosition = Vector3.zero;
        }
        Game_Role c             = _exData.getVal<Game_Role>(1);
        bool      forceDivide   = false;
        // Divide mode applies only when the divide value is positive and slot 1 of the extra data
        // holds a role.
        if (Ex.getPropInt(_skill.rRunData, eRoleSkillPropType.divide, true)>0 && c!=null)
        {
            forceDivide = true;
        }

        float size = Ex.getProp(_skill.rRunData, eRoleSkillPropType.size, true); //半径=size
        float speed_x = Ex.getProp(_skill.rRunData, eRoleSkillPropType.speed_x, true); //速度=speed_x
        rwCurPierce = Ex.getPropInt(_skill.rRunData, eRoleSkillPropType.pierce, true); //穿透次数,如果有裂变,增加的穿透次数就失效了

        if (forceDivide)
        {
            // With pierce at 0, the first counted hit takes it to -1 and destroys the bullet.
            rwCurPierce = 0;//分裂子弹强制为0
        }
        float checkSize = _checkSize * (1f + size); //乘上技能buff
        if (forceDivide)
        {
            checkSize *= Vals.Inst._exVals._divideCheckSize;
        }
        float myScale = 1f + size;
        if (forceDivide)
        {
            myScale *= Vals.Inst._exVals._divideScale;
        }
        // Scale is multiplied rather than set, so the prefab's own scale is kept; size 0.5 gives
        // 1.5 times.
        _trans.localScale *= myScale;
        Action<float> attackFun = (flyLen) =>
        {
            // Sweeps from the current position along _dir for exactly the distance about to be
            // flown this frame, so a fast bullet cannot step past its target.
            Game_Role[] roles = _skill.getTargetListByForward(Game_ExFunc.getOppositeLayerE(_caster), _trans.position, checkSize, _dir, flyLen);
            if (roles.Length != 0)
            {
                foreach (Game_Role role in roles)
                {
                    //当发现了目标
                    if (role == null) continue;
                    //子弹只能打锁定目标
                    if (role != _target) continue;
                    //碰撞回调
                    onHit(this, rTrans.position, role, null);
                    //减穿透
                    if (rIsNewHitFrame)
                    {
                        // A pierce is spent only when rIsNewHitFrame is true, and lastHitFrame
                        // then records the current frame.
                        rwCurPierce--;
                        lastHitFrame = Time.frameCount;
                    }
                    
                    //如果没有穿透
                    if (rwCurPierce < 0)
                    {
                        Ex_GameObject.safeDestory(gameObject);
                        continue;
                    }
                    //如果有穿透,转换目标
                    var nowTarget = _target;
                    // The just-hit role is kept in nowTarget so that lockTarget and the range
                    // search can be given it after it is unlocked.
                    unlockTarget(_target);
                    _target = _castEvt.lockTarget(nowTarget);
                    //如果不存在
                    if (!_target)
                    {
                        // Falls back to a range search around the bullet when the cast event
                        // cannot lock another role.
                        _target = _castEvt.getTargetInNewRange(rTrans.position, nowTarget);
                        if (!_target)
                        {
                            //释放
                            Ex_GameObject.safeDestory(gameObject);
                            break;
                        }
                    }
                    _targetPos = _target.rHitPos;
                    // Returning here ends the sweep once a new target is chosen, so this path
                    // handles at most one hit per frame.
                    return;
                }
            }
        };
        // Treats a vanished target as a hit: it spends a pierce on a new hit frame, then ends or
        // picks any target in range. Unlike the hit path, it reports onEnd before destroying.
        Action onTargetDied = () =>
        {
            //击中
            if (rIsNewHitFrame)
            {
                rwCurPierce--;
                lastHitFrame = Time.frameCount;
            }
            
            //如果没有穿透 或者 有穿透,且只剩漫无目标的了
            if (rwCurPierce < 0)
            {
                onEnd(this, rTrans.position, null, null);
                Ex_GameObject.safeDestory(gameObject);
                return;
            }

            //换目标
            _target = _castEvt.getTargetInNewRange(rTrans.position, null);
            if (!_target)
            {
                //释放
                onEnd(this, rTrans.position, null, null);
                Ex_GameObject.safeDestory(gameObject);
                return;
            }
            _targetPos = _target.rHitPos;
        };
        StartCoroutine(coTracking(attackFun, onTargetDied));
    }

    /// <summary>
    /// Runs for the bullet's whole life. It rolls the motion values, sets the launch heading, then
    /// each frame refreshes the aim point, steers, sweeps with attackFun, moves and accelerates.
    /// </summary>
    IEnumerator coTracking(Action<float> attackFun, Action onTargetDied)
    {
        float flyVelocity      = _flyInitSpeed  .RandVal; //初始 飞行速度
        float flyMaxSpeed      = _flyMaxSpeed   .RandVal; //飞行最大速度
        float flyAcceleration  = _flyAcceleration.RandVal; //飞行加速度

        float rotationInit     = _rotationInit  .RandVal; //初始转向速度
        float rotationMax      = _rotationMax   .RandVal; //转向最大速度
        float rotatinAcceleration = _rotationAcceleration.RandVal; //转向加速度

        //判定发射目标
        if (_target == null)
        {
            // Without a target, the bullet flies along the direction in slot 0 of the extra data,
            // default right, aiming 30 units ahead so steering keeps it straight.
            _dir = _exData.getVal(0, Vector3.right);
            _targetPos = rTrans.position + _dir*30;
        }
        else
        {
            // With a target, it launches along the caster's facing and curves in toward the hit
            // position.
            _dir = _caster.rwDir;
            _targetPos = _target.rHitPos;
        }
        //引入偏移
        _dir = Vector3.Lerp(_dir, Vector3.up, _xOffset.RandVal);
        //随机角度 左右
        float yVal = ((UnityEngine.Random.Range(0f, 1f) > 0.5f ? 1f : -1f) * _yOffset.RandVal);
        // Yaws the heading around world Y by yVal degrees; the sign comes from a coin flip, so the
        // spread is symmetric.
        _dir = Quaternion.Euler(0, yVal, 0) * _dir.normalized;
        rTrans.right = _dir;
        
        while (true)
        {
            // Starts from the last stored aim point, which is replaced by the live hit position
            // only while the target is valid, so a dead target's last position keeps drawing the
            // bullet in.
            Vector3 targetPos = _targetPos;
            //发射人死亡,结束
            if (_caster == null || !_caster.rIsAlive)
            {
                onEnd(this, rTrans.position, null, null);
                break;
            }
            //目标死亡,更换目标
            if (_target == null || !_target.rIsAlive || _target.rwFakeKill)
            {
                // Compares squared lengths against 3 * 3, so retargeting waits until the bullet is
                // within 3 units of that point.
                if((targetPos- rTrans.position).sqrMagnitude < 3 * 3)
                    onTargetDied?.Invoke();
            }
            else
            {
                targetPos = _target.rHitPos;
            }
            //计算追踪方向
            Vector3 trackDir = targetPos - rTrans.position;

            // Headings already within 3 degrees of the track are left as they are.
            if (Vector3.Angle(_dir.normalized, trackDir.normalized) > 3)
            {
                // Turns at most rotationInit * dt radians per frame; a magnitude delta of 0 keeps
                // the vector's length.
                _dir = Vector3.RotateTowards(_dir, trackDir, rotationInit * Glb.rGameDTime, 0);
            }
            //计算飞行移动
            float flyLen = flyVelocity * Glb.rGameDTime;
            // The hit sweep runs before the move and uses the same frame distance.
            attackFun.Invoke(flyLen);
            rTrans.position += (_dir.normalized * flyLen);
            rTrans.right = _dir;

            //计算飞行速度
            if (flyVelocity < flyMaxSpeed)
            {
                // For example, a speed of 10 with acceleration 20 at dt 0.1 rises by 2 per frame
                // and can overshoot the max by one step.
                flyVelocity += Glb.rGameDTime * flyAcceleration;
            }

            //计算转向速度
            if (rotationInit < rotationMax)
            {
                rotationInit += Glb.rGameDTime * rotatinAcceleration;
            }
            yield return null;
        }
        // Reached only through the break taken when the caster is dead or gone.
        Ex_GameObject.safeDestory(gameObject);
    }
}
}
