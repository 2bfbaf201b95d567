/*
 * Makes an action skill that instantly kills one chosen role and drains part of its HP and mana
 * into the caster. use finds a target and passes it to _role.action. coAction is the coroutine
 * that runs for the whole use: it plays the clip and calls killTarget each time the clip raises
 * _triggerEvt. It then replays the tail of the clip up to the repeat count, picking a new target
 * when the current one is gone. killTarget either kills in place with a hit effect or removes the
 * target and spawns a cast object, depending on the tag of the explode prefab.
 */
using System.Collections;
using CommonCode;
using Spine;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkill_KillTarget : Game_RoleSkill
    {
        [Header("------")]
        [SerializeField] private string _clipName;
        [SerializeField] private string _triggerEvt;
        /// <summary>
        /// Fraction of the clip's returned duration at which each play hands over to the next one.
        /// Together with _repeatFromTime it sets the gap between kills in coAction.
        /// </summary>
        [SerializeField] private float _repeatEndTime;
        /// <summary>
        /// Fraction of the clip where each replay starts. It is used both as a wait factor and as a
        /// Spine track-time factor.
        /// </summary>
        [SerializeField] private float _repeatFromTime;
        /// <summary>
        /// Multiplied by the target's HP just before that HP is zeroed. A value of 0 or below gives
        /// no heal and no popup.
        /// </summary>
        [SerializeField] private float _drainHpRate;
        [SerializeField] private float _drainManaRate;
        [SerializeField] private bool _affectEnemy;
        /// <summary>
        /// Share of the killed target's HP that is written into the skill's base atkP. Only the
        /// cast-object branch of killTarget uses it.
        /// </summary>
        [SerializeField] private float _atkFromKillRate = 0.5f;
    
        [SerializeField] private RefGameObject _buffPfb;
        [SerializeField] private RefGameObject _fxExplode;
        
        [Header("-audio-")]
        [SerializeField] private Game_RoleAudio _sndHit;

        protected void Update()
        {
            // The cooldown advances every frame, whether or not the skill is in use.
            updateCd();
        }

        /// <summary>动作技能，会按步骤执行（动作、弹道等），导致技能不能频繁使用如持续输出</summary>
        public override bool isActionSkill()
        {
            return true;
        }

        public override bool canUse()
        {
            // In any form other than none the skill is always usable, and the disable flag,
            // cooldown and mana are not checked.
            if (getFormType() != eRoleSkill_FormType.none) return true;
            // The prop is read as a flag: any value above 0.5 blocks action skills.
            if (Ex.getProp(_role.getFData(), eRolePropType.disableActionSkill, _role) > 0.5f) return false;
            if (!isCdOK()) return false;
            if (!isManaOk()) return false;
            return true;
        }

        /// <summary>使用技能，通过判断条件传入目标信息然后调用_role.action方法</summary>
        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            // The form path skips the key-down check and the target search, and calls action with
            // no target.
            if (getFormType() != eRoleSkill_FormType.none)
            {
                if (!_role.action(this)) return false;
                return true;
            }

            // Only a key press starts the normal path; a release returns false.
            if (!isKeyDown) return false;

            Game_Role target = chooseTarget();
            if (target == null)
            {
                Game_ExFunc.popHintMsg("hint_noTarget",
                    _role.rHitPos, role: _role);
                return false;
            }

            // Cooldown and mana are not spent here; coAction spends them once it starts.
            if (!_role.action(this, target)) return false;
            return true;
        }

        void setSkillSpd()
        {
            // Order matters: the duration is reset, the clip's length is added, and the speed is
            // then derived from that total.
            resetSkillDuration();
            addAniDurInSkillDur(_role, _clipName);
            calculateSkillSpd();
        }

        /// <summary>已经开始使用技能了，这个协程在使用技能整个周期内保持</summary>
        public override IEnumerator coAction(Game_Role target)
        {
            cdReset(true);
            costMana();

            setSkillSpd();
            // The direction is flattened to the ground plane before normalizing, so the caster
            // turns only about the vertical axis.
            Vector3 dir = target.rTrans.position - _role.rTrans.position;
            dir.y = 0;
            _role.rwDir = dir.normalized;

            // The event lambdas below capture repeatTimes. A failed kill sets it to 0, and the
            // replay loop then stops at its next check.
            int repeatTimes = Ex.getPropInt(rRunData, eRoleSkillPropType.repeat);
            fireEvts("run", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "run");
            float time = playAniWithEvts(_role, _clipName, target,
                (key) =>
                {
                    if (key != _triggerEvt) return;
                    if (!killTarget(target)) repeatTimes = 0;
                });
            // Example: with time 2s, _repeatEndTime 0.8 and _repeatFromTime 0.3, the first wait is
            // 1.6s. Each replay then starts at 30% of the clip and waits 1.0s before the next, and
            // the last replay waits 1.4s.
            if (repeatTimes > 0)
            {
                yield return new WaitForSeconds(time * _repeatEndTime);

                float replayMidTime = (_repeatEndTime - _repeatFromTime) * time;
                float replayTime = (1f - _repeatFromTime) * time;
                for (int i = 0; i < repeatTimes; ++i)
                {
                    // A dead or removed target is replaced by a new search. If no role qualifies,
                    // the replays end early.
                    if (target == null || !target.rIsAlive)
                    {
                        target = chooseTarget();
                        if (target == null || !target.rIsAlive) break;
                    }

                    _role.faceTo(target);
                    // The lambda captures the variable target, so reassigning target later also
                    // changes which role an earlier callback kills.
                    if (playAniWithEvts(_role, _clipName, target,
                        (key) =>
                        {
                            if (key != _triggerEvt) return;
                            if (!killTarget(target)) repeatTimes = 0;
                        }) > 0f)
                        _role.rCurAniTrack.TrackTime = _role.rCurAniTrack.Animation.Duration * _repeatFromTime;
                    if (i < repeatTimes - 1) yield return new WaitForSeconds(replayMidTime);
                    else yield return new WaitForSeconds(replayTime);
                }
            }
            else yield return new WaitForSeconds(time);

            // After the last wait the AI re-picks a target, because the old one may be dead or
            // gone.
            if (_role.rAi != null) _role.rAi.reTarget();
            fireEvts("end", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "end");
        }

        Game_Role chooseTarget()
        {
            float atkDis = Ex.getProp(rRunData, eRoleSkillPropType.atkDis);
            // With _affectEnemy the opposite team's layer is searched, otherwise the caster's own
            // layer. A caster on neither team layer is treated as team_1.
            return getRole_closest(_role.rTrans.position, _affectEnemy
                    ? (_role.gameObject.layer == Ex.toInt(eLayer.team_0) ? eLayer.team_1 : eLayer.team_0)
                    : (_role.gameObject.layer == Ex.toInt(eLayer.team_0) ? eLayer.team_0 : eLayer.team_1), atkDis,
                (hitOne) =>
                {
                    if (hitOne == _role) return false;
                    if (hitOne.rwIgnoreDamage) return false;
                    if (hitOne.rMisc._isImmortal) return false;
                    // Roles flagged as immune to instant death are never picked.
                    if (hitOne.rMisc._cantInstantDeathSkill) return false;
                    if (!_affectEnemy)
                    {
                        // Ally mode accepts only the caster's own summons.
                        if (!_role.mySummon(hitOne)) return false;
                    }
                    else
                    {
                        // Enemy mode accepts only monsters and summons, so every other role type
                        // is excluded.
                        if (hitOne.rMisc._roleType != eRoleType.mon && hitOne.rMisc._roleType != eRoleType.summon)
                            return false;
                    }

                    return true;
                });
        }

        bool killTarget(Game_Role target)
        {
            // When damage calculation is stopped globally the kill fails, which also makes
            // coAction stop further replays.
            if (Game_GlbRtData._gStopCalDamage) return false;
            if (target == null || !target.rIsAlive) return false;

            Ex.fmod_play(_sndHit, _role);
            if (_buffPfb.loaded != null)
            {
                _role.addBuff(_buffPfb.loaded, _role, this, 0, 0f, true, false, 0, false, null, target);
            }

            // HP and mana are read before HP is zeroed, so the drain uses the full remaining
            // values. Example: 400 HP at _drainHpRate 0.25 heals 100 and pops +100.
            float targetHp = Ex.getProp(target.getFData(), eRolePropType.rtHp, target);
            float targetMana = Ex.getProp(target.getFData(), eRolePropType.rtMana, target);
            Ex.setProp(target.getFData(), eRolePropType.rtHp, 0f);
            float drainHp = targetHp * _drainHpRate;
            if (drainHp > 0)
            {
                _role.addRtHP(drainHp);
                // The format shows a signed whole number; for example, 12.6 shows as +13.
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

            Game_Event.glbNotify("glbMsg_on_kill", _role, target, this);
            
            // instant kill animation
            if (_fxExplode.loaded.tag != eTag.cast_obj.ToString())
            {
                Game_ExFunc.instFxHit(_fxExplode.loaded, target, _role);
                target.kill(Vector3.up * 3f, rKillType);
                Game_Event.onRoleKilled(_role, target, 0);
            }
            else
            {
                System.Action<Game_CastObj, Vector3, Game_Role, RefGameObject, float> callBack =
                    (fly, hitPos, hitOne, stackPfb, exDamage) =>
                        Game_RoleSkill.onHit(_role, hitOne, this, exDamage, default(Vector3));
                // The target is removed instead of being hit, and is then reported as killed.
                target.del(); // kill类技能特殊，杀死敌人而不是通知打击
                Game_Event.onRoleKilled(_role, target, 0); // kill类技能特殊，杀死敌人而不是通知打击
                
                // Example: a target with 400 HP and the default rate of 0.5 sets the skill's base
                // atkP to 200 before the cast object spawns.
                float perRestore = targetHp * _atkFromKillRate;
                Ex.setProp(rBaseData, eRoleSkillPropType.atkP, perRestore, false);
                Game_CastObj obj = Instantiate(_fxExplode.loaded, target.rHitPos, Quaternion.identity)
                    .GetComponent<Game_CastObj>();
                // The hit handler is attached before init, so any hit raised during init already
                // reaches onHit. The same callback also runs on the object's end event.
                obj._evtHit += callBack;
                obj.init(_role, target, this, _role.rwDir);
                obj._evtEnd += callBack;
            }

            return true;
        }

        public override void stopAction(bool isCancel)
        {
            // Only reports end with the isCancel flag; this method clears no state of its own.
            fireEvts("end", _role, skill: this, exData: new object[] {isCancel});
            _role.notify("msg_on_skillEvt", _role, null, this, "end");
        }
    }
}
