/*
 * Holds two skills that instantly kill the caster's own summons and drain part of their HP and
 * mana. Game_RoleSkill_KillTargetBySummon is an action skill: use finds a summon, and coAction
 * kills it on the clip's _triggerEvt. coAction then replays the clip's tail up to the repeat
 * count, searching again whenever the target is gone. Game_RoleSkill_KillTargetBySummonActive is a
 * toggle: use starts or stops a coroutine that drains mana every frame and kills one summon per
 * interval. That coroutine runs until mana runs out, the caster dies or the skill is switched off.
 * Both end a kill with an optional AOE effect, a bomb event and Game_Event.processDead.
 */
using System.Collections;
using CommonCode;
using Spine;
using UnityEngine;
using UnityEngine.Serialization;

namespace JalmeDex
{
    public class Game_RoleSkill_KillTargetBySummon : Game_RoleSkill
    {
        [Header("------")]
        [SerializeField] private string _clipName;
        [SerializeField] private string _triggerEvt;
        /// <summary>
        /// Fraction of the first clip's duration waited before any replay starts; it is also the
        /// point where each replay hands over to the next.
        /// </summary>
        [SerializeField] private float _repeatEndTime;
        [SerializeField] private float _repeatFromTime;
        [SerializeField] private float _drainHpRate;
        [SerializeField] private float _drainManaRate;
        [SerializeField] private bool _affectEnemy;
        [SerializeField] private float _atkFromKillRate = 0.5f;
        
        [SerializeField] private RefGameObject _buffPfb;
        [SerializeField] private RefGameObject _fxExplode;

        
        [Header("-audio-")]
        [SerializeField] private Game_RoleAudio _sndHit;

        protected void Update()
        {
            updateCd();
        }

        /// <summary>动作技能，会按步骤执行（动作、弹道等），导致技能不能频繁使用如持续输出</summary>
        public override bool isActionSkill()
        {
            return true;
        }

        public override bool canUse()
        {
            // In form mode the disable flag, cooldown and mana checks are all skipped.
            if (getFormType() != eRoleSkill_FormType.none) return true;
            // Any prop value above 0.5 counts as disabled.
            if (Ex.getProp(_role.getFData(), eRolePropType.disableActionSkill, _role) > 0.5f) return false;
            if (!isCdOK()) return false;
            if (!isManaOk()) return false;
            return true;
        }

        /// <summary>使用技能，通过判断条件传入目标信息然后调用_role.action方法</summary>
        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            if (getFormType() != eRoleSkill_FormType.none)
            {
                if (!_role.action(this)) return false;
                return true;
            }

            // A key release does nothing on the normal path.
            if (!isKeyDown) return false;

            Game_Role target = chooseTarget();
            if (target == null)
            {
                Game_ExFunc.popHintMsg("hint_noTarget",
                    _role.rHitPos, role: _role);
                return false;
            }

            if (!_role.action(this, target)) return false;
            return true;
        }

        void setSkillSpd()
        {
            resetSkillDuration();
            addAniDurInSkillDur(_role, _clipName);
            calculateSkillSpd();
        }

        /// <summary>已经开始使用技能了，这个协程在使用技能整个周期内保持</summary>
        public override IEnumerator coAction(Game_Role target)
        {
            // Cooldown and mana are spent at the start, so a use whose replays find no target
            // still costs the full amount.
            cdReset(true);
            costMana();

            setSkillSpd();
            _role.faceTo(target);

            // The event handlers capture repeatTimes. A failed kill sets it to 0, which ends the
            // replay loop at its next check.
            int repeatTimes = Ex.getPropInt(rRunData, eRoleSkillPropType.repeat);
            fireEvts("run", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "run");
            float time = playAniWithEvts(_role, _clipName, target,
                (key) =>
                {
                    if (key != _triggerEvt) return;
                    if (!killTarget(target)) repeatTimes = 0;
                });
            // Example: with time 1.5s, _repeatEndTime 0.6 and _repeatFromTime 0.2, the first wait
            // is 0.9s. Each replay then waits 0.6s, and the last one waits 1.2s.
            if (repeatTimes > 0)
            {
                yield return new WaitForSeconds(time * _repeatEndTime);

                float replayMidTime = (_repeatEndTime - _repeatFromTime) * time;
                float replayTime = (1f - _repeatFromTime) * time;
                for (int i = 0; i < repeatTimes; ++i)
                {
                    if (target == null || !target.rIsAlive)
                    {
                        target = chooseTarget();
                        if (target == null || !target.rIsAlive) break;
                    }

                    _role.faceTo(target);
                    // Replays drive Spine directly: the clip restarts on the role and runs at the
                    // current animation scale.
                    Spine.TrackEntry aniEntry = _role.changeAni(_clipName, false);
                    aniEntry.TimeScale = getAniScale();
                    // TrackTime is measured in clip seconds, so this jumps to the _repeatFromTime
                    // share of the clip's unscaled length.
                    aniEntry.TrackTime = aniEntry.Animation.Duration * _repeatFromTime;
                    // Each replay forwards every Spine event to the skill events and the role
                    // notifications, but kills only on _triggerEvt. The handler reads target when
                    // the event fires, not when it was attached.
                    aniEntry.Event += (TrackEntry trackEntry, Spine.Event e) =>
                    {
                        fireEvts(e.Data.Name, _role, target, this);
                        _role.notify("msg_on_skillEvt", _role, target, this, e.Data.Name);
                        if (e.Data.Name != _triggerEvt) return;
                        if (!killTarget(target)) repeatTimes = 0;
                    };
                    if (i < repeatTimes - 1) yield return new WaitForSeconds(replayMidTime);
                    else yield return new WaitForSeconds(replayTime);
                }
            }
            else yield return new WaitForSeconds(time);

            if (_role.rAi != null) _role.rAi.reTarget();
            fireEvts("end", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "end");
        }

        Game_Role chooseTarget()
        {
            float atkDis = Ex.getProp(rRunData, eRoleSkillPropType.atkDis);
            // The team layer follows _affectEnemy, but the filter below requires one of the
            // caster's summons in either case.
            return getRole_closest(_role.rTrans.position, _affectEnemy
                    ? (_role.gameObject.layer == Ex.toInt(eLayer.team_0) ? eLayer.team_1 : eLayer.team_0)
                    : (_role.gameObject.layer == Ex.toInt(eLayer.team_0) ? eLayer.team_0 : eLayer.team_1), atkDis,
                (hitOne) =>
                {
                    // Only roles that ignore damage or are immortal are excluded before the summon
                    // test.
                    if (hitOne.rwIgnoreDamage) return false;
                    if (hitOne.rMisc._isImmortal) return false;
                    if (!_role.mySummon(hitOne)) return false;
                    return true;
                }, (resOne, hitOne) =>
                {
                    // Compares squared distances from the caster, which avoids a square root. It
                    // is true when the current result is nearer than the candidate.
                    float resDis = (_role.rTrans.position - resOne.rTrans.position).sqrMagnitude;
                    float hitDis = (_role.rTrans.position - hitOne.rTrans.position).sqrMagnitude;
                    return resDis < hitDis;
                });
        }

        bool killTarget(Game_Role target)
        {
            if (Game_GlbRtData._gStopCalDamage) return false;
            if (target == null || !target.rIsAlive) return false;

            Ex.fmod_play(_sndHit, _role);
            if (_buffPfb.loaded != null)
            {
                _role.addBuff(_buffPfb.loaded, _role, this, 0, 0f, true, false, 0, false, null, target);
            }

            // HP and mana are only read here; the target dies through processDead below. Example:
            // 300 mana at _drainManaRate 0.5 restores 150 and pops +150.
            float targetHp = Ex.getProp(target.getFData(), eRolePropType.rtHp, target);
            float targetMana = Ex.getProp(target.getFData(), eRolePropType.rtMana, target);
            float drainHp = targetHp * _drainHpRate;
            if (drainHp > 0)
            {
                _role.addRtHP(drainHp);
                Game_ExFunc.popRiseMsgHitHpRestore(drainHp.ToString("+#0;-#0"), _role.rCenterPos,
                    Vals.Inst._colorAddHp, role: _role);
            }

            float drainMana = targetMana * _drainManaRate;
            if (drainMana > 0)
            {
                _role.addRtMana(drainMana);
                Game_ExFunc.popRiseMsgHitHpRestore(drainMana.ToString("+#0;-#0"), _role.rCenterPos,
                    Vals.Inst._colorAddMana, role: _role);
            }

            // instant kill animation
            RefGameObject repFx = getRepFx(_fxExplode);
            float radius = Ex.getProp(rRunData, eRoleSkillPropType.radius);
            // With no effect loaded the AOE visual is skipped, but the bomb event and the death
            // still happen. The radius read from run data only sizes that visual.
            if (repFx.loaded != null)
            {
                Game_ExFunc.instFxAOE(repFx.loaded, radius, target.rHitPos);
            }

            // The bomb event fires before processDead handles the target.
            fireEvts("bomb", _role, target, this);
            Game_Event.processDead(_role, target, this);

            return true;
        }

        public override void stopAction(bool isCancel)
        {
            fireEvts("end", _role, skill: this, exData: new object[] {isCancel});
            _role.notify("msg_on_skillEvt", _role, null, this, "end");
        }
    }
    
    /// <summary>
    /// A toggle variant that is not an action skill. It runs its own coroutine, and _coProcess is
    /// the only record of whether it is on.
    /// </summary>
    public class Game_RoleSkill_KillTargetBySummonActive : Game_RoleSkill
    {
        /// <summary>
        /// Name of the event fired after each successful kill.
        /// </summary>
        [SerializeField] private string _key;
        [SerializeField] private float _drainHpRate;
        [SerializeField] private float _drainManaRate;
        [SerializeField] private bool _affectEnemy;
        [HeaderAttribute("------")]
        [SerializeField] private float _timeInv = 1f;
        [SerializeField] private float _atkFromKillRate = 0.5f;
        
        [SerializeField] private RefGameObject _buffPfb;
        [SerializeField] private RefGameObject _fxExplode;

        [Header("-audio-")]
        [SerializeField] private Game_RoleAudio _sndHit;

        /// <summary>
        /// The running loop. A non-null value means the skill is on, and stopAction clears it.
        /// </summary>
        IEnumerator _coProcess;

        public override bool isActionSkill()
        {
            return false;
        }

        public override bool canUse()
        {
            if(getFormType() != eRoleSkill_FormType.none)return true;
            // Mana is required only to switch the skill on. A running skill stays usable, so a
            // second press can turn it off.
            if (_coProcess == null && !isManaOk()) return false;
            if (!isCdOK()) return false;
            return true;
        }

        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            if (getFormType() != eRoleSkill_FormType.none)
            {
                if(!_role.action(this)) return false;
                return true;
            }
            
            if (!isKeyDown) return false;
            // A press while the skill is running turns it off. Otherwise the press fires ready,
            // starts the loop and stores the enumerator so the loop can be stopped later.
            if (_coProcess != null)
            {
                stopAction(false);
            }
            else
            {
                fireEvts("ready", _role, skill: this);
                StartCoroutine(_coProcess = coProcess());
            }

            return true;
        }

        public override bool isActived()
        {
            return _coProcess != null;
        }

        IEnumerator coProcess()
        {
            fireEvts("run", _role, skill: this);
            // Starting the timer at -1 makes the first frame try a kill at once.
            float timeStamp = -1f;
            while (true)
            {
                // Yielding first makes each pass cover one frame of game time.
                yield return null;
                // Mana is checked and drained per frame of game delta time, so the skill ends
                // itself once mana cannot cover a frame.
                if (!_role.rIsAlive || !isManaOk(Glb.rGameDTime)) break;
                costMana(Glb.rGameDTime);

                // judge interval
                if (timeStamp > 0) timeStamp -= Glb.rGameDTime;
                else
                {
                    calculateSkillSpd();
                    // Example: _timeInv 1 with an animation scale of 2 gives 0.5s between
                    // attempts. The timer is reset even when no kill follows.
                    timeStamp = _timeInv / getAniScale();

                    Game_Role curTarget = chooseTarget();
                    if (curTarget == null) continue;
                    if (!curTarget.rIsAlive) continue;
                    // If any check fails, the loop simply waits for the next interval.
                    if (!checkUseCondition(curTarget, false, true, true)) continue;
                    if (!killTarget(curTarget)) continue;

                    // _key fires only after a successful kill.
                    fireEvts(_key, _role, curTarget, this);
                }
            }

            // Leaving the loop turns the skill off and reports end without a cancel.
            stopAction(false);
        }
        
        Game_Role chooseTarget()
        {
            float atkDis = Ex.getProp(rRunData, eRoleSkillPropType.atkDis);
            return getRole_closest(_role.rTrans.position, _affectEnemy
                    ? (_role.gameObject.layer == Ex.toInt(eLayer.team_0) ? eLayer.team_1 : eLayer.team_0)
                    : (_role.gameObject.layer == Ex.toInt(eLayer.team_0) ? eLayer.team_0 : eLayer.team_1), atkDis,
                (hitOne) =>
                {
                    if (hitOne.rwIgnoreDamage) return false;
                    if (hitOne.rMisc._isImmortal) return false;
                    if (!_role.mySummon(hitOne)) return false;
                    return true;
                }, (resOne, hitOne) =>
                {
                    float resDis = (_role.rTrans.position - resOne.rTrans.position).sqrMagnitude;
                    float hitDis = (_role.rTrans.position - hitOne.rTrans.position).sqrMagnitude;
                    return resDis < hitDis;
                });
        }

        bool killTarget(Game_Role target)
        {
            // A false result here only skips the current interval.
            if (Game_GlbRtData._gStopCalDamage) return false;
            if (target == null || !target.rIsAlive) return false;

            Ex.fmod_play(_sndHit, _role);
            if (_buffPfb.loaded != null)
            {
                _role.addBuff(_buffPfb.loaded, _role, this, 0, 0f, true, false, 0, false, null, target);
            }

            float targetHp = Ex.getProp(target.getFData(), eRolePropType.rtHp, target);
            float targetMana = Ex.getProp(target.getFData(), eRolePropType.rtMana, target);
            float drainHp = targetHp * _drainHpRate;
            if (drainHp > 0)
            {
                _role.addRtHP(drainHp);
                Game_ExFunc.popRiseMsgHitHpRestore(drainHp.ToString("+#0;-#0"), _role.rCenterPos,
                    Vals.Inst._colorAddHp, role: _role);
            }

            float drainMana = targetMana * _drainManaRate;
            if (drainMana > 0)
            {
                _role.addRtMana(drainMana);
                Game_ExFunc.popRiseMsgHitHpRestore(drainMana.ToString("+#0;-#0"), _role.rCenterPos,
                    Vals.Inst._colorAddMana, role: _role);
            }

            // instant kill animation
            RefGameObject repFx = getRepFx(_fxExplode);
            float radius = Ex.getProp(rRunData, eRoleSkillPropType.radius);
            if (repFx.loaded != null)
            {
                Game_ExFunc.instFxAOE(repFx.loaded, radius, target.rHitPos);
            }

            fireEvts("bomb", _role, target, this);
            Game_Event.processDead(_role, target, this);

            return true;
        }

        public override void stopAction(bool isCancel)
        {
            // Clearing _coProcess turns the mana check in canUse back on and lets use start the
            // loop again.
            if (_coProcess != null)
            {
                StopCoroutine(_coProcess);
            }

            _coProcess = null;

            // End is reported even when no loop was running.
            fireEvts("end", _role, skill: this, exData: new object[] {isCancel});
            _role.notify("msg_on_skillEvt", _role, null, this, "end");
        }
    }
}
