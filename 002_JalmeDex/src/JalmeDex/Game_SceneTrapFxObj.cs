/*
 * Runs a timed trap effect. It first plays the optional hint effect for hintTime and then the
 * optional start effect for startTime. Next it spawns the main effect, plays an optional sound,
 * and calls the base class's Trigger every invTime seconds of game time while durationTime lasts
 * and the main effect still exists. Both Init overloads register the callbacks and start the
 * coroutine, but only the overload without a radius makes the coroutine replace the radius with
 * checkRadius. Each triggered role receives the configured buffs.
 */
using CommonCode;
using FMODUnity;
using System;
using System.Collections;
using UnityEngine;

namespace JalmeDex {
    public class Game_SceneTrapFxObj : Game_SceneTriggerBase {
        public bool triggerDestroy = true;
        public float checkRadius = 1f;
        /// <summary>
        /// Set by Init; when true, coRun overwrites _radius with checkRadius before any effect is
        /// spawned.
        /// </summary>
        private bool isUseCheckRadius = true;
        public float durationTime;
        public RefGameObject hintRef;
        public float hintTime;
        public RefGameObject startRef;
        public float startTime;
        public RefGameObject objRef;
        [EventRef]
        public string _startSnd;
        public RefGameObject[] addBuffs;
        public Game_TileMap_Grid mapGrid;
        private Game_Fx _objFx;

        public override void Init(Action<Game_Role, Game_SceneTriggerBase> onTrigger, Action<Game_Role, Game_SceneTriggerBase> onEnter, Action<Game_Role, Game_SceneTriggerBase> onLeave) {
            isUseCheckRadius = true;
            _onTrigger += onTrigger;
            _onEnter += onEnter;
            _onLeave += onLeave;

            StartCoroutine(coRun());
        }

        public override void Init(float radius, Action<Game_Role, Game_SceneTriggerBase> onTrigger, Action<Game_Role, Game_SceneTriggerBase> onEnter, Action<Game_Role, Game_SceneTriggerBase> onLeave) {
            _radius = radius;
            // False, so coRun keeps the radius given here instead of checkRadius.
            isUseCheckRadius = false;
            _onTrigger += onTrigger;
            _onEnter += onEnter;
            _onLeave += onLeave;

            StartCoroutine(coRun());
        }

        protected IEnumerator coRun() {
            if (isUseCheckRadius) {
                _radius = checkRadius;
            }
            // Each phase is skipped when its ref has nothing loaded, and the phases run strictly
            // one after another: hint, start, main.
            if (hintRef.loaded != null) {
                var fxHint = Game_ExFunc.instFxAOE(hintRef.loaded, _radius, transform.position, transform);
                yield return new WaitForSeconds(hintTime);
                fxHint.gameObject.SetActive(false);
                fxHint.selfEnd();
            }
            if (startRef.loaded != null) {
                var fxHint = Game_ExFunc.instFxAOE(startRef.loaded, _radius, transform.position, transform);
                yield return new WaitForSeconds(startTime);
                fxHint.gameObject.SetActive(false);
                fxHint.selfEnd();
            }
            if (objRef.loaded != null) {
                // Any main effect already held is hidden and ended before a new one is spawned, so
                // only one is tracked.
                if (_objFx != null) {
                    _objFx.gameObject.SetActive(false);
                    _objFx.selfEnd();
                    _objFx = null;
                }
                _objFx = Game_ExFunc.instFxAOE(objRef.loaded, _radius, transform.position, transform);
                if (Ex.isNotNull(_startSnd)) {
                    Ex.fmod_play("", _startSnd, default, null);
                }
            }
            // The interval timer starts full, so the first Trigger comes after invTime rather than
            // at once. For example, durationTime 3 and invTime 1 give about three calls. The loop
            // also stops as soon as _objFx turns null, and it never runs if no main effect was
            // spawned. An invTime of 0 or less triggers every frame.
            var cur_durTime = durationTime;
            var cur_InvTime = invTime;
            while (cur_durTime > 0 && _objFx != null) {
                yield return null;
                cur_durTime -= Glb.rGameDTime;
                cur_InvTime -= Glb.rGameDTime;
                if (cur_InvTime <= 0) {
                    Trigger();
                    cur_InvTime = invTime;
                }
            }

            // Waits until the ended effect's reference compares as null before destroying this
            // object.
            if (_objFx) {
                _objFx.selfEnd();
                while (_objFx != null) {
                    yield return null;
                }
            }

            Ex_GameObject.safeDestory(gameObject);
            yield break;
        }

        protected override void OnTrigger(Game_Role role) {
            base.OnTrigger(role);
            // Buffs with nothing loaded are skipped; each loaded buff is applied with the role as
            // its own source.
            if (addBuffs.Length >= 0) {
                foreach (var c in addBuffs) {
                    if (c.loaded == null) {
                        continue;
                    }
                    role.addBuff(c.loaded, role);
                }
            }

            // When set, every triggered role makes the trap request destruction of its own
            // GameObject through Ex_GameObject.safeDestory.
            if (triggerDestroy) {
                Ex_GameObject.safeDestory(gameObject);
            }
        }
    }
}
