/*
 * Trap objects that poll an area for roles, hit every valid role found in the same pass, and then
 * close. Closing plays a hit sound, spawns a trigger effect and plays a Spine trigger animation;
 * the object is destroyed once the animation ends. Game_ContentObj_Catcher checks one layer chosen
 * from the team flags. Game_ContentObj_CatcherBoth gathers results from each enabled team layer
 * into one reused list. forceTrigger lets outside code fire the trap at a given role and stops the
 * polling coroutine. The _hitTarget flag, shared with coRun, keeps forceTrigger from firing after
 * the trap has already caught something.
 */
using System.Collections;
using CommonCode;
using Spine.Unity;
using UnityEngine;

namespace JalmeDex
{
    public class Game_ContentObj_Catcher : Game_ContentObj_Base
    {
        [SerializeField] protected float _checkInv = 0.2f;
        [SerializeField] protected float _affectRadius = 2;
        [SerializeField] protected SkeletonAnimation _ani = null;
        [SerializeField, Spine.Unity.SpineAnimation] protected string _triggerAni;
        protected override IEnumerator coRun()
        {
            _hitTarget = false;
            eLayer affectLayer = eLayer.scene;
            // Each flag assigns the layer rather than combining it, so with both flags set only
            // team_1 is checked, and with neither set the scene layer is used.
            if (_affectTeam0)
                affectLayer = eLayer.team_0;
            if (_affectTeam1)
                affectLayer = eLayer.team_1;
            while (true)
            {
                Game_Role[] hitRoles = Game_ExFunc.CheckAreaDirY(transform.position, _affectRadius, 4, affectLayer, true);
                foreach (var role in hitRoles)
                {
                    if (defCheckCondition(role))
                    {
                        SingletonUnity<fx_tool_pool>.Instance.getFxWithDefaultGo(_fxHit, role.rHitPos);
                        hitRole(role);
                        _hitTarget = true;
                    }
                }
                // The loop ends after the first pass with any valid hit, so every valid role in
                // that pass is hit before the trap closes.
                if (_hitTarget)
                {
                    Ex.fmod_play("", _sndHit);
                    break;
                }
                yield return new WaitForSeconds(_checkInv);
            }
            if (_trigFxPfb.loaded != null)
            {
                Game_ExFunc.instFx(_trigFxPfb.loaded, transform.position);
            }
            var e=_ani.state.SetAnimation(0, _triggerAni, false);
            // Waits for the full length of the trigger animation so that it plays out before the
            // object is destroyed.
            yield return new WaitForSeconds(e.Animation.Duration);
            Ex_GameObject.safeDestory(gameObject);
        }
        public override void forceTrigger(Game_Role target)
        {
            // Does nothing once coRun has already caught a target, so the trap does not fire
            // twice.
            if (_hitTarget)
                return;

            // Stopping the coroutines keeps the polling loop from hitting more roles or scheduling
            // its own destroy.
            this.StopAllCoroutines();
            hitRole(target);
            Ex.fmod_play("", _sndHit);
            if (_trigFxPfb.loaded != null)
            {
                Game_ExFunc.instFx(_trigFxPfb.loaded, transform.position);
            }
            Spine.TrackEntry e = _ani.state.SetAnimation(0, _triggerAni, false);
            // Destruction is tied to the animation complete event instead of a timed wait.
            e.Complete += entry => { Ex_GameObject.safeDestory(gameObject); };
        }
    }
    public class Game_ContentObj_CatcherBoth : Game_ContentObj_Catcher
    {
        /// <summary>
        /// Cleared at the start of each pass and reused, so no new list is allocated for every
        /// check.
        /// </summary>
        System.Collections.Generic.List<Game_Role> _tempList = new System.Collections.Generic.List<Game_Role>();
        protected override IEnumerator coRun()
        {
            _hitTarget = false;
            while (true)
            {
                _tempList.Clear();
                // With neither team flag set only the scene layer is queried; otherwise each
                // enabled team layer is queried on its own and the results are appended.
                if (!_affectTeam0 && !_affectTeam1)
                {
                    var hitRoles = Game_ExFunc.CheckAreaDirY(transform.position, _affectRadius, 4, eLayer.scene,true);
                    _tempList.AddRange(hitRoles);
                }
                else
                {
                    if (_affectTeam0)
                    {
                        var hitRoles = Game_ExFunc.CheckAreaDirY(transform.position, _affectRadius, 4, eLayer.team_0, true);
                        _tempList.AddRange(hitRoles);
                    }

                    if (_affectTeam1)
                    {
                        var hitRoles = Game_ExFunc.CheckAreaDirY(transform.position, _affectRadius, 4, eLayer.team_1, true);
                        _tempList.AddRange(hitRoles);
                    }
                }
                foreach (var role in _tempList)
                {
                    if (defCheckCondition(role))
                    {
                        SingletonUnity<fx_tool_pool>.Instance.getFxWithDefaultGo(_fxHit, role.rHitPos);
                        hitRole(role);
                        _hitTarget = true;
                    }
                }
                if (_hitTarget)
                {
                    Ex.fmod_play("", _sndHit);
                    break;
                }
                yield return new WaitForSeconds(_checkInv);
            }
            if (_trigFxPfb.loaded != null)
            {
                Game_ExFunc.instFx(_trigFxPfb.loaded, transform.position);
            }
            var e = _ani.state.SetAnimation(0, _triggerAni, false);
            yield return new WaitForSeconds(e.Animation.Duration);
            Ex_GameObject.safeDestory(gameObject);
        }
    }
}
