/*
 * Applies and releases crowd-control on a role and handles the movement helpers around it.
 * freeze() checks a request against the active control level, the per-type ignore window, immunity
 * and a random resistance roll. On success it stops the current action and, for push and fly,
 * starts a coroutine that drives position through a DOTween tween. _curFreezeStatus, _coFreeze and
 * _tweenFly are shared by freeze, clearFreeze and the coroutines, which reset the status when they
 * end. Other members keep summoned roles keyed by equipment id, compute move speed and facing or
 * angle checks, store string-keyed role flags and forward text to the role's status UI.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using System.Linq;
using Spine;
using DG.Tweening;
using System;
using Spine.Unity;

namespace JalmeDex
{
    /// <summary>
    /// 角色类
    /// </summary>
    public partial class Game_Role : Game_Cell
    {
        // 冻结方法
        public void freeze(Game_RoleSkill skill, eRoleFreezeType newFreezeType, bool bActive, params object[] data)
        {
            // A role that is immortal but not deathless takes no control of any kind, including
            // releases.
            if (!_misc._isDeathless && _misc._isImmortal)
            {
                return;
            }

            // While rwFakeKill is set, only a call with no skill or with a skill cast by this role
            // itself gets through.
            if (rwFakeKill)
            {
                if (skill && skill.rRole != this)
                {
                    return;
                }
            }

            // Only activations are blocked during a forced action; releases still run so an active
            // state can be cleared.
            if (bActive && _actionSkill && _actionSkill._forceAction)
            {
                return;
            }

            // Slot 5 of data is the resist flag, defaulting to true. When it is false the push and
            // fly rolls can never resist. In the fly branch the same slot is also read as
            // useBlast, and the forceEx branch reads its flag from slot 1 instead.
            var resist = CommonCode.Ex.getVal(data, 5, true);
            if (newFreezeType == eRoleFreezeType.selfFreeeze)
            {
                // The comparisons below treat eRoleFreezeType as a ranking. A request is refused
                // while a higher-ranked state is active, so selfFreeeze yields to everything above
                // it.
                if (_curFreezeStatus > eRoleFreezeType.selfFreeeze)
                {
                    return;
                }
                if (bActive)
                {
                    _curFreezeStatus = eRoleFreezeType.selfFreeeze;
                }
                else
                {
                    // Releasing selfFreeeze also clears any buff subtype and calls changeAni with
                    // an empty name.
                    _curFreezeStatus = eRoleFreezeType.none;
                    _freezeBuffType = eRoleFreezeBuffType.none;
                    changeAni("");
                }
            }
            else if (newFreezeType == eRoleFreezeType.buff)
            {
                // A buff cannot replace a state ranked above buff, such as an active push or fly.
                if (_curFreezeStatus > eRoleFreezeType.buff)
                {
                    return;
                }

                if (bActive)
                {
                    actionStop();
                    // Slot 0 of data names the buff. Only "frozen", "yun" and "daduan" set a
                    // subtype. Any other name still enters the buff state but leaves
                    // _freezeBuffType as it was.
                    var buffType = CommonCode.Ex.getVal(data, 0, string.Empty);
                    if (buffType == "frozen")
                    {
                        var curAni = rCurAniTrack;
                        // Freezing pauses the current animation track by setting its TimeScale to
                        // zero. This only happens when the track is playing forward at a positive
                        // speed.
                        if (curAni != null && curAni.TimeScale > 0.0f)
                        {
                            curAni.TimeScale = 0.0f;
                        }
                        _freezeBuffType = eRoleFreezeBuffType.frozen;
                    }
                    else if (buffType == "yun")
                    {
                        _freezeBuffType = eRoleFreezeBuffType.faint;
                        // The faint animation plays only if the skeleton defines an animation with
                        // that exact name. Otherwise only the subtype flag changes.
                        if (_ani._comp.skeleton.Data.FindAnimation(buffType) != null)
                        {
                            changeAni(buffType);
                        }
                    }
                    else if (buffType == "daduan")
                    {
                        _freezeBuffType = eRoleFreezeBuffType.daduan;
                        // As with "yun", the animation change depends on the skeleton having a
                        // clip with the buff's name.
                        if (_ani._comp.skeleton.Data.FindAnimation(buffType) != null)
                        {
                            changeAni(buffType);
                        }
                    }
                    _curFreezeStatus = eRoleFreezeType.buff;

                    // The caster is told the control landed. A buff has no resistance roll, so
                    // activation always reports success.
                    if (skill && skill.rRole)
                    {
                        skill.rRole.notify("msg_on_controlSuccess", skill.rRole, this, skill, newFreezeType);
                    }
                }
                else
                {
                    // A release only takes effect when the role is at buff level or lower. Ending
                    // a buff therefore never cancels a push, fly or forceEx that started after it.
                    if (_curFreezeStatus <= eRoleFreezeType.buff)
                    {
                        _curFreezeStatus = eRoleFreezeType.none;
                        _freezeBuffType = eRoleFreezeBuffType.none;
                        changeAni("");
                    }
                }
            }
            else if (newFreezeType == eRoleFreezeType.push)
            {
                // A push is refused once the role is at fly level or higher. It can replace an
                // earlier push or buff.
                if (_curFreezeStatus >= eRoleFreezeType.fly)
                {
                    return;
                }

                // For the ignore window after a successful resist, further pushes are dropped
                // without notifying the caster.
                if (checkFreezeIgnore(eRoleFreezeIgoreType.push))
                {
                    return;
                }

                // 忽略BUFF
                var ignoreProp = 0.0f;
                if (skill != null)
                {
                    // The penetration value is summed from the skill's run data and the caster's
                    // own property. It is then subtracted from the target's resist chance below.
                    ignoreProp = skill.rRunData.getProp(eRoleSkillPropType.ignoreHitPushResist, true);
                }
                var ignorePusher = skill != null && skill.rRole != null ? skill.rRole.getFData().getProp(eRolePropType.ignoreHitPushResist, skill.rRole) : 0;
                ignoreProp += ignorePusher;

                // Immunity is checked before the roll. It reports failure to the caster but does
                // not start an ignore window.
                if (getFData().getPropBool(eRolePropType.immuneToPush))
                {
                    Game_ExFunc.popHintMsg("hint_immuneHitPush", rHitPos, default(Color), default(Vector3), this);
                    rEvtManager.onResistSuccess(eRolePropType.resistHitPush);

                    if (skill && skill.rRole)
                    {
                        skill.rRole.notify("msg_on_controlFaild", skill.rRole, this, skill, newFreezeType, eRoleFreezeBuffType.none);
                    }
                    return;
                }

                // 计算抵抗概率
                var checkProp = CommonCode.Ex.rand(0.0f, 1.0f);
                var commonProp = getFData().getProp(eRolePropType.resistHitPush, this);
                // Example: resistHitPush 0.6 and combined ignore 0.25 give a threshold of 0.35. A
                // roll of 0.2 resists and a roll of 0.5 applies the push. Dead roles and calls
                // with the resist flag off always take the push.
                if (this.rIsAlive && resist && checkProp < (commonProp - ignoreProp))
                {
                    Game_ExFunc.popHintMsg("hint_resistHitPush", rHitPos, default(Color), default(Vector3), this);
                    rEvtManager.onResistSuccess(eRolePropType.resistHitPush);

                    if (skill && skill.rRole)
                    {
                        skill.rRole.notify("msg_on_controlFaild", skill.rRole, this, skill, newFreezeType, eRoleFreezeBuffType.none);
                    }
                    // Only a successful roll starts the ignore window, which checkFreezeIgnore
                    // then reads.
                    stampFreezeIgnore(eRoleFreezeIgoreType.push);
                }
                else
                {
                    // A failed resist is reported even when bActive is false. Movement itself only
                    // starts when bActive is true.
                    rEvtManager.onResistFailed(eRolePropType.resistHitPush);
                    if (skill && skill.rRole)
                    {
                        skill.rRole.notify("msg_on_controlSuccess", skill.rRole, this, skill, newFreezeType);
                    }
                    if (bActive)
                    {
                        actionStop();
                        // Slot 0 is the force vector, defaulting to the reverse of the current
                        // facing. Slot 1 is the push duration, defaulting to 1.
                        var hitForce = CommonCode.Ex.getVal(data, 0, -rwDir);
                        var jzlLast = CommonCode.Ex.getVal(data, 1, 1.0f);
                        var vehicle = hitForce;
                        vehicle.y = 0;
                        // The role turns to face against the horizontal push direction. The
                        // vertical part of the force is ignored for facing.
                        this.rwDir = -vehicle.normalized;

                        // Any running push or fly coroutine and its tween are stopped first, so
                        // the previous tween no longer writes the position.
                        if (_coFreeze != null)
                        {
                            clearFreeze();
                        }
                        if (rwStandGrid != null)
                        {
                            // The stand grid is released only if this role is the object
                            // registered on it.
                            if (rwStandGrid.rwObj == this)
                            {
                                rwStandGrid.rwObj = null;
                            }
                        }

                        // The coroutine is stored in _coFreeze so clearFreeze can stop it. The
                        // coroutine sets the status back to none when it finishes.
                        StartCoroutine(_coFreeze = coFreezePush(hitForce, jzlLast, skill));
                        _curFreezeStatus = eRoleFreezeType.push;
                    }
                }
            }
            else if (newFreezeType == eRoleFreezeType.fly)
            {
                // Fly is refused only by forceEx or anything ranked above it, so it can replace an
                // active push or buff.
                if (_curFreezeStatus >= eRoleFreezeType.forceEx)
                {
                    return;
                }

                if (checkFreezeIgnore(eRoleFreezeIgoreType.fly))
                {
                    return;
                }

                // Fly needs a skill. A null skill returns before immunity or resistance is checked
                // and sends no notification.
                if (skill == null)
                {
                    return;
                }

                // 忽略BUFF
                var ignoreProp = 0.0f;
                if (skill != null)
                {
                    ignoreProp = skill.rRunData.getProp(eRoleSkillPropType.ignoreHitFlyResist, true);
                }
                var ignorePusher = skill.rRole != null ? skill.rRole.getFData().getProp(eRolePropType.ignoreHitFlyResist, skill.rRole) : 0;
                ignoreProp += ignorePusher;

                // A blast, flagged in slot 5, bypasses immunity but still goes through the
                // resistance roll.
                var useBlast = CommonCode.Ex.getVal(data, 5, false);

                if (!useBlast && getFData().getPropBool(eRolePropType.immuneToFly))
                {
                    Game_ExFunc.popHintMsg("hint_immuneHitFly", rHitPos, default(Color), default(Vector3), this);
                    rEvtManager.onResistSuccess(eRolePropType.resistHitFly);
                    if (skill && skill.rRole)
                    {
                        skill.rRole.notify("msg_on_controlFaild", skill.rRole, this, skill, newFreezeType, eRoleFreezeBuffType.none);
                    }
                    return;
                }

                // 计算抵抗概率
                var checkProp = CommonCode.Ex.rand(0.0f, 1.0f);
                var commonProp = getFData().getProp(eRolePropType.resistHitFly, this);
                if (this.rIsAlive && resist && checkProp < (commonProp - ignoreProp))
                {
                    Game_ExFunc.popHintMsg("hint_resistHitFly", rHitPos, default(Color), default(Vector3), this);
                    rEvtManager.onResistSuccess(eRolePropType.resistHitFly);
                    if (skill && skill.rRole)
                    {
                        skill.rRole.notify("msg_on_controlFaild", skill.rRole, this, skill, newFreezeType, eRoleFreezeBuffType.none);
                    }
                    stampFreezeIgnore(eRoleFreezeIgoreType.fly);
                }
                else
                {
                    rEvtManager.onResistFailed(eRolePropType.resistHitFly);
                    if (skill && skill.rRole)
                    {
                        skill.rRole.notify("msg_on_controlSuccess", skill.rRole, this, skill, newFreezeType);
                    }
                    if (bActive)
                    {
                        // Fly data slots: 0 is the force, defaulting to straight up; 1 is the
                        // duration; 2 is the slide length, where the default of -1 means no slide;
                        // 3 is the stop-action flag; 4 is a callback run on landing.
                        var jzlLast = CommonCode.Ex.getVal(data, 1, 1.0f);
                        var slip = CommonCode.Ex.getVal(data, 2, -1.0f);
                        var stopAction = CommonCode.Ex.getVal(data, 3, true);
                        var onHitGround = CommonCode.Ex.getVal<Action>(data, 4, null);
                        if (stopAction)
                        {
                            actionStop();
                        }
                        var hitForce = CommonCode.Ex.getVal(data, 0, Vector3.up);
                        var vehicle = hitForce;
                        vehicle.y = 0;
                        this.rwDir = -vehicle.normalized;

                        if (_coFreeze != null)
                        {
                            clearFreeze();
                        }
                        if (rwStandGrid != null)
                        {
                            if (rwStandGrid.rwObj == this)
                            {
                                rwStandGrid.rwObj = null;
                            }
                        }
                        // The stop-action flag is passed on as autoRise. It also decides whether
                        // the role slides and gets up afterwards.
                        StartCoroutine(_coFreeze = coFreezeFly(skill, hitForce, jzlLast, slip, stopAction, onHitGround));
                        _curFreezeStatus = eRoleFreezeType.fly;
                    }
                }
            }
            else if (newFreezeType == eRoleFreezeType.forceEx)
            {
                // 如果有强制击飞，则状态必须为这个
                if (bActive)
                {
                    // forceEx activation has no ranking check, so it overrides any state. Only a
                    // repeat while already in forceEx is ignored.
                    if (_curFreezeStatus == eRoleFreezeType.forceEx)
                    {
                        return;
                    }

                    if (checkFreezeIgnore(eRoleFreezeIgoreType.force))
                    {
                        return;
                    }

                    // 忽略BUFF
                    var ignoreProp = 0.0f;
                    if (skill != null)
                    {
                        ignoreProp = skill.rRunData.getProp(eRoleSkillPropType.ignoreForceResist, true);
                    }
                    var ignorePusher = skill != null && skill.rRole != null ? skill.rRole.getFData().getProp(eRolePropType.ignoreForceResist, skill.rRole) : 0;
                    ignoreProp += ignorePusher;

                    if (getFData().getPropBool(eRolePropType.immuneToForce))
                    {
                        Game_ExFunc.popHintMsg("hint_immuneForce", rHitPos, default(Color), default(Vector3), this);
                        rEvtManager.onResistSuccess(eRolePropType.resistForce);
                        if (skill && skill.rRole)
                        {
                            skill.rRole.notify("msg_on_controlFaild", skill.rRole, this, skill, newFreezeType, eRoleFreezeBuffType.none);
                        }
                        return;
                    }

                    // 计算抵抗概率
                    var checkProp = CommonCode.Ex.rand(0.0f, 1.0f);
                    var commonProp = getFData().getProp(eRolePropType.resistForce, this);

                    // For forceEx the resist flag comes from slot 1, because slot 0 holds the
                    // affector.
                    resist = CommonCode.Ex.getVal(data, 1, true);
                    if (this.rIsAlive && resist && checkProp < (commonProp - ignoreProp))
                    {
                        Game_ExFunc.popHintMsg("hint_resistForce", rHitPos, default(Color), default(Vector3), this);
                        rEvtManager.onResistSuccess(eRolePropType.resistForce);
                        if (skill && skill.rRole)
                        {
                            skill.rRole.notify("msg_on_controlFaild", skill.rRole, this, skill, newFreezeType, eRoleFreezeBuffType.none);
                        }
                        stampFreezeIgnore(eRoleFreezeIgoreType.force);
                    }
                    else
                    {
                        rEvtManager.onResistFailed(eRolePropType.resistForce);
                        if (skill && skill.rRole)
                        {
                            skill.rRole.notify("msg_on_controlSuccess", skill.rRole, this, skill, newFreezeType);
                        }
                        // forceEx starts no coroutine. The state lasts until it is released with
                        // the same affector or cleared by clearFreeze.
                        actionStop();
                        if (_coFreeze != null)
                        {
                            clearFreeze();
                        }
                        if (rwStandGrid != null)
                        {
                            if (rwStandGrid.rwObj == this)
                            {
                                rwStandGrid.rwObj = null;
                            }
                        }
                        _curFreezeStatus = eRoleFreezeType.forceEx;
                        // Slot 0 is kept as an opaque token that identifies who applied the force.
                        _forceAffector = CommonCode.Ex.getVal<object>(data, 0, null);
                    }
                }
                else
                {
                    // Because of the object-typed comparison, only the caller holding the same
                    // affector reference can release forceEx. Other releases are ignored.
                    if (_forceAffector != CommonCode.Ex.getVal<object>(data, 0, null))
                    {
                        return;
                    }
                    _curFreezeStatus = eRoleFreezeType.none;
                    _forceAffector = null;
                }
            }
        }

        // 添加冻结无效时间戳
        void stampFreezeIgnore(eRoleFreezeIgoreType type)
        {
            // realtimeSinceStartup is not affected by Time.timeScale, so the ignore window runs in
            // wall-clock time.
            var time = Time.realtimeSinceStartup;
            if (_freezeIgnoreDic.ContainsKey(type))
            {
                _freezeIgnoreDic[type] = time;
            }
            else
            {
                _freezeIgnoreDic.Add(type, time);
            }
        }

        // 检查冻结无效时间戳
        bool checkFreezeIgnore(eRoleFreezeIgoreType type)
        {
            var time = Time.realtimeSinceStartup;
            var lesTime = 0.0f;
            if (_freezeIgnoreDic.TryGetValue(type, out lesTime))
            {
                // Example: with _freezeIgnoreTime 1.5 and a stamp at 10.0, a check at 11.0 returns
                // true and one at 12.0 returns false. A type that was never stamped returns false.
                if (time - lesTime < Vals.Inst._exVals._freezeIgnoreTime)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        // 获得冻结状态相关
        public eRoleFreezeType rFreezeStatus
        {
            get
            {
                return _curFreezeStatus;
            }
        }

        // 获得BUFF冻结状态相关
        public eRoleFreezeBuffType rFreezeBuffType
        {
            get
            {
                // The buff subtype is only exposed while the state is buff, so a value left over
                // from another state reads as none.
                if (_curFreezeStatus != eRoleFreezeType.buff)
                {
                    return eRoleFreezeBuffType.none;
                }
                return _freezeBuffType;
            }
        }

        // 获得强制影响器
        public object rForceAffector
        {
            get
            {
                return _forceAffector;
            }
        }

        // 清理冻结
        public void clearFreeze()
        {
            if (_tweenFly != null)
            {
                // Kill(false) stops the tween without jumping to its end value, so the role stays
                // where it is.
                _tweenFly.Kill(false);
            }
            if (_coFreeze != null)
            {
                StopCoroutine(_coFreeze);
            }
            // Status and affector are reset no matter which state was active, forceEx included.
            _curFreezeStatus = eRoleFreezeType.none;
            _forceAffector = null;
        }

        // 冻结推开
        public IEnumerator coFreezePush(Vector3 hitForce, float pushTime, Game_RoleSkill skill = null)
        {
            // The push time is clamped to at least 0.01 so the divisions below never divide by
            // zero.
            pushTime = CommonCode.Ex.max(pushTime, 0.01f);
            // "ji_jitui" is used when the role has no push animation configured.
            var ani = changeAni(CommonCode.Ex.isNull(_ani._hitPush) ? "ji_jitui" : _ani._hitPush, false, false);
            if (ani != null)
            {
                // The animation is sped up to fit the push. Example: a clip of 0.8 s with a 0.4 s
                // push plays at TimeScale 2.
                var aniRate = ani.Animation.Duration / pushTime;
                ani.TimeScale = aniRate;
            }

            var curve = Vals.Inst._curves._pushPosCurve;
            var evalVal = Game_ExFunc.getCurveValueAge(curve, 1.0f, 1.0f);
            var hitForceLen = hitForce.magnitude;
            // Expected travel is the curve factor times time times force. Example: evalVal 0.5,
            // pushTime 0.4 and force 10 give totalDis 2.
            var totalDis = evalVal * pushTime * hitForceLen;
            var startPos = _trans.position;
            if (skill)
            {
                var pushDis = skill.rRunData.getProp(eRoleSkillPropType.pushDis, true);
                totalDis += pushDis;
                // The speed is raised so the formula still matches the larger distance. Example:
                // pushDis 1 adds 1/0.5/0.4 = 5, and 0.5 × 0.4 × 15 = 3 = 2 + 1.
                hitForceLen += pushDis / evalVal / pushTime;

                // The force magnitude is set to the combined speed, fractional part included.
                hitForce = hitForce.normalized * hitForceLen;
            }
            // The tween runs its value from 0 to 1 linearly over pushTime. Each update adds a
            // per-frame step scaled by the curve and the game delta, rather than interpolating
            // between two fixed points.
            _tweenFly = DOTween.To(() =>
            {
                return 0.0f;
            }, (val) =>
            {
                var curveRate = curve.Evaluate(val);
                // If the transform is gone mid-tween, the tween kills itself instead of touching a
                // destroyed object.
                if (_trans == null)
                {
                    _tweenFly.Kill(false);
                    return;
                }
                var finalPos = (_trans.position + hitForce * curveRate * Glb.rGameDTime);
                finalPos = Game_ExFunc.fitOnTerrain(finalPos);
                // The terrain-fitted height is saved so the role's height can blend toward it by
                // the curve rate.
                var vehicleHeight = finalPos.y;
                // On an invalid stand position the role stops moving horizontally and keeps only
                // the height blend. The caster gets msg_on_pushEnd with the planned and remaining
                // distance. Example: totalDis 3 after 1.2 travelled gives 1.8.
                if (!Game_ExFunc.checkStandPosValid(finalPos))
                {
                    finalPos = _trans.position;
                    finalPos.y = Mathf.Lerp(finalPos.y, vehicleHeight, curveRate);
                    _trans.position = finalPos;
                    var vehicleDis = totalDis - Vector3.Distance(startPos, _trans.position);
                    if (skill && skill.rRole)
                    {
                        skill.rRole.notify("msg_on_pushEnd", skill.rRole, this, skill, totalDis, vehicleDis);
                    }
                    _tweenFly.Kill(false);
                }
                else
                {
                    finalPos.y = Mathf.Lerp(finalPos.y, vehicleHeight, curveRate);
                    _trans.position = finalPos;
                }
            }, 1.0f, pushTime).SetEase(Ease.Linear);
            // The wait uses scaled time and lasts the full pushTime even if the tween was killed
            // early, so the status stays push until then.
            yield return new WaitForSeconds(pushTime);
            _tweenFly = null;
            _curFreezeStatus = eRoleFreezeType.none;
            _coFreeze = null;

            changeAni("");
        }

        // 冻结飞行
        IEnumerator coFreezeFly(Game_RoleSkill skill, Vector3 hitForce, float flyTime, float slipLen, bool autoRise, Action onHitGround = null)
        {
            const string c_aniLastFly = "ji_jifei_gun";
            changeAni(_ani._hitFly);

            // Flight time is randomised by ±20%: a 1.0 s flight lasts between 0.8 and 1.2 s. The
            // peak height is raised by the same 20% of flyTime, so for flyTime 1.0 a height of 3
            // becomes 3.6.
            var vehicleRange = flyTime * 0.2f;
            flyTime += UnityEngine.Random.Range(-vehicleRange, vehicleRange);
            var flyHeight = hitForce.y;
            flyHeight += flyHeight * vehicleRange;

            // The vertical component is taken out as the arc height. The rest of the force moves
            // the role horizontally.
            hitForce.y = 0;
            var startHeight = _trans.position.y;

            var curve = Vals.Inst._curves._flyPosCurve;

            var factorHitBlock = 1.0f;
            // A _flyHeight.x below 0.1 marks a grounded role. Only such roles are stopped by
            // blocked grids and can slide after landing.
            if (_misc._flyHeight.x < 0.1f)
            {
                _tweenFly = DOTween.To(() =>
                {
                    return 0.0f;
                }, (val) =>
                {
                    if (_trans == null)
                    {
                        _tweenFly.Kill(false);
                        return;
                    }
                    var curveRate = curve.Evaluate(val);
                    var finalPos = _trans.position + hitForce * curveRate * Glb.rGameDTime;
                    finalPos = Game_ExFunc.fitOnTerrain(finalPos);

                    var curHeight = 0.0f;
                    var curHeightRate = 0.0f;
                    // 抛物线
                    if (val < 0.5f)
                    {
                        // The rising half is an ease-out arc. At val 0.25 the rate is 1 − 0.5² =
                        // 0.75, and at val 0.5 it reaches the peak.
                        curHeightRate = 1.0f - Mathf.Pow(1.0f - val * 2.0f, 2);
                        curHeight = startHeight + flyHeight * curHeightRate;
                    }
                    else
                    {
                        // The falling half mirrors the rate back to zero at val 1. The lerp toward
                        // the terrain-fitted height then lands the role on the ground at the end.
                        curHeightRate = 1.0f - Mathf.Pow(1.0f - (1.0f - val) * 2.0f, 2);
                        curHeight = (startHeight + flyHeight) * curHeightRate;
                        curHeight = Mathf.Lerp(finalPos.y, curHeight, curHeightRate);
                    }

                    var checkGrid = Game_TileMap.getStandGrid(finalPos);
                    // Horizontal movement stops on a missing grid or on a blocked one. A grid
                    // whose occupant is Const._objTemp does not count as blocking.
                    if (checkGrid == null || checkGrid.isBlocked() && checkGrid.rwObj != Const._objTemp)
                    {
                        finalPos = _trans.position;
                    }
                    // However high the force, the role's height is capped at 5.
                    finalPos.y = CommonCode.Ex.min(curHeight, 5.0f);
                    _trans.position = finalPos;
                }, 1.0f, flyTime).SetEase(Ease.Linear);
            }
            else
            {
                // Roles with a set fly height follow the same arc but are never stopped by grid
                // occupancy.
                _tweenFly = DOTween.To(() =>
                {
                    return 0.0f;
                }, (val) =>
                {
                    if (_trans == null)
                    {
                        _tweenFly.Kill(false);
                        return;
                    }
                    var curveRate = curve.Evaluate(val);
                    var finalPos = _trans.position + hitForce * curveRate * Glb.rGameDTime;
                    finalPos = Game_ExFunc.fitOnTerrain(finalPos);

                    var curHeight = 0.0f;
                    var curHeightRate = 0.0f;
                    // 抛物线
                    if (val < 0.5f)
                    {
                        curHeightRate = 1.0f - Mathf.Pow(1.0f - val * 2.0f, 2);
                        curHeight = startHeight + flyHeight * curHeightRate;
                    }
                    else
                    {
                        curHeightRate = 1.0f - Mathf.Pow(1.0f - (1.0f - val) * 2.0f, 2);
                        curHeight = (startHeight + flyHeight) * curHeightRate;
                        curHeight = Mathf.Lerp(finalPos.y, curHeight, curHeightRate);                        
                    }

                    finalPos.y = CommonCode.Ex.min(curHeight, 5.0f);
                    _trans.position = finalPos;
                }, 1.0f, flyTime).SetEase(Ease.Linear);
            }

            // The landing callbacks wait for the full, randomised flight time in scaled time.
            yield return new WaitForSeconds(flyTime);
            _tweenFly = null;

            // The order is the caller's landing callback first, then the role's onFinishHitFly
            // event.
            if (onHitGround != null)
            {
                onHitGround();
            }
            if (onFinishHitFly != null)
            {
                onFinishHitFly(skill);
            }
            // The slide only happens for grounded roles with a positive length, a horizontal force
            // and autoRise set; roles that do not rise simply stay down.
            if (_misc._flyHeight.x < 0.1f && slipLen > 0.01f && autoRise && hitForce.sqrMagnitude > 0.0f)
            {
                slipLen *= factorHitBlock;

                // 滑直线
                // 获得直线ANIM
                var aniLastFly = _ani._comp.Skeleton.Data.FindAnimation(c_aniLastFly);
                TrackEntry slipTrack = null;
                // The dedicated slide animation is used when the skeleton has it. Otherwise the
                // rise loop is tried, and an exception from changeAni is ignored.
                if (aniLastFly != null) //任何怪物 原地前后滑都用 "ji_jifei_gun"
                {
                    slipTrack = changeAni(c_aniLastFly, true, false);
                }
                else
                {
                    try
                    {
                        slipTrack = changeAni("ji_jifei_qishen_xh", true, false);
                    }
                    catch
                    {

                    }
                   
                }
                var curve2 = Vals.Inst._curves._slipPosCurve;
                // Example: slide length 2 and horizontal force 4 give 0.5 s, stretched to 1.25 s.
                var forceLen = hitForce.magnitude;

                var forceDir = hitForce.normalized;
                // Slide time is length over horizontal force, stretched 2.5x. Zero horizontal
                // force never reaches this point.
                var slipTime = slipLen / forceLen;
                // 总共的滑移时间提升
                slipTime *= 2.5f;
                // Each frame places the role at this start plus dir × slipLen × curve(rate),
                // rather than adding to the last position. A dip in the curve therefore moves the
                // role back.
                var slipPosStart = Game_ExFunc.fitOnTerrain(_trans.position);
                var slipTimeStamp = 0.0f;
                var divVal = 1.0f / slipTime;
                while (slipTimeStamp < slipTime)
                {
                    var rate = slipTimeStamp * divVal;

                    var slipPos = curve2.Evaluate(rate);
                    var force2 = forceDir * (slipLen * slipPos);
                    var finalPos = slipPosStart + force2;
                    finalPos = Game_ExFunc.fitOnTerrain(finalPos);

                    var checkGrid = Game_TileMap.getStandGrid(finalPos);
                    // The slide ends early, where the role currently stands, when the next
                    // position has no grid or a blocked one.
                    if (checkGrid == null || checkGrid.isBlocked() && checkGrid.rwObj != Const._objTemp)
                    {
                        break;
                    }

                    if (slipTrack != null)
                    {
                        // The slide animation slows as the curve advances. A curve value of 0.2
                        // gives a TimeScale of 0.6.
                        slipTrack.TimeScale = (1.0f - curve2.Evaluate(rate)) * 0.75f;
                    }
                    _trans.position = finalPos;
                    // The slide clock advances by smoothDeltaTime, so it follows Time.timeScale.
                    slipTimeStamp += Time.smoothDeltaTime;
                    yield return null;
                }
            }
            // onFinishHitFlySlip fires whether or not a slide happened.
            if (onFinishHitFlySlip != null)
            {
                onFinishHitFlySlip(skill);
            }
            // After one frame the rise loop animation starts. Exceptions from changeAni are
            // ignored.
            yield return null;
            try
            {
                changeAni("ji_jifei_qishen_xh", true, false);
            }
            catch
            {

            }
            // Without autoRise the control ends here and the role stays on the rise loop
            // animation.
            if (!autoRise)
            {
                _curFreezeStatus = eRoleFreezeType.none;
                _coFreeze = null;
                yield break;
            }

            // 开始起身霸体
            yield return new WaitForSeconds(0.5f);
            // The status stays fly through the 0.5 s pause and the rise animation. During that
            // time pushes are still refused and only fly or higher can interrupt.
            var ani = changeAni(_ani._rise, false, false);
            if (ani != null && ani.Animation != null)
            {
                yield return new WaitForSeconds(ani.Animation.Duration);
            }

            _curFreezeStatus = eRoleFreezeType.none;
            _coFreeze = null;

            changeAni("");
        }

        /// <summary>
        /// 设置侍召列表
        /// </summary>
        public void setSummonListBuffer(Game_RoleSkill skill, LinkedList<Game_Role> list)
        {
            // rwFromItemData needs at least two entries. Entry 1 is parsed as saved equipment, and
            // its _id keys the buffer.
            if (skill.rwFromItemData == null || skill.rwFromItemData.Length < 2)
            {
                return;
            }
            var equipItemData = Game_ItemEquip_Save.loadStr(skill.rwFromItemData[1]);
            var skillId = equipItemData._id;
            // A later call for the same equipment id replaces the stored list.
            if (!_summonBuffer.ContainsKey(skillId))
            {
                _summonBuffer.Add(skillId, list);
            }
            else
            {
                _summonBuffer[skillId] = list;
            }

            // After 0.03 s, any list still stored under this id has every role in it deleted and
            // the entry removed. Calling clearSummonListBuffer within that window keeps the roles
            // alive.
            CommonCode.Ex.delayCall(this, 0.03f, () =>
            {
                if (_summonBuffer.ContainsKey(skillId))
                {
                    var node = _summonBuffer[skillId].First;
                    while (node != null)
                    {
                        var curRole = node.Value;
                        node = node.Next;
                        if (curRole != null)
                        {
                            curRole.del();
                        }
                    }
                    _summonBuffer.Remove(skillId);
                    Debug.Log("set clear");
                }
            });
        }

        /// <summary>
        /// 获得侍召列表
        /// </summary>
        public LinkedList<Game_Role> getSummonListBuffer(Game_RoleSkill skill)
        {
            // Returns null for short item data, an unknown id, or a null or empty list.
            if (skill.rwFromItemData == null || skill.rwFromItemData.Length < 2)
            {
                return null;
            }
            var equipItemData = Game_ItemEquip_Save.loadStr(skill.rwFromItemData[1]);
            var skillId = equipItemData._id;
            if (_summonBuffer.ContainsKey(skillId))
            {
                var roleList = _summonBuffer[skillId];
                if (roleList == null || roleList.Count < 1)
                {
                    return null;
                }
                return roleList;
            }
            return null;
        }

        /// <summary>
        /// 清除侍召列表
        /// </summary>
        public void clearSummonListBuffer(Game_RoleSkill skill)
        {
            // Removes the entry without deleting its roles. This is what stops the delayed cleanup
            // in setSummonListBuffer.
            if (skill.rwFromItemData == null || skill.rwFromItemData.Length < 2)
            {
                return;
            }
            var equipItemData = Game_ItemEquip_Save.loadStr(skill.rwFromItemData[1]);
            var skillId = equipItemData._id;
            if (_summonBuffer.ContainsKey(skillId))
            {
                _summonBuffer.Remove(skillId);
            }
        }

        /// <summary>
        /// 获得移动速度
        /// </summary>
        public float getMoveSpd(bool affectByMoveStop = true)
        {
            // moveStop forces a speed of zero unless the caller opts out. A negative speed
            // property is clamped to zero.
            if (getFData().getPropBool(eRolePropType.moveStop) && affectByMoveStop)
            {
                return 0.0f;
            }
            return CommonCode.Ex.max(getFData().getProp(eRolePropType.moveSpd, this), 0.0f);
        }

        // 获得不战斗标记
        public bool rNoFight
        {
            get
            {
                return _isNoFight;
            }
        }

        // 检查不战斗时间(需防止被打，pick self, 但是实际上并未推出战斗状态)
        void CheckNoFight()
        {
            // The flag only ever latches on here, once the time since the last hit exceeds
            // _noFightTime.
            if (_isNoFight)
            {
                return;
            }

            if (Time.realtimeSinceStartup - _lastHitTimeStamp > _noFightTime)
            {
                _isNoFight = true;
            }
        }

        /// <summary>
        /// 判断移动
        /// </summary>
        public bool condition_isMoving()
        {
            // Both the animation component and a non-empty current animation name are required, so
            // rwMoving alone is ignored when no animation is playing.
            if (_ani._comp == null)
            {
                return false;
            }
            if (CommonCode.Ex.isNull(rCurAniName))
            {
                return false;
            }
            return rCurMove.Contains(rCurAniName) || rwMoving;
        }

        public bool rwMoving
        {
            get;
            set;
        }

        /// <summary>
        /// 朝向目标点
        /// </summary>
        public Vector3 faceTo(Vector3 targetPos)
        {
            // Only the horizontal direction is kept. A target at the same x and z gives a zero
            // vector, which also zeroes rwDir.
            var vehicle = targetPos - rTrans.position;
            vehicle.y = 0;
            vehicle = vehicle.normalized;
            this.rwDir = vehicle;
            return vehicle;
        }
        /// <summary>
        /// 朝向目标
        /// </summary>
        public Vector3 faceTo(Game_Role target)
        {
            //是主角
            if (Game_Level.rwInst &&
                this == Game_Level.rwInst.rPlayer &&
                Game_SaveLoad.isJoystick &&
                ((Game_RoleAi_Player)_ai).incontrol &&
                rActionSkill != rBaseSkill)
            {
                // A joystick-controlled player casting a skill other than the base skill keeps the
                // facing set by the stick.
                return rwDir;
            }

            var vehicle = target.rTrans.position - rTrans.position;
            vehicle.y = 0;
            vehicle = vehicle.normalized;
            this.rwDir = vehicle;
            return vehicle;
        }

        /// <summary>
        /// stDir与checkDir夹角角度小于checkAngle角度
        /// </summary>
        public bool AngleBetween(Game_Role target, float checkAngle)
        {
            var dir = target.rTrans.position - rTrans.position;
            dir.y = 0;
            dir.Normalize();

            // The angle is in degrees from 0 to 180 and the test is strict, so exactly checkAngle
            // fails.
            return Vector3.Angle(dir, rwDir) < checkAngle;
        }
        /// <summary>
        /// 在角色自己的后面
        /// </summary>
        public bool inRoleBack(Game_Role caster)
        {
            // Any of three flags counts as a back attack without a geometry check: the caster's
            // skill name contains the word "sneakAtk" split on '_', the caster has _atkTheBack, or
            // this role has _beAtkTheBack.
            if (caster.rActionSkill && caster.rActionSkill.name.containWords("sneakAtk", '_'))
            {
                return true;
            }
            if (caster.GetRoleState("_atkTheBack"))
            {
                return true;
            }
            if (GetRoleState("_beAtkTheBack"))
            {
                return true;
            }
            var dir = caster.rTrans.position - rTrans.position;
            dir.y = 0;
            dir.Normalize();

            // The caster is behind when it lies within 90° of this role's backward direction,
            // which is the rear half-plane.
            return Vector3.Angle(dir, -rwDir) < 90.0f;
        }
        /// <summary>
        /// 身体附近的目标点
        /// </summary>
        public Vector3 RoleNearbyPos(float angle, float distance = 0f)
        {
            // Rotates the facing by angle degrees around the up axis and places a point half the
            // collision size out plus distance. Example: angle 90, _colSize 1, distance 2 puts it
            // 2.5 to the side.
            var roleDir = Quaternion.AngleAxis(angle, Vector3.up) * rwDir;
            return rTrans.position + roleDir * rMisc._colSize / 2f + roleDir * distance;
        }
        /// <summary>
        /// 在角色的前面
        /// </summary>
        public bool inRoleFrom(Vector3 pos)
        {
            var dir = pos - rTrans.position;
            dir.y = 0;
            dir.Normalize();

            // This is the front half-plane test, the opposite of the geometric check in
            // inRoleBack.
            return Vector3.Angle(dir, rwDir) < 90.0f;
        }
        /// <summary>
        /// 是不是我的召唤物
        /// </summary>
        public bool mySummon(Game_Role summon, eRoleType type = eRoleType.summon)
        {
            // Needs a summoner, the given role type and this role as summoner. Failing any one
            // returns false.
            if (summon.rwSummoner == null)
            {
                return false;
            }
            if (summon.rMisc._roleType != type)
            {
                return false;
            }
            if (summon.rwSummoner != this)
            {
                return false;
            }
            return true;
        }

        public float rwStateHeight
        {
            get
            {
                return _misc._stateHeight;
            }
            set
            {
                _misc._stateHeight = value;
            }
        }

        /// <summary>
        /// 显示气泡消息
        /// </summary>
        public void ShowBubbleText(string msg, float showTime)
        {
            // Only a status UI of type Ui_3dWorld_RoleStatus can show bubbles. For any other UI
            // this does nothing.
            Ui_3dWorld_RoleStatus msgGo = _uiStatus as Ui_3dWorld_RoleStatus;
            if (msgGo)
                msgGo.ShowBubbleText(msg, showTime);
        }

        public void ShowTimeText(int time)
        {
            Ui_3dWorld_RoleStatus msgGo = _uiStatus as Ui_3dWorld_RoleStatus;
            if (msgGo)
            {
                msgGo.ShowTimeText(time);
            }
        }
        /// <summary>
        /// 得到某个状态
        /// </summary>
        public bool GetRoleState(string key)
        {
            // The dictionary is created lazily, so before any SetRoleState every key reads false.
            if (_roleState == null)
            {
                return false;
            }
            return _roleState.ContainsKey(key) && _roleState[key];
        }
        /// <summary>
        /// 设置某个状态
        /// </summary>
        public void SetRoleState(string key, bool value)
        {
            if(_roleState == null)
            {
                // The first write creates the dictionary. Later writes overwrite the key without
                // error.
                _roleState = new Dictionary<string, bool>();
            }
            _roleState[key] = value;

        }
        /// <summary>
        /// 删除某个状态
        /// </summary>
        public void RemoveRoleState(string key)
        {
            if (_roleState == null)
            {
                return;
            }
            _roleState.Remove(key);
        }

        /// <summary>
        /// 游戏成就记录角色成就积分
        /// </summary>
        public int rSeasonAchvScore
        {
            get
            {
                // The player team reads the score from the save data, while every other role uses
                // its own stored value.
                if (GameRolesManager.rIsPlayerTeam(this))
                    //如果是玩家的队伍，获取玩家的存档  
                    return Game_SaveLoad.achievementScore;
                return _seasonAchvScore;
                //非玩家角色按原来记录到RoleMisc里
            }
        }

        // 直接赋值.
        /// <summary>
        /// 赛季掉落记录
        /// </summary>
        public string rwSeasonDrop { get => seasonDrop; set => seasonDrop = value; }

        public void Add3DMsg(Ui_3dWorld_Cell msgGo)
        {
            // Remove3DMsg is registered as the cell's destroy callback. needCheckMsg marks that
            // the list has changed.
            msgGo.onDestroy = Remove3DMsg;
            addGos.Add(msgGo);
            needCheckMsg = true;
        }
    }
}
