/*
 * Resolves one hit between two roles and everything that follows from it: hit or miss, damage,
 * immunities, crits, blocks, soul-link sharing, shields, restores and drains, reflection,
 * knockback, deaths, loot and the player's death and revive flow. onHit is the entry point. It
 * gets raw damage from calTotalDamage, passes it through calBlockDamage and the soul-link helpers,
 * then through the shield chain ending in calHPAffect, and sends deaths to processDead.
 * processDead leads to onRoleKilled, which picks the drop or revive path. Shared static state ties
 * these calls together: _timeFrameCount limits restores to one completed hit per frame, _linkList
 * is reused scratch for link targets, and _glbNotifyList holds the cells that glbNotify broadcasts
 * to.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using CommonCode;
using DG.Tweening;
using Rewired;
using Season7;
using Spine.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

namespace JalmeDex
{
    public static class Game_Event
    {
        private static Tweener _saveDelay;

        /// <summary>
        /// Global listeners for broadcast messages such as glbMsg_on_kill. reg keeps the list free
        /// of duplicates, and glbNotify walks it in registration order.
        /// </summary>
        private static LinkedList<Game_Cell> _glbNotifyList = new LinkedList<Game_Cell>();
        /// <summary>
        /// Frame number of the last hit that ran to completion in onHit. The restore and drain
        /// helpers compare it with Time.frameCount and do nothing when the two match, so only the
        /// first completed hit in a frame grants life or mana. It starts at -1, which no frame
        /// count equals, so the very first hit is never blocked.
        /// </summary>
        private static int _timeFrameCount = -1;

        public static float spellStartTime = -1;
        public static float spellTime = 0;

        /// <summary>
        /// Invoked at the very end of every hit that reaches completion, with caster, target and
        /// oriDamage. Early exits never reach it: the GM stop, immune roles, misses and the ignore
        /// flags.
        /// </summary>
        public static Action<Game_Role, Game_Role, float> _onHitCallBack = null;

        /// <summary>
        /// One-shot listener for the player's death outcome. true is passed after a revive and
        /// false when the death is final, and every call site sets the field back to null right
        /// after invoking it.
        /// </summary>
        public static Action<bool> onPlayerReviveCallBack = null;

        public static bool isInS3Space = false;

        /// <summary>
        /// Bonus experience added on top of a drop. It is zero once the role level is full;
        /// otherwise it is the value S7BuffDao.GetDropExp returns for this amount, truncated to
        /// int. Every drop path uses it as dropExp += CalDropExpAddition(dropExp).
        /// </summary>
        private static int CalDropExpAddition(int dropExp)
        {
            if (Game_SaveLoad.rIsRoleLvFull)
            {
                return 0;
            }

            return (int)S7BuffDao.GetDropExp(dropExp);
        }
        
        /// <summary>
        /// Single exit point of onHit. It hands hitState to the caller's callback, then clears the
        /// caller's variable through ref so a later HitEnd in the same call cannot fire it again.
        /// It returns val unchanged so callers can write return HitEnd(...); a null callback only
        /// skips the invoke.
        /// </summary>
        public static bool HitEnd(bool val, HitState hitState, ref Action<HitState> onHit)
        {
            if (onHit != null)
            {
                onHit(hitState);
            }

            onHit = null;
            return val;
        }

        /// <summary>
        /// Variant that layers extra property modifiers on the skill for a single hit. Each mod is
        /// first applied to rRunData with the last argument true, and the plain onHit runs on the
        /// modified data. The same mods are then applied again with false to take them back out.
        /// With a null or empty list it behaves exactly like the plain overload.
        /// </summary>
        public static bool onHit(Game_Role caster,
            Game_Role target,
            Game_RoleSkill skill,
            float exDamage_x = 0,
            Vector3 castDir = new Vector3(),
            Action<HitState> onHitState = null,
            List<Game_RoleSkill_PropMod> exSkillProp = null)
        {
            bool result;
            if(exSkillProp != null && exSkillProp.Count > 0)
            {
                foreach(Game_RoleSkill_PropMod mod in exSkillProp)
                {
                    Ex.mod(skill.rRunData, skill.rBaseData, mod._op, mod._prop._type, mod._prop._val, true);
                }
            }
            result = onHit(caster,target,skill,exDamage_x,castDir,onHitState);
            if (exSkillProp != null && exSkillProp.Count > 0)
            {
                foreach (Game_RoleSkill_PropMod mod in exSkillProp)
                {
                    Ex.mod(skill.rRunData, skill.rBaseData, mod._op, mod._prop._type, mod._prop._val, false);
                }
            }
            return result;
        }
        
        /// <summary>
        /// Resolves one hit of skill from caster on target and returns true only when the hit lands
        /// and completes. Order of steps: battle timers and notifications, immunity, dodge roll,
        /// calTotalDamage, skill and rune immunity, per-element ignore flags, crit, block, soul
        /// links, then absorb or the shield chain into HP, elemental buffs, restores, hit events
        /// and hit-stop. Survivors then get reflection and knockback, while dead targets go to
        /// processDead. exDamage_x only reaches the physical and magic branch of calTotalDamage.
        /// </summary>
        public static bool onHit(Game_Role caster,
            Game_Role target,
            Game_RoleSkill skill,
            float exDamage_x = 0,
            Vector3 castDir = new Vector3(),
            Action<HitState> onHitState = null)
        {
            // Filled as the hit progresses with miss, hit or kill and the crit flag, and handed to
            // onHitState by HitEnd on every return path, including the early ones.
            HitState hitState = new HitState();
            hitState.target = target;

            //callBak GM 相关 不能执行 伤害计算函数
            //--------------------------------
            if (Game_GlbRtData._gStopCalDamage) return HitEnd(false, hitState, ref onHitState);
            //--------------------------------

            eDamageType damageType = eDamageType.anyType;

           

            // Both out-of-battle timers are reset before any of the checks below, so even a hit
            // that is later dodged or ignored keeps both roles in combat.
            caster.reSetOutBattleTime();
            target.reSetOutBattleTime();

            #region Check Target is Player Start

            // Both sides receive msg_shieldRestoreLock whether or not the hit goes on to land.
            caster.onMsg("msg_shieldRestoreLock");
            target.onMsg("msg_shieldRestoreLock");

            #endregion

            

            #region Before Hit Start
            // Attack notifications and the onAtk/byAtk event-manager calls fire before immunity
            // and dodge are checked. Listeners therefore see them for hits that end up missing or
            // doing nothing.
            caster.notify("msg_on_atk", caster, target, skill, castDir);
            caster.rEvtManager.onAtk(target, skill);

            target.notify("msg_on_atk", caster, target, skill, castDir);
            target.rEvtManager.byAtk(caster, skill);
            #endregion

            //检查是否免疫性技能伤害
            if(caster.rFinalSpStatus[37]._val.Equals("1")) return HitEnd(false, hitState, ref onHitState);

			// The target flashes in the skill's hit colour at half strength even when the next
			// check turns the hit away because it comes from an immune role.
			target.flashColor(skill.rHitColor * 0.5f, 0.1f, 0.05f);

            // Fetched once here and shared by the dodge, crit, absorb and shield steps. The helper
            // functions receive the same arrays, so their setProp writes are seen by the later
            // steps of this hit.
            Game_Role_Property[] casterFData = caster.getFData();
            Game_Role_Property[] targetFData = target.getFData();
            Game_RoleSkill_Property[] skillData = skill.rRunData;

            //免疫敌对者攻击
            if (target.isImmuneRole(caster))
            {
                return HitEnd(false, hitState, ref onHitState);
            }

            // Collects the damage, crit flag and extra restored HP for the onHit/byHit
            // event-manager calls near the end.
            stHitExtraInfo hitExtraInfo = new stHitExtraInfo();

            //闪避检测
            if (!caster.rFinalSpStatus[27]._val.Equals("1")
                && !target.rFinalSpStatus[26]._val.Equals("1"))
            {
                // Chance to land = caster hitRate + skill hitRate, clamped by Vals.checkPropVal
                // unless the caster is a nature monster, minus the target's dodge. Example: 0.9 +
                // 0.1 = 1.0, and dodge 0.25 leaves 0.75, so a roll of 0.8 misses while 0.6 lands.
                // The whole roll is skipped when caster status slot 27 or target status slot 26
                // holds "1".
                float hitRate = Ex.getProp(casterFData, eRolePropType.hitRate, caster) + Ex.getProp(skillData, eRoleSkillPropType.hitRate, true);

                if (!caster.rIsNatureMonster)
                {
                    hitRate = Vals.Inst.checkPropVal(hitRate, eRolePropType.hitRate);
                }

                float dodge = Ex.getProp(targetFData, eRolePropType.dodge, target);
                hitRate -= dodge;
                // The float Random.Range includes both ends. With hitRate at 1 or above the roll
                // never exceeds it, so the hit always lands; at 0 or below almost every roll
                // misses.
                if (UnityEngine.Random.Range(0, 1.0f) > hitRate)
                {
                    //被技能攻击 闪避时候的 事件响应
                    #region  miss Start 
                    caster.notify("msg_on_miss", caster, target, skill, castDir);
                    caster.rEvtManager.onMiss(target, skill);

                    target.notify("msg_on_miss", caster, target, skill, castDir);
                    target.rEvtManager.byMiss(caster, skill);

                    #endregion

                    // A miss still shows its popup and reports eHitType.miss. The false return
                    // comes only after both miss notifications have been sent.
                    Game_ExFunc.popMissMsg(target, target.rHitPos);
                    hitState._hitType = eHitType.miss;

                    return HitEnd(false, hitState, ref onHitState);
                }
            }

            #region  hitStart Start

            // Sent only once the hit is certain to connect, unlike msg_on_atk above.
            caster.notify("msg_on_hitStart", caster, target, skill, castDir);
            target.notify("msg_on_hitStart", caster, target, skill, castDir);

            #endregion

            float exDamageReduce = 0;

            // Runs the skill's before-hit buffs ahead of calTotalDamage, so whatever they change
            // is already in place when damage is computed.
            skill.callBuffsBeforeHit(target);

			// Snapshot of the target's HP before anything is subtracted. The goblin redirect and
			// the poison branch pass it to AddRtHPTo to put the target back to this value.
			float rtHp = Ex.getProp(targetFData, eRolePropType.rtHp, target);
            float totalDamage = calTotalDamage(caster, target, skill, exDamage_x, exDamageReduce, out damageType);

			// A skill-immune target takes zero damage, but the hit carries on, so on-hit events,
			// buffs, drains and knockback still run. A non-empty rune tag in status slot 1 also
			// zeroes the damage when it matches one of the space-separated words in the skill's
			// rRuneTypeAllowed.
			float finalDamage = target.isSkillImmue(skill) ? 0 : totalDamage;
			string runeTag = target.rFinalSpStatus[1]._val;
			if (Ex.isNotNull(runeTag))
			{
				finalDamage = Ex.hasMatchWords(skill.rRuneTypeAllowed, runeTag, ' ')
					? 0
					: finalDamage;
			}

            // Shows the localised ignore hint for the given key at the target's hit point; only
            // the ignore checks below use it.
            Action<string> popIgnoreHint = (msg) =>
            {
                Game_ExFunc.popHintMsg(msg, target.rHitPos, default(Color), default(Vector3), null);
            };

            // The full ignore flag (status slot 3) and the per-element ignores end the hit with
            // false and leave the hit type at its default. No damage popup, restore, hit event or
            // _onHitCallBack follows.
            if (target.rFinalSpStatus[3]._val.Equals("1"))
            {
                popIgnoreHint("hint_ignoreDamage_all");
                return HitEnd(false, hitState, ref onHitState);
            }
            // Which ignore flag is checked depends on the damage type chosen by calTotalDamage:
            // fire slot 6, ice 7, magic 5, physical 4, poison 9, thunder 8. anyType has no ignore
            // flag and always passes.
            switch (damageType)
            {
                case eDamageType.fire:
                    if (target.rFinalSpStatus[6]._val.Equals("1"))
                    {
                        popIgnoreHint("hint_ignoreDamage_fire");
                        return HitEnd(false, hitState, ref onHitState);
                    }
                    break;
                case eDamageType.ice:
                    if (target.rFinalSpStatus[7]._val.Equals("1"))
                    {
                        popIgnoreHint("hint_ignoreDamage_ice");
                        return HitEnd(false, hitState, ref onHitState);
                    }
                    break;
                case eDamageType.mana:
                    if (target.rFinalSpStatus[5]._val.Equals("1"))
                    {
                        popIgnoreHint("hint_ignoreDamage_m");
                        return HitEnd(false, hitState, ref onHitState);
                    }
                    break;
                case eDamageType.phy:
                    if (target.rFinalSpStatus[4]._val.Equals("1"))
                    {
                        popIgnoreHint("hint_ignoreDamage_p");
                        return HitEnd(false, hitState, ref onHitState);
                    }
                    break;
                case eDamageType.poison:
                    if (target.rFinalSpStatus[9]._val.Equals("1"))
                    {
                        popIgnoreHint("hint_ignoreDamage_poison");
                        return HitEnd(false, hitState, ref onHitState);
                    }
                    break;
                case eDamageType.thunder:
                    if (target.rFinalSpStatus[8]._val.Equals("1"))
                    {
                        popIgnoreHint("hint_ignoreDamage_thunder");
                        return HitEnd(false, hitState, ref onHitState);
                    }
                    break;
            }
            
            // One-shot multiplier on the skill. It is set back to 1 at the end of a completed hit
            // and is also passed to showDamage, which shows a ratio popup when it is above 1.
            finalDamage *= skill.rwDamageMul;

            //暴击
            float fatalRate = Ex.getProp(casterFData, eRolePropType.fatalRate, caster) + Ex.getProp(skillData, eRoleSkillPropType.fatalRate, true) - Ex.getProp(targetFData, eRolePropType.fatalResist, target); //技能暴击率
            // Crit chance = caster fatalRate + skill fatalRate − target fatalResist, for example
            // 0.3 + 0.1 − 0.15 = 0.25. Caster status slot 28 overrides the roll: "0" never crits
            // and "1" always crits. Any other value rolls the chance, and the mustFatal property
            // also forces a crit.
            bool isFatal = false;
            bool isBlock = false;
            if(caster.rFinalSpStatus[28]._val.Equals("0"))//必然不暴击
            {
                isFatal = false;
            }
            else if(caster.rFinalSpStatus[28]._val.Equals("1"))//必然暴击
            {
                isFatal = true;
            }
            else if((fatalRate > 0 && UnityEngine.Random.Range(0, 1.0f) < fatalRate) || Ex.getPropBool(casterFData, eRolePropType.mustFatal)) //满足正常随机暴击或者必然暴击
            {
                isFatal = true;
            }
            if (isFatal)
            {
                // Crit multiplier = 1 + caster fatalPower + skill fatalPower. With 0.5 and 0.2, a
                // 100-point hit becomes 170.
                finalDamage *= 1.0f + Ex.getProp(casterFData, eRolePropType.fatalPower, caster) + Ex.getProp(skillData, eRoleSkillPropType.fatalPower, true);
            }

            //技能格挡
            finalDamage = calBlockDamage(caster, target, skill, finalDamage, out isBlock);
            // Block is applied after the crit multiplier. Soul-link sharing runs only for damage
            // that is still positive, and the goblin link works on whatever the first link left
            // for this target.
            if(finalDamage > 0)
            {
                finalDamage = calDamageOnSoulLink(caster, target, skill, finalDamage);
                finalDamage = calGoblinDmgOnSoulLink(caster, target, skill, finalDamage);
            }
            // oriDamage is the damage after crit, block and links but before absorb and shields.
            // Popups, drains, hit events, _onHitCallBack and kill handling all use it.
            // sFinalDamage is overwritten after the mana and rage shields and is the amount
            // damageReturn reflects.
            float oriDamage = finalDamage;
            float sFinalDamage = finalDamage;
            // Horizontal direction from caster to target, used for popups. y is zeroed before
            // normalising so differences in height do not tilt it.
            Vector3 popDir = target.rTrans.position - caster.rTrans.position;
            popDir.y = 0;
            popDir.Normalize();

            #region 伤害处理

            // Any positive damageAbsorb turns the whole hit into healing, and shields, HP and the
            // damage number are all skipped. Example: 200 damage with absorb 0.5 heals 100. Heals
            // of 0.1 or less are dropped entirely.
            float damageAbsorb = Ex.getProp(targetFData, eRolePropType.damageAbsorb, target);

            //反向治疗(伤害吸收)
            if (damageAbsorb > 0)
            {
                float healHpNum = finalDamage * damageAbsorb;
                if (healHpNum > 0.1f)
                {
                    target.addRtHP(healHpNum, false, true);
                    // "+#0;-#0" prints the value rounded to a whole number with an explicit plus
                    // sign.
                    Game_ExFunc.popHitMsgHpRestore(healHpNum.ToString("+#0;-#0"), target.rHitPos, Vals.Inst._colorAddHp, popDir, target);
                }
            }
            else
            {
                //maanProtect
                finalDamage = calManaProtect(finalDamage, targetFData, target);
                //生命转移护盾
                finalDamage = calAngryProtect(finalDamage, targetFData, target);
                // Captured after the mana and rage shields but before the damage buffer and both
                // HP-style shields, so reflected damage ignores those later reductions.
                sFinalDamage = finalDamage;
                //生命值护盾
                finalDamage = calDamageBuffer(finalDamage, targetFData, target);
                //血量护盾
                finalDamage = calHpShieldAffect(finalDamage, targetFData, target);

                //护盾减免
                if (!caster.rFinalSpStatus[39]._val.Equals("1"))
                {
                    // The regular shield is bypassed entirely when caster status slot 39 is "1".
                    // Otherwise the target's shield-restore lock is reset first, and then the
                    // shield absorbs what it can.
                    target.resetShieldRestoreLock();
                    finalDamage = calShieldAffect(finalDamage, targetFData, target);
                }
                // Targets carrying the "sumo" skill-immune tag never have HP written here,
                // although the damage number below is still shown.
                if (target.GetTagInSkillImmuneDic("sumo") <= 0)
                {
                    calHPAffect(finalDamage, targetFData, target);
                }

                // The number is skipped when the target hides damage UI. It is also skipped when
                // the skill asks to hide zero hits and oriDamage is below 1.
                if(!target.rMisc._hideDmgUI 
                    && !(oriDamage<1.0f && skill.rDontShowDamage0))
                {
                    // For goblin targets, a player byGoblinDmgToPlayer condition above 0.5
                    // redirects the hit. The goblin is put back to its pre-hit HP and the same
                    // post-shield damage is subtracted from the player. The kill check and the
                    // popup move to the player as well. With no player the condition reads 0, and
                    // the goblin keeps the normal popup.
                    if(target.rMisc._roleType == eRoleType.s6Goblin)
                    {
                        Game_Role rwPlayer = GameRolesManager.rwPlayer;
                        float goblinDmgToPlayer = rwPlayer == null ? 0 : Game_GlbRtData.rGlbRoleConditionData(rwPlayer, "byGoblinDmgToPlayer", null, 0);

                        if (goblinDmgToPlayer > 0.5f)
                        {
                            target.AddRtHPTo(rtHp);

                            calHPAffect(finalDamage, GameRolesManager.rwPlayer.getFData(), GameRolesManager.rwPlayer);
                             
                                
                            if (!GameRolesManager.rwPlayer.rIsAlive)
                            {
                                // The dead player goes through processDead with this hit's data,
                                // so the kill events and the onRoleKilled flow run for the player
                                // rather than for the goblin.
                                processDead(caster, GameRolesManager.rwPlayer, skill, castDir, oriDamage, damageType, hitState);
                                if (caster.rAi != null)
                                {
                                    caster.rAi.reTarget(null);
                                }
                            }

                            showDamage(damageType, oriDamage, GameRolesManager.rwPlayer, popDir, isFatal, isBlock, skill.rwDamageMul);
                        }
                        else
                        {
                            showDamage(damageType, oriDamage, target, popDir, isFatal, isBlock, skill.rwDamageMul);
                        }

                        
                    }
                    else
                    {
                        showDamage(damageType, oriDamage, target, popDir, isFatal, isBlock, skill.rwDamageMul);
                    }
                }
            }
            #endregion

            // Skills flagged to add elemental buffs apply the matching entry of
            // Vals._elementEffects: index 0 fire, 1 ice, 2 thunder, 3 poison. Physical, magic and
            // anyType hits add nothing.
            if (skill.rIsAtkAddElementalBuff)
            {
                switch (damageType)
                {
                    case eDamageType.fire:
                        target.addBuff(Vals.Inst._elementEffects[0].loaded, caster, skill);
                        break;
                    case eDamageType.ice:
                        target.addBuff(Vals.Inst._elementEffects[1].loaded, caster, skill);
                        break;
                    case eDamageType.thunder:
                        target.addBuff(Vals.Inst._elementEffects[2].loaded, caster, skill);
                        break;
                    case eDamageType.poison:
                        // For poison, the direct HP loss is undone from the snapshot. The
                        // post-shield damage is then handed to the new poison buff through
                        // msg_spPoisonDamage, so poison reaches HP through the buff; showDamage
                        // also shows nothing for poison. If addBuff returns null, the HP is still
                        // restored and nothing is passed on.
                        target.AddRtHPTo(rtHp);

                        Game_RoleBuff spPosion = target.addBuff(Vals.Inst._elementEffects[3].loaded, caster, skill);
                        if (spPosion != null)
                        {
                            spPosion.onMsg("msg_spPoisonDamage", finalDamage, spPosion);
                        }
                        break;
                }
            }

            #region 生命治疗相关数值修正
            // Only the part of a restore or drain that would go above max HP is counted here. It
            // is summed for msg_on_restoreHpEx and hitExtraInfo, while mana restore and mana drain
            // are not tracked at all.
            float restoreHpExVal = 0;
            restoreHpExVal += hitHpRestore(caster, casterFData, skillData);
            hitManaRestore(caster, casterFData, skillData);
#endregion

#region	

            restoreHpExVal += drainHP(caster, oriDamage, casterFData, skillData);

            if (restoreHpExVal > 0)
            {
                caster.notify("msg_on_restoreHpEx", caster, target, skill, restoreHpExVal);
            }

            hitExtraInfo.restoreExHP = restoreHpExVal;
            drainMana(caster, oriDamage, casterFData, skillData);
            hitExtraInfo.damage = oriDamage;
            hitExtraInfo.isFatal = isFatal;

#endregion

            // Both sides get msg_on_hit with oriDamage, the crit flag and the damage type. A trap
            // caster also informs its summoner through msg_on_trapHit.
            caster.notify("msg_on_hit", caster, target, skill, castDir, oriDamage, isFatal, damageType);
            caster.rEvtManager.onHit(target, skill, hitExtraInfo);
            if (caster.rMisc._roleType == eRoleType.trap)
            {
                caster.rwSummoner.notify("msg_on_trapHit", caster, target, skill);
            }

            if(oriDamage > 0)
            {
                caster.addRtAngry(0);
                if (target.rFinalSpStatus[38]._val.Equals("1"))
                {
                    target.addRtAngry(0);
                }
            }

            target.notify("msg_on_hit", caster, target, skill, castDir, oriDamage, isFatal, damageType);
            target.rEvtManager.byHit(caster, skill, hitExtraInfo);

            // The crit flag is written to hitState only here, after the hit events, so the
            // callback sees it when HitEnd fires.
            if (isFatal)
            {
                hitState._isFatal = true;
                caster.notify("msg_on_fatal", caster, target, skill, castDir);
                target.notify("msg_on_fatal", caster, target, skill, castDir);
            }

            // Hit-stop is requested for every completed hit, whether the target lives or dies;
            // setHitTimCtrl itself skips dead bosses.
            setHitTimCtrl(skill, target, isFatal);

            // Set before the alive check; processDead overwrites it with kill when the target has
            // died.
            hitState._hitType = eHitType.hit;
            //正常生存
            if (target.rIsAlive)
            {
                // Reflection needs a living target and a caster that does not ignore damage. If
                // the reflected damage kills the caster, its death is deferred through
                // processDamageReturnDead rather than handled inside this hit.
                if(!caster.rwIgnoreDamage)
                {
                    damageReturn(sFinalDamage, caster, target, casterFData, targetFData, damageType);
                    if (!caster.rIsAlive)
                    {
                        processDamageReturnDead(target, caster, skill);
                    }
                }

                if (target.rAi != null)
                {
                    // The surviving target's AI is told who hit it.
                    target.rAi.onNotify(caster, caster);
                }

                // hitPowerType picks the reaction. Above 999 the target is launched (fly). From 1
                // to 999 it is pushed horizontally by that many units along the caster-to-target
                // direction. At 0 or less there is no knockback.
                int hitType = Ex.getPropInt(skillData, eRoleSkillPropType.hitPowerType, true); //加载击飞模式
                if (hitType > 999)
                {
                    Vector3 dir = target.rTrans.position - caster.rTrans.position;
                    dir.y = 0;
                    dir.Normalize();
                    if (skill.rHitPower.Length > 0) //加载技能击飞力度 
                    {
                        // Launch strength comes from the skill's rHitPower table, indexed by the
                        // target's mass class and falling back to the first entry. randVec yields
                        // a Vector4: z scales the horizontal direction, y becomes the vertical
                        // part, and x and w go to freeze as its two extra arguments.
                        Vector4 hitPower = CommonCode.Ex.getVal(skill.rHitPower, (int)target.rMisc._mass, skill.rHitPower[0]).randVec;
                        dir *= hitPower.z;
                        dir.y = hitPower.y;
                        target.freeze(skill, eRoleFreezeType.fly, true, dir, hitPower.x, hitPower.w);
                    }
                    else  //加载默认击飞力度
                    {
                        // Skills without their own table use Vals._defHitPower, indexed by mass
                        // class and read the same way as above.
                        Vector4 hitPower_Default = Vals.Inst._defHitPower[(int)target.rMisc._mass].randVec;
                        dir *= hitPower_Default.z;
                        dir.y = hitPower_Default.y;
                        target.freeze(skill, eRoleFreezeType.fly, true, dir, hitPower_Default.x, hitPower_Default.w);
                    }
                }
                else if (hitType > 0)
                {
                    Vector3 dir = target.rTrans.position - caster.rTrans.position;
                    dir.y = 0;
                    dir.Normalize();
                    dir *= hitType;
                    target.freeze(skill, eRoleFreezeType.push, true, dir, 0.3f);
                }

                // On-hit buffs are applied only to targets that survived.
                skill.callBuffsOnHit(target);
            }
            else
            {
                // A dead target goes through processDead with the full hit data, and the caster's
                // AI drops its current target.
                processDead(caster, target, skill, castDir, oriDamage, damageType, hitState);
                if (caster.rAi != null)
                {
                    caster.rAi.reTarget(null);
                }
            }


            caster.notify("msg_on_hitEnd", caster, target, skill, castDir, oriDamage, isFatal);
            target.notify("msg_on_hitEnd", caster, target, skill, castDir, oriDamage, isFatal);

            // Recorded after the restore and drain steps above, so any later hit in the same frame
            // skips them.
            _timeFrameCount = Time.frameCount;

            if (_onHitCallBack != null) { _onHitCallBack(caster, target, oriDamage); }
            // Reset so the multiplier does not carry into the next hit.
            skill.rwDamageMul = 1;

            return HitEnd(true, hitState, ref onHitState);
        }

        #region 伤害执行计算部分
        //魔力护盾
        public static float calManaProtect(float totalDamage, Game_Role_Property[] targetFData, Game_Role target)
        {
            // Mana shield: each protected hit spends mana to cut a share of the damage. Effect =
            // clamp(rtMana × manaProtect, 0, 1) and cost = min(1 / manaProtect, rtMana). Example:
            // manaProtect 0.01 with 50 mana gives effect 0.5 and cost 50, so 200 damage becomes
            // 100 and the mana runs dry. The cost does not depend on the damage size. Zero or
            // negative damage, a set manaCostSwitch, and manaProtect at or below 0.0001 all return
            // the damage untouched.
            if (totalDamage > 0)
            {
                if (Ex.getProp(targetFData, eRolePropType.manaCostSwitch, target) > 0f)
                {
                    return totalDamage;
                }
                float manaProtect = Ex.getProp(targetFData, eRolePropType.manaProtect, target);
                if (manaProtect > 0.0001f)
                {
                    float rtMana = Ex.getProp(targetFData, eRolePropType.rtMana, target);
                    float manaProtectEff = Ex.max(Ex.min(rtMana * manaProtect, 1), 0f);
                    float manaCost = Ex.min(Ex.max(1 / manaProtect, 0f), rtMana);
                    float realDamageEff = totalDamage * (1 - manaProtectEff);
                    //添加效果后,刷新剩下的魔法值
                    target.addRtMana(-manaCost);
                    totalDamage = realDamageEff;
                }
            }
            return totalDamage;
        }
        //生命转换护盾
        public static float calAngryProtect(float totalDamage, Game_Role_Property[] targetFData, Game_Role target)
        {
            // Same formula as the mana shield but paid from rage, counting rtAngry plus
            // rtGoldenAngry. Example: angryProtect 0.02 with 30 rage gives effect 0.6 and cost 30,
            // so 100 damage becomes 40. It is skipped when the target's max rage is 0 or less,
            // when damage is not positive, or when angryProtect is at or below 0.0001.
            if (totalDamage > 0)
            {
                if (Ex.getProp(targetFData, eRolePropType.angry, target) <= 0f)
                {
                    return totalDamage;
                }

                float angryProtect = Ex.getProp(targetFData, eRolePropType.angryProtect, target);
                if (angryProtect > 0.0001f)
                {
                    float rtAngryWithoutGoldenAngry = Ex.getProp(targetFData, eRolePropType.rtAngry, target);
                    float rtAngry = rtAngryWithoutGoldenAngry + Ex.getProp(targetFData, eRolePropType.rtGoldenAngry, target);
                    float angryProtectEff = Ex.max(Ex.min(rtAngry * angryProtect, 1), 0f);
                    float angryCost = Ex.min(Ex.max(1 / angryProtect, 0f), rtAngry);
                    float realDamageEff = totalDamage * (1 - angryProtectEff);
                    //添加效果后,刷新剩下的怒气值
                    target.addRtAngry(-angryCost);
                    totalDamage = realDamageEff;
                }
            }
            return totalDamage;
        }
        //血量护盾
        public static float calHpShieldAffect(float totalDamage, Game_Role_Property[] targetFData, Game_Role target)
        {
            // HP shield: it absorbs damage point for point and writes back what is left of it.
            // Example: 30 damage against a 50 shield leaves the shield at 20 and the damage at 0,
            // while 80 damage leaves 30 damage and an empty shield. Without a positive shield the
            // damage passes through unchanged.
            float rtHpShield = Ex.getProp(targetFData, eRolePropType.rtHpShield, target);
            if (rtHpShield > 0)
            {
                if (totalDamage < rtHpShield)
                {
                    rtHpShield -= totalDamage;
                    totalDamage = 0;
                }
                else
                {
                    totalDamage -= rtHpShield;
                    rtHpShield = 0;
                }
                Ex.setProp(targetFData, eRolePropType.rtHpShield, rtHpShield);
            }
            return totalDamage;
        }
        //护盾
        public static float calShieldAffect(float totalDamage, Game_Role_Property[] targetFData, Game_Role target)
        {
            // Same point-for-point absorption as the HP shield, but on rtShield, and it is skipped
            // entirely while shieldSwitch is on.
            if (!Ex.getPropBool(targetFData, eRolePropType.shieldSwitch))
            {
                float rtShield = Ex.getProp(targetFData, eRolePropType.rtShield, target);
                if (rtShield > 0)
                {
                    if (totalDamage < rtShield)
                    {
                        rtShield -= totalDamage;
                        totalDamage = 0;
                    }
                    else
                    {
                        totalDamage -= rtShield;
                        rtShield = 0;
                    }
                    Ex.setProp(targetFData, eRolePropType.rtShield, rtShield);
                }
            }
            return totalDamage;
        }
        //生命
        public static void calHPAffect(float totalDamage ,Game_Role_Property[] targetFData, Game_Role target)
        {
            // Writes rtHp − damage straight into the property array with no clamping here. Deaths
            // are detected later by callers through rIsAlive.
            float rtHp = Ex.getProp(targetFData, eRolePropType.rtHp, target);
            Ex.setProp(targetFData, eRolePropType.rtHp, rtHp - totalDamage);
        }
        /// <summary>
        /// Pops the damage number. Poison shows nothing, and the value is truncated to a whole
        /// number. A successful block adds a localised orange line above it. A ratio above 1 shows
        /// the ratio popup and takes precedence over the crit popup; the plain hit popup is used
        /// otherwise.
        /// </summary>
        public static void showDamage(eDamageType damageType, float damage, Game_Role target, Vector3 popDir, bool isFatal, bool isBlock = false, float ratio = 1f)
        {
            if(damageType == eDamageType.poison)
            {
                return;
            }
            Color c = setColorByDamageType(damageType);
            string damageStr = ((long)damage).ToString();
            if(isBlock)
            {
                damageStr = string.Format("{0}\n{1}", Ex.rich(Ex.local("ui_blockSucceed"), "ef8c2eFF", 36), damageStr);
            }
            if (ratio > 1f)
            {
                Game_ExFunc.popRatioMsg(damageStr, ratio, target.rHitPos, c, target);
                return;
            }
            if (isFatal)
            {
                Game_ExFunc.popFatalMsg(damageStr, target, target.rHitPos, c, Color.clear , popDir);
                return;
            }
            Game_ExFunc.popHitMsg(damageStr, target.rHitPos, c, popDir, target);
        }
        /// <summary>
        /// Picks the colour from Vals._damageColor: 0 physical and default, 1 magic, 2 fire, 3 ice,
        /// 4 thunder, 5 poison. Color.white is passed as the fallback for a missing entry.
        /// </summary>
        public static Color setColorByDamageType(eDamageType damageType)
        {
            switch(damageType)
            {
                case eDamageType.fire:
                    return CommonCode.Ex.getVal(Vals.Inst._damageColor, 2, Color.white);
                case eDamageType.ice:
                    return CommonCode.Ex.getVal(Vals.Inst._damageColor, 3, Color.white);
                case eDamageType.thunder:
                    return CommonCode.Ex.getVal(Vals.Inst._damageColor, 4, Color.white);
                case eDamageType.poison:
                    return CommonCode.Ex.getVal(Vals.Inst._damageColor, 5, Color.white);
                case eDamageType.mana:
                    return CommonCode.Ex.getVal(Vals.Inst._damageColor, 1, Color.white);
                default:
                    return CommonCode.Ex.getVal(Vals.Inst._damageColor, 0, Color.white);
            }
        }
        //技能攻击生命恢复
        private static float hitHpRestore(Game_Role caster, Game_Role_Property[] casterFData, Game_RoleSkill_Property[] skillData)
        {
            //技能是否属于持续特性
            if (_timeFrameCount == Time.frameCount) return 0;
            // Restores a share of max HP on hit: rate = caster hitHpRestore + skill hitHpRestore.
            // Amounts below about 1 HP are dropped. The part above max HP is returned and also
            // added to the shield at the drainHpTpShiled rate, up to max shield. Example: max
            // 1000, current 950, rate 0.1 gives 100, of which 50 overflows; with a rate of 0.5 the
            // shield gains 25. It is skipped within the same frame, when status slot 24 is "1", or
            // when cantHitHpRestore is set.
            if(caster.rFinalSpStatus[24]._val.Equals("1")) return 0;
            float restoreHpValEx = 0;
            if (Ex.getPropBool(casterFData, eRolePropType.cantHitHpRestore)) return restoreHpValEx;

            float hitHpRestore = Ex.getProp(caster.getFData(), eRolePropType.hitHpRestore, caster) + Ex.getProp(skillData, eRoleSkillPropType.hitHpRestore, true);
            if (hitHpRestore > 0)
            {
                float hp = Ex.getProp(casterFData, eRolePropType.hp, caster);
                float restoreHp = hp * hitHpRestore;
                if (restoreHp > 1 - 0.001f)
                {
                    float allHp = Ex.getProp(casterFData, eRolePropType.rtHp, caster) + restoreHp;
                    restoreHpValEx +=
                        allHp > hp ? allHp - hp : 0.0f;

                    if (restoreHpValEx > 0.01f)
                    {
                        float shield = Ex.getProp(casterFData, eRolePropType.rtShield, caster);
                        float maxShield = Ex.getProp(casterFData, eRolePropType.shield, caster);
                        float drainHpMulShiledRate = Ex.getProp(casterFData, eRolePropType.drainHpTpShiled, caster);
                        Ex.setProp(casterFData, eRolePropType.rtShield, Mathf.Min((shield + (restoreHpValEx * drainHpMulShiledRate)), maxShield));
                    }

                    // The full restore amount is passed to addRtHP; only the overflow figure above
                    // feeds the shield and the return value.
                    caster.addRtHP(restoreHp, false, true);

                    Game_ExFunc.popRiseMsgHpDrain(restoreHp.ToString("+#0;-#0"), caster.rCenterPos , Vals.Inst._colorAddHp, new Vector3(), caster);				
                }
            }
            return restoreHpValEx;
        }
        //技能攻击魔法恢复
        private static void hitManaRestore(Game_Role caster, Game_Role_Property[] casterFData, Game_RoleSkill_Property[] skillData)
        {
            //技能是否属于持续特性
            if (_timeFrameCount == Time.frameCount) return;
            // Restores a share of max mana on hit: maxMana × (caster + skill hitManaRestore),
            // applied only when it reaches about 1. It is skipped within the same frame or when
            // status slot 25 is "1". The popup sits one unit above the HP popups.
            if(caster.rFinalSpStatus[25]._val.Equals("1")) return;

            float hitManaRestore = Ex.getProp(caster.getFData(), eRolePropType.hitManaRestore, caster) + Ex.getProp(skillData, eRoleSkillPropType.hitManaRestore, true);
            if (hitManaRestore > 0)
            {
                float maxMana = Ex.getProp(casterFData, eRolePropType.mana, caster);
                float recMana = maxMana * hitManaRestore;
                if (recMana > 1 - 0.001f)
                {
                    caster.addRtMana(recMana);
                    Game_ExFunc.popRiseMsgHpDrain(recMana.ToString("+#0;-#0"), caster.rCenterPos + Vector3.up, Vals.Inst._colorAddMana, new Vector3(), caster);
                }
            }
        }
        //生命偷取
        public static float drainHP(Game_Role caster, float oriDamage, Game_Role_Property[] casterFData, Game_RoleSkill_Property[] skillData)
        {
            //技能是否属于持续特性
            if (_timeFrameCount == Time.frameCount) return 0;
            // Life steal: oriDamage × (caster + skill drainHpRate), ignored below about 1 HP.
            // Overflow above max HP is handled the same way as in hitHpRestore: it is returned and
            // partly turned into shield. Example: 300 damage at 0.1 drains 30. It is skipped
            // within the same frame, when status slot 22 is "1", or under cantDrainHp.
            if(caster.rFinalSpStatus[22]._val.Equals("1")) return 0;
            float restoreHpValEx = 0;
            if (Ex.getPropBool(casterFData, eRolePropType.cantDrainHp)) return restoreHpValEx;
            

            float drainHpRate = Ex.getProp(casterFData, eRolePropType.drainHpRate, caster) + Ex.getProp(skillData, eRoleSkillPropType.drainHpRate, true);

            if (drainHpRate > 0)
            {
                float hp = Ex.getProp(casterFData, eRolePropType.hp, caster);
                float restoreHp = oriDamage * drainHpRate;
                if (restoreHp > 1 - 0.001f)
                {
                    float allHp = Ex.getProp(casterFData, eRolePropType.rtHp, caster) + restoreHp;
                    restoreHpValEx +=
                        allHp > hp ? allHp - hp : 0.0f;

                    if (restoreHpValEx > 0.01f)
                    {
                        float shield = Ex.getProp(casterFData, eRolePropType.rtShield, caster);
                        float maxShield = Ex.getProp(casterFData, eRolePropType.shield, caster);
                        float drainHpMulShiledRate = Ex.getProp(casterFData, eRolePropType.drainHpTpShiled, caster);
                        Ex.setProp(casterFData, eRolePropType.rtShield, Mathf.Min((shield + (restoreHpValEx * drainHpMulShiledRate)), maxShield));
                    }

                    caster.addRtHP(restoreHp, false, true);

                    Game_ExFunc.popRiseMsgHpDrain(restoreHp.ToString("+#0;-#0"), caster.rCenterPos , Vals.Inst._colorAddHp, new Vector3(), caster);
                }
            }

            return restoreHpValEx;
        }
        //魔法偷取
        private static void drainMana(Game_Role caster, float oriDamage, Game_Role_Property[] casterFData, Game_RoleSkill_Property[] skillData)
        {
            //技能是否属于持续特性
            if (_timeFrameCount == Time.frameCount) return;
            // Mana steal: oriDamage × (caster + skill drainManaRate), applied only when it reaches
            // about 1. It is skipped within the same frame or when status slot 23 is "1".
            if (caster.rFinalSpStatus[23]._val.Equals("1")) return;

            float drainManaRate = Ex.getProp(casterFData, eRolePropType.drainManaRate, caster) + Ex.getProp(skillData, eRoleSkillPropType.drainManaRate, true);
            
            if (drainManaRate > 0)
            {
                float recMana = oriDamage * drainManaRate;
                if (recMana > 1 - 0.001f)
                {
                    caster.addRtMana(recMana);
                    Game_ExFunc.popRiseMsgHpDrain(recMana.ToString("+#0;-#0"), caster.rCenterPos + Vector3.up, Vals.Inst._colorAddMana, new Vector3(), caster);
                }
            }
        }
        //扣血盾
        private static float calDamageBuffer(float totalDamage, Game_Role_Property[] targetFData, Game_Role target)
        {
            // Flat percentage cut, with damageBuffer capped at 1: 0.25 keeps 75% of the damage,
            // and 1 or more removes it all.
            float damageBuffer = Ex.getProp(targetFData, eRolePropType.damageBuffer, target);
            if (damageBuffer > 0)
            {
                totalDamage *= 1.0f - Ex.min(damageBuffer, 1);
            }
            return totalDamage;
        }
        //伤害反射
        private static void damageReturn(float oriDamage, Game_Role caster, Game_Role target, Game_Role_Property[] casterFData, Game_Role_Property[] targetFData, eDamageType type)
        {
            // Reflects part of a landed hit back onto the caster; any non-empty caster status slot
            // 40 prevents it. The rate starts at the target's damageReturn. For physical and magic
            // hits, a larger numeric value in target slot 31 or 32 replaces it and switches the
            // bonus property. Values that fail to parse are logged and ignored.
            if (CommonCode.Ex.isNotNull(caster.rFinalSpStatus[40]._val)) return;
            
            float damageReturn = Ex.getProp(targetFData, eRolePropType.damageReturn, target);
            eDamageType returnType = eDamageType.phy;
            var returnTag = eRolePropType.damageP_x;
            switch (type)
            {
                case eDamageType.phy:
                    {
                        if (CommonCode.Ex.isNotNull(target.rFinalSpStatus[31]._val))
                        {
                            try
                            {
                                float rtStateVal = float.Parse(target.rFinalSpStatus[31]._val, System.Globalization.CultureInfo.InvariantCulture);
                                if (rtStateVal > damageReturn)
                                {
                                    returnType = eDamageType.phy;
                                    returnTag = eRolePropType.damageP_x;
                                    damageReturn = rtStateVal;
                                }
                            }
                            catch (Exception ex)
                            {
                                CommonCode.Ex.logError(ex);
                            }
                        }
                    }
                    break;
                case eDamageType.mana:
                    {
                        if (CommonCode.Ex.isNotNull(target.rFinalSpStatus[32]._val))
                        {
                            try
                            {
                                float rtStateVal = float.Parse(target.rFinalSpStatus[32]._val, System.Globalization.CultureInfo.InvariantCulture);
                                if (rtStateVal > damageReturn)
                                {
                                    returnType = eDamageType.mana;
                                    returnTag = eRolePropType.damageM_x;
                                    damageReturn = rtStateVal; 
                                }
                            }
                            catch (Exception ex)
                            {
                                CommonCode.Ex.logError(ex);
                            }
                        }
                        
                    }
                    break;
            }
            // Caster resistDamageReturn lowers the rate, and results below 0.0001 reflect nothing.
            // Example: 100 damage at rate 0.2 with target damage_x 0.1 and caster damageReduce 0.3
            // gives 100 × 0.2 × 1.1 × 0.7 = 15.4. returnType stays physical unless the magic
            // override was taken.
            damageReturn -= Ex.getProp(casterFData, eRolePropType.resistDamageReturn, caster);
            if (damageReturn < 0.0001f) return;//伤害反射率小于万分之一,忽略
            float realDamage = oriDamage * damageReturn * (1.0f + Ex.getProp(targetFData, eRolePropType.damage_x, target) + Ex.getProp(targetFData, returnTag, target)) * (1.0f - Ex.getProp(casterFData, eRolePropType.damageReduce, caster));
            // A caster with damageAbsorb above 0.001 heals from the reflection instead of taking
            // it. Otherwise the reflection passes through the HP shield, then the shield and then
            // HP, with each later step running only while at least about 1 point is left. The
            // popup shows the amount before shields.
            float damageAbsorb = Ex.getProp(casterFData, eRolePropType.damageAbsorb, caster);
            //反伤吸收
            if (damageAbsorb > 0.001f)
            {
                float healHpNum = realDamage * damageAbsorb;
                if (healHpNum > 0.1f)
                {
                    caster.addRtHP(healHpNum, false, true);
                    Game_ExFunc.popHitMsgHpRestore(healHpNum.ToString("+#0;-#0"), caster.rHitPos, Vals.Inst._colorAddHp, caster.rTrans.position, caster);
                }
            }
            else
            {
                float sRealDamage = realDamage;


                target.notify("msg_on_damageReturn", caster, target, null, sRealDamage);
                realDamage = calHpShieldAffect(realDamage, casterFData, caster);
                if (realDamage > 1 - 0.001f)
                {
                    realDamage = calShieldAffect(realDamage, casterFData, caster);
                }
                if (realDamage > 1 - 0.001f)
                {
                    calHPAffect(realDamage, casterFData, caster);
                }
                showDamage(returnType, sRealDamage, caster, caster.rTrans.position, false, false , 1f);
            }
        }

        //伤害反弹引起拥有者死亡
        private static void processDamageReturnDead(Game_Role caster, Game_Role target, Game_RoleSkill skill)
        {
            // Called from onHit with the reflecting role as caster and the role killed by
            // reflection as target. It marks the dead role as waiting for revive, then runs
            // processDead about a millisecond later, outside the hit that caused it, and clears
            // the flag first.
            target.rwWaitRevive = true;
            CommonCode.Ex.delayCall(target, 0.001f, () =>
            {
                target.rwWaitRevive = false;
                processDead(caster, target, skill, eDamageType.anyType);
            });
        }
        /// <summary>
        /// Kill handling for a death inside onHit. rwIsKilled makes it run once per role even when
        /// several hits land on a corpse. It sends the kill notifications, the global
        /// glbMsg_on_kill and onKill, then builds a launch direction. If checkDeadSkillTrigger
        /// returns true the death steps are skipped. In arena or S7, arena players take arena_kill
        /// and others are killed without onRoleKilled, so they give no drops or revive; elsewhere
        /// onRoleKilled runs. onDead always fires last.
        /// </summary>
        private static void processDead(Game_Role caster, Game_Role target, Game_RoleSkill skill, Vector3 castDir, float oriDamage, eDamageType damageType, HitState hitState)
        {
			if (target.rwIsKilled) return;
			target.rwIsKilled = true;
			caster.notify("msg_on_kill", caster, target, skill, castDir, damageType);
			target.notify("msg_on_kill", caster, target, skill, castDir, damageType);

            hitState._hitType = eHitType.kill;

            glbNotify("glbMsg_on_kill", caster, target, skill);
            caster.rEvtManager.onKill(target, skill);

            Vector3 killDir = target.rTrans.position - caster.rTrans.position;
            killDir.y = 0;
            killDir.Normalize();
            // With the skill's own death table, the direction is scaled by randVec z and y from
            // the entry for the target's mass class. Each axis changes only when the matching
            // factor in the skill's kill config is above 0.01. The default table applies z and y
            // directly.
            if (skill.rHitPower_Dead.Length > 0) //加载技能击飞力度 
            {
                RoleKillCfg killCfg = Vals.Inst._roleKillCfg[(int)skill.rKillType];
                Vector4 hitPower = CommonCode.Ex.getVal(skill.rHitPower_Dead, (int)target.rMisc._mass, skill.rHitPower_Dead[0]).randVec;
                if(killCfg._posPower > 0.01f)
                {
                    killDir *= hitPower.z * killCfg._posPower;
                }
                if(killCfg._posPowerY > 0.01f)
                {
                    killDir.y = hitPower.y * killCfg._posPowerY;
                }
            }
            else  //加载默认击飞力度
            {
                Vector4 hitPower_Default = Vals.Inst._defHitPower_Dead[(int)target.rMisc._mass].randVec;
                killDir *= hitPower_Default.z;
                killDir.y = hitPower_Default.y;
                
            }
            if (!target.checkDeadSkillTrigger(true, killDir, caster, oriDamage)) //是否能死真
            {
                if (Check.isInArena() || Check.isInS7())
                {
                    if (Check.isArenaPlayer(target))
                    {
                        Game_Level.rwInst.onMsg("msg_on_kill", caster, target);
                        target.arena_kill(skill, killDir, skill.rKillType);
                    }
                    else
                    {
                        caster.kill(target);
                        target.kill(killDir, skill.rKillType);
                    }
                }
                else
                {
                    caster.kill(target);
                    target.kill(killDir, skill.rKillType);

                    onRoleKilled(caster, target, oriDamage, damageType, null);
                }
            }

            target.rEvtManager.onDead(caster, skill);
        }

        /// <summary>
        /// Kill handling for deaths without hit data, such as soul links, reflection or scripted
        /// kills. caster may be null, in which case killDir stays zero and caster.kill is skipped.
        /// Unlike the hit version, onDead fires before the death-trigger check, and onRoleKilled
        /// receives zero damage and anyType.
        /// </summary>
        public static void processDead(Game_Role caster, Game_Role target, Game_RoleSkill skill, eDamageType damageType = eDamageType.anyType)
        {
            if(target == null) return;
            if(target.rwIsKilled) return;
            target.rwIsKilled = true;

            if(caster != null)
            {
                caster.notify("msg_on_kill", caster, target, skill, null, damageType);
                caster.rEvtManager.onKill(target, skill);
            }

            if (target == null) return;

            target.notify("msg_on_kill", caster, target, skill, null, damageType);
            target.rEvtManager.onDead(caster, skill);

            if (target == null) return;

            glbNotify("glbMsg_on_kill", caster, target, skill);

            if (target == null) return;

            // killDir points from the target toward the caster with y forced to 4, then is
            // normalised and scaled to length 22. Example: a caster 3 units away along x gives (3,
            // 4, 0), which becomes (0.6, 0.8, 0) × 22 = (13.2, 17.6, 0).
            Vector3 killDir = Vector3.zero;
            if(caster != null)
            {
                killDir = caster.rTrans.position - target.rTrans.position;
                killDir.y = 4;
                killDir = killDir.normalized;
                killDir *= 22;
            }
            // A null skill falls back to the normal kill type.
            eKillType delayEft = skill ? skill.rKillType : eKillType.normal;
            if (!target.checkDeadSkillTrigger(true, killDir, caster))
            {
                if (Check.isInArena() || Check.isInS7())
                {
                    if (Check.isArenaPlayer(target))
                    {
                        Game_Level.rwInst.onMsg("msg_on_kill", caster, target);
                        target.arena_kill(skill, killDir, delayEft);
                    }
                    else
                    {
                        if(caster)
                        {
                            caster.kill(target);
                        }
                        target.kill(killDir, delayEft);
                    }
                }
                else
                {
                    if (caster)
                    {
                        caster.kill(target);
                    }
                    target.kill(killDir, delayEft);

                    onRoleKilled(caster, target, 0, eDamageType.anyType);
                }
            }
        }

        /// <summary>
        /// Kill by a given kill type, with the damage type derived from it: fire, ice, thunder and
        /// poison map directly, and everything else becomes anyType. It follows the same order as
        /// the overload above, but it never calls caster.kill, and in arena or S7 non-arena roles
        /// are killed without onRoleKilled.
        /// </summary>
        public static void processDead(Game_Role caster, Game_Role target, Game_RoleSkill skill, eKillType killType)
        {

            if (target.rwIsKilled) return;
            target.rwIsKilled = true;
            eDamageType damageType = eDamageType.anyType;
            switch (killType)
            {
                case eKillType.fire:
                    damageType = eDamageType.fire;
                    break;
                case eKillType.ice:
                    damageType = eDamageType.ice;
                    break;
                case eKillType.thunder:
                    damageType = eDamageType.thunder;
                    break;
                case eKillType.poison:
                    damageType = eDamageType.poison;
                    break;
            }

            if (caster != null)
            {
                caster.notify("msg_on_kill", caster, target, skill, null, damageType);
                caster.rEvtManager.onKill(target, skill);
                if (target == null) return;
            }

            target.notify("msg_on_kill", caster, target, skill, null, damageType);
            target.rEvtManager.onDead(caster, skill);

            if (target == null) return;

            glbNotify("glbMsg_on_kill", caster, target, skill);

            if (target == null) return;

            Vector3 killDir = Vector3.zero;
            if (caster != null)
            {
                killDir = caster.rTrans.position - target.rTrans.position;
                killDir.y = 4;
                killDir = killDir.normalized;
                killDir *= 22;
            }
            if (!target.checkDeadSkillTrigger(true, killDir, caster))
            {
                if (Check.isInArena() || Check.isInS7())
                {
                    if (Check.isArenaPlayer(target))
                    {
                        Game_Level.rwInst.onMsg("msg_on_kill", caster, target);
                        target.arena_kill(skill, killDir, killType);
                    }
                    else
                    {
                        target.kill(killDir, killType);
                    }
                }
                else
                {
                    target.kill(killDir, killType);

                    onRoleKilled(caster, target, 0, eDamageType.anyType);
                }
            }
        }

        //触发时停
        private static void setHitTimCtrl(Game_RoleSkill skill, Game_Role target, bool isFatal)
        {
            // Requests a time slowdown when the skill's hit-stop duration y is above 0.001. Bosses
            // get it only while still alive. A crit lengthens the duration by y × z, so y 0.1 with
            // z 0.5 gives 0.15. x and the curve are passed through unchanged.
            if (skill.rHitTimeCtrl.y > 1 * 0.001f)
            {
                if (target.rwDropTpye != eRoleDropType.boss)
                {
                    Game_ExFunc.timeCtrl(skill.rHitTimeCtrl.x, isFatal ? skill.rHitTimeCtrl.y + skill.rHitTimeCtrl.y * skill.rHitTimeCtrl.z : skill.rHitTimeCtrl.y, skill.rHitTimeCurve);
                }
                else if (target.rIsAlive)
                {
                    Game_ExFunc.timeCtrl(skill.rHitTimeCtrl.x, isFatal ? skill.rHitTimeCtrl.y + skill.rHitTimeCtrl.y * skill.rHitTimeCtrl.z : skill.rHitTimeCtrl.y, skill.rHitTimeCurve);
                }
            }
        }
        //元素联动影响
        //不包含:触发暴曝击,减伤率,伤害反射,血量改变,击退,击飞

        private static List<Game_Role> _linkList = new List<Game_Role>(32);
        /// <summary>
        /// Applies a share of shared damage to one linked role: mana shield, rage shield, HP
        /// shield, shield, then block, then HP, a popup and processDead if the role died. Block
        /// comes after the shields here, unlike in onHit. The absorb check, the damage buffer and
        /// the ignore flags are not used.
        /// </summary>
        private static void calLinkAffect(Game_Role caster, Game_Role hitOne, Game_RoleSkill skill, float linkDamage)
        {
            var hitOneFData = hitOne.getFData();
            //mana护盾
            linkDamage = calManaProtect(linkDamage, hitOneFData, hitOne);
            //生命转移护盾
            linkDamage = calAngryProtect(linkDamage, hitOneFData, hitOne);
            //生命值护盾减免
            linkDamage = calHpShieldAffect(linkDamage, hitOneFData, hitOne);
            //护盾减免
            linkDamage = calShieldAffect(linkDamage, hitOneFData, hitOne);
            //技能格挡
            bool isBlock;
            linkDamage = calBlockDamage(caster, hitOne, skill, linkDamage, out isBlock);
            //生命减免
            calHPAffect(linkDamage, hitOneFData, hitOne);
            //弹出伤害
            showDamage(eDamageType.anyType, linkDamage, hitOne, Vector3.zero, false, isBlock);//联动伤害没有参考方向了
            if (!hitOne.rIsAlive)
            {
                processDead(caster, hitOne, skill, eDamageType.anyType);
            }
        }

        #region 技能格挡
        /// <summary>
        /// Block succeeds when a roll falls under blockRate, or always when status slot 45 is "1",
        /// since &amp;&amp; binds tighter than ||. Damage is cut by blockDamageReduce, capped at
        /// 0.95, and msg_on_blockSucceed is sent. A positive rtBlock pool then also soaks
        /// blockDamage_x damage per point.
        /// </summary>
        public static float calBlockDamage(Game_Role caster, Game_Role target, Game_RoleSkill skill, float damage, out bool isBlock)
        {
            isBlock = false;
            Game_Role_Property[] targetFData = target.getFData();
            float blockRate = Ex.getProp(targetFData, eRolePropType.blockRate, target);
            if (blockRate > 0 && UnityEngine.Random.Range(0f, 1f) < blockRate || target.rFinalSpStatus[45]._val.Equals("1"))
            {
                //降低伤害
                damage *= 1 - Ex.min(Ex.getProp(targetFData, eRolePropType.blockDamageReduce, target), 0.95f);

                isBlock = true;

                //格挡成功事件
                target.notify("msg_on_blockSucceed", caster, target, skill);
                float rtBlock = Ex.getProp(targetFData, eRolePropType.rtBlock, target);
                if (rtBlock <= 0) return damage;
                float blockDamage_x = Ex.getProp(targetFData, eRolePropType.blockDamage_x, target);
                // Example: 100 damage with blockDamage_x 10 and rtBlock 4 spends all 4 points and
                // leaves 60. With rtBlock 20, only 10 points are spent and the damage drops to 0.
                float blockStart = Ex.min(Ex.max(damage / blockDamage_x, 0), rtBlock);
                damage = Ex.max((damage - blockStart * blockDamage_x), 0);
                target.AddRtBlock(-blockStart);
            }
            return damage;
        }
        #endregion

        //角色专属机制伤害
        private static float calDamageOnSoulLink(Game_Role caster, Game_Role target, Game_RoleSkill skill, float damage)
        {
            // Two sharing modes read from the same inputs. The skill's zDamageSoulLink value is
            // adjusted by Glb_SkillPropManager, and the summoner's soulLink condition is read when
            // the target has a summoner. With neither active, the damage is returned unchanged.
            // Both modes compute their shares from the incoming damage and reuse _linkList after
            // clearing it.
            float isZDamageSoulLink = Ex.getProp(skill.rRunData, eRoleSkillPropType.zDamageSoulLink, true);//是否拥有角色专属机制
            isZDamageSoulLink =  Glb_SkillPropManager.Instance.getPropChange(skill.rRole, eRoleSkillPropType.zDamageSoulLink, isZDamageSoulLink, "msg_generic");
            float soulLinkGoblin = target.rwSummoner ? Game_GlbRtData.rGlbRoleConditionData(target.rwSummoner, "soulLink") : 0;
            if (soulLinkGoblin < 0.5f && isZDamageSoulLink < 0.001f) return damage;
            HashSet<Game_Role> selfTeam = Game_ExFunc.getSelfTeam(target);
            float newTargetFinalDamage = damage;
            _linkList.Clear();

            //玩家灵魂羁绊(召唤物灵魂羁绊)
            if (soulLinkGoblin >= 0.5f)
            {
                // Summon mode works only for summon targets. It collects the other living summons
                // of the team, leaving out the summoner, the target itself and any role that is
                // fake-killed, ignores damage, carries soulLinkImmune, is skill-immune or fails
                // the skill's condition.
                if (target.rMisc._roleType != eRoleType.summon) return damage;//不是召唤物就不走下面的逻辑
                foreach (Game_Role link in selfTeam.ToArray())
                {
                    if (link == null) continue;
                    if (link == target.rwSummoner) continue;//玩家排除
                    if (link.rMisc._roleType != eRoleType.summon) continue;//排除非召唤物
                    if (link == target) continue;//排除自己
                    if (!link.rIsAlive) continue;//排除死亡角色
                    if (link.rwFakeKill) continue;
                    if (link.rwIgnoreDamage) continue;
                    if (link.GetTagInSkillImmuneDic("soulLinkImmune") > 0) continue;//免疫技能
                    if (link.isSkillImmue(skill)) continue;//被免疫
                    if (!skill.defCheckCondition(link)) continue;//是否符合技能条件

                    _linkList.Add(link);
                }
                if (_linkList.Count > 0)
                {
                    // Share = damage × (1 + z when z is positive) / (links + 1). Example: 300
                    // damage, z 0 and two links give 100 each. The target's own damage becomes the
                    // share only when the summoner confirms the target as its summon; each link
                    // takes the share through calLinkAffect.
                    float _shareDamage = damage * (isZDamageSoulLink > 0 ? 1f + isZDamageSoulLink : 1f) / (_linkList.Count + 1);
                    if (target.rwSummoner != null && target.rwSummoner.mySummon(target, eRoleType.summon))
                    {
                        newTargetFinalDamage = _shareDamage;
                    }

                    foreach (Game_Role hitOne in _linkList)
                    {
                        calLinkAffect(caster, hitOne, skill, _shareDamage);
                    }
                }
            }

            //角色灵魂羁绊
            _linkList.Clear();
            // Role mode collects every team member except the target, with the same filters apart
            // from the summon-only rules. Share = damage × (1 + z) / (links + 1). Example: 300
            // damage, z 0.5 and two links give 150 each. The target keeps the share unless it is
            // its summoner's summon.
            if (isZDamageSoulLink > 0.001f)
            {
                foreach (Game_Role link in selfTeam.ToArray())
                {
                    if (link == null) continue;
                    if (link == target) continue;//排除自己
                    if (!link.rIsAlive) continue;//排除死亡角色
                    if (link.rwFakeKill) continue;
                    if (link.rwIgnoreDamage) continue;
                    if (link.GetTagInSkillImmuneDic("soulLinkImmune") > 0) continue;//免疫技能
                    if (link.isSkillImmue(skill)) continue;//被免疫
                    if (!skill.defCheckCondition(link)) continue;//是否符合技能条件

                    _linkList.Add(link);
                }
                if (_linkList.Count > 0)
                {
                    float _shareDamage = damage * (1 + isZDamageSoulLink) / (_linkList.Count + 1);
                    if (target.rwSummoner == null || !target.rwSummoner.mySummon(target, eRoleType.summon))
                    {
                        newTargetFinalDamage = _shareDamage;
                    }

                    for (int i = 0; i < _linkList.Count; i++)
                    {
                        Game_Role hitOne = _linkList[i];
                        if (hitOne == null) continue;
                        float damageAbsorb = Ex.getProp(hitOne.getFData(), eRolePropType.damageAbsorb, target);
                        //反向治疗(伤害吸收)
                        if (damageAbsorb > 0)
                        {
                            float healHpNum = _shareDamage * damageAbsorb;
                            if (healHpNum > 0.1f)
                            {
                                target.addRtHP(healHpNum, false, true);
                                Game_ExFunc.popHitMsgHpRestore(healHpNum.ToString("+#0;-#0"), target.rHitPos, Vals.Inst._colorAddHp, new Vector3(), hitOne);
                            }
                        }
                        else
                        {
                            calLinkAffect(caster, hitOne, skill, _shareDamage);
                        }
                    }
                }
            }
            return newTargetFinalDamage;
        }

        //哥布林玩家灵魂羁绊
        private static float calGoblinDmgOnSoulLink(Game_Role caster, Game_Role target, Game_RoleSkill skill, float damage)
        {
            // Goblin link: it runs only for goblin targets, and only while the player's
            // soulLinkGoblin condition is at least 0.5. Damage is split evenly between the target
            // and its living, non-fake goblin teammates, with no skill or immunity filtering.
            // Example: 300 damage with two other goblins gives 100 each. It runs after
            // calDamageOnSoulLink, so its input may already be a share.
            if (target.rMisc._roleType != eRoleType.s6Goblin) return damage;//不是召唤物就不走下面的逻辑

            Game_Role player = GameRolesManager.rwPlayer;
            float soulLinkGoblin = player == null ? 0 : Game_GlbRtData.rGlbRoleConditionData(player, "soulLinkGoblin");
            if (soulLinkGoblin < 0.5f) return damage;

            float newTargetFinalDamage = damage;
            HashSet<Game_Role> selfTeam = Game_ExFunc.getSelfTeam(target);
            _linkList.Clear();
            foreach (Game_Role link in selfTeam.ToArray())
            {
                if (link == null) continue;
                if (!link.rIsAlive) continue;//排除死亡角色
                if (link.rwFakeKill) continue;
                if (link.rMisc._roleType != eRoleType.s6Goblin) continue;
                if (link == target) continue;//排除自己

                _linkList.Add(link);
            }
            if (_linkList.Count > 0)
            {
                float _shareDamage = damage / (_linkList.Count + 1);
                newTargetFinalDamage = _shareDamage;
                foreach (Game_Role hitOne in _linkList)
                {
                    calLinkAffect(caster, hitOne, skill, _shareDamage);
                }
            }

            return newTargetFinalDamage;
        }

        /// <summary>
        /// Raw damage before crit, block and shields, plus the damage type. attackP = caster atkP ×
        /// skill atkP_roleRate + skill atkP, and attackM likewise; both are clamped at 0. The first
        /// element present, in the order fire, ice, thunder, poison, selects the element branch.
        /// Otherwise defence applies in the physical and magic branch. The result is floored and
        /// never negative.
        /// </summary>
        private static float calTotalDamage(Game_Role caster, Game_Role target, Game_RoleSkill skill, float exDamage_x, float exDamageReduce, out eDamageType damageType)
        {
            Game_Role_Property[] casterFData = caster.getFData();
            Game_Role_Property[] targetFData = target.getFData();
            Game_RoleSkill_Property[] skillData = skill.rRunData;

            float attackP = Ex.getProp(casterFData, eRolePropType.atkP, caster) * Ex.getProp(skillData, eRoleSkillPropType.atkP_roleRate, true) + Ex.getProp(skillData, eRoleSkillPropType.atkP, true);
            float attackM = Ex.getProp(casterFData, eRolePropType.atkM, caster) * Ex.getProp(skillData, eRoleSkillPropType.atkM_roleRate, true) + Ex.getProp(skillData, eRoleSkillPropType.atkM, true);

            attackP = Ex.max(attackP, 0);
            attackM = Ex.max(attackM, 0);

            float totalDamage = attackP + attackM;

            float atkFire = Ex.getProp(skillData, eRoleSkillPropType.atkFire, true);
            float atkIce = Ex.getProp(skillData, eRoleSkillPropType.atkIce, true);
            float atkThunder = Ex.getProp(skillData, eRoleSkillPropType.atkThunder, true);
            float atkPoison = Ex.getProp(skillData, eRoleSkillPropType.atkPoison, true);

            float elementDamagePoolRate = 1.0f;


			// Target status slot 36, when set, gives element-free skills a random element. It also
			// multiplies the final pool by the slot's value parsed as a float. Skills that already
			// carry an element are unaffected.
			string spDamageTypeOverride = target.rFinalSpStatus[36]._val;
			if(CommonCode.Ex.isNotNull(spDamageTypeOverride)
				&& atkFire <= 0.0001f
				&& atkIce <= 0.0001f
				&& atkThunder <= 0.0001f
				&& atkPoison <= 0.0001f)
			{
				switch(UnityEngine.Random.Range(0, 4))
				{
					case 0: atkFire = 1; break;
					case 1: atkIce = 1; break;
					case 2: atkThunder = 1; break;
					case 3: atkPoison = 1; break;
				}
				elementDamagePoolRate *= float.Parse(spDamageTypeOverride);
			}

            // Reduction multiplier = 1 − min(target damageReduce, 0.95) − exDamageReduce − caster
            // damageAugment. Example: 0.3 reduce with no augment gives 0.7.
            float damageReduce = 1.0f - Ex.min(Ex.getProp(targetFData, eRolePropType.damageReduce, target), 0.95f) - exDamageReduce;
            damageReduce -= Ex.getProp(casterFData, eRolePropType.damageAugment, caster);

            // The initial type is magic when the magic attack is larger and physical otherwise,
            // including ties; the element branches overwrite it.
            damageType = attackM > attackP ? eDamageType.mana : eDamageType.phy;

            // Element damage skips defence. The total is attackP + attackM plus both fixed
            // bonuses, and the pool gains (1 + element bonus + general bonus) × resist ×
            // reduction. Resist = 1 − target resistance + ignore values from skill and caster;
            // caster slot 11 (fire), 12, 13 or 14 set to "1" forces it to 1. Example: resist 0.2
            // and bonus 0.5 with reduction 0.7 give 1.5 × 0.8 × 0.7 = 0.84.
            if (atkFire > 0.0001f)
            {
                float resistFire = 1.0f - Ex.getProp(targetFData, eRolePropType.resistFire, target) + Ex.getProp(skillData, eRoleSkillPropType.ignoreFireResist, true) + Ex.getProp(casterFData, eRolePropType.ignoreFireResist, caster);
                if(caster.rFinalSpStatus[11]._val.Equals("1"))
                {
                    resistFire = 1;
                }
                totalDamage += Ex.getProp(skillData, eRoleSkillPropType.damage_ex_m, true) + Ex.getProp(skillData, eRoleSkillPropType.damage_ex_p, true);
                elementDamagePoolRate *= (1 + Ex.getProp(casterFData, eRolePropType.damageFire_x, caster) + Ex.getProp(skillData, eRoleSkillPropType.damageFire_x, true) + Ex.getProp(casterFData, eRolePropType.damage_x, caster) + Ex.getProp(skillData, eRoleSkillPropType.damage_x, true)) * resistFire * damageReduce;
                damageType = eDamageType.fire;
            }
            else if (atkIce > 0.0001f)
            {
                float resistIce = 1.0f - Ex.getProp(targetFData, eRolePropType.resistIce, target) + Ex.getProp(skillData, eRoleSkillPropType.ignoreIceResist, true) + Ex.getProp(casterFData, eRolePropType.ignoreIceResist, caster);
                if (caster.rFinalSpStatus[12]._val.Equals("1"))
                {
                    resistIce = 1;
                }
                totalDamage += Ex.getProp(skillData, eRoleSkillPropType.damage_ex_m, true) + Ex.getProp(skillData, eRoleSkillPropType.damage_ex_p, true);
                elementDamagePoolRate *= (1 + Ex.getProp(casterFData, eRolePropType.damageIce_x, caster) + Ex.getProp(skillData, eRoleSkillPropType.damageIce_x, true) + Ex.getProp(casterFData, eRolePropType.damage_x, caster) + Ex.getProp(skillData, eRoleSkillPropType.damage_x, true)) * resistIce * damageReduce;
                damageType = eDamageType.ice;
            }
            else if (atkThunder > 0.0001f)
            {
                // While the caster has any thunderPower, the thunder bonus is scaled by
                // rtThunderPower / 100; at 50, half of the bonus applies.
                float tunderPowerEff = 1.0f;
                if(Ex.getProp(casterFData, eRolePropType.thunderPower, caster) > 0)
                {
                    tunderPowerEff = Ex.getProp(casterFData, eRolePropType.rtThunderPower, caster) / 100.0f;
                }
                float damageThunder_x = Ex.getProp(casterFData, eRolePropType.damageThunder_x, caster) + Ex.getProp(skillData, eRoleSkillPropType.damageThunder_x, true);
                damageThunder_x *=  tunderPowerEff;

                float resistThunder = 1.0f - Ex.getProp(targetFData, eRolePropType.resistThunder, target) + Ex.getProp(skillData, eRoleSkillPropType.ignoreThunderResist, true) + Ex.getProp(casterFData, eRolePropType.ignoreThunderResist, caster);
                if(caster.rFinalSpStatus[13]._val.Equals("1"))
                {
                    resistThunder = 1;
                }
                totalDamage += Ex.getProp(skillData, eRoleSkillPropType.damage_ex_m, true) + Ex.getProp(skillData, eRoleSkillPropType.damage_ex_p, true);
                elementDamagePoolRate *= (1 + damageThunder_x + Ex.getProp(casterFData, eRolePropType.damage_x, caster) + Ex.getProp(skillData, eRoleSkillPropType.damage_x, true)) * resistThunder * damageReduce;
                damageType = eDamageType.thunder;
            }
            else if (atkPoison > 0.0001f)
            {
                float resistPoison = 1.0f - Ex.getProp(targetFData, eRolePropType.resistPoison, target) + Ex.getProp(skillData, eRoleSkillPropType.ignorePoisonResist, true) + Ex.getProp(casterFData, eRolePropType.ignorePoisonResist, caster);
                if (caster.rFinalSpStatus[14]._val.Equals("1"))
                {
                    resistPoison = 1;
                }

                totalDamage += Ex.getProp(skillData, eRoleSkillPropType.damage_ex_m, true) + Ex.getProp(skillData, eRoleSkillPropType.damage_ex_p, true);
                elementDamagePoolRate *= (1 + Ex.getProp(casterFData, eRolePropType.damagePoison_x, caster) + Ex.getProp(skillData, eRoleSkillPropType.damagePoison_x, true) + Ex.getProp(casterFData, eRolePropType.damage_x, caster) + Ex.getProp(skillData, eRoleSkillPropType.damage_x, true)) * resistPoison * damageReduce;
                damageType = eDamageType.poison;
            }
            else
            {
                // ignoreDef above 0.001 scales the defence by max(1 − ignoreDef, 0), otherwise
                // defence counts in full. Example: atkP 200 against defP 50 with ignoreDef 0.2
                // leaves 200 − 40 = 160, which never drops below 0.
                float ignoreDef = Ex.getProp(casterFData, eRolePropType.ignoreDef, caster);
                ignoreDef += Ex.getProp(skill.rRunData, eRoleSkillPropType.ignoreDef, true);
                ignoreDef = ignoreDef > 0.001f ? Ex.max((1 - ignoreDef), 0f) : 1;
                attackP -= Ex.getProp(targetFData,eRolePropType.defP, target) * ignoreDef;//防守方的 物理防御
                attackM -= Ex.getProp(targetFData, eRolePropType.defM, target) * ignoreDef;//防守方的 魔法防御
                attackP = Ex.max(attackP, 0);
                attackM = Ex.max(attackM, 0);

                {
                    float tA = attackM;
                    //固定伤害
                    tA += Ex.getProp(skillData, eRoleSkillPropType.damage_ex_m, true);
                    // Magic: (attack + fixed bonus) × (1 + magic bonuses + exDamage_x) × (1 −
                    // resistM) × reduction. Example: 160 with bonus 0.3, resist 0.1 and reduction
                    // 0.8 gives 160 × 1.3 × 0.9 × 0.8 = 149.76.
                    tA *=
                        (
                            //   [技能的魔法倍率 + 人物M伤害加成 + 技能M伤害加成 + exDamage_x(额外魔法攻击倍率)] 
                            //* ( 1 - 敌方抗魔法率 )
                            (1 + Ex.getProp(casterFData, eRolePropType.damageM_x, caster) + Ex.getProp(skillData, eRoleSkillPropType.damageM_x, true) + Ex.getProp(casterFData, eRolePropType.damage_x, caster) + Ex.getProp(skillData, eRoleSkillPropType.damage_x, true) + exDamage_x)
                            * (1 - Ex.getProp(targetFData, eRolePropType.resistM, target))
                            * damageReduce
                        );

                    float tP = attackP;
                    //固定伤害
                    tP += Ex.getProp(skillData, eRoleSkillPropType.damage_ex_p, true);
                    tP *= (1 + Ex.getProp(casterFData, eRolePropType.damageP_x, caster) + Ex.getProp(skillData, eRoleSkillPropType.damageP_x, true) + Ex.getProp(casterFData, eRolePropType.damage_x, caster) + Ex.getProp(skillData, eRoleSkillPropType.damage_x, true) + exDamage_x) * (1 - Ex.getProp(targetFData, eRolePropType.resistP, target)) * damageReduce;
                    // Negative parts are dropped before summing. The type is reset to the larger
                    // part only when the total is positive; ties count as physical.
                    totalDamage = Ex.max(tP, 0) + Ex.max(tA, 0);

                    if (totalDamage > 0)
                    {
                        damageType = tA > tP ? eDamageType.mana : eDamageType.phy;
                    }
                }
            }
            // Outside the slot-36 case the pool is exactly 1 in this branch.
            totalDamage *= elementDamagePoolRate;

            // For skills whose rRuneTypeAllowed contains "aoe hurt", each buff on the target adds
            // its rTakeMoreAoeDamage. Two buffs of 0.2 multiply the damage by 1.4.
            if(skill.rRuneTypeAllowed.Contains("aoe hurt"))
            {
                if (target.getBuffs().Count > 0)
                {
                    float addVal = 0;
                    foreach (DictionaryEntry bf in target.getBuffs())
                    {
                        Game_RoleBuff buff = bf.Value as Game_RoleBuff;
                        addVal += buff.rTakeMoreAoeDamage;
                    }
                    totalDamage *= 1 + addVal;
                }
            }
            return Ex.max(Ex.floorF(totalDamage), 0);
        }
        #endregion result
        //打宝箱有概率掉碎片
        public static void dropDungeonShard(Game_Role target, float dropRate, bool bDropIcon = true)
        {
            // Dungeon shard drop. Nothing drops when the level has a non-empty mode, when dungeons
            // are still locked, or when the roll exceeds dropRate. The drop table is chosen by the
            // total dungeon clear count, the shard is saved, and when bDropIcon is set and a
            // target exists, the matching icon flies out.
            if (CommonCode.Ex.isNotNull(Game_Level.rwInst.rMode))
                return;

            if (!Check.isDungeonUnlocked())
                return;

            if (Random.Range(0 ,1f) > dropRate)
                return;

            var totalClearCount = Vals.Inst.getDungeonClearCount();
            KeyValI[] dropCfg = Vals.Inst._cfgShardDrops[totalClearCount]._shardDrop;
            Data_DungeonShard dropedShard = Vals.Inst.randDungeonShard(dropCfg);
            Game_SaveLoad.addDungeonShard(dropedShard._id);
            if (bDropIcon && target != null)
            {
                dropShard(CommonCode.Ex.find(Vals.Inst._shardIcon, (KeyValSpr val) => { return val._key == dropedShard._iconFrame; })._val, dropedShard._gameName, target.rTrans.position);
            }
        }

        /// <summary>
        /// Spawns the shard prefab at startPos and throws it in a random horizontal direction,
        /// between half and one tile away. It lands one unit above the terrain there.
        /// </summary>
        private static void dropShard(Sprite icon, string shardName, Vector3 startPos)
        {
            Ex.fmod_play("", Vals_Audio.Inst["onBtDropItem"]);
            Game_DropShard dropItem = GameObject.Instantiate(Vals.Inst._dropShard.loaded, startPos, Quaternion.identity).GetComponent<Game_DropShard>();
            Vector3 disVec = CommonCode.Ex.rotateY(Vector3.forward, Random.Range(0f, 360f));
            disVec *= Random.Range(Const._tileSize.x * 0.5f, Const._tileSize.x);
            Vector3 endPos = startPos + disVec;
            endPos = Game_ExFunc.fitOnTerrain(endPos, float.MinValue) + Vector3.up;
            dropItem.initDrop(icon, shardName, endPos, false, 0);
        }

        /// <summary>
        /// Same throw as dropShard, using the season item prefab and different initDrop arguments.
        /// </summary>
        private static void dropS1Item(Sprite icon, string itemName, Vector3 startPos)
        {
            Ex.fmod_play("", Vals_Audio.Inst["onBtDropItem"]);
            Game_DropShard dropItem = GameObject.Instantiate(Vals_Season.Inst._dropS1Item.loaded, startPos, Quaternion.identity).GetComponent<Game_DropShard>();
            Vector3 disVec = CommonCode.Ex.rotateY(Vector3.forward, Random.Range(0f, 360f));
            disVec *= Random.Range(Const._tileSize.x * 0.5f, Const._tileSize.x);
            Vector3 endPos = startPos + disVec;
            endPos = Game_ExFunc.fitOnTerrain(endPos, float.MinValue) + Vector3.up;
            dropItem.initDrop(icon, itemName, endPos, true, 1);
        }

        /// <summary>
        /// Same throw as dropS1Item, used for activity gifts, with its own last initDrop argument.
        /// </summary>
        private static void dropGameActivity(Sprite icon, string itemName, Vector3 startPos)
        {
            Ex.fmod_play("", Vals_Audio.Inst["onBtDropItem"]);
            Game_DropShard dropItem = GameObject.Instantiate(Vals_Season.Inst._dropS1Item.loaded, startPos, Quaternion.identity).GetComponent<Game_DropShard>();
            Vector3 disVec = CommonCode.Ex.rotateY(Vector3.forward, Random.Range(0f, 360f));
            disVec *= Random.Range(Const._tileSize.x * 0.5f, Const._tileSize.x);
            Vector3 endPos = startPos + disVec;
            endPos = Game_ExFunc.fitOnTerrain(endPos, float.MinValue) + Vector3.up;
            dropItem.initDrop(icon, itemName, endPos, true, 4);
        }

        //打怪有概率掉落装备
        public static void dropItem(Game_Role target)
        {
            // Rewards for a normal monster: kill count, gold, experience, equipment experience,
            // shards, equipment and season material. Low-drop or infinite levels outside dungeons
            // use reduced rates and depend on the loot-time and high-drop entitlements. The item
            // rolls save the game once at the end.
            if(target.rwDropTpye == eRoleDropType.normal)
            {
                Game_SaveLoad.addLevelKill(Game_Level.rwInst.rData._id , 1);


                bool isDropLow = Check.isLevelDropLow;
                Data_Level levelData = Game_Level.rwInst.rData;
                ObscuredFloat _dropInInfinite = Vals.Inst._exVals._dropInInfinite;
                ObscuredFloat _dropEquipInInfinite = Vals.Inst._exVals._dropEquipInInfinite;
                // Gold chance = (level rate + global base) × (1 + global add). Low-drop or
                // infinite levels outside dungeons also multiply it by _dropInInfinite. The amount
                // follows the same pattern: random level gold plus base, then × (1 + add).
                float dropGoldRate = levelData._dropGoldRate +  Game_GlbRtData.rGlbRtData("baseDropGoldRate");
                //先增后减
                dropGoldRate *= 1 + Game_GlbRtData.rGlbRtData("addDropGoldRate");
                if(isDropLow || Game_Level.rwInst.rIsInfinite)
                {
                    if(!Check.isDungeonLevel)
                        dropGoldRate *= _dropInInfinite;
                }
                int dropGold = 0;
                if (levelData._dropGold._max > 0 && Random.Range(0, 1.0f) < dropGoldRate)
                {
                    dropGold = levelData._dropGold.RandValI + (int)Game_GlbRtData.rGlbRtData("baseDropGold");
                    //先增后减
                    dropGold = (int)(dropGold * (1 + Game_GlbRtData.rGlbRtData("addDropGold")));
                }

                #region Free TRIAL
                // Outside the reduced mode, experience = level value + global base. In the reduced
                // mode it is the level value × _dropInInfinite, without the base. Both then gain
                // the add share: 100 with addRoleExp 0.2 becomes 120, and negatives are clamped to
                // 0. Equipment experience follows the same pattern.
                int dropExp =(isDropLow || Game_Level.rwInst.rIsInfinite)
                    && !Check.isDungeonLevel
                    ? (int)(levelData._dropExp * _dropInInfinite)
                    : levelData._dropExp + (int)Game_GlbRtData.rGlbRtData("baseDropRoleExp");
                dropExp += (int)(dropExp * Game_GlbRtData.rGlbRtData("addRoleExp"));
                dropExp = Ex.max(dropExp, 0);

                int dropItemExp = (isDropLow || Game_Level.rwInst.rIsInfinite)
                    && !Check.isDungeonLevel
                    ? (int)(levelData._dropItemExp * _dropInInfinite)
                    : levelData._dropItemExp + (int)Game_GlbRtData.rGlbRtData("baseDropItemExp");
                dropItemExp += (int)(dropItemExp * Game_GlbRtData.rGlbRtData("addItemExp"));
                dropItemExp = Ex.max(dropItemExp, 0);

                ObscuredFloat _shardDropRate = isDropLow || Game_Level.rwInst.rIsInfinite ? Vals.Inst._exVals._shardDropRateInInfinite : Vals.Inst._exVals._shardDropRate;
                float dropItemRate = levelData._rDropItemCfg._dropItemRate +  Game_GlbRtData.rGlbRtData("baseDropRate");
                dropItemRate *= 1 + Game_GlbRtData.rGlbRtData("addDropRate");

                // In low-drop or infinite non-dungeon levels, the high-drop entitlement fixes the
                // item rate at _highDropRate. Otherwise remaining loot time uses the reduced
                // equipment rate and allows shards. With neither, gold, experience, equipment
                // experience and item chance are all zeroed. Every other level simply rolls for a
                // shard.
                if (isDropLow || Game_Level.rwInst.rIsInfinite)
                {
                    if(!Check.isDungeonLevel)
                    {
                        if(Game_SaveLoad.rwHighDropRate > 0)
                        {
                            Vals_Task.cfg.GetTaskRewardsCfg(Vals_Task.eRewardType.highDropRate);
                            dropItemRate = Vals.Inst._exVals._highDropRate ;//增加掉宝率权益
                        }
                        else if(Game_SaveLoad.rwLootTimeLeft > 0.0d)
                        {
                            dropItemRate = (float)_dropEquipInInfinite;	//无尽模式掉落率降低
                            dropItemRate *= 1+ Game_GlbRtData.rGlbRtData("addDropRate");

                            dropDungeonShard(target, _shardDropRate);
                        }
                        else
                        {
                            dropItemRate = 0;
                            dropGold = 0;
                            dropExp = 0;
                            dropItemExp = 0;
                        }
                            
                    }
                    else
                    {
                        dropDungeonShard(target, _shardDropRate);
                    }

                }
                else
                {
                    dropDungeonShard(target, _shardDropRate);
                }
                #endregion

                // Gold is written to the save first; the coin effect shows at most 5 pieces, one
                // per gold for drops under 6.
                if (dropGold > 0)
                {
                    int oldGoldVal = Game_SaveLoad.rwGold;
                    int newGoldVal = oldGoldVal + dropGold;
                    Game_SaveLoad.rwGold = newGoldVal;
                    dropGoldGemCoin(target, 0, oldGoldVal, newGoldVal, (dropGold < 6) ? dropGold : 5);
                }

                // Endless levels multiply experience by the event rate, when it is above 1, and by
                // (multiple count + 1). Example: event rate 2 and multiple 1 give 2 × 2 = 4 times
                // the experience.
                if(Check.isEndlessLevel(levelData._id, false))
                {
                    int val = 1;
                    if (Game_SaveLoad.IsUseEndlessEventModes && Game_SaveLoad.GetEndlessEventModeAddRate(EndlessEventMod.Exp) > 1f)
                    {
                        val = (int)Game_SaveLoad.GetEndlessEventModeAddRate(EndlessEventMod.Exp);
                    }
                    if ((int)Game_SaveLoad.rwEndlessMultipleNum > 0)
                    {
                        val *= ((int)Game_SaveLoad.rwEndlessMultipleNum + 1);
                    }
                    dropExp = val * dropExp;
                }

                // No experience is granted inside S3 battles; otherwise the S7 bonus is added and
                // the level-up check runs.
                if (dropExp > 0 && !Check.isS3Battle)
                {
                    dropExp += CalDropExpAddition(dropExp);

                    Game_SaveLoad.rwExp += dropExp;
                    Game_ExFunc.checkPlayerUpgrade();
                }

                if (dropItemExp > 0)
                {
                    Game_SaveLoad.rwEquipExp += dropItemExp;
                }

                //掉落装备
                if (Random.Range(0, 1.0f) < dropItemRate)
                {

                    // The number of items comes from the level's weighted table. With blessing
                    // loot time in a low-drop level, each item has a _dropEquipWithBless chance of
                    // coming from the boss table instead.
                    int dropNum = levelData._dropItemNum.randChoose();

                    float newBossRate = 0;
                    if(isDropLow && Game_SaveLoad.rwLootTimeLeft > 0.0d)
                    {
                        newBossRate = (float)Vals.Inst._exVals._dropEquipWithBless;
                    }

                    for (int i = 0; i < dropNum; i++)
                    {
                        bool isResultOnly = false;

                        bool isGoodAtk = Random.Range(0, 1.0f) < newBossRate;
                        RefGameObject lootRes = Vals.Inst.randLoot(isGoodAtk ? levelData._bossLoot : levelData._dropLoot);
                        if(lootRes != null && lootRes.loaded != null)
                        {
                            Ex.log("final loot : " + lootRes.rResName);

                            Data_Level_DropItemCfg itemCfg = isGoodAtk ? levelData._rBossItemCfg : levelData._rDropItemCfg;
                            GameObject drop = lootRes.loaded;
                            Game_Item item = drop.GetComponent<Game_Item>();
                            switch(item.rType)
                            {
                                case eItemType.equip:
                                    string realItem = Game_ItemEquip.genNewEquip(drop.name, itemCfg._dropItemLv + (int)Game_GlbRtData.rGlbRtData("addDropLv"), itemCfg._dropItemQuality, (item as Game_ItemEquip).rSubType, itemCfg._dropItemPowerCfg);

                                    // An equipment item counts as a legend result when its saved
                                    // data has a random legendary property; this only changes the
                                    // icon effect.
                                    isResultOnly = CommonCode.Ex.isNotNull(Game_ItemEquip_Save.loadStr(Ex.toItemData(realItem)[1]).rRandPropLegend);
                                    Game_SaveLoad.addItem(realItem, 1);
                                    break;
                                case eItemType.rune:
                                    Game_SaveLoad.addItem( Game_ItemRune.genNewRune(drop.name, 1));
                                    break;
                                default:
                                    Game_SaveLoad.addItem(drop.name);
                                    break;
                            }
                            
                            dropItemIcon(item, target.rTrans.position,
                                itemCfg._dropItemQuality,
                                isGoodAtk,
                                1, true, isResultOnly);
                        }
                    }

                    // The backpack view is refreshed and the game saved once after all item rolls,
                    // not per item.
                    if (Glb<Ui_Backpack>.hasInst)
                    {
                        Ui_Backpack.Inst.refresh(true);
                    }

                    Game_SaveLoad.save(false);
                }

                // Season material: the monster's rwSeasonDrop id drops at _rateAgentiaItem. Items
                // missing from season data are logged and end the method. Stock counts only
                // materials of type Mat with Func "1". The item is added only while stock + 1
                // stays within the cap; otherwise a one-time hint is shown. The icon flies out
                // either way.
                if (Check.isAgentiaUnlocked())
                {
                    string id = target.rwSeasonDrop;
                    if(CommonCode.Ex.isNotNull(id))
                    {
                        if(Random.Range(0, 1f) < Vals.Inst._exVals._rateAgentiaItem)
                        {
                            var itemData = Vals_Season.Inst.getS1ItemData(id);
                            if (itemData == null)
                            {
                                Ex.log("掉落赛季材料没有配置对应item：" + id + "，怪物:" + target.gameObject.name, Color.red);
                                return;
                            }
                            //检查够不够
                            int cnt = 0;
                            string[] ids = Season.SeasonDataOp.getItems();
                            if(ids.Length > 0)
                            {
                                for(int i = 0; i < ids.Length; i++)
                                {
                                    var data = Vals_Season.Inst.getS1ItemData(ids[i]);
                                    if(data == null)
                                    {
                                        Debug.LogError("魔药材料未找到：" + ids[i]);
                                        continue;
                                    }

                                    if(data.Type == Season1.eItemType_S1.Mat && data.Func == "1")
                                        cnt += Season.SeasonDataOp.getItemNum(ids[i]);
                                }
                            }

                            if(cnt + 1 <= (int)Vals.Inst._exVals._agentiaAnimalMatMaxCount)
                            {
                                Season.SeasonDataOp.addItem(id, 1, true, false, true);
                                Vals_Task.Inst.TaskEvent(Vals_Task.eTaskType.reapSeasonMat);
                                Game_SaveLoad.save(false);
                            }
                            else if(Season.SeasonDataOp._isShowMaxHint)
                            {
                                Season.SeasonDataOp._isShowMaxHint = false;
                                Ex.showTip(Ex.local("tip_s1AnimalMatMax"), Color.red);
                            }

                            dropS1Item(itemData.Icon, itemData.Name, target.rTrans.position);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Custom drops read rwUserdata as [loot group, min, max], defaulting to "", 1 and 1.
        /// Random.Range with ints excludes its upper bound, hence max + 1: min 2 and max 4 give 2
        /// to 4 items. Equipment is generated at level 1 with normal quality. The game is saved
        /// even when nothing dropped.
        /// </summary>
        public static void dropCustomItem(Game_Role target)
        {
            if (target.rwDropTpye == eRoleDropType.custom)
            {
                object[] userData = target.rwUserdata as object[];

                string resGroup = CommonCode.Ex.getVal(userData, 0, "");
                int dropNumMin = CommonCode.Ex.getVal(userData, 1, 1);
                int dropNumMax = CommonCode.Ex.getVal(userData, 2, 1);

                int dropItemNum = UnityEngine.Random.Range(dropNumMin, dropNumMax + 1);
                for (int i = 0; i < dropItemNum; i++)
                {
                    RefGameObject lootRes = Vals.Inst.randLoot(resGroup, 1f, false);
                    if (lootRes != null && lootRes.loaded != null)
                    {
                        Ex.log("final loot : " + lootRes.rResName);

                        GameObject drop = lootRes.loaded;
                        bool isResultOnly = false;
                        Game_Item item = drop.GetComponent<Game_Item>();
                        if (item.rType == eItemType.equip)
                        {
                            string realItem = Game_ItemEquip.genNewEquip(drop.name, 1, eItemQuality.normal, (item as Game_ItemEquip).rSubType, null, null, false);

                            isResultOnly = CommonCode.Ex.isNotNull(Game_ItemEquip_Save.loadStr(Ex.toItemData(realItem)[1]).rRandPropLegend);
                            Game_SaveLoad.addItem(realItem, 1);
                        }
                        else if (item.rType == eItemType.rune)
                        {
                            Game_SaveLoad.addItem( Game_ItemRune.genNewRune(drop.name, 1));
                        }
                        else
                        {
                            Game_SaveLoad.addItem(drop.name);
                        }

                        dropItemIcon(item, target.rTrans.position,
                            eItemQuality.normal,
                            false, 
                            1, true, isResultOnly);
                    }
                }
                if (Glb<Ui_Backpack>.hasInst)
                {
                    Ui_Backpack.Inst.refresh(true);
                }

                Game_SaveLoad.save(false);
            }
        }

        /// <summary>
        /// Spawns the flying icon for a dropped item. Drops in endless levels with dropLen under 2
        /// are counted in challenge info. useSpFx picks the special sound. The landing spot is a
        /// random direction, half to one tile times dropLen away, on nearby terrain and raised by
        /// 0.75.
        /// </summary>
        public static Game_DropIcon dropItemIcon(Game_Item item, Vector3 startPos ,eItemQuality qua, bool useSpFx = false , float dropLen = 1 , bool isFly = true ,bool useSpFxLegendProp = false)
        {
            if(dropLen < 2 && Check.isInEndlessLevel)
            {
                Season.SeasonDataOp.ChallengeInfo.addEquip(1);
            }
            if(useSpFx)
            {
                Ex.fmod_play("", Vals_Audio.Inst["onBtDropSpItem"]);
            }
            else
            {
                Ex.fmod_play("", Vals_Audio.Inst["onBtDropItem"]);
            }
            Game_DropIcon dropItem = GameObject.Instantiate(Vals.Inst._dropIcon.loaded
                , startPos
                , Quaternion.identity).GetComponent<Game_DropIcon>();
            Vector3 disVec = CommonCode.Ex.rotateY(Vector3.forward, Random.Range(0f, 360f));
            disVec *= Random.Range(Const._tileSize.x * 0.5f, Const._tileSize.x) * dropLen;
            Vector3 endPos = startPos + disVec;
            endPos = Game_ExFunc.fitOnTerrainNear(endPos, 1.0f, float.MinValue);
            endPos.y += 0.75f;
            dropItem.initDrop(item, endPos, qua, useSpFx, isFly,useSpFxLegendProp);
            return dropItem;
        }

        /// <summary>
        /// Starts the coroutine that animates num pieces. For gold (type 0) in endless levels, the
        /// amount gained (valTo − valFrom) is also counted in challenge info, unless the target is
        /// the level's player.
        /// </summary>
        public static void dropGoldGemCoin(Game_Role target, int type ,int valFrom , int valTo , int num ,float inv = 0 ,float invMax = 0.1f , float dropLen = 1f, float dropHeightOff = 0)
        {
			Glb.startCo(coDropGold_new(target, type, valFrom, valTo, num, inv, invMax, dropLen , dropHeightOff));
            if (type == 0 && Check.isInEndlessLevel && target != Game_Level.rwInst.rPlayer)
            {
                Season.SeasonDataOp.ChallengeInfo.addGold(valTo - valFrom);
            }
        }

		/// <summary>
		/// Animates gold (type 0), gems (1) or coins (anything else) flying from the target to the
		/// player. An invMax above 0.12 plays the boss sound. Each piece lands 0.75 to 1.25 tiles ×
		/// dropLen away, on terrain at the target's height plus 0.2 to 1.5. The loop stops if the
		/// target disappears, and pieces are spaced by a random wait between inv and invMax.
		/// </summary>
		private static IEnumerator coDropGold_new(Game_Role target, int type, int valFrom, int valTo, int num, float inv, float invMax, float dropLen = 1f, float dropHeightOff = 0)
		{
            if(invMax > 0.12f)
                Ex.fmod_play("", Vals_Audio.Inst["onBossDropGold"]);
			else
				Ex.fmod_play("", Vals_Audio.Inst["onBtDropGold"]);
			Vals vals = Vals.Inst;
			for(int i = 0; i < num; i++)
			{
				if(target == null) break;
				Vector3 startPos = target.rTrans.position;
				startPos.y += 0.5f + dropHeightOff;
				Vector3 disVec = CommonCode.Ex.rotateY(Vector3.forward, Random.Range(0f, 360f));
				disVec *= Random.Range(Const._tileSize.x * 0.75f, Const._tileSize.x * 1.25f) * dropLen;
				Vector3 endPos = startPos + disVec;
				endPos = Game_ExFunc.fitOnTerrain(endPos, target.rTrans.position.y);
				endPos.y += CommonCode.Ex.rand(0.2f, 1.5f);
				// An offset above 1 puts the start directly above the landing point, so the piece
				// falls straight down instead of arcing sideways.
				if(dropHeightOff > 1)
				{
					startPos.x = endPos.x;
					startPos.z = endPos.z;
				}
				Vector3 endDis = endPos - startPos;
				RefGameObject[] rfgos = null;
				Vector3 objAngles;
				GameObject dropObj;
				Transform objTrans;
				float startRotSpd;
				if(type == 0)
				{
                    rfgos = vals._dropGold;
                    objAngles = new Vector3(CommonCode.Ex.rand(30f), CommonCode.Ex.rand(180f), 0);
                    dropObj = GameObject.Instantiate(CommonCode.Ex.randGet(rfgos, null).loaded, startPos, Quaternion.identity);
					Glb.gcReg(dropObj);
					objTrans = dropObj.transform;
					// Spin starts at 2160 to 5040 degrees per second and eases toward 360 over 1.4
					// s. The direction is random for gold and coins, while gems spin on z toward
					// 0. Every setter checks objTrans for null so a destroyed piece stops
					// updating.
					startRotSpd = CommonCode.Ex.rand(2160f, 5040f);
					bool bRotAdd = Random.Range(0, 2) == 1;
					var rotObjct = DOTween.To(() => {return startRotSpd; },
						(val) => {
							if(objTrans == null) return;
                            objAngles.y += bRotAdd ? val * Time.smoothDeltaTime : -val * Time.smoothDeltaTime;
							objTrans.localEulerAngles = objAngles;
						}, 360, 1.4f).SetEase(vals._curves._dropGoldRotCurve);
				}
                else if(type == 1)
                {
                    rfgos = vals._dropGem;
                    objAngles = new Vector3(0, -45 + CommonCode.Ex.rand(10f), 0);
                    dropObj = GameObject.Instantiate(CommonCode.Ex.randGet(rfgos, null).loaded, startPos, Quaternion.identity);
                    Glb.gcReg(dropObj);
                    objTrans = dropObj.transform;
                    startRotSpd = CommonCode.Ex.rand(2160f, 5040f);
                    var rotObjct = DOTween.To(() => {return startRotSpd; },
                        (val) => {
                            if(objTrans == null) return;
                            objAngles.z += val*Time.smoothDeltaTime;
                            objTrans.localEulerAngles = objAngles;
                        }, 0, 1.4f).SetEase(vals._curves._dropGoldRotCurve);
                }
				else
				{
					rfgos = vals._dropCoin;
					objAngles = new Vector3(CommonCode.Ex.rand(30f), CommonCode.Ex.rand(180f), 0);
					dropObj = GameObject.Instantiate(CommonCode.Ex.randGet(rfgos, null).loaded, startPos, Quaternion.identity);
					Glb.gcReg(dropObj);
					objTrans = dropObj.transform;
					startRotSpd = CommonCode.Ex.rand(2160f, 5040f);
					bool bRotAdd = Random.Range(0, 2) == 1;
					var rotObjct = DOTween.To(() => {return startRotSpd; },
						(val) => {
							if(objTrans == null) return;
							objAngles.y += bRotAdd ? val * Time.smoothDeltaTime : -val * Time.smoothDeltaTime;
							objTrans.localEulerAngles = objAngles;
						}, 360, 1.4f).SetEase(vals._curves._dropGoldRotCurve);
				}
				// The arc to the landing point takes 0.7 s, raised by _defCurve ×
				// _dropGoldFlyHeight. The piece then homes on the player's hit point plus a small
				// random offset; outside a level it heads for the old hit position, or Vector3.up.
				// Each update rescales the current offset by val, so the pull compounds frame by
				// frame. The piece is destroyed at the end.
				var dropTween = DOTween.To(() => { return 0f; },
					(val) => {
						if(objTrans == null) return;
						Vector3 pos = startPos + endDis * val;
						pos.y += vals._curves._defCurve.Evaluate(val) * vals._dropGoldFlyHeight;
						objTrans.position = pos;
					}, 1f, 0.7f).SetEase(Ease.OutCirc).OnComplete(()=>{
                        var player = Game_Level.rIsInLevel ? Game_Level.rwInst.rPlayer : null;
                        Vector3 playerHitPos = Game_Level.rIsInLevel ? Game_Level.rwInst.rOldPlayerHitPos : Vector3.up;
						Vector3 hitOff = Random.onUnitSphere * CommonCode.Ex.rand(0.5f);
						var playerTween = DOTween.To(() => { return 1.0f; },
							(val) => {
								if(objTrans == null) return;
                                if(player != null)
                                {
                                    playerHitPos = player.rHitPos + hitOff;
                                }
								Vector3 newDisVec = objTrans.position - playerHitPos;
								objTrans.position = playerHitPos + newDisVec * val;
							}, 0.8f, 0.7f).SetEase(Ease.InCirc).OnComplete(()=>{
								Ex_GameObject.safeDestory(dropObj);
							});
					});
                yield return new WaitForSeconds(CommonCode.Ex.rand(inv, invMax));
			}
		}

		private static IEnumerator coDropGold(Game_Role target, int goldFrom, int goldTo, int num, float inv)
		{
            Ex.fmod_play("", Vals_Audio.Inst["onBtDropGold"]);
            Vals vals = Vals.Inst;
            for(int i = 0; i < num; i++)
            {
                if(target == null) break;
                Vector3 startPos = target.rCenterPos;
                Vector3 disVec = CommonCode.Ex.rotateY(Vector3.forward , Random.Range(0f, 360f));
                disVec *= Random.Range(Const._tileSize.x * 0.5f, Const._tileSize.x);
                Vector3 endPos = startPos + disVec;
                endPos = Game_ExFunc.fitOnTerrain(endPos, float.MinValue);
                endPos.y += 0.25f;
                Vector3 endDis = endPos - startPos;
                GameObject dropObj = GameObject.Instantiate(CommonCode.Ex.randGet(vals._dropGold, null).loaded, startPos, Quaternion.identity);
                Transform objTrans = dropObj.transform;
                objTrans.SetParent(Ui_3dWorld.Inst.rRectTrans);
                DOTween.To(() => { return 0f; },
                    (val) => {
                        Vector3 pos = startPos + endDis * val;
                        pos.y += vals._curves._defCurve.Evaluate(val) * vals._dropIconFlyHeight;
                        objTrans.position = pos;
                    }, 1f, 0.6f).SetEase(Ease.Linear).OnComplete(()=>{
                        tk2dSprite goldSpr = dropObj.GetComponent<tk2dSprite>();
                        startPos = objTrans.position;
                        DOTween.To(() => { return 1.0f; }, 
                            (val) => {
                                if(goldSpr.SortingOrder != 18 && val < 0.5f)
                                {
                                    goldSpr.SortingOrder = 18;
                                }
                                endPos = Ex_FlyPosList.Inst.rGoldPos.position;
                                endDis = endPos - startPos;
                                objTrans.position = endPos - endDis * val;
                                float scale = 0.035f + (1f - 0.035f) * val;
                                objTrans.localScale = new Vector3(scale, scale, scale);
                            }, 0, 1.0f).SetEase(Ease.InOutCirc).OnComplete(()=>{
                                Ex_GameObject.safeDestory(dropObj);
                            });
                    });
                if(inv > 0)
                {
                    yield return new WaitForSeconds(inv);
                }
                else
                {
                    yield return null;
                }
            }
        }

        /// <summary>
        /// Rewards for an elite monster, using the same gold rules as dropItem but the plain
        /// isLevelInfinite test. Experience and equipment experience are granted only when the
        /// level defines _dropExp above 0, and S3 battles still get equipment experience. Item
        /// count comes from _eliteItemNum with no chance roll, and blessing can switch to the boss
        /// table.
        /// </summary>
        public static void dropEliteItem(Game_Role target)
        {
            if (target.rwDropTpye == eRoleDropType.elite)
            {
                Data_Level levelData = Game_Level.rwInst.rData;
                ObscuredFloat _dropInInfinite = Vals.Inst._exVals._dropInInfinite;

                float dropGoldRate = levelData._dropGoldRate + Game_GlbRtData.rGlbRtData("baseDropGoldRate");
                //先增后减
                dropGoldRate *= 1 + Game_GlbRtData.rGlbRtData("addDropGoldRate");

                if (Check.isLevelInfinite)
                {
                    dropGoldRate *= _dropInInfinite;
                }
                if (levelData._dropGold._max > 0 && Random.Range(0, 1.0f) < dropGoldRate)
                {
                    int dropGold = levelData._dropGold.RandValI + (int)Game_GlbRtData.rGlbRtData("baseDropGold");
                    //先增后减
                    dropGold = (int)(dropGold * (1 + Game_GlbRtData.rGlbRtData("addDropGold")));
                    int oldGoldVal = Game_SaveLoad.rwGold;
                    int newGoldVal = oldGoldVal + dropGold;
                    Game_SaveLoad.rwGold = newGoldVal;

                    dropGoldGemCoin(target, 0, oldGoldVal, newGoldVal, (dropGold < 6) ? dropGold : 5);
                }
                #region Main Long

                #region 给与经验
                if (levelData._dropExp > 0)
                {
                    int dropExp = Check.isLevelInfinite
                        ? (int)(levelData._dropExp * _dropInInfinite)
                        : levelData._dropExp + (int)Game_GlbRtData.rGlbRtData("baseDropRoleExp");
                    dropExp += (int)(dropExp * Game_GlbRtData.rGlbRtData("addRoleExp"));

                    if (Check.isEndlessLevel(levelData._id, false))
                    {
                        int val = 1;
                        if (Game_SaveLoad.IsUseEndlessEventModes && Game_SaveLoad.GetEndlessEventModeAddRate(EndlessEventMod.Exp) > 1f)
                        {
                            val = (int)Game_SaveLoad.GetEndlessEventModeAddRate(EndlessEventMod.Exp);
                        }
                        if((int)Game_SaveLoad.rwEndlessMultipleNum > 0)
                        {
                            val *= ((int)Game_SaveLoad.rwEndlessMultipleNum + 1);
                        }
                        dropExp = val * dropExp;
                    }

                    dropExp += CalDropExpAddition(dropExp);
                    //非截杀内有经验获取
                    if (!Check.isS3Battle)
                    {
                        Game_SaveLoad.rwExp += dropExp;
                        Game_ExFunc.checkPlayerUpgrade();
                    }

                    int dropItemExp = Check.isLevelInfinite
                        ? (int)(levelData._dropItemExp * _dropInInfinite)
                        : levelData._dropItemExp + (int)Game_GlbRtData.rGlbRtData("baseDropItemExp");
                    dropItemExp += (int)(dropItemExp * Game_GlbRtData.rGlbRtData("addItemExp"));
                    Game_SaveLoad.rwEquipExp += dropItemExp;
                }
                #endregion

                #region 掉落装备
                //精英怪掉落装备的概率都是100%

                int dropNum = levelData._eliteItemNum.randChoose();

                float newBossRate = 0;
                if(Check.isLevelDropLow && Game_SaveLoad.rwLootTimeLeft > 0.0d)
                {
                    newBossRate = (float)Vals.Inst._exVals._dropEquipWithBless;
                }

                for (int i = 0; i < dropNum; i++)
                {
                    bool isGoodAtk = Random.Range(0, 1.0f) < newBossRate;
                    RefGameObject lootRes = Vals.Inst.randLoot(isGoodAtk ? levelData._bossLoot : levelData._dropLoot);
                    if (lootRes != null && lootRes.loaded != null)
                    {
                        Ex.log("final loot : " + lootRes.rResName);
                        Data_Level_DropItemCfg itemCfg = isGoodAtk ? levelData._rBossItemCfg : levelData._rDropItemCfg;
                        GameObject drop = lootRes.loaded;
                        Game_Item item = drop.GetComponent<Game_Item>();
                        bool isResultOnly = false;
                        switch (item.rType)
                        {
                            case eItemType.equip:
                                string realItem = Game_ItemEquip.genNewEquip(drop.name, itemCfg._dropItemLv + (int)Game_GlbRtData.rGlbRtData("addDropLv"), itemCfg._dropItemQuality, (item as Game_ItemEquip).rSubType, itemCfg._dropItemPowerCfg);

                                isResultOnly = CommonCode.Ex.isNotNull(Game_ItemEquip_Save.loadStr(Ex.toItemData(realItem)[1]).rRandPropLegend);
                                Game_SaveLoad.addItem(realItem, 1);
                                break;
                            case eItemType.rune:
                                Game_SaveLoad.addItem( Game_ItemRune.genNewRune(drop.name, 1));
                                break;
                            default:
                                Game_SaveLoad.addItem(drop.name);
                                break;
                        }
                        dropItemIcon(item, target.rTrans.position,
                            itemCfg._dropItemQuality,
                            isGoodAtk,
                            1, true, isResultOnly);
                    }
                }
                #endregion
                #endregion
            }
        }


        /// <summary>
        /// Rewards for a boss: gold, experience and equipment experience go straight to the save.
        /// Outside dungeons, or when the level has no award list, items are queued as boss treasure
        /// through func. Dungeons with awards use the award entries. An extra loot group follows,
        /// then onBossDropItemEvent.
        /// </summary>
        public static void dropBossItem(Game_Role target)
        {
            if (target.rwDropTpye == eRoleDropType.boss)
            {
                Data_Level levelData = Game_Level.rwInst.rData;
#region 掉落Boss奖励
                // Gain = (random boss gold + base) × (1 + add), added to the old total. The effect
                // throws 20 to 30 pieces; the int Range excludes 31, and invMax 0.3 picks the boss
                // sound.
                if (levelData._bossGold._max > 0)
                {
                    int oldGoldVal = Game_SaveLoad.rwGold;
                    // The global gold addition is applied to the dropped amount only, not to the
                    // old gold.
                    int newGoldVal = levelData._bossGold.RandValI + (int)Game_GlbRtData.rGlbRtData("baseDropGold");
                    //先增后减
                    newGoldVal = oldGoldVal + (int)(newGoldVal * (1 + Game_GlbRtData.rGlbRtData("addDropGold")));

                    Game_SaveLoad.rwGold = newGoldVal;
                    dropGoldGemCoin(target, 0, oldGoldVal, newGoldVal, UnityEngine.Random.Range(20, 31), 0.0f, 0.3f);
                }
                // Boss experience uses _bossExp with the same base, add and endless multipliers as
                // normal drops. Equipment experience uses the level's ordinary _dropItemExp.
                if (levelData._bossExp > 0)
                {
                    int dropExp = levelData._bossExp + (int)Game_GlbRtData.rGlbRtData("baseDropRoleExp");
                    //先增后减
                    dropExp += (int)(dropExp * Game_GlbRtData.rGlbRtData("addRoleExp"));

                    if (Check.isEndlessLevel(levelData._id, false))
                    {
                        int val = 1;
                        if(Game_SaveLoad.IsUseEndlessEventModes && Game_SaveLoad.GetEndlessEventModeAddRate(EndlessEventMod.Exp) > 1f)
                        {
                            val = (int)Game_SaveLoad.GetEndlessEventModeAddRate(EndlessEventMod.Exp);
                        }
                        if((int)Game_SaveLoad.rwEndlessMultipleNum > 0)
                        {
                            val *= ((int)Game_SaveLoad.rwEndlessMultipleNum + 1);
                        }
                        dropExp = val * dropExp;
                    }

                    dropExp += CalDropExpAddition(dropExp);
                    Game_SaveLoad.rwExp += dropExp;
                    Game_ExFunc.checkPlayerUpgrade();

                    int dropItemExp = levelData._dropItemExp + (int)Game_GlbRtData.rGlbRtData("baseDropItemExp");
                    //先增后减
                    dropItemExp += (int)(dropItemExp * Game_GlbRtData.rGlbRtData("addItemExp"));
                    Game_SaveLoad.rwEquipExp += dropItemExp;
                }

                var allDrop = CommonCode.Ex.getVal(Game_Level.rwInst.ExData, "award", (List<Vals_Dungeon.DungeonAward>)null, false);
                if (!Check.isDungeonLevel || allDrop == null || allDrop.Count <= 0)
                {
                    // Generates one batch of boss items and hands each saved item string to
                    // onFunc, so the same batch logic can go to treasure or to the multiple-award
                    // store. S3 boss battles add extra items and mark equipment as RebelBoss, and
                    // main levels mark it as FloorBoss.
                    System.Action<System.Action<string>> func = (onFunc) => {
                        int dropNum = levelData._bossItemNum.randChoose();
                        GenEquipType eqTp = GenEquipType.Normal;
                        if(Season3.S3SpaceManager.IsBattleBoss)
                        {
                            dropNum += S7BuffDao.GetS3BossItemDropAdd(Season3.S3SpaceManager.instance.bossName);
                            eqTp = GenEquipType.RebelBoss;
                        }
                        else if(Check.isMainLevel)
                        {
                            eqTp = GenEquipType.FloorBoss;
                        }
                        for (int i = 0; i < dropNum; i++)
                        {
                            #region 掉落全部类型装备

                            // randLoot receives true for the first item, and for every item
                            // outside dungeons.
                            RefGameObject lootRes = Vals.Inst.randLoot(levelData._bossLoot, i == 0 || !Check.isDungeonLevel);
                            if (lootRes != null && lootRes.loaded != null)
                            {
                                Ex.log("final loot : " + lootRes.rResName);
                                GameObject drop = lootRes.loaded;
                                Game_Item item = drop.GetComponent<Game_Item>();
                                if (item.rType == eItemType.equip)
                                {
                                    // Each equipment item rolls _rebuildEqRate for the lucky flag.
                                    // Blessed drops use the bless config, and only equipment that
                                    // generated a non-empty string is delivered and counted.
                                    bool lucky = UnityEngine.Random.Range(0f, 1f) < levelData._rebuildEqRate;
                                    string equip;
                                    if(Season.SeasonDataOp.rIsBlessDrop)
                                    {
                                        equip = Game_ItemEquip.genNewEquip(drop.name
                                        , levelData._rBossItemCfg_bless._dropItemLv + (int)Game_GlbRtData.rGlbRtData("addDropLv")
                                        , levelData._rBossItemCfg_bless._dropItemQuality
                                        , (item as Game_ItemEquip).rSubType
                                        , levelData._rBossItemCfg_bless._dropItemPowerCfg
                                        , null , true, 0, lucky, true , eqTp);
                                    }
                                    else
                                    {
                                        equip = Game_ItemEquip.genNewEquip(drop.name
                                        , levelData._rBossItemCfg._dropItemLv + (int)Game_GlbRtData.rGlbRtData("addDropLv")
                                        , levelData._rBossItemCfg._dropItemQuality
                                        , (item as Game_ItemEquip).rSubType
                                        , levelData._rBossItemCfg._dropItemPowerCfg
                                        , null, true, 0, lucky, true, eqTp);
                                    }
                                    
                                    if (CommonCode.Ex.isNotNull(equip))
                                    {
                                        onFunc(equip);

                                        if (Check.isInEndlessLevel)
                                        {
                                            Season.SeasonDataOp.ChallengeInfo.addEquip(1);
                                        }
                                    }
                                }
                                else if (item.rType == eItemType.rune)
                                {
                                    string rune = Game_ItemRune.genNewRune(drop.name, 1);
                                    onFunc(rune);
                                }
                                else
                                {
                                    onFunc(drop.name);
                                }
                            }
                            #endregion
                        }
                    };
                    // The first batch goes to the level's boss treasure. Endless multiples and
                    // extra S4 battles (battleCount − 1) each roll a fresh batch into the
                    // multiple-award store.
                    func((str) => {
                        Game_Level.rwInst.addBossTreasure(str);
                    });

					if((int)Game_SaveLoad.rwEndlessMultipleNum > 0 && Check.isInEndlessLevel)
					{
						for(int j = 0 ; j < (int)Game_SaveLoad.rwEndlessMultipleNum;++j)
						{
							func(( str)=>{
								Game_SaveLoad.AddEndlessMultipleAward(Game_SaveLoad.eEndlessMultipleAwardType.item,str);
							});
						}
					}

                    if (Season4.S4BattleManager.IsInMulBattle())
                    {
                        for (int j = 0; j < Season4.S4BattleManager.instance.battleCount - 1; ++j)
                        {
                            func((str) => {
                                Game_SaveLoad.AddEndlessMultipleAward(Game_SaveLoad.eEndlessMultipleAwardType.item, str);
                            });
                        }
                    }
                    
                }
                else
                {
                    //存储关卡要quest给的装备
                    bool isQuestAdv = CommonCode.Ex.getVal(Game_Level.rwInst.ExData, "isAdv", false, false);

                    // Dungeon awards: each entry rolls a count from its first table, then the
                    // dropAdd bonus is added. Quest adventure levels skip the global addDropLv and
                    // subRate bonuses.
                    for (int i = 0; i < allDrop.Count; i++)
                    {
                        if(allDrop[i] == null)
                            continue;
                        //计算产出碎片个数
                        var num = allDrop[i]._baseDropNum[0].randChoose();
                        int add = isQuestAdv ? 0 : (int)Game_GlbRtData.rGlbRtData("addDropLv");
                        int subChance = isQuestAdv ? 0 : (int)Game_GlbRtData.rGlbRtData("subRate");
                        // For non-equipment entries, the table is copied so the config's own rates
                        // stay untouched. Rates are scaled by 100 and every entry after the first
                        // gets (1 + subChance / 100), which is how subRate and _baseRate favour
                        // higher counts. Example: 50, 30, 20 with subChance 20 become 5000, 3600,
                        // 2400.
                        if (allDrop[i]._type != eItemType.equip)
                        {
                            subChance += allDrop[i]._baseRate;
                            RandIntPack RDIP = new RandIntPack();
                            RDIP._valList = new RandValInt[allDrop[i]._baseDropNum[0]._valList.Length];
                            for (int j = 0; j < allDrop[i]._baseDropNum[0]._valList.Length; j++)
                            {
                                RDIP._valList[j] = new RandValInt();
                                RDIP._valList[j]._val = allDrop[i]._baseDropNum[0]._valList[j]._val;
                                RDIP._valList[j]._rate = allDrop[i]._baseDropNum[0]._valList[j]._rate;
                            }
                            for (int j = 0; j < RDIP._valList.Length; j++)
                            {
                                RDIP._valList[j]._rate = RDIP._valList[j]._rate * 100;

                                if (j != 0)
                                {
                                    int tempRate = RDIP._valList[j]._rate;
                                    tempRate = (int)(tempRate * (1.0f + (subChance / 100.0f)));
                                    RDIP._valList[j]._rate = tempRate;
                                }
                            }
                            RDIP.init();

                            num = RDIP.randChoose();
                        }
                        // Extra items come from the S7 dungeon bonus, plus at least 1 more once
                        // the dungeon privilege level is 2 or higher.
                        int dropAdd = S7BuffDao.GetDungeonDropAdd();
                        if (Game_SaveLoad.rwPrivilegePackageDungeonLv >= 2)
                        {
                            dropAdd += (int)Ex.max(PrivilegePackageIapConfig.instance.GetDungeonPackageData(2)._value, 1f);
                        }
                        num += dropAdd;
                        Game_Item[] tmpItems;
                        if (allDrop[i]._type == eItemType.equip)
                        {
                            tmpItems = Vals.Inst.randLoot(num, allDrop[i]._type, LootType.Main, true);
                        }
                        else if (allDrop[i]._type == eItemType.rune && isQuestAdv == false)
                        {
                            tmpItems = Vals.Inst.randLoot(num, allDrop[i]._type, LootType.Shop, true);
                        }
                        else if (allDrop[i]._type == eItemType.rune && isQuestAdv == true)
                        {
                            // Quest rune entries re-roll the count from a fresh copy, with the
                            // first rate lowered by subChance, replacing the count rolled above,
                            // and then add dropAdd again. Each item comes from a loot group picked
                            // by weight; "all" means any shop rune.
                            RandIntPack RDIP = new RandIntPack();
                            RDIP._valList = new RandValInt[allDrop[i]._baseDropNum[0]._valList.Length];
                            for (int j = 0; j < allDrop[i]._baseDropNum[0]._valList.Length; j++)
                            {
                                RDIP._valList[j] = new RandValInt();
                                RDIP._valList[j]._val = allDrop[i]._baseDropNum[0]._valList[j]._val;
                                RDIP._valList[j]._rate = allDrop[i]._baseDropNum[0]._valList[j]._rate;
                            }
                            RDIP._valList[0]._rate -= subChance;
                            RDIP.init();
                            num = RDIP.randChoose();
                            num += dropAdd;
                            List<Game_Item> tempList = new List<Game_Item>();
                            for (int k = 0; k < num; k++)
                            {
                                int tempRate = 0;
                                string tempStr = levelData._bossLoot;
                                // Weighted pick: with rates 3 and 1 the sum is 4 and weight is 0
                                // to 3, so 0 to 2 picks the first group and 3 picks the second. If
                                // nothing is picked, the level's boss loot group is used.
                                int weight = 0, sum = 0;
                                for (int j = 0; j < allDrop[i]._loots.Length; j++)
                                {
                                    sum += allDrop[i]._loots[j]._rate;
                                }
                                weight = Random.Range(0, sum);
                                for (int j = 0; j < allDrop[i]._loots.Length; j++)
                                {
                                    if (weight < allDrop[i]._loots[j]._rate + tempRate)
                                    {
                                        tempStr = allDrop[i]._loots[j]._loot;
                                        break;
                                    }
                                    else
                                    {
                                        tempRate += allDrop[i]._loots[j]._rate;
                                    }
                                }
                                if (tempStr != "all")
                                {
                                    RefGameObject lootRes = Vals.Inst.RandLootItem(tempStr);
                                    if (lootRes != null && lootRes.loaded != null)
                                    {
                                        Game_Item tmpItem = lootRes.loaded.GetComponent<Game_Item>();
                                        if(tmpItem)
                                        {
                                            tempList.Add(tmpItem);
                                        }
                                    }
                                }
                                else
                                {
                                    Game_Item[] items = Vals.Inst.randLoot(1, allDrop[i]._type, LootType.Shop, true);
                                    if(items != null && items.Length > 0)
                                    {
                                        tempList.Add(items[0]);
                                    }
                                }
                            }
                            if (tempList.Count > 0)
                            {
                                tmpItems = tempList.ToArray();
                            }
                            else
                            {
                                tmpItems = null;
                            }
                        }
                        else
                        {
                            // Other types use the same re-roll and weighted pick as quest runes,
                            // but without the "all" case.
                            RandIntPack RDIP = new RandIntPack();
                            RDIP._valList = new RandValInt[allDrop[i]._baseDropNum[0]._valList.Length];
                            for (int j = 0; j < allDrop[i]._baseDropNum[0]._valList.Length; j++)
                            {
                                RDIP._valList[j] = new RandValInt();
                                RDIP._valList[j]._val = allDrop[i]._baseDropNum[0]._valList[j]._val;
                                RDIP._valList[j]._rate = allDrop[i]._baseDropNum[0]._valList[j]._rate;
                            }
                            RDIP._valList[0]._rate -= subChance;
                            RDIP.init();
                            num = RDIP.randChoose();
                            num += dropAdd;
                            List<Game_Item> tempList = new List<Game_Item>();
                            for (int k = 0; k < num; k++)
                            {
                                int tempRate = 0;
                                string tempStr = levelData._bossLoot;
                                int weight = 0, sum = 0;
                                for (int j = 0; j < allDrop[i]._loots.Length; j++)
                                {
                                    sum += allDrop[i]._loots[j]._rate;
                                }
                                weight = Random.Range(0, sum);
                                for (int j = 0; j < allDrop[i]._loots.Length; j++)
                                {
                                    if (weight < allDrop[i]._loots[j]._rate + tempRate)
                                    {
                                        tempStr = allDrop[i]._loots[j]._loot;
                                        break;
                                    }
                                    else
                                    {
                                        tempRate += allDrop[i]._loots[j]._rate;
                                    }
                                }
                                RefGameObject lootRes = Vals.Inst.RandLootItem(tempStr);
                                if (lootRes != null && lootRes.loaded != null)
                                {
                                    Game_Item tmpItem = lootRes.loaded.GetComponent<Game_Item>();
                                    if(tmpItem)
                                    {
                                        tempList.Add(tmpItem);
                                    }
                                }
                            }
                            tmpItems = tempList.ToArray();
                        }
                        // Every resulting item is generated and queued as boss treasure with 15 as
                        // the second argument; equipment uses the boss config plus the level bonus
                        // add.
                        if (tmpItems != null)
                        {
                            for (int j = 0; j < tmpItems.Length; j++)
                            {
                                var tmpItem = tmpItems[j];
                                if (tmpItem.rType == eItemType.equip)
                                {
                                    //开箱
                                    bool lucky = UnityEngine.Random.Range(0f, 1f) < levelData._rebuildEqRate;
                                    string tmpItemStr = Game_ItemEquip.genNewEquip(tmpItem.gameObject.name
                                    , levelData._rBossItemCfg._dropItemLv + add
                                    , levelData._rBossItemCfg._dropItemQuality
                                    , (tmpItem as Game_ItemEquip).rSubType
                                    , levelData._rBossItemCfg._dropItemPowerCfg
                                    , null , true, 0, lucky);
                                    Game_Level.rwInst.addBossTreasure(tmpItemStr, 15);
                                }
                                else if (tmpItem.rType == eItemType.rune)
                                {
                                    string tmpItemStr = Game_ItemRune.genNewRune(tmpItem.gameObject.name, 1);
                                    Game_Level.rwInst.addBossTreasure(tmpItemStr, 15);
                                }
                                else
                                {
                                    Game_Level.rwInst.addBossTreasure(tmpItem.gameObject.name, 15);
                                }
                            }
                        }
                        // One dungeon task event per award entry, plus a type-specific event for
                        // equipment, runes, enchants, medicine and smelting.
                        if (allDrop[i] != null)
                        {
                            Vals_Task.Inst.TaskEvent(Vals_Task.eTaskType.dungeon);
                            switch (allDrop[i]._type)
                            {
                                case eItemType.equip:
                                    Vals_Task.Inst.TaskEvent(Vals_Task.eTaskType.dungeonEquip);
                                    break;
                                case eItemType.rune:
                                    Vals_Task.Inst.TaskEvent(Vals_Task.eTaskType.dungeonRune);
                                    break;
                                case eItemType.enchant:
                                    Vals_Task.Inst.TaskEvent(Vals_Task.eTaskType.dungeonEnchant);
                                    break;
                                case eItemType.medicine:
                                    Vals_Task.Inst.TaskEvent(Vals_Task.eTaskType.dungeonMedicine);
                                    break;
                                case eItemType.smelt:
                                    Vals_Task.Inst.TaskEvent(Vals_Task.eTaskType.dungeonSmelt);
                                    break;
                            }
                        }
                    }
                }

                // Extra loot runs through addLootEx in the same three steps as items: into
                // treasure first, then per endless multiple and per extra S4 battle into the
                // multiple-award store.
                Data_Loot_ExGroup bossEx = Vals.Inst._lootEx.getLootGroup(levelData._bossLootEx);
                if(bossEx != null)
                {
                    Action<Action<Game_SaveLoad.eEndlessMultipleAwardType, string>> addLootEx = (func) =>{
						foreach(var data in bossEx._loots)
						{
							// Each extra loot entry is skipped when a uniform roll exceeds its
							// rate.
							if(CommonCode.Ex.rand(0f, 1f) > data.GetRate()) continue; 
							string save = string.Empty;
							Game_SaveLoad.eEndlessMultipleAwardType type;
							if(data._type == LootExType.DungeonShard)
							{
								// Shard entries first narrow the candidates to dungeons that are
								// already unlocked. The pick is checked again, then turned into a
								// "dungeonShard_" id saved with the shard award type.
								RandStrPack pack = new RandStrPack();


								var temp = new List<RandValStr>();
								for(int i = 0 ; i < data._dropList._valList.Length ; ++i)
								{
									if(Vals.Inst.isDungeonUnlocked(data._dropList._valList[i]._val))
									{
										temp.Add(data._dropList._valList[i]);
									}
								}

								pack._valList = temp.ToArray();


								save = pack.randChoose();
							}
							else
							{
								save = data._dropList.randChoose();
							}
							if(!CommonCode.Ex.isNull(save))
							{
							    type = Game_SaveLoad.eEndlessMultipleAwardType.item;
								switch(data._type)
								{
									case LootExType.DungeonShard:
										if(!Vals.Inst.isDungeonUnlocked(save))
										{
											continue;
										}
										save = "dungeonShard_" + Vals.Inst.randDungeonShard(save)._id;
										type = Game_SaveLoad.eEndlessMultipleAwardType.dungeonShard;
									break;
									case LootExType.Rune:
									// Rune entries must name a rune prefab and are skipped
									// otherwise. Every other entry type passes through unchanged
									// as an item award.
									Game_Item item = Game_Item.getPfb(save);
									if(item != null && item.rType == eItemType.rune)
									{
										save = Game_ItemRune.genNewRune(save,1);
									}
									else
									{
										continue;
									}
									break;
								}
								func(type,save);
							}
						}

                    };
                    addLootEx((type,str) => {
						Game_Level.rwInst.addBossTreasure(str);
                    });

					if((int)Game_SaveLoad.rwEndlessMultipleNum > 0 && Check.isInEndlessLevel)
					{
						for(int j = 0 ; j < (int)Game_SaveLoad.rwEndlessMultipleNum;++j)
						{
							addLootEx(( type,str)=>{
								Game_SaveLoad.AddEndlessMultipleAward(type,str);
							});
						}
					}

                    if (Season4.S4BattleManager.IsInMulBattle())
                    {
                        for (int j = 0; j < Season4.S4BattleManager.instance.battleCount - 1; ++j)
                        {
                            addLootEx((type, str) => {
                                Game_SaveLoad.AddEndlessMultipleAward(type, str);
                            });
                        }
                    }
                }
            #endregion
                if(target != null && target.onBossDropItemEvent != null)
                    target.onBossDropItemEvent(target);
            }
        }

        /// <summary>
        /// Offers the player a revive. The kill position is stored, the revive UI is shown, and
        /// rwWaitRevive stays set while the UI is open. Declining goes to DoNormalDieOver.
        /// </summary>
        private static void DoNormalDieRevive(Game_Role caster, Game_Role target, float oriDamage = 0, eDamageType damageType = eDamageType.anyType, Action onKilled = null)
        {
            target.killPos = target.transform.position;
            int cost = Vals.Inst._exVals._reviveConsumeGem;
            Ui_Revive ui = Glb.glbInst(Vals.Inst._ui_refs._uiRevive.loaded).GetComponent<Ui_Revive>();
            Action onRevive = () =>
            {
                // Accepting without enough gems while having no free revive opens the shop on tab
                // 1 and hides the battle UI. It returns without reviving, leaving the UI waiting.
                if (cost > Game_SaveLoad.rwGem && Game_SaveLoad.rwFreeRevive <= 0)
                {
                    Game_ExFunc.popMsgBox("ui_msgBox_title_gemPurchase", "ui_msgBox_msg_lackGem", "ok", true, () =>
                    {
                        Ui_Shop shop = Glb.glbInst(Vals.Inst._ui_refs._uiShop.loaded).GetComponent<Ui_Shop>();
                        Glb<Ui_Shop>.Inst = shop;
                        shop.gameObject.SendMessage("changeTab", 1, SendMessageOptions.DontRequireReceiver);
                        if (Glb<Ui_Battle>.hasInst)
                        {
                            Glb<Ui_Battle>.Inst.gameObject.SetActive(false);
                        }
                        ui.StartCoroutine(ui.WaitShop());
                    }, null, 0, TextAnchor.UpperLeft, 1, null, false);
                    return;
                }

                // Free revives are used before gems. The save is written at once and the gem
                // display refreshed.
                if (Game_SaveLoad.rwFreeRevive <= 0)
                {
                    Game_SaveLoad.rwGem -= cost;
                    Game_ExFunc.sendGaSourceEvt(GA_source.gems, FENNERA.GAResourceFlowType.Sink, cost, GA_itemType.gamePlay, "revive");
                }
                else
                {
                    Game_SaveLoad.rwFreeRevive -= 1;
                }
                Game_SaveLoad.save(true);

                if (Glb<Ui_TopNavBar>.hasInst)
                {
                    Ui_TopNavBar.Inst.showGemGold(-1, -1);
                }
                if (Glb<Ui_Battle_Skills>.hasInst)
                {
                    Glb<Ui_Battle_Skills>.Inst.ReviveStopSkill();
                }

                // In a running season activity, the UI is closed and true reported without
                // restoring the role here.
                if (SeasonActivity.SABattleManager.rRunning)
                {
                    Ex_GameObject.safeDestory(ui.gameObject);
                    onPlayerReviveCallBack?.Invoke(true);
                    onPlayerReviveCallBack = null;
                    return;
                }

                // Restoring puts the role back at the kill position and re-initialises animation
                // and skill cooldowns. Equipment is cleared with an empty six-slot array and then
                // reapplied from the save. Perks are set with the flag false, then true. Rage is
                // refilled to its maximum.
                target.transform.position = target.killPos;
                target.revive(eLayer.team_0, 1f);
                target.rAni.Initialize(true);
                target.setEquips(new object[6], true);
                target.setEquips(Game_SaveLoad.rEquips, true);
                target.instCdAllSkills();
                target.setPerks(Game_SaveLoad.getPerks(false), false, null, null, false);
                target.setPerks(Game_SaveLoad.getPerks(false), true, null, null, false);
                target.refreshRtSkin();
                Ex.setProp(target.getFData(), eRolePropType.rtAngry, Ex.getProp(target.getFData(), eRolePropType.angry, target));
                Glb<Game_LightMgr>.Inst.rwChaseTrans = target.transform;
                Game_ExFunc.refreshEquipNeedExp();
                Ex_GameObject.safeDestory(ui.gameObject);

                GameObject.Instantiate(ResLoader.Load<GameObject>(string.Format("pfb/fx/{0}", "fx_buff_fuhuo"))).transform.position = target.rTrans.position;
                GameObject reviveBuff = ResLoader.Load<GameObject>("pfb/buff/buff_revive");
                target.addBuff(reviveBuff, target, null);
                // Clearing isCanRevive allows one revive: on the next death, onRoleKilled goes
                // straight to DoNormalDieOver.
                target.isCanRevive = false;
                target.rwWaitRevive = false;
                Game_Level.rwInst.addLevelBuff(target, true);

                onPlayerReviveCallBack?.Invoke(true);
                onPlayerReviveCallBack = null;

                if (Check.isMainAndEndlessLevel)
                {
                    ExVersionFunManager.Instance.SendFireBaseEvent(FireBaseKey.Revive, null);
                }
            };

            target.rwWaitRevive = true;
            ui.Show(onRevive, () =>
            {
                DoNormalDieOver(caster, target, oriDamage, damageType, onKilled);
            });
        }

        public static void DoNormalDieOver(Game_Role caster, Game_Role target, float oriDamage = 0, eDamageType damageType = eDamageType.anyType, Action onKilled = null)
        {
            // Final player death. It shows the endless or standard killed screen with damage, type
            // and killer name, or hands over to the season activity or wildpark manager. It then
            // reports analytics and progression failure, destroys the role if needed, reports
            // false to onPlayerReviveCallBack, and runs onKilled.
            if (target != null)
            {
                target.rwWaitRevive = false;
            }

            if (Check.isInEndlessLevel)
            {
                Glb.glbInst(Vals.Inst._ui_refs._uiOnPlayerKilled_Endless.loaded);
                Ui_OnPlayerKilledEndless killedUi = Glb<Ui_OnPlayerKilledEndless>.Inst;
                killedUi.oriDamage = oriDamage;
                killedUi.damageType = damageType.ToString();
                if (caster != null)
                {
                    killedUi.casterName = caster.rGameName;
                }
            }
            else if (Check.isInSeasonActivity())
            {
                SeasonActivity.SABattleManager.Instance.RoleDieOver();
            }
            else if (Check.isInSeasonWildpark())
            {
                SeasonWildpark.SWBattleManager.Instance.RoleDieOver();
            }
            else
            {
                Glb.glbInst(Vals.Inst._ui_refs._uiOnPlayerKilled.loaded);
                Ui_OnPlayerKilled killedUi = Glb<Ui_OnPlayerKilled>.Inst;
                killedUi.oriDamage = oriDamage;
                killedUi.damageType = damageType.ToString();
                if (caster != null)
                {
                    killedUi.casterName = caster.rGameName;
                }
            }

            // The level event uses the level id, "Arena" or "null" when there is none, and "ghost"
            // when there is no caster.
            string levelId = Game_Level.rwInst.rData._id;
            Game_ExFunc.sendGa("level", new string[]
            {
                Ex.isNull(levelId) ? (Check.isInArena() ? "Arena" : "null") : levelId,
                "dead",
                caster != null ? caster.name : "ghost"
            });

            // Outside arena and S7, an empty level id is reported as the "guide" progression,
            // dungeons as dungeon progression, and all other levels by id.
            if (!Check.isInArena() && !Check.isInS7())
            {
                if (Ex.isNull(levelId))
                {
                    Game_ExFunc.sendProgressLevel("guide", FENNERA.GAProgressionStatus.Fail);
                }
                else if (Check.isDungeonLevel)
                {
                    Game_ExFunc.sendProgressDungeon(levelId, FENNERA.GAProgressionStatus.Fail);
                }
                else
                {
                    Game_ExFunc.sendProgressLevel(levelId, FENNERA.GAProgressionStatus.Fail);
                }
            }

            // The role is destroyed only while isCanRevive is still set, which is the case after a
            // declined revive UI; the direct path in onRoleKilled clears it first.
            if (target.isCanRevive)
            {
                Ex_GameObject.safeDestory(target.gameObject);
            }

            onPlayerReviveCallBack?.Invoke(false);
            onPlayerReviveCallBack = null;

            if (caster && caster.rMisc._roleType == eRoleType.boss)
            {
                Game_Role_Property[] casterFData = caster.getFData();
                // A boss killer's remaining HP share goes out with two decimals, so 3000 of 10000
                // becomes "0.30".
                string hpRate = (Ex.getProp(casterFData, eRolePropType.rtHp, caster) / Ex.getProp(casterFData, eRolePropType.hp, caster)).ToString("f2");
                Game_ExFunc.sendGa("level", new string[] { levelId, "BeBossKillHp", caster.name + "_Hp_" + hpRate });
            }

            if (onKilled != null)
            {
                onKilled();
            }
        }

        public static void onRoleKilled(Game_Role caster, Game_Role target, float oriDamage = 0, eDamageType damageType = eDamageType.anyType, Action onKilled = null)
        {
            // Kills by team_0 roles are reported to the level. onBeforeKilled runs for every
            // target before the player, boss or monster branch.
            if (caster != null && caster.gameObject.layer == Ex.toInt(eLayer.team_0))
            {
                Game_Level.rwInst.onMsg("msg_on_kill", caster, target);
            }

            target.onBeforeKilled?.Invoke(target);

            Game_Role player = GameRolesManager.rwPlayer;
            if (target == player)
            {
                // rwInKilling lets the player's death flow start only once. Season competition
                // delegates revive to its own canvas, which reports the result and runs onKilled
                // only on a final death.
                if (target.rwInKilling) return;
                target.rwInKilling = true;

                Shimmer.Singleton<Shimmer.NotifyManager>.I.Call(Shimmer.ENotify.PlayerDie);
                string hurtAudio = player.rAniComp.GetAudioReplace("event:/voice/player_hurt");
                Ex.fmod_play("", hurtAudio);
                Game_ExFunc.closeMsgBox();

                if (Game_SaveLoad.inSeasonCompet)
                {
                    SCompet.SCBattleManager.ShowDieReviveCanvas(caster, target, oriDamage, damageType, (result) =>
                    {
                        onPlayerReviveCallBack?.Invoke(result);
                        onPlayerReviveCallBack = null;
                        if (!result)
                        {
                            onKilled?.Invoke();
                        }
                    });
                }
                else
                {
                    // In endless levels run by the game-activity event proxy, the player is only
                    // parked as waiting for revive and the flow stops here.
                    if (Game_Level.rwInst != null
                        && Check.isEndlessLevel(Game_Level.rwInst.rData._id, false)
                        && Game_Level.SpecialEventProxy == Vals_GameActivity.Inst)
                    {
                        target.killPos = target.transform.position;
                        target.rwWaitRevive = true;
                        return;
                    }

                    // A revive is offered when allowed, outside arena and S7, and not in infinite
                    // levels unless a boss fight is on. Otherwise revive is disabled and the death
                    // is final.
                    if (target.isCanRevive
                        && !Game_SaveLoad.rwIsInArena
                        && !Check.isInS7()
                        && (!Game_Level.rwInst.rIsInfinite || Check.isInBossFight()))
                    {
                        DoNormalDieRevive(caster, target, oriDamage, damageType, onKilled);
                    }
                    else
                    {
                        target.isCanRevive = false;
                        DoNormalDieOver(caster, target, oriDamage, damageType, onKilled);
                    }
                }
            }
            else if (target.rwDropTpye == eRoleDropType.boss)
            {
                // Boss kills are recorded and drop loot only when the level reports NoBoss();
                // onKilled runs either way.
                if (Game_Level.rwInst.NoBoss())
                {
                    Game_SaveLoad.setBossKilled(Game_Level.rwInst.rData._id, target.name);
                    dropBossItem(target);
                }
                onKilled?.Invoke();
            }
            else
            {
                // Other monsters drop by type: elite, custom, or normal through dropItem. Only
                // roles whose drop type is not none count toward the kill record.
                if (target.rwDropTpye == eRoleDropType.elite)
                {
                    dropEliteItem(target);
                }
                else if (target.rwDropTpye == eRoleDropType.custom)
                {
                    dropCustomItem(target);
                }
                else
                {
                    dropItem(target);
                }

                if (target.rwDropTpye != eRoleDropType.none)
                {
                    Game_SaveLoad.btRec_addKillCount(1);
                }
                onKilled?.Invoke();
            }

            // Rebel gift: when the activity is open outside season competition, roles with drops
            // roll a chance by monster type, scaled by _infiniteRate in infinite levels.
            if (Vals_GameActivity.Inst.rIsOpenRebelGift
                && !Game_SaveLoad.inSeasonCompet
                && target.rwDropTpye != eRoleDropType.none)
            {
                Vals_GameActivity.RebelGiftCfg giftCfg = Vals_GameActivity.Inst.rRebelGiftCfg;
                bool isDropGift = false;
                if (target.rwMonType == MonType.Normal)
                {
                    if (Random.Range(0f, 1f) < giftCfg._normalMonRate * (Game_Level.rwInst.rIsInfinite ? giftCfg._infiniteRate : 1f))
                    {
                        isDropGift = true;
                    }
                }
                else if (target.rwMonType == MonType.Strengthen)
                {
                    if (Random.Range(0f, 1f) < giftCfg._strengthenMonRate * (Game_Level.rwInst.rIsInfinite ? giftCfg._infiniteRate : 1f))
                    {
                        isDropGift = true;
                    }
                }
                else if (target.rwMonType == MonType.Elite)
                {
                    if (Random.Range(0f, 1f) < giftCfg._eliteMonRate * (Game_Level.rwInst.rIsInfinite ? giftCfg._infiniteRate : 1f))
                    {
                        isDropGift = true;
                    }
                }

                if (isDropGift)
                {
                    // At 99 stored gifts a tip is shown and nothing drops; otherwise the box flies
                    // out, the menu gets a red dot, and the count is saved.
                    if (Game_SaveLoad.rRebelGiftCount >= 99)
                    {
                        Ex.showTip(Ex.local("tip_rebelGift_numberBeyond"), Color.red);
                        return;
                    }
                    dropGameActivity(giftCfg._boxIcon, "ui_rebelGift", target.rTrans.position);
                    BattleUiEventManager.Inst.AddMenuState(BattleUiEventManager.eMenuEventState.redDot, eMenuFunctionType.gameActivity);
                    Game_SaveLoad.AddRebelGiftCount(1);
                    Game_SaveLoad.save(false);
                }
            }
        }

        /// <summary>
        /// Adds a listener for glbNotify; a cell already present is ignored, so it is never
        /// notified twice.
        /// </summary>
        public static void reg(Game_Cell cell)
        {
            if (_glbNotifyList.Contains(cell)) return;
            _glbNotifyList.AddLast(cell);
        }

        public static void remove(Game_Cell cell)
        {
            _glbNotifyList.Remove(cell);
        }

        /// <summary>
        /// Sends the message to every registered cell. The next node is read before onMsg runs, so
        /// a cell can remove itself during its own callback without breaking the walk.
        /// </summary>
        public static void glbNotify(params object[] rawData)
        {
            if (_glbNotifyList.Count == 0) return;
            LinkedListNode<Game_Cell> node = _glbNotifyList.First;
            while (node != null)
            {
                Game_Cell cell = node.Value;
                node = node.Next;
                cell.onMsg(rawData);
            }
        }
    }
}
