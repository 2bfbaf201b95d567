/*
 * An action skill that grabs nearby roles, carries them at a hand bone and throws them. coAction
 * pays cooldown and mana, shows a growing area hint and plays the start clip. Its "zhendong" event
 * runs hitTarget, which freezes valid roles, stores them in _targetDic and starts coMoveWithHand.
 * If anything was grabbed, "jineng" in the first end clip stops the carry and throwTarget starts
 * coFallAni for each target. That coroutine simulates the arc, fall, wall hit, slide and get-up,
 * then unfreezes. processException, run on cancel or destroy, stops carrying and releases held
 * roles through freeTarget.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using DG.Tweening;
using UnityEngine;
using Spine.Unity;
using Spine;
using Sirenix.OdinInspector;
using JsonFx.Json;

namespace JalmeDex
{
    public class Game_RoleSkill_Wrestling : Game_RoleSkill
    {
        [Header("------")]
        [SerializeField]
        string _clipStart;
        [SerializeField]
        string _clipEnd1;
        [SerializeField]
        string _clipEnd2;
        /// <summary>
        /// Prefab for the area hint that showHint scales up to the skill radius.
        /// </summary>
        [SerializeField]
        RefGameObject _hintPfb;
        /// <summary>
        /// Angle limit passed to AngleBetween when choosing roles to grab.
        /// </summary>
        [SerializeField]
        float _hitAngle;
        /// <summary>
        /// Bone whose position coMoveWithHand copies to every carried role each frame.
        /// </summary>
        [SerializeField]
        string _hitBone;
        [SerializeField]
        RefGameObject _hitPfb;

        [Header("--Throw config")]
        [SerializeField]
        ValMinMax _throwYSpeed;
        [SerializeField]
        ValMinMax _throwXSpeed;
        [SerializeField]
        ValMinMax _throwXAcceleration;
        /// <summary>
        /// Must be negative. The rising loop only ends once gravity brings the vertical speed to
        /// zero or below, and fall times use sqrt(2h / -gravity).
        /// </summary>
        [SerializeField]
        ValMinMax _gravity;
        [SerializeField]
        ValMinMax _slipLen;
        /// <summary>
        /// Slide time is length / speed * 2.5, so each sample sets both distance and duration.
        /// </summary>
        [SerializeField]
        ValMinMax _slipSpeed;
        [SerializeField]
        RefGameObject _hitBlockPfb;
        /// <summary>
        /// Shake used when a thrown role lands against an invalid stand position.
        /// _hitGroundshakeCfg is used for a normal landing.
        /// </summary>
        [SerializeField]
        Game_RoleSkillEvt_CamShakeCfg _hitBlockshakeCfg;
        [SerializeField]
        Game_RoleSkillEvt_CamShakeCfg _hitGroundshakeCfg;
        [Header("-audio-")]
        [SerializeField]
        Game_RoleAudio _sndGet;
        [SerializeField]
        Game_RoleAudio _sndThrow;
        [SerializeField]
        Game_RoleAudio _sndHit;

        /// <summary>
        /// Maps each grabbed role to a flag. Roles are added with true. freeTarget only replays
        /// the fall for entries whose flag is true.
        /// </summary>
        Dictionary<Game_Role, bool> _targetDic = new Dictionary<Game_Role, bool>(3);
        /// <summary>
        /// Null whenever no hint is shown. showHint tests it so it never creates a second hint.
        /// </summary>
        Game_Fx _hintFx;
        /// <summary>
        /// Handle for the endless carry loop, kept so it can be stopped at the throw or on cancel.
        /// </summary>
        IEnumerator _coMoveWithHand;
        /// <summary>
        /// The tween that grows the hint. Its setter kills it if the hint is gone.
        /// </summary>
        Tweener _tweenLife;

        public override bool isActionSkill()
        {
            return true;
        }

        protected void Update()
        {
            updateCd();
        }

        /// <summary>
        /// Any form type other than none allows use at once. Otherwise a disableActionSkill value
        /// above 0.5 blocks use, and then cooldown and mana must both be ready.
        /// </summary>
        public override bool canUse()
        {
            if (getFormType() != eRoleSkill_FormType.none)
            {
                return true;
            }

            if (_role.getFData(false).getProp(eRolePropType.disableActionSkill, _role) > 0.5f)
            {
                return false;
            }

            if (!isCdOK())
            {
                return false;
            }

            if (!isManaOk())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The form path starts the action without a target. Otherwise only a key-down with an AI
        /// target starts it; key-up always returns false.
        /// </summary>
        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            if (getFormType() != eRoleSkill_FormType.none)
            {
                if (!_role.action(this))
                {
                    return false;
                }
                return true;
            }

            if (isKeyDown)
            {
                Game_Role target = _role.rAi != null ? _role.rAi.rwTarget : null;
                if (target == null)
                {
                    return false;
                }

                if (!_role.action(this, target))
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Releases carried roles and the hint if this component is destroyed mid-skill.
        /// </summary>
        private void OnDestroy()
        {
            processException();
        }

        /// <summary>
        /// The skill duration counts only the start clip and the hit end clip, not _clipEnd2.
        /// </summary>
        void setSkillSpeed()
        {
            resetSkillDuration();
            addAniDurInSkillDur(_role, _clipStart);
            addAniDurInSkillDur(_role, _clipEnd1);
            calculateSkillSpd();
        }

        public override IEnumerator coAction(Game_Role target)
        {
            // Cooldown and mana are paid before the grab, so a miss still costs them.
            cdReset();
            costMana();
            setSkillSpeed();

            fireEvts("run", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "run");

            _role.faceTo(target);
            showHint(true);
            bool isHitTarget = false;
            // isHitTarget is captured by this handler and set only when the start clip fires
            // "zhendong".
            Action<string> onEvt = (evt) =>
            {
                switch (evt)
                {
                    case "zhendong":
                        isHitTarget = hitTarget();
                        break;
                    case "jineng":
                        showHint(false);
                        break;
                }
            };

            // Without a start clip, no events fire, so isHitTarget stays false and the miss clip
            // plays.
            if (CommonCode.Ex.isNotNull(_clipStart))
            {
                yield return new WaitForSeconds(playAniWithEvts(_role, _clipStart, target, onEvt));
            }

            yield return null;
            if (isHitTarget)
            {
                Ex.fmod_play(_sndGet, _role);
                // Replaces the handler so "jineng" in the hit clip now ends the carry and throws,
                // instead of hiding the hint.
                onEvt = (evt) =>
                {
                    if (evt == "jineng")
                    {
                        if (_coMoveWithHand != null)
                        {
                            // The carry loop is stopped before the throw, so it cannot pull the
                            // targets back to the bone while they fly.
                            StopCoroutine(_coMoveWithHand);
                            _coMoveWithHand = null;
                        }

                        throwTarget();
                    }
                };
                yield return new WaitForSeconds(playAniWithEvts(_role, _clipEnd1, target, onEvt));
            }
            else
            {
                // The miss clip reuses the first handler, so its events keep their earlier
                // meanings.
                yield return new WaitForSeconds(playAniWithEvts(_role, _clipEnd2, target, onEvt));
            }

            stopAction();
        }

        /// <summary>
        /// Only a cancel releases held roles and the hint. Both paths then fire the "end" events
        /// and notify the role.
        /// </summary>
        public override void stopAction(bool isCancel = false)
        {
            if (isCancel)
            {
                processException();
            }

            fireEvts("end", _role, null, this);
            _role.notify("msg_on_skillEvt", _role, null, this, "end");
        }

        #region 匹配动画
        /// <summary>
        /// Grabs live, unfrozen roles inside the radius and angle and returns true if at least one
        /// is held. A role whose rForceAffector is not this skill after the freeze call is not
        /// stored, so this skill never carries, throws or releases it.
        /// </summary>
        bool hitTarget()
        {
            Func<Game_Role, bool> conditionCheck = (hitOne) =>
            {
                return hitOne != null && hitOne.rIsAlive && hitOne.rFreezeStatus == eRoleFreezeType.none
                 && _role.AngleBetween(hitOne, _hitAngle);
            };

            Action<Game_Role, Game_Role[]> action = (hitOne, hitList) =>
            {
                hitOne.freeze(this, eRoleFreezeType.forceEx, true, this);

                if (hitOne.rForceAffector != this)
                {
                    return;
                }
                hitOne.changeAni(hitOne.getBaseAni(eAniTypeBase.hitFly), true, true);
                // Dictionary.Add throws on a key already present. throwTarget and freeTarget clear
                // the dictionary between grabs.
                _targetDic.Add(hitOne, true);
            };

            checkArea(_role, rRunData.getProp(eRoleSkillPropType.radius), _role.rTrans.position, conditionCheck, action);

            // The carry loop starts only when something was grabbed, and its handle is kept for
            // stopping.
            if (_targetDic.Count > 0)
            {
                StartCoroutine(_coMoveWithHand = coMoveWithHand());
                return true;
            }

            return false;
        }

        /// <summary>
        /// The carry is stopped before freeTarget, so the loop cannot move released roles back to
        /// the hand. The hint is then closed if still shown.
        /// </summary>
        void processException()
        {
            if (_coMoveWithHand != null)
            {
                StopCoroutine(_coMoveWithHand);
                _coMoveWithHand = null;
            }

            freeTarget();

            if (_hintFx != null)
            {
                showHint(false);
            }
        }

        /// <summary>
        /// Opening creates the hint once and tweens a value from 0 to 1 over 1.3 s. Scale x grows
        /// from 0 to the radius over the whole tween, while z stays 0.05 until halfway and then
        /// grows to the radius. For example, radius 4 at value 0.75 gives x 3 and z 2.025. Closing
        /// kills the tween, ends the effect and clears both fields.
        /// </summary>
        void showHint(bool open)
        {
            if (open)
            {
                if (_hintFx == null)
                {
                    Vector3 hintStartPos = _role.rTrans.position.fitOnTerrain();
                    // Lifted 0.5 above the terrain under the role.
                    hintStartPos.y += 0.5f;
                    float radius = rRunData.getProp(eRoleSkillPropType.radius);
                    _hintFx = Game_ExFunc.instFxAOE(_hintPfb.loaded, radius, hintStartPos);
                    _hintFx.setDir(_role.rwDir);

                    float lifeTime = 1.3f;

                    float startX = 0;
                    float startZ = 0.05f;
                    Vector3 changeVec3 = new Vector3(0, 0, 0.05f);
                    // Starts as a thin strip, with zero width and 0.05 depth.
                    _hintFx.transform.localScale = changeVec3;
                    _tweenLife = DOTween.To(() => { return 0; }, (val) =>
                    {
                        if (_hintFx == null)
                        {
                            _tweenLife.Kill();
                            _tweenLife = null;
                            return;
                        }

                        changeVec3.x = (radius - startX) * val + startX;
                        if (val > 0.5f)
                        {
                            changeVec3.z = startZ + (radius - startZ) * ((val - 0.5f) / 0.5f);
                        }
                        _hintFx.transform.localScale = changeVec3;
                    }, 1f, lifeTime).SetEase(Ease.Linear);
                }
            }
            else
            {
                if (_tweenLife != null)
                {
                    _tweenLife.Kill();
                }
                _tweenLife = null;
                if (_hintFx != null)
                {
                    _hintFx.end();
                }
                _hintFx = null;
            }
        }

        /// <summary>
        /// Picks a point 10 screen pixels right of the role when the skeleton is flipped and left
        /// otherwise. It converts that point back to world space at the same screen depth and uses
        /// the normalized offset from the role as the throw direction. Each live target gets its
        /// own fall coroutine. The landing callback shakes the camera for the player and deals atk
        /// damage through onHit.
        /// </summary>
        void throwTarget()
        {
            if (_targetDic.Count == 0)
            {
                return;
            }

            _sndThrow.fmod_play(_role);
            Vector3 checkDir;
            Vector3 targetScreenPos = Camera.main.WorldToScreenPoint(_role.rTrans.position);
            Vector3 uiRotTransRetDir = CommonCode.Glb<Game_CamMgr>.Inst.rTrans.worldToLocalMatrix * ((Vector4)_role.rwDir.normalized);
            if (_role.rAni.Skeleton.FlipX)
            {
                targetScreenPos.x += 10;
            }
            else
            {
                targetScreenPos.x -= 10;
            }

            checkDir = Camera.main.ScreenToWorldPoint(targetScreenPos) - _role.rTrans.position;
            checkDir = checkDir.normalized;
            Vector3 dir = checkDir;
            foreach (var target in _targetDic.Keys)
            {
                if (target != null && target.rIsAlive)
                {
                    CommonCode.Glb.startCo(coFallAni(target, dir,
                     (fxDir) =>
                    {
                        if (target == Game_Level.rwInst.rPlayer)
                        {
                            Glb<Game_CamMgr>.Inst.hitShake(0.3f, new Vector3(1, 1f), 10, null);
                        }
                        onHit(_role, target, this, rRunData.getProp(eRoleSkillPropType.atk), Vector3.up,
                        _hitPfb);
                    }));
                }
            }

            // Clearing hands the targets to their fall coroutines, so a later freeTarget finds
            // nothing to release again.
            _targetDic.Clear();
        }

        /// <summary>
        /// Never ends by itself. Only StopCoroutine in the "jineng" handler or processException
        /// stops it.
        /// </summary>
        IEnumerator coMoveWithHand()
        {
            if (_targetDic.Count == 0)
            {
                yield break;
            }

            while (true)
            {
                foreach (var target in _targetDic.Keys)
                {
                    if (target != null && target.rIsAlive)
                    {
                        Vector3 targetPos = _role.getBonePos(_hitBone);
                        target.rTrans.position = targetPos;
                    }
                }
                yield return null;
            }
        }

        /// <summary>
        /// Each live held role is released. If the owner still exists, it falls along the owner's
        /// facing with no damage callback. Otherwise it plays the rise clip and is unfrozen after
        /// the clip's duration. The dictionary is then cleared.
        /// </summary>
        void freeTarget()
        {
            if (_targetDic.Count == 0)
            {
                return;
            }

            foreach (var target in _targetDic.Keys)
            {
                if (target == null || !target.rIsAlive)
                {
                    continue;
                }

                // Entries are added with true and not changed in the code shown, so the fall and
                // rise branch runs for every held entry whose flag is true.
                if (_targetDic[target])
                {
                    // Unity's bool conversion is false once the owner object is destroyed.
                    if (_role)
                    {
                        CommonCode.Glb.startCo(coFallAni(target, _role.rwDir));
                    }
                    else
                    {
                        TrackEntry track = target.changeAni(target.rAniComp._rise, false);
                        if (track != null && track.Animation != null)
                        {
                            CommonCode.Ex.delayCall(track.Animation.Duration, () =>
                            {
                                target.freeze(this, eRoleFreezeType.forceEx, false, this);
                                target.changeAni(string.Empty, true, true);
                            });
                        }
                    }
                }
            }

            _targetDic.Clear();
        }

        /// <summary>
        /// Moves the target through four phases: rising along dir while vertical speed is positive,
        /// falling for the time computed from its height, and sliding, then get-up. A step onto an
        /// invalid stand position sets hitBlock and ends the horizontal motion. The loops stop if
        /// the target dies or is destroyed.
        /// </summary>
        IEnumerator coFallAni(Game_Role target, Vector3 dir, Action<Vector3> action = null)
        {
            target.rTrans.position = _role.getBonePos("atk_fashe");
            // If the throw bone is over an invalid spot, the role starts at the owner's ground
            // position but keeps its height.
            if (!Game_ExFunc.checkStandPosValid(target.rTrans.position))
            {
                Vector3 pos = _role.rTrans.position;
                pos.y = target.rTrans.position.y;
                target.rTrans.position = pos;
            }
            Transform trans = target.rTrans;
            float throwXSpeed = _throwXSpeed.RandVal;
            float throwXAcceleration = _throwXAcceleration.RandVal;
            float throwYSpeed = _throwYSpeed.RandVal;
            float gravity = _gravity.RandVal;

            bool hitBlock = false;
            while (throwYSpeed > 0)
            {
                if (target == null || !target.rIsAlive)
                {
                    yield break;
                }
                // Horizontal speed grows by the acceleration each frame. The terrain-fitted point
                // is checked, but height comes from integrating vertical speed.
                throwXSpeed += Glb.rGameDTime * throwXAcceleration;
                Vector3 newPos = trans.position + Glb.rGameDTime * dir.normalized * throwXSpeed;
                newPos = newPos.fitOnTerrain();

                if (!Game_ExFunc.checkStandPosValid(newPos))
                {
                    hitBlock = true;
                    break;
                }

                throwYSpeed += Glb.rGameDTime * gravity;

                float deltaY = throwYSpeed * Glb.rGameDTime;
                newPos.y = trans.position.y + deltaY;
                trans.position = newPos;
                yield return null;
            }

            // This is the time to fall the height from rest. For example, height 2 with gravity
            // -16 gives sqrt(4 / 16) = 0.5 s.
            float height = trans.position.y - trans.position.fitOnTerrain().y;
            float fallTime = Mathf.Sqrt((2 * height) / (-gravity));
            float fallTimeStamp = 0;

            // Vertical speed restarts at zero to match the from-rest formula.
            throwYSpeed = 0;
            while (!hitBlock && fallTimeStamp < fallTime)
            {
                if (target == null || !target.rIsAlive)
                {
                    yield break;
                }
                throwXSpeed += Glb.rGameDTime * throwXAcceleration;
                Vector3 newPos = trans.position + Glb.rGameDTime * dir.normalized * throwXSpeed;
                newPos = newPos.fitOnTerrain();

                if (!Game_ExFunc.checkStandPosValid(newPos))
                {
                    hitBlock = true;
                    break;
                }

                throwYSpeed += Glb.rGameDTime * gravity;
                float deltaY = throwYSpeed * Glb.rGameDTime;
                newPos.y = trans.position.y + deltaY;
                trans.position = newPos;
                fallTimeStamp += Glb.rGameDTime;
                yield return null;
            }

            // Runs the landing callback only while the owner exists. The direction points from
            // target to owner on the flat plane for a wall hit, and up for a normal landing.
            if (action != null && _role)
            {
                Vector3 fxDir = _role.rTrans.position - target.rTrans.position;
                fxDir.y = 0;
                if (!hitBlock)
                {
                    fxDir = Vector3.up;
                }
                action(fxDir);
            }

            // A wall hit drops the role straight down with no horizontal motion, using a fresh
            // from-rest fall time. It then spawns the block effect if one is loaded.
            if (hitBlock)
            {
                Glb<Game_CamMgr>.Inst.hitShake(_hitBlockshakeCfg._time, _hitBlockshakeCfg._power, _hitBlockshakeCfg._shakeRate, null);
                height = trans.position.y - trans.position.fitOnTerrain().y;
                fallTime = Mathf.Sqrt((2 * height) / (-gravity));
                fallTimeStamp = 0;
                throwYSpeed = 0;
                while (fallTimeStamp < fallTime)
                {
                    if (target == null || !target.rIsAlive)
                    {
                        yield break;
                    }
                    Vector3 newPos = trans.position;
                    throwYSpeed += Glb.rGameDTime * gravity;
                    float deltaY = throwYSpeed * Glb.rGameDTime;
                    newPos.y = trans.position.y + deltaY;
                    trans.position = newPos;
                    fallTimeStamp += Glb.rGameDTime;
                    yield return null;
                }

                if (_hitBlockPfb.loaded != null)
                {
                    Game_ExFunc.instFx(getRepFx(_hitBlockPfb).loaded, trans.position);
                }
            }
            else
            {
                Glb<Game_CamMgr>.Inst.hitShake(_hitGroundshakeCfg._time, _hitGroundshakeCfg._power, _hitGroundshakeCfg._shakeRate, null);
            }

            //slip
            float slipLen = _slipLen.RandVal;
            Spine.Animation slipAni = target.rAni.Skeleton.Data.FindAnimation("ji_jifei_gun");
            TrackEntry slipTrack = null;
            if (slipAni != null)
            {
                slipTrack = target.changeAni(slipAni.Name, true, false);
            }
            else
            {
                // An exception from changeAni is caught and ignored, leaving slipTrack null so the
                // time-scale update below is skipped.
                try
                {
                    slipTrack = target.changeAni("ji_jifei_qishen_xh", true, false);
                }
                catch (Exception e)
                {
                }
            }

            var slipPosCurve = Vals.Inst._curves._slipPosCurve;

            float slipSpeed = _slipSpeed.RandVal;

            Vector3 slipDir = dir.normalized;
            // For example, length 3 and speed 6 give 0.5 × 2.5 = 1.25 s. The position follows the
            // curve value times the length along dir as the curve input goes from 0 to 1.
            float slipTime = slipLen / slipSpeed;
            slipTime *= 2.5f;
            Vector3 slipPosStart = trans.position.fitOnTerrain();
            float slipTimeStamp = 0;
            float divVal = 1 / slipTime;
            while (slipTimeStamp < slipTime)
            {
                if (target == null || !target.rIsAlive)
                {
                    yield break;
                }
                float curvePer = slipTimeStamp * divVal;
                Vector3 slipDeltaPos = slipDir * (slipLen * slipPosCurve.Evaluate(curvePer));
                Vector3 newPos = slipPosStart + slipDeltaPos;
                newPos = newPos.fitOnTerrain();

                // The slide stops early at the first invalid stand position.
                if (!Game_ExFunc.checkStandPosValid(newPos))
                {
                    break;
                }

                if (slipTrack != null)
                {
                    // The clip slows as the curve nears 1. For example, a curve value of 0.6 gives
                    // a time scale of 0.3.
                    slipTrack.TimeScale = (1 - slipPosCurve.Evaluate(curvePer)) * 0.75f;
                }

                trans.position = newPos;

                slipTimeStamp += Time.smoothDeltaTime;
                yield return null;
            }

            try
            {
                target.changeAni("ji_jifei_qishen_xh", true, false);
            }
            catch (Exception e)
            {
            }

            // Holds the get-up loop for 0.5 s, then plays the rise clip and waits its full
            // duration before releasing.
            yield return new WaitForSeconds(0.5f);

            if(target == null || !target.rIsAlive)
            {
                yield break;
            }

            TrackEntry track = target.changeAni(target.rAniComp._rise, false);

            if (track != null && track.Animation != null)
            {
                yield return new WaitForSeconds(track.Animation.Duration);
            }
            // Unfreezes with this skill as source, matching the freeze in hitTarget. The empty
            // clip name clears the animation override.
            target.freeze(this, eRoleFreezeType.forceEx, false, this);
            target.changeAni(string.Empty, true, true);
        }

        #endregion
    }
}
