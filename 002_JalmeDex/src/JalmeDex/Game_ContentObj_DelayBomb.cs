/*
 * Bomb trap that waits for a qualifying role inside its damage radius and then runs activeBomb.
 * activeBomb plays the activation animations and sound, spawns the trigger effect and waits
 * _activeDelay seconds. It then hits every qualifying role in range, plays the trigger animation
 * and destroys the object. forceTrigger starts the same sequence from outside. The isActived flag
 * lets the sequence run only once when both paths reach it.
 */
using System.Collections;
using CommonCode;
using Spine.Unity;
using UnityEngine;

namespace JalmeDex
{
    public class Game_ContentObj_DelayBomb : Game_ContentObj_Catcher
    {
        [SerializeField, Spine.Unity.SpineAnimation] string[] _activeAni;
        [SerializeField] float _activeDelay;
        [SerializeField] float _dmgRadius = 3;
        [SerializeField, FMODUnity.EventRef] string _sndActive;
        [SerializeField, FMODUnity.EventRef] string _sndbomb;
        [SerializeField] string _checkExTrigSkill;
        bool isActived;
        protected override IEnumerator coRun()
        {
            _hitTarget = false;
            eLayer affectLayer = eLayer.scene;
            if (_affectTeam0)
                affectLayer |= eLayer.team_0;
            if (_affectTeam1)
                affectLayer |= eLayer.team_1;
            while (true)
            {
                Game_Role[] hit = Game_ExFunc.CheckAreaDirY(transform.position, _dmgRadius, 4, affectLayer, true);
                foreach (var item in hit)
                {
                    // A role with the _checkExTrigSkill passive sets the bomb off whatever its
                    // team; otherwise the role must be on the layer of each set team flag and pass
                    // defCheckCondition.
                    if ((_checkExTrigSkill.isNotNull() && item.hasPassiveSkill( _checkExTrigSkill))
                        || ((!_affectTeam0 || item.getSelfLayerE() == eLayer.team_0) && (!_affectTeam1 || item.getSelfLayerE() == eLayer.team_1) && defCheckCondition(item)))
                    {
                        item.notify("msg_on_objTrigger", item);
                        // Yielding the nested enumerator runs activeBomb inside this coroutine,
                        // and yield break then ends the polling.
                        yield return activeBomb();
                        yield break;
                    }
                }
                yield return new WaitForSeconds(_checkInv);
            }
        }

        public override void forceTrigger(Game_Role target = null)
        {
            StartCoroutine(activeBomb());
        }

        IEnumerator activeBomb()
        {
            if (isActived) yield break;

            isActived = true;
            for (int i = 0; i < _activeAni.Length; i++)
            {
                if (_activeAni[i].isNotNull())
                {
                    // The first name replaces the current animation and the rest are queued after
                    // it. Only the last one loops, so with three names the third loops until the
                    // blast animation below replaces it.
                    if (i == 0)
                        _ani.state.SetAnimation(0, _activeAni[i], i + 1 >= _activeAni.Length);
                    else _ani.state.AddAnimation(0, _activeAni[i], i + 1 >= _activeAni.Length,0);
                }
            }
            if (_sndActive.isNotNull())
                Ex.fmod_play("", _sndActive);

            if (_trigFxPfb.loaded != null)
            {
                _trigFxPfb.loaded.instFx(transform.position, _dmgRadius);
            }

            yield return new WaitForSeconds(_activeDelay);
            var affectLayer = eLayer.scene;
            if (_affectTeam0)
                affectLayer |= eLayer.team_0;
            if (_affectTeam1)
                affectLayer |= eLayer.team_1;
            foreach (var item in Game_ExFunc.CheckAreaDirY(transform.position, _dmgRadius, 4, affectLayer, true))
            {
                item.notify("msg_on_objTrapAffect", item);
                    // Every role in range is notified first, but only roles matching each set team
                    // flag and passing defCheckCondition take damage.
                    if ((!_affectTeam0 || item.getSelfLayerE() == eLayer.team_0) && (!_affectTeam1 || item.getSelfLayerE() == eLayer.team_1))
                    {
                        if (defCheckCondition(item))
                        {
                        if (_fxHit.loaded != null)
                        {
                            _fxHit.loaded.instFx(item.rHitPos);
                        }
                        hitRole(item);
                        }
                    }
            }
            if (_sndbomb.isNotNull())
                Ex.fmod_play("",_sndbomb);
            var e = _ani.state.SetAnimation(0, _triggerAni, false);
            yield return new WaitForSeconds(e.Animation.Duration);
            Ex_GameObject.safeDestory(gameObject);
        }
    }
}
