/*
 * Casts two beams from two bones toward a tracking point that moves toward the target. Every enemy
 * along either beam is damaged, plus any within a radius of the last beam's end. use checks range
 * and calls _role.action with the player as target, and the key release sets _keepAction false.
 * coAction pays the cost, plays the ready and loop animations, then repeats a per-frame loop while
 * _keepAction holds and the target lives. When that loop ends, or the optional AI timeout calls
 * use(false), it fires done, clears effects, plays the end clip and calls stopAction. Hit effects
 * are pooled in _rtHitFxList and parked off screen between frames instead of being destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CommonCode;
using DG.Tweening;
using Unity.Mathematics;

namespace JalmeDex
{
    /// <summary>
    /// use_arg = is_ai
    /// </summary>
    public class Game_RoleSkill_BeamDouble : Game_RoleSkill
    {
        [HeaderAttribute("------")]
        [SerializeField]
        private float _beamSize = 1;
        /// <summary>
        /// Bones the two beams start from; coAction reads entries 0 and 1, so at least two are
        /// needed.
        /// </summary>
        [SerializeField]
        private string[] _castBone;
        [SerializeField]
        private string _clipReady;
        [SerializeField]
        private string _clipName;
        [SerializeField]
        private string _clipEnd;
        [SerializeField]
        private RefGameObject _fxBeam;
        [SerializeField]
        private RefGameObject _fxBeamCast;
        [SerializeField]
        private RefGameObject _fxBeamEnd;
        [SerializeField]
        private RefGameObject _fxHit;
        [SerializeField]
        private float _checkInv;
        /// <summary>
        /// Distance per second the tracking point moves toward the target in each shootBeam call.
        /// </summary>
        [SerializeField]
        private float _trackSpd;
        /// <summary>
        /// When above zero, coAction schedules use(false) after this many seconds, which ends the
        /// beam.
        /// </summary>
        [SerializeField]
        private float _aiTimeOut;
        [HeaderAttribute("-audio-")]
        [SerializeField]
        private Game_RoleAudio _sndHit;

        /// <summary>
        /// Radius of the area hit around the last beam's end point.
        /// </summary>
        float _radius;
        Game_Fx_Beam[] _rtBeamList;
        Transform[] _rtBeamCastList;
        Transform[] _rtBeamEndList;
        /// <summary>
        /// Visual scale, 1 plus the size property when that property is above 0.001. It sets the
        /// line, cast and end effect sizes when they are created.
        /// </summary>
        float _size;
        bool _aiMode;
        Game_Role _target;
        /// <summary>
        /// The tracking point the beams aim at, stepped toward the target and shared by both
        /// shootBeam calls.
        /// </summary>
        Vector3 _lastPos;
        List<Transform> _rtHitFxList = new List<Transform>(32);
        /// <summary>
        /// Roles already hit by a beam this frame; it keeps the two beams and the area hit from
        /// adding the same role twice.
        /// </summary>
        HashSet<Game_Role> _targetSet = new HashSet<Game_Role>();
        /// <summary>
        /// Parking position for unused pooled hit effects, used instead of deactivating them.
        /// </summary>
        static readonly Vector3 _outScreenPos = new Vector3(0, 1000, 0);
        /// <summary>
        /// coAction's loop runs while this is true; a key release or the AI timeout clears it.
        /// </summary>
        bool _keepAction;
        /// <summary>
        /// Hit-check width and drawn beam width, _beamSize scaled by _size.
        /// </summary>
        float _logicSize = 1;
        Tweener _aiTween;

        public override bool isActionSkill()
        {
            return true;
        }

        protected void Update()
        {
            // The cooldown advances here every frame, separately from coAction.
            updateCd();
        }

        public override bool canUse()
        {
            if (getFormType() != eRoleSkill_FormType.none)
            {
                return true;
            }
            // Any value above 0.5 counts as true and blocks manual use.
            if (Ex.getProp(_role.getFData(), eRolePropType.disableActionSkill, _role) > 0.5f)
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

        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            // In a non-manual form a press goes to the role's action system without a target or a
            // range check.
            if (isKeyDown && getFormType() != eRoleSkill_FormType.none)
            {
                if (!_role.action(this))
                {
                    return false;
                }
                return true;
            }

            if (isKeyDown)
            {
                Game_Role target = Game_Level.rwInst.rPlayer;
                if (target == null)
                {
                    return false;
                }
                // The first message argument "AIMode" switches isPosInRange to its AI variant.
                string useArg = msgData.getVal(0, "");
                _aiMode = useArg == "AIMode";
                if (!isPosInRange(target, true, _aiMode))
                {
                    // The hint is throttled through a lock key, at most once per 3 seconds.
                    if (!CommonCode.Ex.isLocked("hint_outOfRange", 3f, false))
                    {
                        Game_ExFunc.popHintMsg("hint_outOfRange", _role.rHitPos, default(Color), default(Vector3), _role);
                    }
                    return false;
                }
                return _role.action(this, target);
            }
            else
            {
                // A release does not stop the skill at once; coAction sees the flag at its next
                // loop check and runs its normal done and end steps.
                _keepAction = false;
                return false;
            }
        }

        void aiTimeOutStop()
        {
            // Acts like a key release, so the timeout ends the beam through the same path as a
            // release.
            use(false);
        }

        void setSkillSpd()
        {
            // Skill duration covers the ready and end clips, so calculateSkillSpd scales the
            // animations around the channel.
            resetSkillDuration();
            addAniDurInSkillDur(_role, _clipReady);
            addAniDurInSkillDur(_role, _clipEnd);
            calculateSkillSpd();
        }

        void OnDestroy()
        {
            clearFx(true);
            if (_aiTween != null)
            {
                _aiTween.Kill();
                _aiTween = null;
            }
        }

        public override IEnumerator coAction(Game_Role target)
        {
            // The cooldown and mana are charged once, at the start, not per frame.
            cdReset();
            costMana();
            setSkillSpd();
            /////// ready

            yield return new WaitForSeconds(0.1f);

            _keepAction = true;
            _target = target;
            if (_aiTimeOut > 0.0001f)
            {
                _aiTween = CommonCode.Ex.delayCall(_aiTimeOut, () =>
                {
                    // After stopAction or OnDestroy has killed and cleared the tween, the callback
                    // does nothing.
                    if(_aiTween == null){
                        return;
                    }
                    aiTimeOutStop();
                });
            }

            /////// evts
            fireEvts("ready", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "ready");

            // An empty clip name skips the wait, so the beam starts right after "ready".
            if (_clipReady.Length > 0)
            {
                yield return new WaitForSeconds(playAniWithEvts(_role, _clipReady));
            }

            /////// evts
            fireEvts("run", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "run");

            if (_clipName.Length > 0)
            {
                _role.changeAni(_clipName, true);
            }
            _size = 1;
            float sizeMod = Ex.getProp(rRunData, eRoleSkillPropType.size, true);
            // For example, size property 0.5 with _beamSize 1 gives _size 1.5 and _logicSize 1.5;
            // a property at or below 0.001 leaves both at 1 × _beamSize.
            if (sizeMod > 0.001f)
            {
                _size += sizeMod;
            }
            _logicSize = _beamSize * _size;

            int beamMul = 2;
            _rtBeamList = new Game_Fx_Beam[beamMul];
            // Only slots 0 and 1 of these arrays are filled by shootBeam.
            _rtBeamCastList = new Transform[20];
            _rtBeamEndList = new Transform[20];
            List<KeyValuePair<Game_Role, Vector3>> totalHitList = new List<KeyValuePair<Game_Role, Vector3>>(32);

            // Bone positions are read once, so the beams keep starting from where the bones were
            // when the loop began.
            Vector3 shootPos1 = _role.getBonePos(_castBone[0]);
            Vector3 shootPos2 = _role.getBonePos(_castBone[1]);
            // Starting below zero makes the first frame of the loop deal damage at once.
            float checkStamp = -1;

            _radius = Ex.getProp(rRunData, eRoleSkillPropType.radius, true);

            if (target != null)
            {
                _lastPos = target.rHitPos;
            }
            else
            {
                // Without a target there is nothing to track, so the routine exits before the
                // loop.
                yield break;
            }

            Vector3 beamEndPos = Vector3.zero;
            while (_keepAction)
            {
                // The loop ends when the target dies or disappears, as well as on release.
                if (_target == null || !_target.rIsAlive)
                {
                    break;
                }
                totalHitList.Clear();
                _targetSet.Clear();

                for (int i = 0; i < beamMul; ++i)
                {
                    Vector3 shootPos = i == 0 ? shootPos1 : shootPos2;
                    // Both calls step _lastPos, so the tracking point advances twice per frame.
                    // With _trackSpd 10 and a frame of 0.02 s, that is 0.2 per call and 0.4 per
                    // frame. The second beam ends slightly further along than the first.
                    beamEndPos = shootBeam(totalHitList, i, shootPos, _rtBeamList, _rtBeamCastList, _rtBeamEndList);
                }
                // The area hit is centred on beam 1's end, the value left by the final loop pass.
                areaHit(totalHitList, beamEndPos);
                // All pooled hit effects are parked, then one is placed on each live hit role in
                // order, growing the pool when needed.
                hideAllHitFx();

                int count = 0;
                foreach (var keyValuePair in totalHitList)
                {
                    Game_Role targetRole = keyValuePair.Key;
                    if (targetRole == null || !targetRole.rIsAlive)
                    {
                        continue;
                    }
                    getHitFx(count, _rtHitFxList).position = targetRole.rHitPos;
                    count++;
                }

                // Beams and hit effects update every frame, but damage and the cast notification
                // happen only once per _checkInv seconds.
                if (checkStamp > 0)
                {
                    checkStamp -= Glb.rGameDTime;
                    yield return null;
                    continue;
                }
                else
                {
                    checkStamp = _checkInv;
                    // The notification carries the AI's current target when the role has an AI,
                    // otherwise null.
                    _role.notify("msg_on_castSkill", _role, _role.rAi != null ? _role.rAi.rwTarget : null, this, _role.rwDir);
                }

                if (totalHitList.Count > 0)
                {
                    // The damage per role is scaled by the number of roles hit this tick,
                    // including duplicates from the area hit.
                    float overlapDamage = getOverlapDamage(totalHitList.Count);

                    foreach (var keyValuePair in totalHitList)
                    {
                        Game_Role targetRole = keyValuePair.Key;
                        if (targetRole == null || !targetRole.rIsAlive)
                        {
                            continue;
                        }
                        Vector3 dir = keyValuePair.Value;

                        _sndHit.fmod_play(_role);
                        onHit(_role, targetRole, this, overlapDamage, dir);
                    }
                }
                yield return null;
            }

            /////// evts
            fireEvts("done", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "done");

            // Beams are destroyed before the end clip plays, and hit effects are parked for reuse.
            clearFx();

            if (_clipEnd.Length > 0)
            {
                yield return new WaitForSeconds(playAniWithEvts(_role, _clipEnd));
            }

            stopAction(false);
        }

        Vector3 shootBeam(List<KeyValuePair<Game_Role, Vector3>> totalHitList, int index, Vector3 shootPos,
            Game_Fx_Beam[] rtBeamList, Transform[] rtBeamCastList, Transform[] rtBeamEndList)
        {
            // A negative index reads cast slot 0 but stores into slot abs(index); coAction passes
            // only 0 and 1.
            bool rightBeam = index < 0;
            index = index.abs();

            Game_Fx_Beam beam = rtBeamList[index];
            if (beam == null)
            {
                GameObject beamObj = GameObject.Instantiate(getRepFx(_fxBeam).loaded);
                beam = beamObj.GetComponent<Game_Fx_Beam>();
                rtBeamList[index] = beam;
                // The line width is set only when the beam is created, from the _size of the
                // current cast.
                beamObj.GetComponent<LineRenderer>().startWidth = _size;
                beamObj.GetComponent<LineRenderer>().endWidth = _size;
            }
            Transform beamCast = rightBeam ? rtBeamCastList[0] : rtBeamCastList[index];
            if (beamCast == null)
            {
                GameObject beamCastObj = GameObject.Instantiate(getRepFx(_fxBeamCast).loaded);
                beamCast = beamCastObj.transform;
                rtBeamCastList[index] = beamCast;
                beamCast.position = shootPos;
                // Scales the prefab's own scale, applied once per new instance.
                beamCast.localScale *= _size;
            }
            else
            {
                beamCast.position = shootPos;
            }

            Transform beamEnd = rtBeamEndList[index];
            if (beamEnd == null)
            {
                GameObject beamEndObj = GameObject.Instantiate(getRepFx(_fxBeamEnd).loaded);
                beamEnd = beamEndObj.transform;
                rtBeamEndList[index] = beamEnd;
                beamEnd.localScale *= _size;
            }

            beam.rPosList.Clear();
            beam.rPosList.Add(shootPos);

            Vector3 beamEndPos = shootPos;
            // Steps a fixed distance toward the target. Unity's normalized gives a zero vector
            // when the point is exactly on the target, so it then stays put.
            Vector3 targetPos = _lastPos + (_target.rHitPos - _lastPos).normalized * _trackSpd * Glb.rGameDTime;
            // Drops the tracking point onto the terrain so the beam ends on the ground.
            targetPos = targetPos.fitOnTerrain(float.MinValue);
            _lastPos = targetPos;
            Vector3 totalRay = targetPos - beamEndPos;
            Vector3 dir = totalRay.normalized;
            // The beam reaches exactly to the tracking point, and every enemy within width along
            // it is hit, with no pierce limit.
            float totalLen = totalRay.magnitude;
            // The hit width never falls below 0.1 even for a tiny _beamSize.
            float width = CommonCode.Ex.max(_logicSize, 0.1f);

            foreach (var target in getTargetListByForward(_role.getOppositeLayerE(), shootPos, width, dir, totalLen, true))
            {
                if (target == null || !target.rIsAlive)
                {
                    continue;
                }
                // A role already hit by the other beam this frame is skipped and keeps the first
                // beam's direction.
                if (!_targetSet.Contains(target))
                {
                    totalHitList.Add(Vals.pair(target, dir));
                    _targetSet.Add(target);
                }
            }

            beam.rPosList.Add(targetPos);
            beamEnd.position = targetPos;
            beam.beamPos();
            beam.wBeamWidth = _logicSize;
            return targetPos;
        }

        void areaHit(List<KeyValuePair<Game_Role, Vector3>> totalHitList, Vector3 hitGoundPos)
        {
            Vector3 areaHitCenterPos = hitGoundPos;
            // The area hit catches enemies near the beam end that are outside both beams' hit
            // width.
            Game_Role[] targets = getTargetListByArea(_role.getOppositeLayerE(), _radius, areaHitCenterPos);

            if (targets.Length == 0)
            {
                return;
            }

            foreach (var target in targets)
            {
                if (target == null || !target.rIsAlive)
                {
                    continue;
                }
                if (!_targetSet.Contains(target))
                {
                    // The knockback-style direction points from the impact point to the role and
                    // is not normalized.
                    Vector3 dir = target.rTrans.position - hitGoundPos;
                    totalHitList.Add(Vals.pair(target, dir));
                }
            }
        }

        Transform getHitFx(int index, List<Transform> rtHitFxList)
        {
            // Indices come in order from 0, so at most one new effect is created per call and the
            // list never has gaps.
            if (index < rtHitFxList.Count)
            {
                return rtHitFxList[index];
            }

            GameObject newHitFxObj = GameObject.Instantiate(getRepFx(_fxHit).loaded);
            Transform newHitFx = newHitFxObj.transform;
            rtHitFxList.Add(newHitFx);

            return newHitFx;
        }

        void hideAllHitFx()
        {
            foreach (Transform hitFx in _rtHitFxList)
            {
                hitFx.position = _outScreenPos;
            }
        }

        void delAllHitFx()
        {
            foreach (Transform hitFx in _rtHitFxList)
            {
                if (hitFx != null)
                {
                    hitFx.gameObject.safeDestory();
                }
            }
        }

        void clearFx(bool del = false)
        {
            // Each array is nulled after its objects are destroyed, so the next cast allocates
            // fresh ones in coAction.
            if (_rtBeamList != null)
            {
                foreach (var beam in _rtBeamList)
                {
                    if (beam != null)
                    {
                        beam.gameObject.safeDestory();
                    }
                }
                _rtBeamList = null;
            }

            if (_rtBeamCastList != null)
            {
                foreach (var cast in _rtBeamCastList)
                {
                    if (cast)
                    {
                        cast.gameObject.safeDestory();
                    }
                }
                _rtBeamCastList = null;
            }

            if (_rtBeamEndList != null)
            {
                foreach (var end in _rtBeamEndList)
                {
                    if (end != null)
                    {
                        end.gameObject.safeDestory();
                    }
                }
                _rtBeamEndList = null;
            }

            // On destruction, pooled hit effects are destroyed; otherwise they are only parked off
            // screen for the next cast.
            if (del)
            {
                delAllHitFx();
            }
            else
            {
                hideAllHitFx();
            }
        }

        public override void stopAction(bool isCancel)
        {
            // A cancel skips coAction's own done path, so "done" and effect cleanup happen here
            // instead.
            if (isCancel == true)
            {
                fireEvts("done", _role, null, this);
                _role.notify("msg_on_skillEvt", _role, null, this, "done");
                clearFx();
            }

            _role.showHintDir(false);

            fireEvts("end", _role, null, this, isCancel);
            _role.notify("msg_on_skillEvt", _role, null, this, "end");
            // Killing the timeout tween prevents a late use(false) after the skill has ended.
            if (_aiTween != null)
            {
                _aiTween.Kill();
                _aiTween = null;
            }
        }
    }
}
