/*
 * Runs a held area-damage skill. It plays an optional start clip, then places an effect at the
 * caster or the target. While the skill is held, it pays mana and calls checkArea at an interval
 * tied to animation speed, and each role found goes through fpOnOneHit. use(true) starts the
 * action through the role, and in AI mode or with a timeout set it also starts a coroutine that
 * keeps pointing the skill at the target. use(false) calls actionStop. onMsg turns stick input
 * into a camera-relative direction or stores the AI timeout. stopAction tears down the effect,
 * cooldown, steering coroutine and timeout tween.
 */
using System;
using System.Collections;
using CommonCode;
using DG.Tweening;
using UnityEngine;

namespace JalmeDex {
    public class Game_RoleSkill_DamageArea : Game_RoleSkill {
        /// <summary>
        /// Handle of the running coAIChangeDir coroutine, kept so use can stop an older one before
        /// starting another and stopAction can stop it at the end.
        /// </summary>
        private IEnumerator _coAIChangeDir;

        [HeaderAttribute("------")]
        [SerializeField]
        private string _clipStart;

        [SerializeField]
        private string _clipName;

        [SerializeField]
        private string _clipStop;

        /// <summary>
        /// Seconds to wait after the effect is placed before the first area check; values at or
        /// below 0.01 skip the wait.
        /// </summary>
        [SerializeField]
        private float _checkDelay;

        /// <summary>
        /// Base seconds between area checks; coAction divides it by getAniScale and clamps the
        /// result to at least 0.1.
        /// </summary>
        [SerializeField]
        private float _checkInv = 1;

        /// <summary>
        /// When true, the hit position is moved each frame to the caster or the target instead of
        /// staying where the effect was placed.
        /// </summary>
        [SerializeField]
        private bool _chaseTarget;

        /// <summary>
        /// pick_caster centres the area on the caster; every other value centres it on the target.
        /// </summary>
        [SerializeField]
        private eChooseTarget _chooseTarget = eChooseTarget.pick_target;

        [SerializeField]
        private RefGameObject _fxPfb;

        [SerializeField]
        private RefGameObject _fxHitPfb;

        /// <summary>
        /// When true and the role has an AI, the AI is asked to reTarget after the skill finishes
        /// its stop clip.
        /// </summary>
        [SerializeField]
        protected bool _reTargetOnEnd = false;

        [HeaderAttribute("-audio-")]

        [SerializeField]
        private Game_RoleAudio _sndHit;

        private Game_Fx _fx;
        /// <summary>
        /// Seconds until coAction stops the skill through use(false); set by onMsg, and -1 means no
        /// timeout. Any positive value also makes use start the steering coroutine.
        /// </summary>
        private float _aiTimeOut = -1.0f;
        /// <summary>
        /// Delayed call that performs the timeout; stopAction and OnDestroy kill it and set it to
        /// null.
        /// </summary>
        private DG.Tweening.Tweener _aiTween;

        private bool _keepAction;

        public override bool isActionSkill() { return true; }

        protected void Update() {
            updateCd();
        }

        /// <summary>
        /// Skills with a form type skip every check; otherwise a disableActionSkill prop above 0.5
        /// blocks use, and then cooldown and mana must both be ready.
        /// </summary>
        override public bool canUse() {
            if (getFormType() != eRoleSkill_FormType.none) return true;
            if (Ex.getProp(_role.getFData(), eRolePropType.disableActionSkill, _role) > 0.5f) return false;
            if (!isCdOK()) return false;
            if (!isManaOk()) return false;
            return true;
        }

        override public bool use(bool isKeyDown = true, params object[] msgData) {
            // With a form type the action starts without a target and without AI steering.
            if (getFormType() != eRoleSkill_FormType.none) {
                if (!_role.action(this)) {
                    return false;
                }
                return true;
            }

            if (isKeyDown) {
                Game_Role target = _role.rAi != null ? _role.rAi.rwTarget : null;
                // Steering starts when the first message value is "AIMode" or a timeout is
                // pending; an older steering coroutine is stopped first so only one runs.
                if (msgData.getVal<string>(0, "") == "AIMode" || _aiTimeOut > 0) {
                    if (_coAIChangeDir != null) {
                        StopCoroutine(_coAIChangeDir);
                    }

                    StartCoroutine(_coAIChangeDir = coAIChangeDir(target));
                }

                //这里这样写只是为了后续考虑怪物技能类型加入非Action的情况，目前忽略这种情形
                return _role.action(this, target);
            } else {
                // Releasing the key stops the action through the role and reports false.
                _role.actionStop(this);
                return false;
            }
        }

        override public object onMsg(params object[] rawData) {
            // Unity's overloaded == makes this true for a destroyed component, so a late message
            // returns null instead of touching it.
            if (this == null) return null;

            string msgType = rawData.getVal<string>(0, "");

            // The stick vector is normalized and mapped onto the camera's right and flattened
            // forward axes. For example, (1,0) gives camera right. A zero result leaves rwDir
            // unchanged, but the event still fires with that zero vector.
            if (msgType.Equals("msg_setSkillData")) {
                Vector2 val = rawData.getVal<Vector2>(1, Vector2.zero);
                val.Normalize();

                Game_CamMgr mgr = Glb<Game_CamMgr>.Inst;
                Vector3 l = mgr.rTrans.right * val.x;
                Vector3 u = mgr.rCamDirWithoutY * val.y;
                Vector3 newDir = l + u;
                if (newDir != Vector3.zero) {
                    newDir.Normalize();
                    _role.showHintDir(true, newDir);
                    _role.rwDir = newDir;
                }

                fireEvts("msg_setSkillData", null, null, this, newDir);
            } else {
                // A message whose type equals this component's name carries the AI timeout as its
                // second value, defaulting to -1.
                if (msgType.Equals(name)) {
                    _aiTimeOut = rawData.getVal<float>(1, -1.0f);
                }
            }

            return null;
        }

        /// <summary>
        /// Every 0.05 s, flattens the caster-to-target vector to the ground plane, normalizes it
        /// and fires it as msg_setSkillData. When the target is missing or dead, it asks the AI to
        /// reTarget and retries every 0.2 s. It exits when this component or the caster is gone or
        /// dead, or when stopped from outside.
        /// </summary>
        IEnumerator coAIChangeDir(Game_Role target = null) {
            Vector3 dir = _role != null && _role.rIsAlive ? _role.rwDir : new Vector3(0, 0, 0);
            while (true) {
                if (this == null || _role == null || !_role.rIsAlive) {
                    break;
                }

                if (target == null || !target.rIsAlive) {
                    if (_role.rAi != null) {
                        _role.rAi.reTarget();
                        target = _role.rAi.rwTarget;
                    }

                    if (target == null || !target.rIsAlive) {
                        yield return new WaitForSeconds(0.2f);
                        continue;
                    }
                }

                dir = target.rTrans.position - _role.rTrans.position;
                dir.y = 0;
                dir = dir.normalized;
                fireEvts("msg_setSkillData", null, null, this, dir);

                yield return new WaitForSeconds(0.05f);
            }
        }

        void aiTimeOutStop() {
            use(false);
        }

        /// <summary>
        /// Rebuilds the skill duration from the start and stop clip lengths before
        /// calculateSkillSpd derives the speed; coAction calls it before playing the start clip.
        /// </summary>
        void setSkillSpd() {
            resetSkillDuration();

            if (_clipStart.isNotNull()) {
                addAniDurInSkillDur(this._role, _clipStart);
            }

            if (_clipStop.isNotNull()) {
                addAniDurInSkillDur(_role, _clipStop);
            }

            calculateSkillSpd();
        }

        /// <summary>
        /// Kills a pending timeout tween so its callback cannot call use after this component is
        /// destroyed.
        /// </summary>
        void OnDestroy() {
            if (_aiTween != null) {
                _aiTween.Kill(false);
                _aiTween = null;
            }
        }

        public override IEnumerator coAction(Game_Role target) {
            _keepAction = true;
            setSkillSpd();
            fireEvts("run", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "run");

            if (_clipStart.isNotNull()) {
                yield return new WaitForSeconds(playAniWithEvts(_role, _clipStart));
            }

            if (_aiTimeOut > 0.0f) {
                // stopAction sets _aiTween to null, so a callback that still arrives afterwards
                // returns without stopping anything.
                _aiTween = CommonCode.Ex.delayCall(_aiTimeOut, () => {
                    if (_aiTween == null) return;
                    aiTimeOutStop();
                });
            }

            _role.changeAni(_clipName, true, true);

            // With pick_target and no target, the AI's new target is taken after reTarget; the line
            // below reads target.rTrans without a null check.
            if (_chooseTarget == eChooseTarget.pick_target && target == null) {
                _role.rAi.reTarget(this);
                target = _role.rAi.rwTarget;
            }

            // The area centre is the caster's position for pick_caster and the target's position
            // otherwise, then snapped to the terrain height.
            Vector3 hitPos = _chooseTarget == eChooseTarget.pick_caster ? _role.rTrans.position : target.rTrans.position;
            hitPos = Game_ExFunc.fitOnTerrain(hitPos);

            if (_fxPfb.loaded != null) {
                _fx = Game_ExFunc.instFx(getRepFx(_fxPfb).loaded, hitPos, 1.0f).GetComponent<Game_Fx>();
                // Parenting to the caster makes the placed effect move with the caster.
                _fx.rTrans.parent = _role.rTrans;
            }

            if (_checkDelay > 0.01f) {
                yield return new WaitForSeconds(_checkDelay);
            }

            float timer = 0;
            //提取到这里避免反复提取，减少运算量
            RefGameObject fxReplace = getRepFx(_fxHitPfb);
            // For each role hit, asks the pool for a hit effect at the role's hit position, or at
            // hitPos when no role is given. If the pool returns null, it instantiates the hit
            // prefab directly. It then plays the hit sound and applies damage from
            // getOverlapDamage of the count hit in this check, directed from caster to victim.
            Action<Game_Role, Game_Role[]> fpOnOneHit = (hitOne, hitList) => {
                if (SingletonUnity<fx_tool_pool>.Instance.getFx(fxReplace, (hitOne != null)
                    ? hitOne.rHitPos : hitPos) == null) {
                    var val = fxReplace?.loaded;
                    if (val != null) {
                        Game_ExFunc.instFxHit(val, hitOne, _role, null);
                    }
                }

                Ex.fmod_play(_sndHit, _role);
                Vector3 dir = hitOne.rTrans.position - _role.rTrans.position;
                float val2 = getOverlapDamage(hitList.Length);
                Game_RoleSkill.onHit(_role, hitOne, this, val2, dir);
            };

            while (_keepAction) {
                if (_chaseTarget) {
                    if (_chooseTarget == eChooseTarget.pick_caster) {
                        hitPos = _role.rTrans.position;
                    } else {
                        if (target != null) {
                            hitPos = target.rTrans.position;
                        }
                    }
                }

                // The timer counts down by game delta time each frame; an area check runs only
                // once it reaches zero or below.
                if (timer > 0) {
                    timer -= Glb.rGameDTime;
                    yield return null;
                    continue;
                }

                calculateSkillSpd();
                // For example, _checkInv 1 at animation scale 4 gives 0.25 s; at scale 20 it gives
                // 0.05, which is clamped to 0.1.
                timer = _checkInv / getAniScale();
                timer = CommonCode.Ex.max(timer, 0.1f);

                // Mana is checked and spent once per area check, not per frame; running short ends
                // the loop.
                if (!isManaOk()) break;
                costMana();

                _role.notify("msg_on_castSkill", _role, _role.rAi != null ? _role.rAi.rwTarget : null, this, _role.rwDir);
                // The centre is snapped to the terrain again on each check, because chasing may
                // have moved it.
                checkArea(_role, Ex.getProp(rRunData, eRoleSkillPropType.radius), Game_ExFunc.fitOnTerrain(hitPos), null, fpOnOneHit);

                yield return null;
            }

            // The area effect ends before the stop clip plays.
            if (_fx != null) {
                _fx.end();
                _fx = null;
            }

            if (_clipStop.isNotNull()) {
                yield return new WaitForSeconds(playAniWithEvts(_role, _clipStop));
            }

            stopAction(false);
            if (_reTargetOnEnd && _role.rAi != null) {
                _role.rAi.reTarget(this);
            }
        }

        /// <summary>
        /// Hides the direction hint, ends the effect, resets the cooldown and fires "end" with
        /// isCancel, then stops steering and the timeout tween. Each teardown checks for null and
        /// clears its field, so a second call skips it.
        /// </summary>
        public override void stopAction(bool isCancel) {
            _role.showHintDir(false);

            if (_fx != null) {
                _fx.end();
                _fx = null;
            }

            cdReset();
            fireEvts("end", _role, null, this, isCancel);
            _role.notify("msg_on_skillEvt", _role, null, this, "end");

            if (_coAIChangeDir != null) {
                StopCoroutine(_coAIChangeDir);
                _coAIChangeDir = null;
            }

            if (_aiTween != null) {
                _aiTween.Kill(false);
                _aiTween = null;
            }
        }
    }

}
