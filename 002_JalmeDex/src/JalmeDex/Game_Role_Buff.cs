/*
 * Applies, refreshes, removes and queries the buffs on a role, and runs the role's per-frame
 * update, its anger decay and gain, block gain and HP changes. addBuffWithEffectMul is the entry
 * point: it runs the rejection checks (immortal DOT, competition fake roles, tag filters, resist
 * counts, elemental immunity and random resistance) in order. It then removes one conflicting
 * freeze buff and reuses or instantiates the buff object, storing it in the _buffList Hashtable
 * under the prefab name. Removal helpers either end and destroy a buff at once or set its
 * wTimeLeft to -1. calRtBuffMod sums tag-matched buff modifiers from skills and their runes, with
 * rune strings split once and kept in a cache that Update sweeps.
 */
using CommonCode;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using UnityEngine;

namespace JalmeDex
{
    public partial class Game_Role : Game_Cell
    {
        #region 其他角色以BUFF形式进入，最好以addBuff,更新相关角色BUFF
        /// <summary>
        /// Returns null when the buff is rejected, and also when an existing rReInit buff is being
        /// replaced, because the replacement is added a frame later. Otherwise it returns the live
        /// instance, which is a new one or the existing one with the same prefab name. Each
        /// rejection check returns before any state changes, so a rejected buff leaves _buffList,
        /// the UI and all notifications untouched.
        /// </summary>
        public Game_RoleBuff addBuffWithEffectMul(GameObject pfb, Game_Role caster, Game_RoleSkill castSkill, float effectMul = 1,
            int exPower = 0, float exTime = 0, bool canPassOn = true, bool ignoreImmortal = false, int exOverLap = 0,bool noReflect = false,
            System.Action<Game_RoleBuff> onEndCallBack=null,params object[] exData)
        {
            if (pfb == null)
            {
                return null;
            }
            // The component is read from the prefab, not from an instance, so the checks below use
            // the prefab's tags, resist type and freeze clip.
            var buff = pfb.GetComponent<Game_RoleBuff>();
            if (buff == null)
            {
                return null;
            }
            // While _immortalNeedDotBuff is false, an immortal role refuses any buff whose tag
            // contains the word "dot", unless the caller passes ignoreImmortal.
            if (!_misc._immortalNeedDotBuff) // 受不可伤害的那些家伙没办法被DOT 伤害影响到
            {
                if (_misc._isImmortal && !ignoreImmortal && buff.rBuffTag.containWords("dot"))
                {
                    return null;
                }
            }
            // In the competition mode, buffs cast by the level's player are refused on fake
            // players and fake summons.
            if (Game_Level.rwInst != null && Game_Level.rwInst.rMode == "Game_Level_Competition" && caster && caster == Game_Level.rwInst.rPlayer)
            {
                if ((isFakePlayer()||isFakeSummon()))
                {
                    return null;  // 假人状态的敌人或者召唤物 移速冻结现象不再影响，保证对比数值是一致的
                }
            }

            if (buff.rBuffTag.isNotNull() )
            {
                // rBuffTag holds space-separated words, and each word is checked on its own.
                var tags = buff.rBuffTag.Split(' ');
                foreach (var t in tags)
                {
                    // A word that appears in the role's ignoreBuffTag status string rejects the
                    // whole buff.
                    if (rFinalSpStatus[(int)eRoleSpStatusPropType.ignoreBuffTag]._val.containWords(t))
                    {
                        return null;
                    }
                    // Because of the short-circuit ||, an "all" entry is used whenever it exists,
                    // even if the tag has its own entry. With "all" = 2 and a buff tagged "dot
                    // fire", the role is notified twice and the buff still goes on.
                    if (rwBuffResistByTag.TryGetValue("all", out var daDuanTimes) || rwBuffResistByTag.TryGetValue(t, out daDuanTimes))
                    {
                        // A count of 0 or below does nothing. Any positive count raises
                        // msg_on_resistBuff on this role when there is a caster and noReflect is
                        // false.
                        if (daDuanTimes > 0)
                        {
                            if (caster&&!noReflect)
                            {
                                notify("msg_on_resistBuff", caster, this, castSkill, pfb, exPower, exTime);
                            }
                            // Only an exact count of 1 rejects the buff. Larger counts notify and
                            // let the checks continue.
                            if (daDuanTimes == 1)
                            {
                                return null;
                            }
                        }
                    }
                }
            }

            // Resist types without a case here get no immunity or random resistance check.
            switch (buff.rResistType)
            {
                case eBuffResistType.fire:
                    {
                        // Immunity is tested before the random roll. A buff with rIsIgnoreImmune
                        // set passes both the immunity test and the roll, because that flag is
                        // also part of the roll condition.
                        if (getFData().getPropBool(eRolePropType.immuneToFireBuff) && !buff.rIsIgnoreImmune)
                        {
                            Game_ExFunc.popHintMsg("hint_immuneFire", rHitPos, default(Color), Vector3.zero, this);
                            rEvtManager.onResistSuccess(eRolePropType.resistFire);
                            return null;
                        }

                        // The amount of resistance ignored is the skill's runtime ignoreFireResist
                        // plus the caster's own ignoreFireResist. Each part is 0 when its source
                        // is null.
                        float ignorFire = castSkill != null ? castSkill.rRunData.getProp(eRoleSkillPropType.ignoreFireResist, caster) : 0;
                        float ignorFireBuilt = caster != null ? caster.getFData().getProp(eRolePropType.ignoreFireResist, caster) : 0;
                        ignorFire += ignorFireBuilt;


                        float resisR = UnityEngine.Random.Range(0f, 1f);
                        float resisFire = getFData().getProp(eRolePropType.resistFire, this);
                        // The buff is resisted when the roll falls below resistance minus ignore.
                        // With resistFire 0.5 and ignore 0.2 it is resisted when resisR < 0.3,
                        // about 30% of the time. When ignore is equal to or larger than
                        // resistance, the threshold is 0 or less and the roll can never succeed.
                        if (resisR < resisFire - ignorFire && !buff.rIsIgnoreImmune)
                        {
                            Game_ExFunc.popHintMsg("hint_resistFire", rHitPos, default(Color), Vector3.zero, this);
                            rEvtManager.onResistSuccess(eRolePropType.resistFire);
                            return null;
                        }
                        break;
                    }
                case eBuffResistType.ice:
                    // Ice, thunder and faint first check a freeze-ignore stamp. If it is active,
                    // the buff is refused silently, with no hint and no event.
                    if (checkFreezeIgnore(eRoleFreezeIgoreType.frozen))
                    {
                        return null;
                    }
                    if (getFData().getPropBool(eRolePropType.immuneToIceBuff) && !buff.rIsIgnoreImmune)
                    {
                        Game_ExFunc.popHintMsg("hint_immuneIce", rHitPos, default(Color), Vector3.zero, this);
                        rEvtManager.onResistSuccess(eRolePropType.resistIce);
                        if (buff.rFreezeClip.isNotNull())
                        {
                            // The caster is told the control failed only when the buff has a
                            // freeze clip and a caster exists.
                            if (caster)
                                caster.notify("msg_on_controlFaild", caster, this, castSkill, eRoleFreezeType.buff, eRoleFreezeBuffType.frozen);
                        }

                        return null;
                    }

                    {
                        float ignorIce = castSkill != null ? castSkill.rRunData.getProp(eRoleSkillPropType.ignoreIceResist, caster) : 0;
                        float ignorIceBuilt = caster != null ? caster.getFData().getProp(eRolePropType.ignoreIceResist, caster) : 0;
                        ignorIce += ignorIceBuilt;

                        float resisR = UnityEngine.Random.Range(0f, 1f);
                        float resisIce = getFData().getProp(eRolePropType.resistIce, this);
                        if (resisR < resisIce - ignorIce && !buff.rIsIgnoreImmune)
                        {
                            Game_ExFunc.popHintMsg("hint_resistIce", rHitPos, default(Color), Vector3.zero, this);
                            rEvtManager.onResistSuccess(eRolePropType.resistIce);
                            if (buff.rFreezeClip.isNotNull())
                            {
                                if (caster)
                                    caster.notify("msg_on_controlFaild", caster, this, castSkill, eRoleFreezeType.buff, eRoleFreezeBuffType.frozen);
                            }

                            // The freeze-ignore stamp is set only after a successful random
                            // resist, not after immunity.
                            stampFreezeIgnore(eRoleFreezeIgoreType.frozen);

                            return null;
                        }
                    }
                    break;
                case eBuffResistType.thunder:
                    {
                        // Thunder follows the same steps as ice, with its own stamp, properties
                        // and the daduan freeze buff type in the notification.
                        if (checkFreezeIgnore(eRoleFreezeIgoreType.thunder))
                        {
                            return null;
                        }
                        if (getFData().getPropBool(eRolePropType.immuneToThunderBuff) && !buff.rIsIgnoreImmune)
                        {
                            Game_ExFunc.popHintMsg("hint_immuneThunder", rHitPos, default(Color), Vector3.zero, this);
                            rEvtManager.onResistSuccess(eRolePropType.resistThunder);
                            if (buff.rFreezeClip.isNotNull())
                            {
                                if (caster)
                                    caster.notify("msg_on_controlFaild", caster, this, castSkill, eRoleFreezeType.buff, eRoleFreezeBuffType.daduan);
                            }

                            return null;
                        }

                        float ignorThunder = castSkill != null ? castSkill.rRunData.getProp(eRoleSkillPropType.ignoreThunderResist, caster) : 0;
                        float ignorThunderBuilt = caster != null ? caster.getFData().getProp(eRolePropType.ignoreThunderResist, caster) : 0;
                        ignorThunder += ignorThunderBuilt;

                        float resisR = UnityEngine.Random.Range(0f, 1f);
                        float resisThunder = getFData().getProp(eRolePropType.resistThunder, this);
                        if (resisR < resisThunder - ignorThunder && !buff.rIsIgnoreImmune)
                        {
                            Game_ExFunc.popHintMsg("hint_resistThunder", rHitPos, default(Color), Vector3.zero, this);
                            rEvtManager.onResistSuccess(eRolePropType.resistThunder);
                            if (buff.rFreezeClip.isNotNull())
                            {
                                if (caster)
                                    caster.notify("msg_on_controlFaild", caster, this, castSkill, eRoleFreezeType.buff, eRoleFreezeBuffType.daduan);
                            }
                            stampFreezeIgnore(eRoleFreezeIgoreType.thunder);

                            return null;
                        }
                    }
                    break;
                case eBuffResistType.poison:
                    // Poison has no freeze-ignore check or stamp and no caster notification. Only
                    // immunity and the random roll can stop it.
                    if (getFData().getPropBool(eRolePropType.immuneToPoisonBuff) && !buff.rIsIgnoreImmune)
                    {
                        Game_ExFunc.popHintMsg("hint_immunePoison", rHitPos, default(Color), Vector3.zero, this);
                        rEvtManager.onResistSuccess(eRolePropType.resistPoison);
                        return null;
                    }

                    {
                        float ignorPoison = castSkill != null ? castSkill.rRunData.getProp(eRoleSkillPropType.ignorePoisonResist, caster) : 0;
                        float ignorPoisonBuilt = caster != null ? caster.getFData().getProp(eRolePropType.ignorePoisonResist, caster) : 0;
                        ignorPoison += ignorPoisonBuilt;

                        float resisR = UnityEngine.Random.Range(0f, 1f);
                        float resisPoison = getFData().getProp(eRolePropType.resistPoison, this);
                        if (resisR < resisPoison - ignorPoison && !buff.rIsIgnoreImmune)
                        {
                            Game_ExFunc.popHintMsg("hint_resistPoison", rHitPos, default(Color), Vector3.zero, this);
                            rEvtManager.onResistSuccess(eRolePropType.resistPoison);
                            return null;
                        }
                    }

                    break;
                case eBuffResistType.faint:
                    // Faint uses its own freeze-ignore stamp and notifies the caster on immunity
                    // or resist even when the buff has no freeze clip.
                    if (checkFreezeIgnore(eRoleFreezeIgoreType.faint))
                    {
                        return null;
                    }
                    if (getFData().getPropBool(eRolePropType.immuneToFaint) && !buff.rIsIgnoreImmune)
                    {
                        Game_ExFunc.popHintMsg("hint_immuneFaint", rHitPos, default(Color), Vector3.zero, this);
                        rEvtManager.onResistSuccess(eRolePropType.resistFaint);
                        // Faint always notifies the caster, if any, on immunity or resist, even
                        // without a freeze clip.
                        if (caster)
                            caster.notify("msg_on_controlFaild", caster, this, castSkill, eRoleFreezeType.buff, eRoleFreezeBuffType.faint);
                        return null;
                    }


                    {
                        float ignorFaint = castSkill != null ? castSkill.rRunData.getProp(eRoleSkillPropType.ignoreFaintResist, caster) : 0;
                        float ignorFaintBuilt = caster != null ? caster.getFData().getProp(eRolePropType.ignoreFaintResist, caster) : 0;
                        ignorFaint += ignorFaintBuilt;

                        float resisR = UnityEngine.Random.Range(0f, 1f);
                        float resisFaint = getFData().getProp(eRolePropType.resistFaint, this);
                        if (resisR < resisFaint - ignorFaint && !buff.rIsIgnoreImmune)
                        {
                            Game_ExFunc.popHintMsg("hint_resistFaint", rHitPos, default(Color), Vector3.zero, this);
                            rEvtManager.onResistSuccess(eRolePropType.resistFaint);
                            if (caster)
                                caster.notify("msg_on_controlFaild", caster, this, castSkill, eRoleFreezeType.buff, eRoleFreezeBuffType.faint);
                            stampFreezeIgnore(eRoleFreezeIgoreType.faint);

                            return null;
                        }
                        // Only the faint case reports a failed resist to rEvtManager. The other
                        // cases report nothing when the roll does not resist.
                        rEvtManager.onResistFailed(eRolePropType.resistFaint);

                    }
                    break;
            }

            /// 与其他冰冻buff冲突
            if (buff.rFreezeClip.isNotNull())
            {
                // A new buff with a freeze clip removes at most one other buff that has a freeze
                // clip: the first one found in Hashtable order.
                var it = _buffList.GetEnumerator();
                while (it.MoveNext())
                {
                    var cur = it.Value as Game_RoleBuff;
                    // Names are compared because instances are renamed to their prefab name when
                    // created. A buff with the same name is kept and restarted below instead.
                    if (cur.rFreezeClip.isNotNull() && cur.name != buff.name)
                    {
                        if (_misc._uiStatus != null && cur.rIcon.Length != 0)
                        {
                            _iconBuffs.Remove(cur);
                            if (_uiStatus != null)
                            {
                                _uiStatus.onMsg("msg_setRoleBuff", cur, null);
                            }
                        }
                        // The steps follow the order used in delBuff: UI removal, end(), removal
                        // from the table, then destroying the object.
                        cur.end();
                        _buffList.Remove(it.Key);
                        cur.gameObject.safeDestory();
                        // The break is required because _buffList was changed, which invalidates
                        // the Hashtable enumerator.
                        break;
                    }
                }
            }

            // The Hashtable indexer returns null for a missing key, so resBuff is null when no
            // buff with this name is active.
            Game_RoleBuff resBuff = _buffList[pfb.name] as Game_RoleBuff;
            // An existing rReInit buff is deleted now and applied again through the coroutine. The
            // re-application runs every rejection check again.
            if (resBuff && resBuff.rReInit)
            {
                delBuff(pfb.name);
                resBuff = null;
                StartCoroutine(coAddReInitBuff(pfb, caster, castSkill, 1.0f, exPower, exTime, canPassOn, ignoreImmortal, exOverLap, noReflect, onEndCallBack, exData));
                return null;
            }
            if (resBuff == null)
            {
                // Instances are parented to the role's transform.
                var go = Instantiate(pfb, _trans);
                // Unity adds "(Clone)" to instantiated names. The name is reset to the prefab name
                // so it matches the _buffList key and the name comparison in the freeze conflict
                // check.
                go.name = pfb.name;
                resBuff = go.GetComponent<Game_RoleBuff>();
                // onEndCallBack is attached only when a new instance is created. When an existing
                // buff is restarted, the callback passed in that call is not attached.
                resBuff._onEndCallBack += onEndCallBack;

                Transform trans = resBuff.rTrans;
                if (buff.rfitScale)
                {
                    // With rfitScale, the buff is scaled uniformly from the role's _misc._mass.
                    float len = Game_ExFunc.getBuffScale(_misc._mass);
                    trans.localScale = new Vector3(len, len, len);
                }
                trans.localRotation = Quaternion.identity;
                _buffList[pfb.name] = resBuff;
            }
            // When the caster is another role, both the caster and this role receive
            // msg_on_addBuff. When the caster is this role, only one message is sent, and when
            // there is no caster, none is sent.
            if (caster && caster != this)
            {
                caster.notify("msg_on_addBuff", caster, this, castSkill, resBuff);
            }
            if (caster)
            {
                notify("msg_on_addBuff", caster, this, castSkill, resBuff);
            }
            resBuff.effectMul = effectMul;
            // start runs on both new and reused instances, so reapplying a buff passes the new
            // exPower, exTime and exOverLap to the existing instance.
            resBuff.start(this, caster, castSkill, exPower, exTime, exOverLap, exData);
            updateBuffUIStatus(resBuff);

            // Spreading happens only inside a level, when canPassOn is true and the caster is the
            // level's player.
            if (Game_Level.rIsInLevel)
            {
                if (canPassOn && caster != null && caster == Game_Level.rwInst.rPlayer)
                {
                    // The radius comes from global condition data for this buff name. Its default
                    // of 0 falls below the 0.01 threshold in passOnBuff, so nothing spreads.
                    var radius = Game_GlbRtData.rGlbRoleConditionData(caster, "buffPassOnRadius", pfb.name, 0);
                    passOnBuff(radius, pfb, caster, castSkill, exPower, exTime);
                }
            }
            return resBuff;
        }



        /// <summary>
        /// Coroutine for the rReInit path. It needs the old buff gone before adding, so the new
        /// call finds no entry and creates a fresh instance.
        /// </summary>
        private IEnumerator coAddReInitBuff(GameObject pfb, Game_Role caster, Game_RoleSkill castSkill, float effectMul = 1,
            int exPower = 0, float exTime = 0, bool canPassOn = true, bool ignoreImmortal = false,int exOverLap=0,bool noReflect = false,
            System.Action<Game_RoleBuff> onEndCallBack = null, params object[] exData)
        {
            // Waits one frame before re-adding the buff.
            yield return null;
            addBuffWithEffectMul(pfb,caster,castSkill,1,exPower,exTime,canPassOn,ignoreImmortal,exOverLap,noReflect,onEndCallBack,exData);
        }

        /// <summary>
        /// Gives the buff to roles found around this role's position that do not already have it.
        /// Here the lv argument receives the exPower value.
        /// </summary>
        private void passOnBuff(float radius, GameObject pfb, Game_Role caster, Game_RoleSkill castSkill, int lv, float exTime,params object[] exData)
        {
            // Radii below 0.01 disable spreading.
            if (radius < 0.01f)
            {
                return;
            }
            castSkill.checkArea(this, radius, _trans.position,
                (checkRole) =>
                {
                    // Roles that already hold a buff with this prefab name are skipped.
                    return checkRole.hasBuff(pfb.name) == false;
                },
                (checkRole, checkList) =>
                {
                    // Receivers get the buff with the same caster, skill, power and time. exData
                    // is empty here because addBuffWithEffectMul passes none.
                    checkRole.addBuff(pfb, caster, castSkill, lv, exTime, false,false , 0 ,false,null, exData);
                }, false);
        }

        /// <summary>
        /// Returns the active instance under this name, or null. Callers can use Unity's bool
        /// conversion on the result.
        /// </summary>
        public Game_RoleBuff hasBuff(string buffName)
        {
            return _buffList[buffName] as Game_RoleBuff;
        }

        public bool hasBuffAnyOf(string[] buffs)
        {
            // Stops at the first name that is present. An empty array gives false.
            for (var i = 0; i < buffs.Length; i++)
            {
                if (hasBuff(buffs[i]))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Does nothing for unknown names. Otherwise the buff's icon is removed from the UI, then
        /// end() runs, then the entry is removed and the GameObject destroyed.
        /// </summary>
        public void delBuff(string buffName)
        {
            var delBuff = _buffList[buffName] as Game_RoleBuff;
            if (delBuff != null)
            {
                if (_misc._uiStatus != null && delBuff.rIcon.Length != 0)
                {
                    _iconBuffs.Remove(delBuff);
                    if (_uiStatus != null)
                    {
                        _uiStatus.onMsg("msg_setRoleBuff", delBuff, null);
                    }
                }
                delBuff.end();
                _buffList.Remove(buffName);
                delBuff.gameObject.safeDestory();
            }
        }

        /// <summary>
        /// Runs start again on an active buff with its stored caster and skill and new power, time
        /// and overlap values. No exData is passed.
        /// </summary>
        public void restartBuff(Game_RoleBuff buff, int power, float time, int overLap)
        {
            buff.start(this, buff.rCaster, buff.rCastSkill, power, time, overLap);
        }

        public bool hasBuffWithTag(string tag)
        {
            var it = _buffList.GetEnumerator();
            while (it.MoveNext())
            {
                var buff = it.Value as Game_RoleBuff;
                if (buff != null && buff.rBuffTag.hasMatchWords(tag))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Does not remove anything while iterating. It only sets wTimeLeft to -1 on matching
        /// buffs, so the Hashtable stays unchanged during enumeration.
        /// </summary>
        public void delBuffByTag(string tag)
        {
            var it = _buffList.GetEnumerator();
            while (it.MoveNext())
            {
                var buff = it.Value as Game_RoleBuff;
                if (buff != null && buff.rBuffTag.hasMatchWords(tag))
                {
                    buff.wTimeLeft = -1;
                }
            }
        }

        /// <summary>
        /// Same as delBuffByTag, but only for buffs with rOverlapLvMax above 0.
        /// </summary>
        public void delOverLapBuffByTag(string tag)
        {
            var it = _buffList.GetEnumerator();
            while (it.MoveNext())
            {
                var buff = it.Value as Game_RoleBuff;
                if (buff != null && buff.rBuffTag.hasMatchWords(tag) && buff.rOverlapLvMax > 0)
                {
                    buff.wTimeLeft = -1;
                }
            }
        }

        /// <summary>
        /// Works in two passes because delBuff removes entries from _buffList, which the enumerator
        /// would not allow during iteration.
        /// </summary>
        public void delBuffTemp()
        {
            var buffList = new List<Game_RoleBuff>();

            {
                var it = _buffList.GetEnumerator();
                while (it.MoveNext())
                {
                    var buff = it.Value as Game_RoleBuff;
                    if (buff != null && buff.rBuffTag.hasMatchWords("debuff"))
                    {
                        buffList.Add(buff);
                    }
                }
            }


            foreach (var buff in buffList)
            {
                buff.wTimeLeft = -1;
                if (buff.rFreezeClip.isNotNull())
                {
                    // For debuffs with a freeze clip, freeze is called with false before the buff
                    // is deleted.
                    freeze(buff.rCastSkill, eRoleFreezeType.buff, false);
                }
                delBuff(buff.name);
            }
        }

        /// <summary>
        /// Marks every buff that has a freeze clip with wTimeLeft = -1, and leaves removal to other
        /// code.
        /// </summary>
        public void endFreezeBuffs()
        {
            var it = _buffList.GetEnumerator();
            while (it.MoveNext())
            {
                var buff = it.Value as Game_RoleBuff;
                if (buff != null)
                {
                    if (buff.rFreezeClip.isNotNull())
                    {
                        buff.wTimeLeft = -1;
                    }
                }
            }
        }

        /// <summary>
        /// Ends and destroys each buff while iterating without changing the table, then empties it
        /// in one step.
        /// </summary>
        public void clearBuffs()
        {
            var it = _buffList.GetEnumerator();
            while (it.MoveNext())
            {
                var buff = it.Value as Game_RoleBuff;
                if (buff != null)
                {
                    if (_misc._uiStatus != null && buff.rIcon.Length != 0)
                    {
                        _iconBuffs.Remove(buff);
                        if (_uiStatus != null)
                        {
                            _uiStatus.onMsg("msg_setRoleBuff", buff, null);
                        }
                    }
                    buff.end();
                    buff.gameObject.safeDestory();
                }
            }
            _buffList.Clear();
        }

        /// <summary>
        /// Returns the live table, not a copy, so changes made by the caller affect this role's
        /// buffs.
        /// </summary>
        public Hashtable getBuffs()
        {
            return _buffList;
        }

        /// <summary>
        /// Clears resData, then adds rune modifiers from resData._fromSkill, then the modifiers of
        /// each non-null active skill and each passive skill. All values are summed into the same
        /// fields.
        /// </summary>
        public void calRtBuffMod(string triggerTag, Game_RoleBuff_Mod resData)
        {
            resData.clear();
            calRuneBuffMod(triggerTag, resData);
            if (_rtSkills != null && _rtSkills.Count > 0)
            {
                for (var i = 0; i < _rtSkills.Count; i++)
                {
                    if (_rtSkills[i] == null)
                    {
                        continue;
                    }
                    calSkillBuffMod(triggerTag, resData, _rtSkills[i]);
                }
            }
            if (_rtPassvieSkills != null && _rtPassvieSkills.Count > 0)
            {
                var it = _rtPassvieSkills.GetEnumerator();
                while(it.MoveNext())
                {
                    calSkillBuffMod(triggerTag, resData, it.Current.Value);
                }
            }
        }

        /// <summary>
        /// Adds up every tag-matched modifier of the skill, scaled by skill level and rune bonus,
        /// and adds the totals to resData. Example: _power_x 0.1, power 2 (skillLv 3) and a rune
        /// _power_x of 0.5 give 0.1 × 3 × 1.5 = 0.45.
        /// </summary>
        private void calSkillBuffMod(string triggerTag, Game_RoleBuff_Mod resData, Game_RoleSkill skill)
        {
            Game_RoleBuff_Mod[] skill_mod = skill.rRoleBuffMod;
            if (skill_mod != null)
            {
                float powerRatioSum = 0;
                float timeRatioSum = 0;
                float overLapRatioSum = 0;
                float modInvReduceRatioSum = 0;
                for (var j = 0; j< skill_mod.Length; j++)
                {
                    var cur = skill_mod[j];
                    if (CommonCode.Ex.hasMatchWords(triggerTag,cur._tag,' '))
                    {
                        // Modifiers with _checkConditions set count only when the skill's static
                        // conditions are met.
                        if (!cur._checkConditions || skill.isStaticConditionOk())
                        {
                            var skillLv = 1 + skill.rBaseData.getPropInt(eRoleSkillPropType.power, true);

                            // The rune totals depend only on triggerTag and skill, so each
                            // matching modifier recomputes the same values.
                            Game_RoleBuff_Mod runeMod = calSkillRuneBuffModData(triggerTag, skill);
                            powerRatioSum += cur._power_x * skillLv * (1 + runeMod._power_x);
                            timeRatioSum += cur._time_x * skillLv * (1 + runeMod._time_x);
                            overLapRatioSum += cur._overlap_x * skillLv * (1 + runeMod._overlap_x);
                            modInvReduceRatioSum += cur._modInvReduce_x * skillLv * (1 + runeMod._modInvReduce_x);
                        }
                    }
                }
                resData._power_x += powerRatioSum;
                resData._time_x += timeRatioSum;
                resData._overlap_x += overLapRatioSum;
                resData._modInvReduce_x += modInvReduceRatioSum;
            }
        }
        /// <summary>
        /// Returns the '+'-split parts of a rune string, caching them by the string's hash code.
        /// Each hit refreshes LastUseTime so that UpdateRuneStrCache keeps the entry.
        /// </summary>
        private string[] GetRuneSave(string runeStr)
        {
            var id = runeStr.GetHashCode();
            if (_runeStrCache.TryGetValue(id, out var tempSave))
            {
                tempSave.LastUseTime = Time.time;
                return tempSave.Value;
            }
            else
            {
                var arrs = runeStr.Split('+');
                _runeStrCache.TryAdd(id, new StringArrayCache()
                {
                    Value = arrs,
                    LastUseTime = Time.time
                });
                return arrs;
            }

        }
        /// <summary>
        /// Runs from Update. About every 5 seconds it drops entries unused for 10 seconds or more.
        /// An entry last used at t=100 is removed at the first sweep at or after t=110, so an entry
        /// can live up to about 15 seconds.
        /// </summary>
        private void UpdateRuneStrCache()
        {
            _runeCacheCleanTimer += Time.deltaTime;
            if (_runeCacheCleanTimer < 5)
                return;

            _runeCacheCleanTimer = 0;
            foreach (var item in _runeStrCache)
            {
                if (Time.time >= item.Value.LastUseTime + 10)
                {
                    _runeStrCache.TryRemove(item.Key, out var data);
                }
            }
        }
        /// <summary>
        /// Returns a new modifier holding the sums of the tag-matched rune modifiers. The mother
        /// skill's runes are used when one is set.
        /// </summary>
        private Game_RoleBuff_Mod calSkillRuneBuffModData(string triggerTag, Game_RoleSkill skill)
        {
            var resData = new Game_RoleBuff_Mod();
            object[] runeDatas = (skill.rwMotherSkill ? skill.rwMotherSkill : skill).getRuneData();
            if (runeDatas == null)
            {
                return resData;
            }
            for (int i = 0; i < runeDatas.Length; i++)
            {
                var runeStr = runeDatas[i] as string;
                if (runeStr.isNull())
                {
                    continue;
                }
                var infos = GetRuneSave(runeStr);
                // Element 0 names the rune prefab, and runeLv is read with getVal<int>(2, 1).
                var pfbName = infos[0];
                var runeLv = infos.getVal<int>( 2, 1);
                var pfb = Game_Item.getPfb(pfbName) as Game_ItemRune;
                // Runes whose prefab is missing, or whose entry 0 is null, are skipped.
                if (pfb == null || pfb[0] == null)
                {
                    continue;
                }
                var curData = pfb[runeLv];
                if (curData._roleBuffMod == null)
                {
                    continue;
                }
                foreach (var buffMod in curData._roleBuffMod)
                {
                    if (triggerTag.hasMatchWords(buffMod._tag))
                    {
                        resData._power_x += buffMod._power_x;
                        resData._time_x += buffMod._time_x;
                        resData._overlap_x += buffMod._overlap_x;
                        resData._modInvReduce_x += buffMod._modInvReduce_x;
                    }
                }
            }
            return resData;
        }
        /// <summary>
        /// Adds rune modifiers of resData._fromSkill directly into resData, with no skill-level
        /// scaling. It returns at once when _fromSkill is null.
        /// </summary>
        private void calRuneBuffMod(string triggerTag, Game_RoleBuff_Mod resData)
        {
            if (resData._fromSkill == null)
            {
                return;
            }
            object[] runeDatas = (resData._fromSkill.rwMotherSkill ? resData._fromSkill.rwMotherSkill : resData._fromSkill).getRuneData();
            if (runeDatas == null)
            {
                return;
            }
            for (int i = 0; i < runeDatas.Length; i++)
            {
                var runeStr = runeDatas[i] as string;
                if (runeStr.isNull())
                {
                    continue;
                }

                var infos = GetRuneSave(runeStr);
                var pfbName = infos[0];
                var runeLv = infos.getValInt( 2, 1);
                var pfb = Game_Item.getPfb(pfbName) as Game_ItemRune;
                if (pfb == null || pfb[0] == null )
                {
                    continue;
                }
                var curData = pfb[runeLv];
                if (curData._roleBuffMod == null)
                {
                    continue;
                }
                foreach (var buffMod in curData._roleBuffMod)
                {
                    if (triggerTag.hasMatchWords(buffMod._tag))
                    {
                        resData._power_x += buffMod._power_x;
                        resData._time_x += buffMod._time_x;
                        resData._overlap_x += buffMod._overlap_x;
                        resData._modInvReduce_x += buffMod._modInvReduce_x;
                    }
                }
            }
        }

        /// <summary>
        /// Only runs when _misc._uiStatus is set and the buff has an icon. It adds the buff to
        /// _iconBuffs, refreshes the status UI and sends msg_setRoleBuff with "true".
        /// </summary>
        public void updateBuffUIStatus(Game_RoleBuff buff)
        {
            if (_misc._uiStatus != null && buff.rIcon.Length != 0)
            {
                _iconBuffs.Add(buff);
                refreshUiStatus();
                if (_uiStatus != null)
                {
                    _uiStatus.onMsg("msg_setRoleBuff", buff, "true");
                }
            }
        }

        #endregion

        /// <summary>
        /// Requests many times in a frame lead to only one reCalRoleData in the next Update.
        /// </summary>
        public void DelayRefeshProperty()
        {
            _needRefresh = true;
        }
        #region Update    
        /// <summary>
        /// The refresh runs first, then the sim-mode exit. Message checks, runtime data, UI, grid,
        /// image, the no-fight check, spell dust and the rune cache sweep run only outside sim
        /// mode.
        /// </summary>
        void Update()
        {
            if(_needRefresh)
            {
                // The flag is cleared before the level check, so a refresh requested outside a
                // level is dropped, not kept until later.
                _needRefresh = false;
                if (Check.isInLevel())
                {
                    reCalRoleData();
                }
            }

            if (rwSimMode)
            {
                //模拟状态持续中断，因为签到界面常驻，所以用开关的方法
                return;
            }
            if (needCheckMsg)
            {
                needCheckMsg = false;
                doCheckMsgs();
            }


            updateRunData();
            refreshUiStatus();
            updateGrid();
            updateImg();

            CheckNoFight();//检查无法战斗


            if (_roleSpellDustMgr)
            {
                _roleSpellDustMgr.spellDustNumUpdate(_fData.getPropInt(eRolePropType.spellDust));
            }
            // The cache sweep is skipped while in sim mode.
            UpdateRuneStrCache();
        }
        #endregion
        
        #region normal attack
        //攻击达成也会影响怒气降低，这个锁用于被攻击锁住怒气变化
        public void resetAngryLostLock()
        {
            // Sets the wait, in seconds, that lostAngry counts down by Glb.rGameDTime before anger
            // starts to decay.
            _angryLostLock = getFData().getProp( eRolePropType.angryLostWait, this);
        }
        /// <summary>
        /// Golden anger, while above 0, takes priority: normal anger does not decay until golden
        /// anger is used up.
        /// </summary>
        private void lostAngry(Game_Role_Property[] fData)
        {
            if (Game_GlbRtData._gStopManaCost)
            {
                return;//逻辑跳转关卡内部的战斗播放期间，不产生怒气消耗;
            }
                

            float angry = fData.getProp(eRolePropType.angry, this);
            if (angry< 0.0001f)
            {
                return;
            }
            float goldenAngry = fData.getProp(eRolePropType.goldenAngry, this);
            float rtGoldenAngry = fData.getProp(eRolePropType.rtGoldenAngry, this);
            if (rtGoldenAngry > 0)
            {
                // Golden anger drops in steps of goldenAngryLost. Each step waits one second
                // counted by _lostGoldenAngryInv, so the first call with the counter at 0 takes a
                // step at once.
                if (_lostGoldenAngryInv > 0)
                {
                    _lostGoldenAngryInv -= Glb.rGameDTime;
                    return;
                }
                _lostGoldenAngryInv = 1;

                float angryLostRatio = fData.getProp(eRolePropType.goldenAngryLost, this);
                rtGoldenAngry -= angryLostRatio;
                // The lower bound of -1 lets the value go below zero. The upper bound is the
                // golden anger maximum.
                rtGoldenAngry = Mathf.Clamp(rtGoldenAngry, -1f, goldenAngry);
                fData.setProp(eRolePropType.rtGoldenAngry, rtGoldenAngry);

                if (rtGoldenAngry <= 0)
                {
                    // When golden anger runs out, the wait lock is cleared so normal decay starts
                    // on the next call.
                    _angryLostLock = 0;
                }
            }
            else
            {
                // When the noAngryLostWait status equals "1", this block is skipped and rtAngry is
                // not reduced here at all.
                if (!rFinalSpStatus[(int)eRoleSpStatusPropType.noAngryLostWait]._val.Equals("1"))
                {
                    if (_angryLostLock > 0)
                    {
                        _angryLostLock -= Glb.rGameDTime;
                        return;
                    }
                    float rtAngry = fData.getProp(eRolePropType.rtAngry, this);
                    if (rtAngry < 0.0001f)
                    {
                        return;
                    }
                    float angryLostRatio = fData.getProp(eRolePropType.angryLost, this);
                    // Decay is a fraction of the maximum per second. With angry 100, angryLost 0.1
                    // and a 0.02 s step, rtAngry drops by 0.2 per call, which is 10 per second.
                    rtAngry -= angryLostRatio * angry * Glb.rGameDTime;
                    rtAngry = Mathf.Clamp(rtAngry, -1f, angry);
                    
                    fData.setProp(eRolePropType.rtAngry, rtAngry);

                }
            }



           
        }


        


        public void initLostGoldenAngryInv()
        {
            // Delays the first golden-anger drop by one second.
            _lostGoldenAngryInv = 1;
        }

        /// <summary>
        /// Every call restarts the decay wait, even when the role has no anger maximum.
        /// </summary>
        public void addRtAngry(float addVal = 0)
        {
            resetAngryLostLock();
            //角色击中时，加怒气

            Game_Role_Property[] tFData = getFData();

            var angry = tFData.getProp(eRolePropType.angry, this);
            if (angry> 0)
            {
                float angryAdd = tFData.getProp(eRolePropType.angryAdd, this);
                float nowRtAngry = tFData.getProp(eRolePropType.rtAngry, this);
                float rAngry = tFData.getProp(eRolePropType.angry, this);
                // The configured gain is raised to at least 1. A nonzero addVal replaces it, and
                // that value can be below 1 or negative.
                angryAdd = Ex.max(angryAdd,1);//兼容负数惩罚
                if (addVal != 0)
                {
                    angryAdd = addVal;
                }
                // The result is capped at the maximum. Example: max 100, rtAngry 90 and a gain of
                // 20 give 100.
                float addNext = Ex.min(nowRtAngry + angryAdd, rAngry);
                var mKeep = Ex.min(tFData.getProp(eRolePropType.manaKeep, this),1);
                // A manaKeep above 0 caps anger at (1 − manaKeep) × max, but only when
                // manaCostSwitch is at least 100. In that case keepAngry is ignored even if the
                // switch is below 100. Otherwise keepAngry caps it the same way: keepAngry 0.2
                // with max 100 limits it to 80.
                if (mKeep > 0.0001f)
                {
                    if (tFData.getPropInt(eRolePropType.manaCostSwitch) >= 100 && mKeep > 0.0001f)
                    {
                        addNext = Ex.min(addNext, (1-mKeep)*rAngry);
                    }
                }
                else
                {
                    //短时间保持怒气
                    
                    var keepAngry = Ex.min(tFData.getProp(eRolePropType.keepAngry, this),1f);
                    if(keepAngry>0.0001f)
                    {
                        addNext = Ex.min(addNext, (1 - keepAngry) * rAngry);
                    }
                }



                tFData.setProp(eRolePropType.rtAngry, addNext);
                // Golden anger grows only when anger lands exactly on its maximum. It receives the
                // same gain, capped at goldenAngry.
                if (addNext == rAngry)
                {
                    var goldenAngry = Ex.max(tFData.getProp(eRolePropType.goldenAngry, this),0);
                    if (goldenAngry > 0)
                    {
                        var rtGoldenAngry = tFData.getProp(eRolePropType.rtGoldenAngry, this);
                        tFData.setProp(eRolePropType.rtGoldenAngry, Ex.min(rtGoldenAngry + angryAdd, goldenAngry));
                    }
                }
            }
        }

        /// <summary>
        /// Roles with a block maximum of 0 or below get nothing. The result is capped at the
        /// maximum with no lower bound, so a negative addVal lowers rtBlock.
        /// </summary>
        public void AddRtBlock(float addVal)
        {
            Game_Role_Property[] tFData = getFData();

            var block = tFData.getProp(eRolePropType.block, this);
            if (block > 0)
            {
                float nowRtBlock = tFData.getProp(eRolePropType.rtBlock, this);
                float rBlockValues = tFData.getProp(eRolePropType.block, this);

                float addNextBlock = Ex.min(nowRtBlock + addVal, rBlockValues);
                tFData.setProp(eRolePropType.rtBlock, addNextBlock);

            }
        }

        #endregion
        #region hp keep 内部使用

        public float rwKeepHp
        {
            get
            {
                return _keepHp;
            }
            set
            {
                _keepHp = value;
            }
        }
        /// <summary>
        /// Turns a relative change into an absolute target, current rtHp plus addVal, and passes it
        /// to AddRtHPTo with noDead.
        /// </summary>
        public void addRtHP(float addVal,bool isBuff = false,bool noDead = true)
        {
            float HpNext =getFData().getProp( eRolePropType.rtHp,this) + addVal;
            AddRtHPTo(HpNext, noDead);
        }
        #endregion      

    }
}
