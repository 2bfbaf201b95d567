/*
 * Recomputes a role's final properties by reapplying equipment, summoner equipment, passive
 * skills, season properties, buffs and elemental charges. The fill ratio of each resource pool is
 * kept across the recomputation. reCalRoleData reads the current-to-max ratios first, then
 * reapplies the modifier sources in a fixed order, calls getFData(true), and finally rescales the
 * current values from those ratios. Equipment processing counts suit pieces in spSuits and
 * compares them with lastSuits, the counts from the previous pass, so suit-tier skills are granted
 * or removed only when a threshold is crossed. The rest exposes skill lookups, permanent and
 * temporary base-skill replacement, anchor positions, and life, stealth and damage flags.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using DG.Tweening;
using JsonFx.Json;
using Rewired;
using Sirenix.OdinInspector;
using Spine;
using Spine.Unity;
using UnityEngine;
using Random = UnityEngine.Random;

namespace JalmeDex
{
    public partial class Game_Role : Game_Cell
    {
        #region 计算玩家数据相关

        public void reCalRoleData(bool isLvChanged = false)
        {

            // Level data is dropped only on a level change and only when isLockLvData is false;
            // _baseData is cleared on every call.
            if (isLvChanged && !isLockLvData)
            {
                _lvData = null;
            }

            _baseData = null;

            Game_Role_Property[] baseData = getFData();

            // Each ratio is current over max, read before any modifier is reapplied, so the pool
            // keeps its fill level when its max changes. Example: rtHp 50 and hp 200 give 0.25. A
            // max of zero or less gives 0 instead of dividing.
            float percentAngry = Ex.getProp(baseData, eRolePropType.angry, this) > 0f
                ? Ex.getProp(baseData, eRolePropType.rtAngry, this) / Ex.getProp(baseData, eRolePropType.angry, this)
                : 0f;

            float percentHp = Ex.getProp(baseData, eRolePropType.hp, this) > 0f
                ? Ex.getProp(baseData, eRolePropType.rtHp, this) / Ex.getProp(baseData, eRolePropType.hp, this)
                : 0f;

            float percentMana = Ex.getProp(baseData, eRolePropType.mana, this) > 0f
                ? Ex.getProp(baseData, eRolePropType.rtMana, this) / Ex.getProp(baseData, eRolePropType.mana, this)
                : 0f;

            float percentShield = Ex.getProp(baseData, eRolePropType.shield, this) > 0f
                ? Ex.getProp(baseData, eRolePropType.rtShield, this) / Ex.getProp(baseData, eRolePropType.shield, this)
                : 0f;
            float percentManaShield = Ex.getProp(baseData, eRolePropType.manaShield, this) > 0f
                ? Ex.getProp(baseData, eRolePropType.rtManaShield, this) /
                  Ex.getProp(baseData, eRolePropType.manaShield, this)
                : 0f;

            float percentGAngry = Ex.getProp(baseData, eRolePropType.goldenAngry, this) > 0f
                ? Ex.getProp(baseData, eRolePropType.rtGoldenAngry, this) /
                  Ex.getProp(baseData, eRolePropType.goldenAngry, this)
                : 0f;

            float percentThunderPower = Ex.getProp(baseData, eRolePropType.thunderPower, this) > 0f
                ? Ex.getProp(baseData, eRolePropType.rtThunderPower, this) /
                  Ex.getProp(baseData, eRolePropType.thunderPower, this)
                : 0f;

            float percentHpShield = Ex.getProp(baseData, eRolePropType.hpShield, this) > 0f
                ? Ex.getProp(baseData, eRolePropType.rtHpShield, this) /
                  Ex.getProp(baseData, eRolePropType.hpShield, this)
                : 0f;

            float percentBlock = Ex.getProp(baseData, eRolePropType.block, this) > 0f
                ? Ex.getProp(baseData, eRolePropType.rtBlock, this) / Ex.getProp(baseData, eRolePropType.block, this)
                : 0f;


            // Ratios are capped at 1 so a current value above max cannot enlarge the pool after
            // rescaling. Negative ratios are not raised.
            percentAngry = Mathf.Min(percentAngry, 1.0f);
            percentHp = Mathf.Min(percentHp, 1.0f);
            percentMana = Mathf.Min(percentMana, 1.0f);
            percentShield = Mathf.Min(percentShield, 1.0f);
            percentManaShield = Mathf.Min(percentManaShield, 1.0f);
            percentGAngry = Mathf.Min(percentGAngry, 1.0f);
            percentThunderPower = Mathf.Min(percentThunderPower, 1.0f);
            percentHpShield = Mathf.Min(percentHpShield, 1.0f);
            percentBlock = Mathf.Min(percentBlock, 1.0f);

            // Modifier sources are applied in this order: own equipment, summoner equipment,
            // passives, then season properties. Buffs and elemental charges come after _runData is
            // cleared.
            processEquipsData();
            this.gainPropFromSummonerEquips();
            processPassiveData();

            processSeasonProperty();

            this._runData = null;

            // _buffList is a non-generic dictionary. Each buff refreshes its modifier data and
            // then reapplies itself with affect(true).
            foreach (DictionaryEntry item in _buffList)
            {
                Game_RoleBuff _buff = item.Value as Game_RoleBuff;

                _buff.updateBuffModData();
                _buff.affect(true);
            }


            // Unity object truth test: charges are recalculated only when the manager component
            // exists.
            if ((bool)_roleElemChargesMgr)
            {
                _roleElemChargesMgr.calElemChargesPropMod(true);
            }

            // Called with true once every modifier is in place; the returned array is not used
            // here, and the later getFData() calls read the recomputed values.
            getFData(true);


            // On a level change, hp, mana, shield and manaShield are refilled to their new max
            // instead of keeping their ratio.
            if (isLvChanged)
            {
                Ex.setProp(getFData(), eRolePropType.rtHp, Ex.getProp(getFData(), eRolePropType.hp, this), false);
                Ex.setProp(getFData(), eRolePropType.rtMana, Ex.getProp(getFData(), eRolePropType.mana, this), false);
                Ex.setProp(getFData(), eRolePropType.rtShield, Ex.getProp(getFData(), eRolePropType.shield, this),
                    false);
                Ex.setProp(getFData(), eRolePropType.rtManaShield,
                    Ex.getProp(getFData(), eRolePropType.manaShield, this), false);
            }
            else
            {
                // A living role keeps at least 1 hp so rescaling cannot kill it. Example: hp 200
                // at ratio 0.001 gives 0.2, raised to 1. A dead role gets the plain product, so 0
                // stays 0.
                if (this.rIsAlive)
                {
                    Ex.setProp(getFData(), eRolePropType.rtHp,
                        CommonCode.Ex.max(Ex.getProp(getFData(), eRolePropType.hp, this) * percentHp, 1.0f), false);
                }
                else
                {
                    Ex.setProp(getFData(), eRolePropType.rtHp,
                        Ex.getProp(getFData(), eRolePropType.hp, this) * percentHp, false);
                }

                Ex.setProp(getFData(), eRolePropType.rtMana,
                    Ex.getProp(getFData(), eRolePropType.mana, this) * percentMana, false);

                Ex.setProp(getFData(), eRolePropType.rtShield,
                    Ex.getProp(getFData(), eRolePropType.shield, this) * percentShield, false);
                Ex.setProp(getFData(), eRolePropType.rtManaShield,
                    Ex.getProp(getFData(), eRolePropType.manaShield, this) * percentManaShield, false);
            }

            // These five pools are rescaled by their ratio whether or not the level changed.
            Ex.setProp(getFData(), eRolePropType.rtAngry,
                Ex.getProp(getFData(), eRolePropType.angry, this) * percentAngry, false);
            Ex.setProp(getFData(), eRolePropType.rtGoldenAngry,
                Ex.getProp(getFData(), eRolePropType.goldenAngry, this) * percentGAngry, false);
            Ex.setProp(getFData(), eRolePropType.rtThunderPower,
                Ex.getProp(getFData(), eRolePropType.thunderPower, this) * percentThunderPower, false);
            Ex.setProp(getFData(), eRolePropType.rtHpShield,
                Ex.getProp(getFData(), eRolePropType.hpShield, this) * percentHpShield, false);
            Ex.setProp(getFData(), eRolePropType.rtBlock,
                Ex.getProp(getFData(), eRolePropType.block, this) * percentBlock, false);

            // Skill processing runs last, after final properties are set.
            processSkillData();
        }

        private void processSkillData()
        {
            // With no subscribers this does nothing.
            this.onProcessSkillData?.Invoke();
        }

        /// <summary>
        /// Special status entry 35 equal to "1" skips passives entirely. Otherwise rBaseData is
        /// cloned, and every passive whose static condition holds applies passive_affect to that
        /// clone. When this role is the player, the clone is also kept in _playerTempData.
        /// </summary>
        private void processPassiveData()
        {
            if (rFinalSpStatus[35]._val.Equals("1"))
            {
                return;
            }

            if (_rtPassvieSkills != null && _rtPassvieSkills.Count > 0)
            {
                Game_Role_Property[] temp = rBaseData.Clone() as Game_Role_Property[];

                // Both checks use Unity object comparison, so a missing or destroyed player never
                // matches.
                if (GameRolesManager.rwPlayer && GameRolesManager.rwPlayer == this)
                {
                    _playerTempData = temp;
                }

                foreach (KeyValuePair<string, Game_RoleSkill> valuePair in _rtPassvieSkills)
                {
                    Game_RoleSkill skill = valuePair.Value;

                    if (skill.isStaticConditionOk())
                    {
                        skill.passive_affect(temp, true);
                    }
                }
            }
        }

        private void processSeasonProperty()
        {
            // Season properties are calculated unless special status entry 43 is "1".
            if (!rFinalSpStatus[43]._val.Equals("1"))
            {
                SeasonProperty.SPUtil.CalPlayeSeasonProperties(this);
            }
        }

        #endregion

        #region 计算玩家装备属性

        /// <summary>
        /// Special status entry 34 equal to "1" skips equipment, including all suit bookkeeping, so
        /// lastSuits is left untouched. spSuits is cleared here and read after the equip loop, so
        /// suit counts come only from this pass's itemModProps calls.
        /// </summary>
        private void processEquipsData()
        {
            if (rFinalSpStatus[34]._val.Equals("1"))
            {
                return;
            }

            this.spSuits.Clear();

            if (null != _equips)
            {
                for (int i = 0; i < _equips.Length; i++)
                {
                    // Slot strings are split by toItemData into a prefab id at index 0 and a save
                    // string at index 1. Empty slots and unknown or non-equip prefabs are skipped.
                    string s = _equips[i];

                    if (!s.isNull())
                    {
                        string[] sArr = s.toItemData();

                        Game_ItemEquip equip = Game_Item.getPfb(sArr[0]) as Game_ItemEquip;

                        if (null == equip)
                        {
                            continue;
                        }

                        Game_ItemEquip_Save save = Game_ItemEquip_Save.loadStr(sArr[1]);

                        // A two-handed item found at slot index 1 is skipped; at any other index
                        // it is applied.
                        if (equip.rEquipType == eItemEquipType.hand_two && 1 == i)
                        {
                            continue;
                        }

                        {
                            itemModProps(equip, save, true);
                        }
                    }
                }
            }


            //测试套装加成
            foreach (string s in this.spSuits.Keys)
            {
                // Only suits with two or more pieces grant tiers. lastSuits holds the previous
                // count; removing the suit here leaves in lastSuits only suits that were not
                // handled in this loop.
                if (this.spSuits[s] >= 2)
                {
                    Data_SpSuitProp[] props = Vals.Inst._suitCfgs.getSuitProps(s);

                    int last = 0;

                    if (this.lastSuits.ContainsKey(s))
                    {
                        last = this.lastSuits[s];
                    }

                    this.lastSuits.Remove(s);

                    for (int idx = 0; idx < props.Length; idx++)
                    {
                        Game_RoleSkill g = Game_RoleSkill.getPfb(props[idx]._modType);

                        // When a tier is no longer reached, its skill is removed only if the old
                        // count had reached it. Example: last 4 and now 3 with tiers 2, 4 and 6:
                        // tier 4 is removed, tier 6 was never granted, and tier 2 falls to the
                        // else branch.
                        if (props[idx]._needs > this.spSuits[s])
                        {
                            if (!g || last < props[idx]._needs)
                            {
                                continue;
                            }


                            // Suit skill keys have the form suit_needs_skillName, so the same key
                            // is built when the skill is granted and when it is removed.
                            string sn = string.Format("{0}_{1}_{2}", s, props[idx]._needs, g.name);

                            if (g.rSkillType == eRoleSkillType.passvie)
                            {
                                setPassiveSkill(sn, null);
                            }
                            else
                            {
                                setSpSkill(sn, null);
                            }
                        }
                        else
                        {
                            // A reached tier is granted only if the old count had not reached it.
                            // Example: last 2 and now 4 with tiers 2 and 4: tier 2 is kept as is
                            // and tier 4 is added.
                            if (!g || last >= props[idx]._needs)
                            {
                                continue;
                            }

                            string sn = string.Format("{0}_{1}_{2}", s, props[idx]._needs, g.name);

                            Debug.Log("添加套装效果：" + sn);

                            if (g.rSkillType == eRoleSkillType.passvie)
                            {
                                setPassiveSkill(sn, g.name);
                            }
                            else
                            {
                                setSpSkill(sn, g.name);
                            }
                        }
                    }
                }
            }

            // Suits still in lastSuits were not handled above, because their current count is
            // below 2 or they are gone. Every tier their old count had reached is removed.
            foreach (string s in this.lastSuits.Keys)
            {
                if (this.lastSuits[s] >= 2)
                {
                    Data_SpSuitProp[] props = Vals.Inst._suitCfgs.getSuitProps(s);

                    for (int idx = 0; idx < props.Length; idx++)
                    {
                        Data_SpSuitProp prop = props[idx];

                        if (props[idx]._needs <= this.lastSuits[s])
                        {
                            Game_RoleSkill g = Game_RoleSkill.getPfb(prop._modType);

                            if (g)
                            {
                                string sn = string.Format("{0}_{1}_{2}", s, props[idx]._needs, g.name);
                                if (g.rSkillType == eRoleSkillType.passvie)
                                {
                                    setPassiveSkill(sn, null);
                                }
                                else
                                {
                                    setSpSkill(sn, null);
                                }
                            }
                        }
                    }
                }
            }

            // The current counts become the baseline for the next recalculation.
            this.lastSuits.Clear();

            foreach (string s in this.spSuits.Keys)
            {
                this.lastSuits.Add(s, this.spSuits[s]);
            }
        }

        /// <summary>
        /// Returns 0 for a suit not worn in the last equipment pass.
        /// </summary>
        public int getSuitCount(string suitName)
        {
            if (this.spSuits.ContainsKey(suitName))
            {
                return this.spSuits[suitName];
            }

            return 0;
        }
        
        /// <summary>
        /// Copies part of the summoner's gear stats onto this role. Slot rules match
        /// processEquipsData: empty slots, unknown prefabs and a two-handed item at index 1 are
        /// skipped. A remaining item contributes only when isEqiupActive(rwSummoner, false) returns
        /// false.
        /// </summary>
        private void gainPropFromSummonerEquips()
        {
            if (this.rwSummoner == null || this.rwSummoner._equips == null)
            {
                return;
            }
            string[] summonerEquips = this.rwSummoner._equips;
            for (int i = 0; i < summonerEquips.Length; i++)
            {
                string equipStr = summonerEquips[i];
                if (!equipStr.isNull())
                {
                    string[] itemData = equipStr.toItemData();
                    Game_ItemEquip equip = (Game_Item.getPfb(itemData[0]) as Game_ItemEquip);
                    if (null == equip)
                    {
                        continue;
                    }
                    Game_ItemEquip_Save itemSave = Game_ItemEquip_Save.loadStr(itemData[1]);
                    if (equip.rEquipType != eItemEquipType.hand_two || 1 != i)
                    {
                        if (!equip.isEqiupActive(this.rwSummoner, false))
                        {
                            this.summonerItemModProps(equip, itemSave, true);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Only the item modifier whose property type equals the first entry of getPropDesc is
        /// used; with no match nothing is applied.
        /// </summary>
        private void summonerItemModProps(Game_ItemEquip equip, Game_ItemEquip_Save itemSave, bool bActive)
        {
            Game_Role_PropMod propMod =
                itemSave.getRoleDataMod(equip).find((Game_Role_PropMod val) => val._prop._type == itemSave.getPropDesc(equip)[0]);
            if (propMod == null)
            {
                return;
            }
            float exPPercent = 0f;
            string subType = itemSave.getSubType(equip);
            if (subType.isNotNull())
            {
                // The bonus percent comes from the summoner's "itemProp_x" data, keyed by the
                // first space-separated token of the item's sub type. It stays 0 when the sub type
                // is null.
                exPPercent = Game_GlbRtData.rGlbRoleConditionData(this.rwSummoner, "itemProp_x", subType.Split(' ', StringSplitOptions.None)[0]);
            }
            float summonShare = 1f;
            // The share depends on the item's slot and is read from the summoner's data with a
            // default of 0. Slot types not listed keep a share of 1. The share is then multiplied
            // by the summoner's base item multiplier for that slot.
            switch (equip.rEquipType)
            {
                case eItemEquipType.hand_one:
                case eItemEquipType.hand_two:
                    summonShare = Game_GlbRtData.rGlbRoleConditionData(this.rwSummoner, "wp2Summon", null, 0f);
                    break;
                case eItemEquipType.body:
                    summonShare = Game_GlbRtData.rGlbRoleConditionData(this.rwSummoner, "armor2Summon", null, 0f);
                    break;
                case eItemEquipType.feet:
                    summonShare = Game_GlbRtData.rGlbRoleConditionData(this.rwSummoner, "boot2Summon", null, 0f);
                    break;
                case eItemEquipType.misc:
                    summonShare = Game_GlbRtData.rGlbRoleConditionData(this.rwSummoner, "misc2Summon", null, 0f);
                    break;
                case eItemEquipType.head:
                    summonShare = Game_GlbRtData.rGlbRoleConditionData(this.rwSummoner, "helm2Summon", null, 0f);
                    break;
            }
            summonShare *= RtEquipUtil.CalPlayerItemBasePMul(this.rwSummoner, equip.rEquipType);
            // Only hp, shield and the four attack and defense properties are passed on; any other
            // property type returns without effect.
            switch (propMod._prop._type)
            {
                case eRolePropType.hp:
                case eRolePropType.shield:
                case eRolePropType.atkP:
                case eRolePropType.defP:
                case eRolePropType.atkM:
                case eRolePropType.defM:
                    break;
                default:
                    return;
            }
            // Example: base value 10 with a level/quality/power factor of 2 and a share of 0.5
            // gives 10; with an extra percent of 0.2 it becomes 12. Replace operations skip the
            // percent bonus. The power argument adds this role's _exPower to the item's own power.
            float modValue = propMod._prop._val * Vals.funcFactor(itemSave._lv, (int)itemSave._quality, this._exPower + itemSave._rEquipPower);
            modValue *= summonShare;
            if (propMod._op != eOp.rep && exPPercent != 0f)
            {
                modValue += modValue * exPPercent;
            }
            Ex.mod(this.rBaseData, this.rLvData, propMod._op, propMod._prop._type, modValue, bActive, this);
        }

        #endregion

        #region skill

        public RefGameObject[] rSkills
        {
            get { return _skills; }
        }

        public RefGameObject[] rPassiveSkills
        {
            get { return _passiveSkills; }
        }

        public RefGameObject[] rSpSkills
        {
            get { return _spSkills; }
        }

        /// <summary>
        /// Range comes from the main attack skill when one exists, otherwise from the atkDis
        /// property.
        /// </summary>
        public float rRoleAtkDis
        {
            get
            {
                if (this.rMainAttckSkill != null)
                {
                    return this.rMainAttckSkill.getAtkDis();
                }
                return Ex.getProp(getFData(), eRolePropType.atkDis, this);
            }
        }

        #endregion

        #region comp

        public Vector3 rInitScale
        {
            get { return _initScale; }
        }

        /// <summary>
        /// When the role has no _ani, this and the other anchor positions below all fall back to
        /// getRoleCenterPos.
        /// </summary>
        public Vector3 rCenterPos
        {
            get { return _ani == null ? getRoleCenterPos() : this.getBonePos(_ani._ptCenter); }
        }

        public Vector3 rAtkPos
        {
            get { return _ani == null ? getRoleCenterPos() : this.getBonePos(_ani._ptAtk); }
        }

        public Vector3 rHitPos
        {
            get { return _ani == null ? getRoleCenterPos() : this.getBonePos(_ani._ptHit); }
        }

        public Vector3 rYellPos
        {
            get { return _ani == null ? getRoleCenterPos() : this.getBonePos(_ani._ptYell); }
        }


        /// <summary>
        /// An immortal role or one under rwFakeKill counts as alive whatever its hp. Otherwise the
        /// role is alive only while rtHp is above 0.
        /// </summary>
        public bool rIsAlive
        {
            get
            {
                if (_misc._isImmortal)
                {
                    return true;
                }

                if (rwFakeKill)
                {
                    return true;
                }

                return Ex.getProp(getFData(), eRolePropType.rtHp, this) > 0f;
            }
        }

        /// <summary>
        /// A role waiting to revive counts as alive even at 0 hp.
        /// </summary>
        public bool rIsAliveOrRevive
        {
            get
            {
                if (rwWaitRevive)
                {
                    return true;
                }

                return rIsAlive;
            }
        }

        #endregion

        #region 动态状态

        /// <summary>
        /// Resets the out-of-battle counter to 4; rIsInBattle stays true while it is above 0.
        /// </summary>
        public void reSetOutBattleTime()
        {
            _outBattleTime = 4;
        }

        public bool rIsInBattle
        {
            get { return _outBattleTime > 0; }
        }

        /// <summary>
        /// With no collider, the flag mirrors _isCheckRole. With a collider, the collider's enabled
        /// state decides. The setter updates the collider, _isCheckRole and rwInIgnoreDamageShowHp
        /// together.
        /// </summary>
        public bool rwIgnoreDamage
        {
            get
            {
                if (!_misc._col)
                {
                    return !_misc._isCheckRole;
                }

                return !_misc._col.enabled;
            }
            set
            {
                if (_misc._col)
                {
                    _misc._col.enabled = !value;
                }

                _misc._isCheckRole = !value;
                rwInIgnoreDamageShowHp = !value;
            }
        }

        public bool rwInIgnoreDamageShowHp { get; set; } = false;

        public bool rInitIgnoreDamage { get; private set; }
        public bool rInitStealth { get; private set; }

        #endregion

        #region 动态数据

        public eRoleDropType rwDropTpye { get; set; }

        public MonType rwMonType { get; set; }

        public object rwUserdata { get; set; }

        public bool rwStealth
        {
            get { return _misc._isStealth; }
            set { _misc._isStealth = value; }
        }

        public bool rwFakeKill { get; set; }
        public bool rwWaitRevive { get; set; }
        public bool rwIsKilled { get; set; }

        public Game_Role rwSummoner { get; set; }
        public Game_Role rwSpiritSummon { get; set; }

        public Game_RoleSkill rwSummonSkill
        {
            get { return _summonSkill; }
            // Assigning null clears the skill but keeps the previously stored name.
            set
            {
                _summonSkill = value;

                if (_summonSkill)
                {
                    rwSummonSkillName = _summonSkill.name.Clone().ToString();
                }
            }
        }

        public string rwSummonSkillName { get; set; }

        public bool checkFakePlayer()
        {
            return this._misc._roleType == eRoleType.trap;
        }

        #endregion

        #region 判断。。。

        /// <summary>
        /// A role can be targeted only when alive, not under fake kill and not stealthed.
        /// </summary>
        public bool rCanChoose
        {
            get
            {
                if (!rIsAlive)
                {
                    return false;
                }

                if (rwFakeKill)
                {
                    return false;
                }

                if (rwStealth)
                {
                    return false;
                }

                return true;
            }
        }

        #endregion

        #region 替代技能

        /// <summary>
        /// Priority: temporary replacement, then permanent replacement, then the first runtime
        /// skill; null when none of them exists.
        /// </summary>
        public Game_RoleSkill rBaseSkill
        {
            get
            {
                if (_tempRepBaseSkill)
                {
                    return _tempRepBaseSkill;
                }

                if (_repBaseSkill)
                {
                    return _repBaseSkill;
                }

                if (_rtSkills != null && _rtSkills.Count > 0)
                {
                    return _rtSkills[0];
                }

                return null;
            }
        }

        /// <summary>
        /// Same as rBaseSkill but ignores the temporary replacement.
        /// </summary>
        public Game_RoleSkill rRepBaseSkill
        {
            get
            {
                if (_repBaseSkill)
                {
                    return _repBaseSkill;
                }

                if (_rtSkills != null && _rtSkills.Count > 0)
                {
                    return _rtSkills[0];
                }

                return null;
            }
        }

        /// <summary>
        /// The temporary replacement is destroyed only when the given skill is the one that created
        /// it; any other skill leaves it in place.
        /// </summary>
        public void clearTempRepBaseSkill(Game_RoleSkill skill)
        {
            if (_tempRepBaseSkill)
            {
                if (skill != _tempRepBaseSkill.rwMotherSkill)
                {
                    return;
                }

                CommonCode.Ex_GameObject.safeDestory(_tempRepBaseSkill.gameObject);
                _tempRepBaseSkill = null;
            }
        }

        public GameObject wBaseSkill
        {
            // Assigning a prefab with the current replacement's name does nothing. Otherwise the
            // old instance is destroyed, and null just clears it. A new instance is kept only if
            // it is a cast skill; it is parented to the role at unit scale and zero offset, with
            // no rune data.
            set
            {
                if (_repBaseSkill != null)
                {
                    if (value != null && _repBaseSkill.name == value.name)
                    {
                        return;
                    }

                    CommonCode.Ex_GameObject.safeDestory(_repBaseSkill.gameObject);
                    _repBaseSkill = null;
                }

                if (value == null)
                {
                    return;
                }

                Game_RoleSkill skill = GameObject.Instantiate(value).GetComponent<Game_RoleSkill>();

                if (skill.rSkillType != eRoleSkillType.cast)
                {
                    return;
                }

                skill.name = value.name;

                skill.init(this);

                Transform tranSkill = skill.transform;

                tranSkill.parent = this._trans;
                tranSkill.localScale = Vector3.one;
                tranSkill.localPosition = Vector3.zero;

                skill.setRuneData(null, 0);
                _repBaseSkill = skill;
            }
        }

        /// <summary>
        /// Registers or unregisters pfb in _tempSkillList, then rebuilds the temporary base skill
        /// from the list. A null pfb only rebuilds. Activating a prefab that is already listed, or
        /// deactivating one that is not, leaves the list unchanged.
        /// </summary>
        public Game_RoleSkill setTempBaseSkill(UnityEngine.GameObject pfb, bool active,
            Game_RoleSkill motherSkill = null, int exPower = 0)
        {
            Game_RoleSkill skillPfb = null;

            if (pfb != null)
            {
                skillPfb = pfb.GetComponent<Game_RoleSkill>();

                TempBaseSkillData bsdata = _tempSkillList.Find(val => val.skill == skillPfb);

                if (bsdata != null)
                {
                    if (!active)
                    {
                        _tempSkillList.Remove(bsdata);
                    }
                }
                else
                {
                    if (active)
                    {
                        bsdata = new TempBaseSkillData();

                        bsdata.skill = skillPfb;
                        bsdata.motherSkill = motherSkill;
                        bsdata.exPower = exPower;
                        _tempSkillList.Add(bsdata);
                    }
                }
            }

            TempBaseSkillData curBaseSkillData = null;

            if (_tempSkillList.Count > 0)
            {
                curBaseSkillData = null;

                // Picks the entry with the highest rReplaceBaseSkillOrder. The strict comparison
                // keeps the earliest listed entry on a tie.
                foreach (TempBaseSkillData item in _tempSkillList)
                {
                    if (curBaseSkillData == null)
                    {
                        curBaseSkillData = item;
                    }
                    else
                    {
                        if (curBaseSkillData.skill.rReplaceBaseSkillOrder < item.skill.rReplaceBaseSkillOrder)
                        {
                            curBaseSkillData = item;
                        }
                    }
                }
            }

            // The current temporary instance is always destroyed before the winner is
            // instantiated, so at most one exists; an empty list leaves none and returns null.
            if (_tempRepBaseSkill)
            {
                CommonCode.Ex_GameObject.safeDestory(_tempRepBaseSkill.gameObject);
                _tempRepBaseSkill = null;
            }

            if (curBaseSkillData == null)
            {
                return null;
            }

            Game_RoleSkill skill = GameObject.Instantiate(curBaseSkillData.skill);

            if (skill.rSkillType != eRoleSkillType.cast)
            {
                return null;
            }

            skill.name = curBaseSkillData.skill.name;

            skill.init(this);

            Transform tranSkill = skill.transform;

            tranSkill.parent = this._trans;
            tranSkill.localScale = Vector3.one;
            tranSkill.localPosition = Vector3.zero;

            skill.rwMotherSkill = curBaseSkillData.motherSkill;

            // With a mother skill, the instance inherits its rune data and zFormType; without one
            // it gets no runes but keeps the stored exPower.
            if (curBaseSkillData.motherSkill != null)
            {
                skill.setRuneData(curBaseSkillData.motherSkill.getRuneData(), curBaseSkillData.exPower);

                Ex.setProp(skill.rBaseData,
                    eRoleSkillPropType.zFormType,
                    Ex.getProp(curBaseSkillData.motherSkill.rBaseData, eRoleSkillPropType.zFormType, true), false);
            }
            else
            {
                skill.setRuneData(null, curBaseSkillData.exPower);
            }

            _tempRepBaseSkill = skill;

            return skill;
        }

        #endregion

        #region 动态技能

        public List<Game_RoleSkill> rRtSkills
        {
            get { return _rtSkills; }
        }

        public Dictionary<string, Game_RoleSkill> rRtPassiveSkills
        {
            get { return _rtPassvieSkills; }
        }

        public Dictionary<string, Game_RoleSkill> rRtSpSkills
        {
            get { return _rtSpSkills; }
        }

        /// <summary>
        /// Matches runtime skills by GameObject name and returns the first hit.
        /// </summary>
        public Game_RoleSkill hasSkill(string skillName)
        {
            if (_rtSkills == null || _rtSkills.Count == 0)
            {
                return null;
            }

            foreach (Game_RoleSkill rs in _rtSkills)
            {
                if (rs != null && rs.name.Equals(skillName))
                {
                    return rs;
                }
            }

            return null;
        }

        /// <summary>
        /// Matches by skill GameObject name, not by dictionary key, so suit skills stored under
        /// suit_needs_name keys are still found by plain name.
        /// </summary>
        public Game_RoleSkill hasPassiveSkill(string skillName)
        {
            if (_rtPassvieSkills == null || _rtPassvieSkills.Count == 0)
            {
                return null;
            }

            foreach (KeyValuePair<string, Game_RoleSkill> valuePair in _rtPassvieSkills)
            {
                Game_RoleSkill rs = valuePair.Value;

                if (rs != null && rs.name.Equals(skillName))
                {
                    return rs;
                }
            }

            return null;
        }

        /// <summary>
        /// Unlike hasPassiveSkill, this matches the dictionary key, so a suit skill must be looked
        /// up by its full suit_needs_name key.
        /// </summary>
        public Game_RoleSkill hasSpSkill(string skillName)
        {
            if (_rtSpSkills == null || _rtSpSkills.Count == 0)
            {
                return null;
            }

            foreach (KeyValuePair<string, Game_RoleSkill> valuePair in _rtSpSkills)
            {
                Game_RoleSkill rs = valuePair.Value;
                if (rs != null && valuePair.Key.Equals(skillName))
                {
                    return rs;
                }
            }

            return null;
        }

        #endregion
        
        #region buff

        public Game_RoleBuff addBuff(GameObject pfb, Game_Role caster, Game_RoleSkill castSkill = null, int exPower = 0,
            float exTime = 0f, bool canPassOn = true, bool ignoreImmortal = false, int exOverLap = 0, bool noReflect = false,
            Action<Game_RoleBuff> onEndCallBack = null, params object[] exData)
        {
            // A caster this role is immune to gets no buff and null is returned. Otherwise the
            // buff is added with an effect multiplier of 1.
            if (caster && isImmuneRole(caster))
            {
                return null;
            }
            
            return addBuffWithEffectMul(pfb, caster, castSkill, 1.0f, exPower, exTime, canPassOn, ignoreImmortal, exOverLap,
                noReflect, onEndCallBack, exData);
        }
        #endregion
    }
}
