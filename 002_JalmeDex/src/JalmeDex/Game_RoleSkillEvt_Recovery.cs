/*
 * Revives a role that is in the fake-kill state. fire reacts only to such a target and starts
 * coRecovery as a coroutine on the target itself, so the sequence is tied to the target's
 * lifetime. The coroutine shields and hides the target and waits for its fake-dead recovery. It
 * then optionally grants a skill and plays the recovery animations. Finally it clears the soul
 * animation, lifts the shield and adjusts buffs.
 */
using System.Collections;
using System.Collections.Generic;
using Rewired;
using CommonCode;
using TMPro;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkillEvt_Recovery : Game_RoleSkillEvt
    {
        [SerializeField]
        private float _delayRecovery;
        
        [SerializeField]
        private RefGameObject[]     _delBuffs;
        
        [SerializeField]
        private RefGameObject[]           _recoveryBuffPfb;
        
        [SerializeField]
        private RefGameObject          _recoverySkillPfb;
        
        [SerializeField]
        private string                 _recoveryClip;
        [SerializeField]
        private bool                            _noStartAi;
        
        Game_Role                               _role;
        Game_RoleSkill                          _skill;


        void Start()
        {
            _skill = GetComponent<Game_RoleSkill>();
            _role = _skill.rRole;
        }

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            if (target == null || !target.rwFakeKill)
            {
                return;
            }
            target.StartCoroutine(coRecovery(target));
        }

        IEnumerator coRecovery(Game_Role target)
        {
            // Damage immunity and stealth stay on until both the recovery wait and the animation
            // wait have passed.
            target.rwIgnoreDamage = true;
            target.rwStealth = true;
            yield return target.fakeDeadRecovery(_delayRecovery, !_noStartAi);
            
            if (_recoverySkillPfb.loaded)
            {
                target.SetPassiveOrSPSkill(_recoverySkillPfb.rResName, _recoverySkillPfb.rResName, null, 0, null);
            }
            
            // The wait is the longer of the two animations: e.g. a recovery clip of 1.2 s and a
            // soul track of 0.8 s wait 1.2 s. With neither animation there is no wait.
            float clipTime = 0;
            if (Ex.isNotNull(_recoveryClip))
            {
                clipTime = target.changeAni(_recoveryClip, false).Animation.Duration;
            }

            if (target.rMisc._dieSoulAni)
            {
                var track = target.rMisc._dieSoulAni.state.SetAnimation(0, "ji_tc", false);
                if (clipTime < track.Animation.Duration)
                    clipTime = track.Animation.Duration;
            }

            if (clipTime > 0)
                yield return new WaitForSeconds(clipTime);
            if (target.rMisc._dieSoulAni)
            {
                // The parent object of the soul animation is destroyed and the reference is
                // cleared, so later checks see none.
                Ex_GameObject.safeDestory(target.rMisc._dieSoulAni.transform.parent.gameObject);
                target.rMisc._dieSoulAni = null;
            }
            target.rwIgnoreDamage = false;
            target.rwStealth = false;
            
            // Buffs are added before _delBuffs are removed, so a buff named in both lists ends up
            // removed.
            foreach (var one in _recoveryBuffPfb)
            {
                if (one.loaded)
                {
                    target.addBuff(one.loaded, target, _skill);
                }
            }

            foreach (var one in _delBuffs)
            {
                if (target.hasBuff(one.rResName))
                {
                    target.delBuff(one.rResName);
                }
            }
        }
    }
}
