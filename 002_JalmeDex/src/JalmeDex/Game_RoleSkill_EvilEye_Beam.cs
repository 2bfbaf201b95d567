/*
 * Fires a beam from the role's cast bone toward its AI target and sweeps it sideways across a fan
 * for _moveTime seconds, hitting enemies along it. use checks the target and range and hands off
 * to _role.action. The coAction coroutine plays the clip, faces the target, fixes the aim
 * direction and beam length, then calls shootBeam. shootBeam spawns the beam, cast and end effects
 * and drives a DOTween tween whose setter re-anchors the beam every tick and hits targets at
 * intervals. stopAction and OnDestroy kill the tweens and destroy the effects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using DG.Tweening;
using Sirenix.OdinInspector;
using Spine.Unity;
using UnityEngine;

namespace JalmeDex
{

    public class Game_RoleSkill_EvilEye_Beam : Game_RoleSkill
    {
        // 激光炮宽度
        [SerializeField] private float _beamSize = 2f;

        // 扇形可噬击的扩散角度
        [SerializeField] private float _fanAngle = 60f;

        // 激光炮持续时间
        [SerializeField] private float _moveTime = 1f;

        // 检查碰撞间隔
        [SerializeField] private float _checkInv = 0.2f;
        
        /// <summary>
        /// Bone names are tried in order; the first one the role has is the beam origin, and the
        /// role's own position is used if none match.
        /// </summary>
        [SerializeField,ValueDropdown(nameof(_boneList))] private string[] _castBone;
        [SerializeField] private string _clipName;

        [SerializeField] private RefGameObject _fxBeam;
        [SerializeField] private RefGameObject _fxBeamCast;
        [SerializeField] private RefGameObject _fxBeamEnd;
        [SerializeField] private RefGameObject _fxHit;

        [Header("-audio-")] 
        [SerializeField] private Game_RoleAudio _sndHit;
        [SerializeField] private Game_RoleAudio _sndShout;

        /// <summary>
        /// While this stays at or below zero, coAction schedules no delayed stop.
        /// </summary>
        private float _aiTimeOut = -1f;

        private GameObject _rtBeam;
        private Transform _rtBeamCast;
        private Transform _rtBeamEnd;

        private Tweener _beamLife;
        /// <summary>
        /// Hit effects are reused by their index in the latest target list, and extra ones are
        /// appended as needed. They are parked at _outScreenPos between checks and casts, and are
        /// only destroyed in OnDestroy.
        /// </summary>
        private List<Transform> _rtHitFxList = new List<Transform>(3);

        [HeaderAttribute("------")] 
        
        private static IEnumerable _boneList = Const._boneList;

        /// <summary>
        /// Hidden effects are moved here instead of being destroyed or disabled.
        /// </summary>
        private static readonly Vector3 _outScreenPos = new Vector3(0, 1000, 0);

        private Tweener _aiTween;

        /// <summary>
        /// Unit aim direction, computed once per cast in coAction; the fan sweep turns around it.
        /// </summary>
        private Vector3 _shootDir;

        public override bool isActionSkill()
        {
            return true;
        }

        protected void Update()
        {
            updateCd();
        }

        /// <summary>
        /// Any non-none form type skips every other check. Otherwise the disableActionSkill
        /// property counts as set above 0.5, and the cooldown and mana must both be ready.
        /// </summary>
        public override bool canUse()
        {
            if (getFormType() != eRoleSkill_FormType.none)
                return true;

            if (Ex.getProp(_role.getFData(false), eRolePropType.disableActionSkill, _role) > 0.5f)
                return false;

            if (!isCdOK())
                return false;

            if (!isManaOk())
                return false;

            return true;
        }

        /// <summary>
        /// On a key press the skill needs the AI's current target within range. A key release, or
        /// the lack of an AI or target, returns false without acting.
        /// </summary>
        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            if (getFormType() != eRoleSkill_FormType.none)
            {
                if (!_role.action(this))
                    return false;

                return true;
            }

            if (isKeyDown)
            {
                var target = _role.rAi != null ? _role.rAi.rwTarget : null;
                if (target == null)
                    return false;

                if (!isPosInRange(target, true))
                {
                    // The out-of-range hint only pops up when Ex.isLocked with this key and 3f
                    // returns false, so repeated presses do not stack hints.
                    if (!Ex.isLocked("hint_outOfRange", 3f))
                        Game_ExFunc.popHintMsg("hint_outOfRange", _role.rHitPos, default, default, _role);
                    return false;
                }

                return _role.action(this, target);
            }

            return false;
        }

        /// <summary>
        /// Runs from the _aiTimeOut delayed call and goes through use with isKeyDown set to false.
        /// </summary>
        private void aiTimeOutStop()
        {
            use(false);
        }

        /// <summary>
        /// Does the same teardown as stopAction, and also destroys the pooled hit effects.
        /// </summary>
        private void OnDestroy()
        {
            if (_beamLife != null)
            {
                _beamLife.Kill();
                _beamLife = null;
            }

            if (_rtBeamCast != null)
                Ex_GameObject.safeDestory(_rtBeamCast.gameObject);

            if (_rtBeamEnd != null)
                Ex_GameObject.safeDestory(_rtBeamEnd.gameObject);

            if (_rtBeam != null)
                Ex_GameObject.safeDestory(_rtBeam.gameObject);

            delAllHitFx();

            if (_aiTween != null)
            {
                _aiTween.Kill();
                _aiTween = null;
            }
        }

        public override IEnumerator coAction(Game_Role target)
        {
            yield return new WaitForSeconds(0.1f);

            // The callback checks _aiTween, so once stopAction or OnDestroy has killed and cleared
            // the tween, a late call does nothing.
            if (_aiTimeOut > 0f)
                _aiTween = Ex.delayCall(_aiTimeOut, () =>
                {
                    if (_aiTween == null)
                        return;

                    aiTimeOutStop();
                });

            if (target == null)
            {
                yield break;
            }


            if (_clipName.Length > 0)
                _role.changeAni(_clipName);

            // Waits one frame after the clip change, then checks again that the role and target
            // are still alive.
            yield return null;

            if (_role == null || !_role.rIsAlive)
            {
                if (_role != null)
                    _role.actionStop();
                yield break;
            }

            // If the target died during the waits, the AI picks a new one; the coroutine exits if
            // that one is also missing or dead.
            if (target == null || !target.rIsAlive)
            {
                _role.rAi.reTarget();
                target = _role.rAi.rwTarget;
            }

            if (target == null || !target.rIsAlive)
            {
                yield break;
            }

            _role.faceTo(target);
            var targetPos = target.transform.position;

            targetPos = targetPos.fitOnTerrain();

            Ex.fmod_play(_sndShout, _role);

            fireEvts("run", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "run");

            // Same bone search as the tween setter, so the first frame's origin matches later
            // frames.
            var shootPos = _role.rTrans.position;
            for (var i = 0; i < _castBone.Length; ++i)
            {
                if (_role.hasBone(_castBone[i]))
                {
                    shootPos = _role.getBonePos(_castBone[i]);
                    break;
                }
            }

            // The length is fixed from this first distance. For example, a bone at (0,2,0) and a
            // ground point at (3,0,4) give a length of about 5.39, and the beam end stays that far
            // from the bone for the whole sweep.
            _shootDir = (targetPos - shootPos);
            var totalLen = _shootDir.magnitude;
            _shootDir.Normalize();

            var checkLayer = Game_ExFunc.getOppositeLayer(_role);

            shootBeam(shootPos, _shootDir, checkLayer, totalLen);

            // The wait matches the tween duration, so the sweep has finished before
            // stopAction(false) tears everything down.
            yield return new WaitForSeconds(_moveTime);
            stopAction(false);
        }

        private void shootBeam(
            Vector3 shootPos,
            Vector3 dir,
            int checkLayer,
            float totalLen)
        {
            var refGameObj = getRepFx(_fxBeam);
            _rtBeam = Instantiate(refGameObj.loaded, shootPos, Quaternion.identity);
            refGameObj = getRepFx(_fxBeamCast);
            _rtBeamCast = Instantiate(refGameObj.loaded).transform;
            _rtBeamCast.position = shootPos;
            refGameObj = getRepFx(_fxBeamEnd);
            _rtBeamEnd = Instantiate(refGameObj.loaded).transform;
            // The end effect starts parked and is placed on the first tween update.
            _rtBeamEnd.position = _outScreenPos;
            
            // Captured by the tween setter, it counts time since the last hit check.
            var timeStamp = 0f;

            // The getter always returns 0, so val runs from 0 to 1 over _moveTime no matter what
            // value was set before.
            _beamLife = DOTween
                .To(() => 0f, val =>
                {
                    // Once the beam object is gone, for example after stopAction, the tween kills
                    // itself instead of touching the destroyed effects.
                    if (_rtBeam == null)
                    {
                        if (_beamLife != null)
                            _beamLife.Kill();
                        return;
                    }
                    

                    // The origin is re-read every tick, so the beam stays attached to the bone
                    // while the role animates.
                    shootPos = _role.rTrans.position;
                    for (var i = 0; i < _castBone.Length; ++i)
                    {
                        if (_role.hasBone(_castBone[i]))
                        {
                            shootPos = _role.getBonePos(_castBone[i]);
                            break;
                        }
                    }

                    if (_rtBeamCast != null)
                        _rtBeamCast.position = shootPos;

                    var lineRenderer = _rtBeam.GetComponent<LineRenderer>();
                    lineRenderer.SetPosition(0, shootPos);

                    // The rotation is about the Y axis by _fanAngle * (val - 0.5). With 60 that
                    // goes from -30° at the start, through 0° at the midpoint, to +30° at the end.
                    var disDir = Quaternion.Euler(0, _fanAngle * (val - 0.5f), 0) * dir;
                    disDir.Normalize();
                    _rtBeamEnd.position = shootPos + (disDir * totalLen);
                    lineRenderer.SetPosition(1, _rtBeamEnd.position);
                    // A check runs once the accumulated time exceeds _checkInv. The checking tick
                    // resets the counter without adding its own delta.
                    if (timeStamp > _checkInv)
                    {
                        timeStamp = 0f;
                        // The width is clamped to at least 0.1, so a zero or negative _beamSize
                        // still hits along a thin line.
                        var targetSize = Ex.max(_beamSize, 0.1f);
                        var targetList = getTargetListByForward(Game_ExFunc.getOppositeLayerE(_role), shootPos, targetSize, disDir, totalLen, true);

                        // Every hit effect is hidden first; only those that match a live target in
                        // this check get moved back into view.
                        hideAllHitFx();
                        for (var i = 0; i < targetList.Length; ++i)
                        {
                            var target = targetList[i];
                            if (target == null || !target.rIsAlive)
                                continue;

                            // The index is the target's slot in targetList, dead entries included,
                            // so the pooled effect used depends on list order.
                            getHitFx(i, target.rHitPos);
                            onHit(_role, target, this, 0f, disDir);
                        }
                    }
                    else
                        timeStamp += Glb.rGameDTime;
                }, 1f, _moveTime).OnComplete(() => { _beamLife = null; });
        }

        private void hideAllHitFx()
        {
            foreach (var fx in _rtHitFxList)
            {
                fx.position = _outScreenPos;
            }
        }

        /// <summary>
        /// Reuses the pooled effect at this index if there is one; otherwise it creates a new
        /// effect at the position and appends it.
        /// </summary>
        private void getHitFx(int index, Vector3 poistion)
        {
            if (index < _rtHitFxList.Count)
            {
                _rtHitFxList[index].position = poistion;
                return;
            }

            var refGameObj = getRepFx(_fxHit);
            var newFx = Instantiate(refGameObj.loaded, poistion, Quaternion.identity).transform;
            _rtHitFxList.Add(newFx);
        }

        private void delAllHitFx()
        {
            foreach (var fx in _rtHitFxList)
            {
                if (fx != null)
                    Ex_GameObject.safeDestory(fx.gameObject);
            }

            _rtHitFxList.Clear();
        }

        public override void stopAction(bool isCancel)
        {
            _role.showHintDir(false, default);
            // The cooldown restarts when the beam ends, not when it fires.
            cdReset();

            if (_beamLife != null)
            {
                _beamLife.Kill();
                _beamLife = null;
            }

            if (_rtBeamCast != null)
                Ex_GameObject.safeDestory(_rtBeamCast.gameObject);

            if (_rtBeamEnd != null)
                Ex_GameObject.safeDestory(_rtBeamEnd.gameObject);

            if (_rtBeam != null)
                Ex_GameObject.safeDestory(_rtBeam.gameObject);

            // Hit effects are only parked here and stay in the pool for the next cast.
            hideAllHitFx();

            fireEvts("end", _role, null, this, isCancel);
            _role.notify("msg_on_skillEvt", _role, null, this, "end");

            if (_aiTween != null)
            {
                _aiTween.Kill();
                _aiTween = null;
            }
        }
    }
}
