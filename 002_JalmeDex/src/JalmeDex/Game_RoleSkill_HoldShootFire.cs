/*
 * Runs a held skill whose hold phase starts only when a given event fires in the ready animation
 * while the key is still down. Cooldown and mana are paid at once when the skill starts. During
 * the hold, the _key events fire every _checkInv seconds until release or until the AI time runs
 * out. The end clip then plays and the "end" events fire.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using CommonCode;
using DG.Tweening;
using Sirenix.OdinInspector;
using Random = UnityEngine.Random;
using Spine;

namespace JalmeDex{
    public class Game_RoleSkill_HoldShootFire : Game_RoleSkill{
        [SerializeField] string _clipReady;
        [SerializeField] string _clipName; //循环
        [SerializeField] string _clipEnd;

        /// <summary>
        /// Name of the ready-clip event that opens the hold phase. Events are split on '#' and the
        /// first part is compared.
        /// </summary>
        [SerializeField] string _checkKey;
        [SerializeField] float _checkInv = 0.5f;
        /// <summary>
        /// A space-separated list of event names fired together at every check.
        /// </summary>
        [SerializeField] string _key;

        /// <summary>
        /// When above zero, key release is ignored and the hold ends by this timer. When zero,
        /// release ends it.
        /// </summary>
        [SerializeField] float _aiTime;
        bool _keepAction;
        bool _keyReleased;


        public override bool isActionSkill(){
            return true;
        }

        protected void Update(){
            updateCd();
        }

        public override bool canUse(){
            if (getFormType() != eRoleSkill_FormType.none){
                return true;
            }

            //手动按的时候
            if (Ex.getProp(_role.getFData(), eRolePropType.disableActionSkill, _role) > 0.5f){
                return false;
            }

            if (!this.isCdOK()){
                return false;
            }

            if (!this.isManaOk()){
                return false;
            }

            return true;
        }

        public override bool use(bool isKeyDown = true, params object[] msgData){
            if (getFormType() != eRoleSkill_FormType.none){
                if (!_role.action(this, null)){
                    return false;
                }

                return true;
            }

            if (isKeyDown){
                var target = _role.rAi != null ? _role.rAi.rwTarget : null;
                if (target == null){
                    return false;
                }

                if (!_role.action(this, target)){
                    return false;
                }

                return true;
            }
            else{
                // Marking the release also lets the wait loop in coAction leave if the check event
                // has not fired yet.
                if (_aiTime < 0.001f){
                    _keepAction = false;
                    _keyReleased = true;
                }
            }

            return false;
        }

        void setSkillSpd(){
            this.resetSkillDuration();
            this.addAniDurInSkillDur(_role, _clipReady);
            this.addAniDurInSkillDur(_role, _clipEnd);
            this.calculateSkillSpd();
        }

        public override IEnumerator coAction(Game_Role target){
            // The whole cost is paid upfront, so a hold never drains mana.
            cdReset();
            costMana();
            setSkillSpd();

            _keepAction = false;
            _keyReleased = false;
            var checkTimeStamp = -1f;
            // The timer starts at _aiTime plus the ready clip's scaled length and also counts down
            // while waiting. With _aiTime 3 and a 1 s clip, the hold ends about 4 s after the
            // ready clip starts.
            var aiTimeStamp = _aiTime;
            yield return null;
            this.fireEvts("run", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "run");
            
            
            if (_clipReady.isNotNull()){
                var track = _role.changeAni(_clipReady, false, false);
                track.TimeScale = this.getAniScale();
                // The clip is scaled by getAniScale(), so a scale of 2 halves its length.
                var duration = track.Animation.Duration / track.TimeScale;
                aiTimeStamp += duration;
                track.Event += (trackEntry, e) => {
                    var args = e.Data.Name.Split('#');
                    this.fireEvts(args[0], _role, target, this, args);
                    // Once released, a later check event can no longer start the hold.
                    if (args[0] == _checkKey && !_keyReleased){
                        _keepAction = true;
                    }

                    _role.notify("msg_on_skillEvt", _role, target, this, e.Data.Name);
                };
                // The loop clip starts only when the ready clip completes, at the same time scale.
                track.Complete += (entry) => {
                    if (_clipName.isNotNull()){
                        track = _role.changeAni(_clipName, true, false);
                        track.TimeScale = this.getAniScale();
                    }
                };
            }

            // Waits until either the check event opens the hold or the key is released.
            while (!_keepAction && !_keyReleased){
                aiTimeStamp -= Glb.rGameDTime;
                yield return null;
            }

            while (_keepAction){
                if (checkTimeStamp > 0){
                    checkTimeStamp -= Glb.rGameDTime;
                }
                else{
                    // This interval is not divided by the animation scale.
                    checkTimeStamp = _checkInv;
                    if (_key.isNotNull()){
                        var keyList = _key.Split(' ');
                        foreach (var key in keyList){
                            this.fireEvts(key, _role, target, this);
                        }
                    }
                }

                if (_aiTime > 0.001f){
                    aiTimeStamp -= Glb.rGameDTime;
                    if (aiTimeStamp < 0){
                        break;
                    }
                }

                yield return null;
            }

            this.fireEvts("done", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "done");
            yield return new WaitForSeconds(this.playAniWithEvts(_role, _clipEnd, target));
            stopAction(false);
        }

        /// <summary>
        /// A cancel fires "done" itself, because coAction's own "done" is skipped when the skill is
        /// interrupted.
        /// </summary>
        public override void stopAction(bool isCancel){
            if (isCancel){
                this.fireEvts("done", _role, null, this);
                _role.notify("msg_on_skillEvt", _role, null, this, "done");
            }

            this.fireEvts("end", _role, null, this, isCancel);
            _role.notify("msg_on_skillEvt", _role, null, this, "end");
        }
    }
}
