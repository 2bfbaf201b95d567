/*
 * Builds and refreshes a role's runtime state: transform accessors, level and power settings, the
 * Spine skin with equipment parts and enchant overlays, and a layered stat pipeline. Stats flow
 * through lazily cached arrays: _initData is cloned into rLvData (random bonuses plus level
 * scaling), then into rBaseData, then into rRunData (current values filled from their maxima).
 * getFData(true) then rebuilds _fData from the run data. Each cache is built only when its field
 * is null, so later layers keep returning old values until the fields are cleared. setLv rewrites
 * the initial data and ends by calling reCalRoleData(true).
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using CommonCode;
using Spine.Unity;
using Spine;
using Random = UnityEngine.Random;

namespace JalmeDex
{
    public partial class Game_Role : Game_Cell
    {
        #region 运行时数据

        #region 属性数据

        /// <summary>
        /// Returns the assigned _trans when Unity's truthiness check passes; if it is unassigned or
        /// destroyed, returns this component's own transform.
        /// </summary>
        public Transform rTrans
        {
            get
            {
                if (!_trans)
                    return transform;
                return _trans;
            }
        }

        public Transform rSkTrans { get { return _ani._skTrans; } }

        public int rLv
        {
            get
            {
                return _lv;
            }
        }

        public int rQuality
        {
            get { return _quality; }
        }

        public float rExPower
        {
            get { return _exPower; }
        }

        public float rEquipPower
        {
            get { return _equipPower; }
        }

        /// <summary>
        /// Point above the role at _stateHeight, with the height scaled for elite monsters only.
        /// Example: height 2 and _eliteMonScale 1.5 put the point 3 units above an elite, or 2
        /// units above anyone else.
        /// </summary>
        public Vector3 rCurStatePos
        {
            get
            {
                return transform.position +
                       Vector3.up * _misc._stateHeight * (rwMonType == MonType.Elite ? _misc._eliteMonScale : 1);
            }
        }

        /// <summary>
        /// Removes every bone follower created by showEnchant. Each follower's
        /// HandleRebuildRenderer is unhooked from the skeleton's OnRebuild before the object is
        /// destroyed, so a later rebuild never calls into a destroyed follower. The table is then
        /// emptied so showEnchant creates fresh followers.
        /// </summary>
        void clearEnchantShow()
        {
            if (null != _ehtBones && _ehtBones.Count > 0)
            {
                foreach (DictionaryEntry kv in _ehtBones)
                {
                    Transform v = kv.Value as Transform;
                    // Skips entries that are not Transforms or whose objects are already
                    // destroyed.
                    if (v == null) continue;
                    BoneFollower bf = v.GetComponent<BoneFollower>();
                    _ani._comp.OnRebuild -= bf.HandleRebuildRenderer;
                    Ex_GameObject.safeDestory(v.gameObject);
                }

                _ehtBones.Clear();
            }
        }

        /// <summary>
        /// Overlays a sprite on the bone that owns slot key, copying the slot's region attachment
        /// offset, rotation and scale. Const.getEhtOff supplies the z offset, and any value below
        /// -1 means this slot gets no overlay.
        /// </summary>
        void showEnchant(string key, Sprite spr, GameObject fxEnchant)
        {
            float off = Const.getEhtOff(key);
            if (off < -1)
                return;
            // The follower table is created lazily on the first overlay, with an initial capacity
            // of 32.
            if (null == _ehtBones)
                _ehtBones = new Hashtable(32);
            Skeleton skt = _ani._comp.Skeleton;
            Slot slot = skt.FindSlot(key);
            // A slot name that the current skeleton lacks is ignored.
            if (null == slot)
                return;
            int idx = skt.FindSlotIndex(key);
            string boneName = slot.Bone.Data.Name;

            // Keeps one BoneFollower per bone, shared by all enchanted slots on that bone. It is
            // instantiated from the "tempBone" resource, parented under the skeleton renderer, and
            // set to follow rotation, z, scale and flip.
            Transform trBone = _ehtBones[boneName] as Transform;
            if (null == trBone)
            {
                BoneFollower bf = Instantiate(ResLoader.Load<BoneFollower>("tempBone"));
                bf.transform.parent = _ani._comp.transform;
                bf.skeletonRenderer = _ani._comp;
                bf.boneName = boneName;
                bf.followBoneRotation = true;
                bf.followZPosition = true;
                bf.followLocalScale = true;
                bf.followSkeletonFlip = true;
                _ehtBones[boneName] = bf.transform;
                trBone = bf.transform;
            }

            // Without a prefab, falls back to the weapon enchant effect.
            if (fxEnchant == null)
                fxEnchant = Game_ExEffect.Inst._enchant_spine_wep.loaded;
            SpriteRenderer sr = Instantiate(fxEnchant).GetComponent<SpriteRenderer>();
            sr.transform.parent = trBone;
            sr.transform.localScale = Vector3.one;
            // The attachment is read at the slot index. Its X and Y become the local position and
            // off becomes z. The localScale set earlier is overwritten, so the final scale is the
            // attachment's ScaleX and ScaleY.
            RegionAttachment attach = skt.GetAttachment(idx, key) as RegionAttachment;
            Vector3 v3 = new Vector3(attach.X, attach.Y, off);
            sr.transform.localPosition = v3;
            sr.transform.localEulerAngles = new Vector3(0, 0, attach.Rotation);
            sr.transform.localScale = new Vector3(attach.ScaleX, attach.ScaleY, 1);
            sr.sprite = spr;
        }

        /// <summary>
        /// Rebuilds the runtime skin from equipment and _skins. It does nothing in sim mode,
        /// without a skeleton component, or without an ExSpine_RtSkinChange on it. Old overlays and
        /// proxy data are cleared first. Equipment parts are then registered per slot index, skins
        /// added, hidden slots set, and the skin applied. Enchant overlays come last, because they
        /// read the applied result through _suitAvatar and HasReplace.
        /// </summary>
        public void refreshRtSkin()
        {
            if (rwSimMode)
            {
                return;
            }
            if (_ani._comp == null)
                return;
            ExSpine_RtSkinChange exSkin = _ani._comp.GetComponent<ExSpine_RtSkinChange>();
            if (null == exSkin)
                return;
            _ani.RefreshSkinChange();
            clearEnchantShow();
            exSkin.ClearProxyDatas();
            // Set by any one-handed shield; it decides below whether two slots are hidden.
            bool skHasHand1Shield = false;

            if (_equips != null) {
                for (int idx = 0; idx < _equips.Length; idx++)
                {
                    string itemInfo = _equips[idx];
                    if (!itemInfo.isNull())
                    {
                        Game_Item idata = Game_Item.getPfb(itemInfo.toItemData()[0]);
                        var equWep = idata as Game_ItemEquip;
                        // A two-handed item at index 0 registers no parts; at any other index its
                        // parts are registered like other equipment.
                        if (equWep.rEquipType == eItemEquipType.hand_two)
                        {
                            if (idx == 0)
                                continue;
                            exSkin.addEquipParts(idx, equWep.rSkSlotSpr);
                        }
                        else
                        {
                            exSkin.addEquipParts(idx, equWep.rSkSlotSpr);
                        }

                        // Only a one-handed item whose sub type contains "shield" sets the flag.
                        if (equWep.rEquipType == eItemEquipType.hand_one && equWep.rSubType.Contains("shield"))
                        {
                            skHasHand1Shield = true;
                        }
                    }
                }
            }

            // Skins are added after the equipment parts are registered.
            exSkin.AddAllSkins(_skins);

            // With no shield, clearHideSlots resets the hidden set, so slots hidden by an earlier
            // refresh become visible again.
            if (skHasHand1Shield)
            {
                exSkin.addHideSlot("shou_zuo");
                exSkin.addHideSlot("shou_zuo2");
            }
            else
            {
                exSkin.clearHideSlots();
            }

            // When apply reports a change, the event handler is removed before being added, so
            // repeated refreshes leave exactly one subscription from this path. The animation is
            // then restarted through changeAni("", true, true).
            if (exSkin.apply())
            {
                _ani._comp.state.Event -= ani_baseEvt;
                _ani._comp.state.Event += ani_baseEvt;
                changeAni("", true, true);
            }

            exSkin.AddOtherAdditionfx(this);
            // The counter wraps to 0 once it exceeds _changeRtSkinCountMax. With a max of 3 it
            // runs 1, 2, 3, 0, 1 and so on.
            _changeRtSkinCount++;
            if (_changeRtSkinCount > _changeRtSkinCountMax)
                _changeRtSkinCount = 0;

            // Second pass over equipment, adding enchant overlays. It runs only while no suit
            // avatar is set and the item's equipment type is not replaced.
            if (_equips != null) {
                for (int idx = 0; idx < _equips.Length; idx++)
                {
                    string itemInfo = _equips[idx];
                    if (!itemInfo.isNull())
                    {
                        string[] arr = itemInfo.toItemData();
                        Game_ItemEquip idata = Game_Item.getPfb(arr[0]) as Game_ItemEquip;
                        // The second field of the item string is parsed as the equipment save
                        // data, which holds the enchant.
                        Game_ItemEquip_Save equSave = Game_ItemEquip_Save.loadStr(arr[1]);

                        if (exSkin._suitAvatar == null && !exSkin.HasReplace(idata.rEquipType))
                        {
                            GameObject pfbEnchant = null;
                            // Chooses the overlay prefab by equipment type: head uses the helm
                            // effect, hand types use the weapon effect, and everything else uses
                            // the armor effect.
                            switch (idata.rEquipType)
                            {
                                case eItemEquipType.head:
                                    pfbEnchant = Game_ExEffect.Inst._enchant_spine_helm.loaded;
                                    break;
                                case eItemEquipType.hand_one:
                                case eItemEquipType.hand_other:
                                case eItemEquipType.hand_two:
                                    pfbEnchant = Game_ExEffect.Inst._enchant_spine_wep.loaded;
                                    break;
                                default:
                                    pfbEnchant = Game_ExEffect.Inst._enchant_spine_armor.loaded;
                                    break;
                            }

                            // Index 0 is skipped for two-handed items, matching the first pass.
                            // Every slot sprite of an enchanted item gets its own overlay.
                            if (idata.rEquipType == eItemEquipType.hand_two)
                            {
                                if (idx != 0)
                                {
                                    foreach (KeyValSpr kv in idata.rSkSlotSpr)
                                    {
                                        if (equSave._enchant.isNotNull())
                                            showEnchant(kv._key, kv._val, pfbEnchant);
                                    }
                                }
                            }
                            else
                            {
                                foreach (KeyValSpr kv in idata.rSkSlotSpr)
                                {
                                    if (equSave._enchant.isNotNull())
                                        showEnchant(kv._key, kv._val, pfbEnchant);
                                }
                            }
                        }
                    }
                }
            }

            //refresh hp off pos
            updateHpOffsetPos();
        }

        /// <summary>
        /// Stores level, quality and powers. It then overrides entries of _initData: a
        /// level-supplied hook wins, and endless-mode monster data applies only when no hook exists
        /// or the hook returns null. Elites get their scale multiplied into localScale. The
        /// recalculation runs last so it sees every new value.
        /// </summary>
        public void setLv(int lv, int quality = 0, float exPower = 0, float equipPower = 0)
        {
            _lv = lv;
            _quality = quality;
            _exPower = exPower;
            // Equip power is capped at _equipMaxPower. Example: 500 with a cap of 300 stores 300.
            _equipPower = CommonCode.Ex.min(equipPower, Vals.Inst._exVals._equipMaxPower);

            bool hasResetInit = false;
            if (Game_Level.rwInst != null && Game_Level.rwInst.roleResetInitDataProxy != null)
            {
                Game_Role_Property[] newopt = Game_Level.rwInst.roleResetInitDataProxy(this);
                if (newopt != null)
                {
                    hasResetInit = true;
                    foreach (Game_Role_Property data in newopt)
                    {
                        Ex.setProp(_initData, data._type, data._val);
                    }
                }
            }
            if (!hasResetInit)
            {
                // Endless reset data is used only in endless levels that are not boss levels.
                if (Check.isInEndlessLevel)
                {
                    if (!Check.isInEndlessBossLevel)
                    {
                        eRoleType monType = rMisc._roleType;
                        // A summon owned by anyone other than the level's player, or by no one, is
                        // treated as a monster. Only the player's own summons use summon reset
                        // data.
                        if (monType == eRoleType.summon)
                        {
                            if (rwSummoner == null || rwSummoner != Game_Level.rwInst.rPlayer)
                                monType = eRoleType.mon;
                        }
                        Game_Role_Property[] endlessMonData = Vals.Inst.getEndlessMonResetDatas(monType);
                        if (endlessMonData != null)
                        {
                            foreach (Game_Role_Property data in endlessMonData)
                            {
                                Ex.setProp(_initData, data._type, data._val);
                            }
                        }
                    }
                }
            }

            if (rwMonType == MonType.Elite)
            {
                gameObject.transform.localScale *= rMisc._eliteMonScale;
            }
            reCalRoleData(true);
        }

        #endregion

        #region 动态评分数据(更新频率不确定 & 无需存储)

        /// <summary>
        /// Returns the live initial array, not a copy; writes through it change what rLvData clones
        /// on its next rebuild.
        /// </summary>
        public Game_Role_Property[] rwInitData { get { return _initData; } }

        /// <summary>
        /// Built once and then cached until _lvData is cleared. For each _randData entry, a uniform
        /// random bonus between its min and max is added to the cloned initial data. Eight stats
        /// are then scaled by level, quality and power and offset by fixed bases. Example: atk 100
        /// with a 5..10 entry becomes a random value from 105 to 110 before scaling.
        /// </summary>
        public Game_Role_Property[] rLvData
        {
            get
            {
                if (_lvData == null)
                {
                    _lvData = _initData.Clone() as Game_Role_Property[];
                    //rand
                    if (_randData.Length != 0)
                    {
                        foreach (Game_Role_PropertyRand rand in _randData)
                        {
                            eRolePropType type = rand._type;
                            float rv = UnityEngine.Random.Range(rand._min, rand._max);
                            float oldv = Ex.getProp(_lvData, type, this);
                            Ex.setProp(_lvData, type, oldv + rv);
                        }
                    }
                    float atkP = Ex.getProp(_lvData, eRolePropType.atkP, this);
                    float defP = Ex.getProp(_lvData, eRolePropType.defP, this);
                    float atkM = Ex.getProp(_lvData, eRolePropType.atkM, this);
                    float defM = Ex.getProp(_lvData, eRolePropType.defM, this);
                    float atk = Ex.getProp(_lvData, eRolePropType.atk, this);
                    float hp = Ex.getProp(_lvData, eRolePropType.hp, this);
                    float shield = Ex.getProp(_lvData, eRolePropType.shield, this);
                    float damage_x = Ex.getProp(_lvData, eRolePropType.damage_x, this);
                    Vals_exVals exV = Vals.Inst._exVals;
                    // Roles tagged Player use funcFactor(level, quality, exPower) plus the player
                    // base values. Below level 1, the base values replace the stats outright,
                    // discarding initial and random values. damage_x is left unchanged for
                    // players.
                    if (tag.Equals(eTag.Player.ToString()))
                    {
                        if (_lv < 1)
                        {
                            atkP = exV._base_atkP;
                            defP = exV._base_defP;
                            atkM = exV._base_atkM;
                            defM = exV._base_defM;
                            atk = exV._base_atk;
                            hp = exV._base_hp;
                            shield = exV._base_shield;
                        }
                        else
                        {
                            // Example: atkP 20, a factor of 3 and a base of 5 give 20 * 3 + 5 =
                            // 65.
                            atkP = atkP * Vals.funcFactor(_lv, _quality, _exPower) + exV._base_atkP;
                            defP = defP * Vals.funcFactor(_lv, _quality, _exPower) + exV._base_defP;
                            atkM = atkM * Vals.funcFactor(_lv, _quality, _exPower) + exV._base_atkM;
                            defM = defM * Vals.funcFactor(_lv, _quality, _exPower) + exV._base_defM;
                            atk = atk * Vals.funcFactor(_lv, _quality, _exPower) + exV._base_atk;
                            hp = hp * Vals.funcFactor(_lv, _quality, _exPower) + exV._base_hp;
                            shield = shield * Vals.funcFactor(_lv, _quality, _exPower) + exV._base_shield;
                        }
                    }
                    else
                    {
                        if (_lv < 1)
                        {
                            atkP = exV._base_atkP_mon;
                            defP = exV._base_defP_mon;
                            atkM = exV._base_atkM_mon;
                            defM = exV._base_defM_mon;
                            atk = exV._base_atk_mon;
                            hp = exV._base_hp_mon;
                            shield = exV._base_shield_mon;
                        }
                        else
                        {
                            // Chooses the monster power table and its index. Goblins use index 1.
                            // A special boss level of 1 or more uses SpBoss at that level.
                            // Otherwise the table is Normal at play level + 1, replaced by the S4
                            // area, S6 mine row or dungeon number when the level matches.
                            exPowerType exPType = exPowerType.SpBoss;
                            int expGIdx = 0;
                            if (rMisc._roleType == eRoleType.s6Goblin)
                            {
                                exPType = exPowerType.Goblin;
                                expGIdx = 1;
                            }
                            else
                            {
                                expGIdx = rwSpBossLv;
                                if (expGIdx < 1)
                                {
                                    exPType = exPowerType.Normal;
                                    expGIdx = Game_SaveLoad.rwPlayLevel + 1;

                                    if (Check.isS4Level)
                                    {
                                        exPType = exPowerType.Expedition;
                                        expGIdx = Season2.ASingleton<Season4.S4BattleManager>.instance.areaIndex + 1;
                                    }
                                    else if (Check.isS6Level)
                                    {
                                        exPType = exPowerType.Mine;
                                        expGIdx = Season2.ASingleton<Season6.S6BattleManager>.instance.data.pos.y + 1;
                                    }
                                    else if (Check.isDungeonLevel)
                                    {
                                        exPType = exPowerType.Dungeon;
                                        // The dungeon index is the level object's name with every
                                        // "T" removed, parsed as an integer. For example "T12"
                                        // gives 12, and int.Parse throws if any other non-digit
                                        // remains.
                                        expGIdx = int.Parse(Game_Level.rwInst.name.Replace("T", string.Empty));
                                    }
                                }
                            }

                            // The group's multipliers scale exPower per stat family before equip
                            // power is added. atk uses the unscaled exPower, shield ignores
                            // exPower, and damage_x gains exPower * _ex_damage_x additively.
                            // Example: exPower 2 and 0.1 add 0.2.
                            MonExPowerGroup exPowGp = Vals.Inst.getMonExCfg(exPType, expGIdx);
                            atkP = atkP *
                                   Vals.funcFactor(_lv, _quality,
                                       _exPower * exPowGp._ex_atk_x + _equipPower) + exV._base_atkP_mon;
                            defP = defP *
                                   Vals.funcFactor(_lv, _quality,
                                       _exPower * exPowGp._ex_def_x + _equipPower) + exV._base_defP_mon;
                            atkM = atkM *
                                   Vals.funcFactor(_lv, _quality,
                                       _exPower * exPowGp._ex_atk_x + _equipPower) + exV._base_atkM_mon;
                            defM = defM *
                                   Vals.funcFactor(_lv, _quality,
                                       _exPower * exPowGp._ex_def_x + _equipPower) + exV._base_defM_mon;
                            atk = atk *
                                  Vals.funcFactor(_lv, _quality, _exPower + _equipPower) + exV._base_atk_mon;
                            hp = hp *
                                 Vals.funcFactor(_lv, _quality, _exPower * exPowGp._ex_hp_x + _equipPower) + exV._base_hp_mon;
                            shield = shield * Vals.funcFactor(_lv, _quality, 0 + _equipPower) + exV._base_shield_mon;
                            damage_x = damage_x + _exPower * exPowGp._ex_damage_x;
                        }
                    }

                    // All eight stats are written back, including the untouched damage_x for
                    // players.
                    Ex.setProp(_lvData, eRolePropType.atkP, atkP);
                    Ex.setProp(_lvData, eRolePropType.defP, defP);
                    Ex.setProp(_lvData, eRolePropType.atkM, atkM);
                    Ex.setProp(_lvData, eRolePropType.defM, defM);
                    Ex.setProp(_lvData, eRolePropType.atk, atk);
                    Ex.setProp(_lvData, eRolePropType.hp, hp);
                    Ex.setProp(_lvData, eRolePropType.shield, shield);
                    Ex.setProp(_lvData, eRolePropType.damage_x, damage_x);
                }
                return _lvData;
            }
        }

        /// <summary>
        /// Cached clone of rLvData. For the current player, _playerBaseData is made to point at the
        /// same array, and each value is replaced with Sec_Bit.encode of the matching level value.
        /// </summary>
        public Game_Role_Property[] rBaseData
        {
            get
            {
                if (_baseData == null)
                {
                    _baseData = rLvData.Clone() as Game_Role_Property[];

                    if (GameRolesManager.rwPlayer == this)
                    {
                        _playerBaseData = _baseData;
                        for (int i = 0; i < _baseData.Length; i++)
                        {
                            _baseData[i]._val = Sec_Bit.encode(_lvData[i]._val);
                        }
                    }
                }
                return _baseData;
            }
        }

        /// <summary>
        /// Cached clone of rBaseData in which each current value starts at its maximum: rtHp from
        /// hp, rtMana from mana, rtShield from shield and rtManaShield from manaShield. For the
        /// player, _playerRunData points at this array.
        /// </summary>
        public Game_Role_Property[] rRunData
        {
            get
            {
                if (_runData == null)
                {
                    _runData = rBaseData.Clone() as Game_Role_Property[];

                    if (GameRolesManager.rwPlayer == this)
                        _playerRunData = _runData;

                    Ex.setProp(_runData, eRolePropType.rtHp, Ex.getProp(_runData, eRolePropType.hp, this));
                    Ex.setProp(_runData, eRolePropType.rtMana, Ex.getProp(_runData, eRolePropType.mana, this));
                    Ex.setProp(_runData, eRolePropType.rtShield, Ex.getProp(_runData, eRolePropType.shield, this));
                    Ex.setProp(_runData, eRolePropType.rtManaShield, Ex.getProp(_runData, eRolePropType.manaShield, this));
                }
                return _runData;
            }
        }

        /// <summary>
        /// reCal - just for recal trKeep
        /// </summary>
        public Game_Role_Property[] getFData(bool reCal = false)
        {
            // Before any recalculation, a plain call returns rRunData itself. After one, it
            // returns the cached _fData. Only reCal rebuilds.
            if (!reCal && _fData == null)
                return rRunData;
            if (reCal)
            {
                if (_fData == null)
                {
                    _fData = rRunData.Clone() as Game_Role_Property[];

                    if (GameRolesManager.rwPlayer == this)
                        _playerFData = _fData;
                }

                // Current-to-maximum ratios are captured before the arrays are overwritten, so a
                // role keeps its fill level when maxima change; a zero maximum gives ratio 0.
                // Example: rtHp 30 of hp 60 is 0.5, and a new hp of 80 yields rtHp 40.
                float oldRation = Ex.getProp(_fData, eRolePropType.angry, this) > 0
                    ? Ex.getProp(_fData, eRolePropType.rtAngry, this) /
                    Ex.getProp(_fData, eRolePropType.angry, this)
                    : 0;
                float oldRation1 = Ex.getProp(_fData, eRolePropType.hp, this) > 0
                    ? Ex.getProp(_fData, eRolePropType.rtHp, this) /
                      Ex.getProp(_fData, eRolePropType.hp, this)
                    : 0;
                float oldRation2 = Ex.getProp(_fData, eRolePropType.mana, this) > 0
                    ? Ex.getProp(_fData, eRolePropType.rtMana, this) /
                      Ex.getProp(_fData, eRolePropType.mana, this)
                    : 0;
                float oldRation3 = Ex.getProp(_fData, eRolePropType.shield, this) > 0
                    ? Ex.getProp(_fData, eRolePropType.rtShield, this) /
                      Ex.getProp(_fData, eRolePropType.shield, this)
                    : 0;
                float oldRation4 = Ex.getProp(_fData, eRolePropType.manaShield, this) > 0
                    ? Ex.getProp(_fData, eRolePropType.rtManaShield, this) /
                      Ex.getProp(_fData, eRolePropType.manaShield, this)
                    : 0;
                float oldRation5 = Ex.getProp(_fData, eRolePropType.goldenAngry, this) > 0
                    ? Ex.getProp(_fData, eRolePropType.rtGoldenAngry, this) /
                      Ex.getProp(_fData, eRolePropType.goldenAngry, this)
                    : 0;
                float oldRation6 = Ex.getProp(_fData, eRolePropType.thunderPower, this) > 0
                    ? Ex.getProp(_fData, eRolePropType.rtThunderPower, this) /
                      Ex.getProp(_fData, eRolePropType.thunderPower, this)
                    : 0;
                float oldRation7 = Ex.getProp(_fData, eRolePropType.hpShield, this) > 0
                    ? Ex.getProp(_fData, eRolePropType.rtHpShield, this) /
                      Ex.getProp(_fData, eRolePropType.hpShield, this)
                    : 0;
                float oldRation8 = Ex.getProp(_fData, eRolePropType.block, this) > 0
                    ? Ex.getProp(_fData, eRolePropType.rtBlock, this) /
                      Ex.getProp(_fData, eRolePropType.block, this)
                    : 0;
                // Copies the run data over _fData, discarding earlier modifications, then restores
                // each current value from its ratio.
                rRunData.CopyTo(_fData, 0);
                Ex.setProp(_fData, eRolePropType.rtAngry, Ex.getProp(_fData, eRolePropType.angry, this) * oldRation);
                Ex.setProp(_fData, eRolePropType.rtHp, Ex.getProp(_fData, eRolePropType.hp, this) * oldRation1);
                Ex.setProp(_fData, eRolePropType.rtMana, Ex.getProp(_fData, eRolePropType.mana, this) * oldRation2);
                Ex.setProp(_fData, eRolePropType.rtShield, Ex.getProp(_fData, eRolePropType.shield, this) * oldRation3);
                Ex.setProp(_fData, eRolePropType.rtManaShield,
                    Ex.getProp(_fData, eRolePropType.manaShield, this) * oldRation4);
                Ex.setProp(_fData, eRolePropType.rtGoldenAngry,
                    Ex.getProp(_fData, eRolePropType.goldenAngry, this) * oldRation5);
                Ex.setProp(_fData, eRolePropType.rtThunderPower,
                    Ex.getProp(_fData, eRolePropType.thunderPower, this) * oldRation6);
                Ex.setProp(_fData, eRolePropType.rtHpShield, Ex.getProp(_fData, eRolePropType.hpShield, this) * oldRation7);
                Ex.setProp(_fData, eRolePropType.rtBlock, Ex.getProp(_fData, eRolePropType.block, this) * oldRation8);

                // The passes run in this order on _fData: special skills, global role data,
                // active-skill mana keeping, and the hp lock.
                processSpSkillData();
                processGlbData();
                processKeepData();
                processLockData();

                // Current values are scaled again with the same old ratios, because the passes can
                // change maxima such as hp. This keeps every current value proportional to its
                // final maximum.
                Ex.setProp(_fData, eRolePropType.rtAngry, Ex.getProp(_fData, eRolePropType.angry, this) * oldRation);
                Ex.setProp(_fData, eRolePropType.rtHp, Ex.getProp(_fData, eRolePropType.hp, this) * oldRation1);
                Ex.setProp(_fData, eRolePropType.rtMana, Ex.getProp(_fData, eRolePropType.mana, this) * oldRation2);
                Ex.setProp(_fData, eRolePropType.rtShield, Ex.getProp(_fData, eRolePropType.shield, this) * oldRation3);
                Ex.setProp(_fData, eRolePropType.rtManaShield,
                    Ex.getProp(_fData, eRolePropType.manaShield, this) * oldRation4);
                Ex.setProp(_fData, eRolePropType.rtGoldenAngry,
                    Ex.getProp(_fData, eRolePropType.goldenAngry, this) * oldRation5);
                Ex.setProp(_fData, eRolePropType.rtThunderPower,
                    Ex.getProp(_fData, eRolePropType.thunderPower, this) * oldRation6);
                Ex.setProp(_fData, eRolePropType.rtHpShield, Ex.getProp(_fData, eRolePropType.hpShield, this) * oldRation7);
                Ex.setProp(_fData, eRolePropType.rtBlock, Ex.getProp(_fData, eRolePropType.block, this) * oldRation8);
            }

            return _fData;
        }

        /// <summary>
        /// Collects the special skills whose static condition holds and sorts them ascending by
        /// sp_rtSpOrder. Each then receives an "msg_on_update" call with this role, the AI target
        /// (or null without an AI) and the skill itself.
        /// </summary>
        void processSpSkillData()
        {
            List<Game_RoleSkill> sorts = new List<Game_RoleSkill>();
            if (_rtSpSkills != null)
            {
                foreach (KeyValuePair<string, Game_RoleSkill> kp in _rtSpSkills)
                {
                    var rs = kp.Value;
                    if (rs.isStaticConditionOk())
                    {
                        sorts.Add(rs);
                    }
                }
            }
            sorts.Sort((x, y) => x.sp_rtSpOrder() - y.sp_rtSpOrder());
            
            foreach (Game_RoleSkill rs in sorts)
            {
                rs.sp_affect(new object[] {"msg_on_update", this, rAi != null ? rAi.rwTarget : null, rs});
            }
        }

        /// <summary>
        /// Applies global role condition data by role type. A player records the amounts it gives
        /// up under "toTotemHp" and "_toSummonHitRate". Its totems and summons read those values
        /// from their summoner, so they get whatever the summoner's last recalculation stored.
        /// </summary>
        void processGlbData()
        {
            float adddata = 0;
            switch (rMisc._roleType)
            {
                case eRoleType.totem:
                {
                    adddata = rwSummoner != null ? Game_GlbRtData.rGlbRoleConditionData(rwSummoner, "totemManaMaxAdd") : 0;
                    if (adddata != 0)
                    {
                        // Multiplies the totem's maximum mana by the summoner's "totemManaMaxAdd"
                        // value when that value is nonzero.
                        Ex.mod(_fData, _fData, eOp.mul, eRolePropType.mana, adddata, true, this);
                    }
                    //hp + 
                    adddata = rwSummoner != null ? Game_GlbRtData.rGlbRoleConditionData(rwSummoner, "totemHpUp") : 0;
                    if (adddata != 0)
                    {
                        Ex.mod(_fData, _fData, eOp.mul, eRolePropType.hp, adddata, true, this);
                    }
                    //def + 
                    adddata = rwSummoner != null ? Game_GlbRtData.rGlbRoleConditionData(rwSummoner, "totemDefUp") : 0;
                    if (adddata != 0)
                    {
                        Ex.mod(_fData, _fData, eOp.mul, eRolePropType.defM, adddata, true, this);
                        Ex.mod(_fData, _fData, eOp.mul, eRolePropType.defP, adddata, true, this);
                    }
                    adddata = rwSummoner != null ? Game_GlbRtData.rGlbRoleConditionData(rwSummoner, "totemHitManaRestore") : 0;
                    if (adddata != 0)
                    {
                        Ex.mod(_fData, _fData, eOp.add, eRolePropType.hitManaRestore, adddata, true, this);
                    }
                    // With the summoner's "playerHpToTotem" active, the totem adds the hp amount
                    // its summoner recorded.
                    adddata = rwSummoner != null ? Game_GlbRtData.rGlbRoleConditionData(rwSummoner, "playerHpToTotem") : 0;
                    if (adddata != 0 && rwSummoner)
                    {
                        //player hp -  
                        float data = Game_GlbRtData.rGlbRoleConditionData(rwSummoner, "toTotemHp");
                        Ex.mod(_fData, _fData, eOp.add, eRolePropType.hp, data, true, this);
                    }
                }
                    break;
                case eRoleType.player:
                {
                    // Example: player hp 1000 and a rate of 0.1 add 100 to hp and record 100 under
                    // "toTotemHp" for totems to add.
                    adddata = Game_GlbRtData.rGlbRoleConditionData(this, "playerHpToTotem");
                    if (adddata != 0)
                    {
                        float data = Ex.getProp(_fData, eRolePropType.hp, this) * adddata;
                        Ex.mod(_fData, _fData, eOp.add, eRolePropType.hp, data, false, this);
                        // The lambda captures this call's computed amount.
                        Game_GlbRtData.setGlbRoleConditionData(this, ()=>data, "toTotemHp");
                    }

                    adddata = Game_GlbRtData.rGlbRoleConditionData(this, "hitRateToSummon");
                    if (adddata != 0)
                    {
                        float data = Ex.getProp(_fData, eRolePropType.hitRate, this) * adddata;
                        Ex.mod(_fData, _fData, eOp.add, eRolePropType.hitRate, data, false, this);
                        Game_GlbRtData.setGlbRoleConditionData(this, ()=>data, "_toSummonHitRate");
                    }
                }
                    break;
                case eRoleType.summon:
                {
                    // Summons add the hit rate amount their summoner recorded, and only when the
                    // summoner's "hitRateToSummon" is nonzero.
                    adddata = rwSummoner != null ? Game_GlbRtData.rGlbRoleConditionData(rwSummoner, "hitRateToSummon") : 0;
                    if (adddata != 0 && rwSummoner)
                    {
                        float data = Game_GlbRtData.rGlbRoleConditionData(rwSummoner, "_toSummonHitRate");
                        Ex.mod(_fData, _fData, eOp.add, eRolePropType.hitRate, data, true, this);
                    }
                }
                    break;
            }
        }

        /// <summary>
        /// Calls keepMana on every non-null skill that has an active icon and is currently
        /// activated.
        /// </summary>
        void processKeepData()
        {
            if (_rtSkills == null || _rtSkills.Count == 0)
                return;
            foreach (Game_RoleSkill rs in _rtSkills)
            {
                if (rs == null)
                    continue;
                if (rs.rSkillIconType != eSkillIconType.active)
                    continue;
                if (!rs.isActived())
                    continue;

                rs.keepMana();
            }
        }

        /// <summary>
        /// Caps maximum hp with lockHpRate. Arrays of 95 or fewer entries are logged in red and
        /// skipped, and hp of 1 or less is left alone. A rate of 1 or more is an absolute cap: hp
        /// 500 with a lock of 300 becomes 300, while hp below the lock stays. A rate between 0 and
        /// 1 is a fraction with a floor of 1: hp 500 at 0.4 gives 200, and hp 2 at 0.1 gives 1.
        /// </summary>
        void processLockData()
        {
            if (_fData.Length <= 95)
            {
                CommonCode.Ex.log(string.Format("{0} 没有新增的lockHp属性 {1}", rGameName, _fData.Length), Color.red);
                return;
            }

            if (Ex.getProp(_fData, eRolePropType.hp, this) <= 1)
                return;
            float lock_rate = Ex.getProp(_fData, eRolePropType.lockHpRate, this);
            if (lock_rate > 0)
            {
                if (lock_rate >= 1)
                {
                    if (Ex.getProp(_fData, eRolePropType.hp, this) < lock_rate)
                        return;
                    Ex.setProp(_fData, eRolePropType.hp, lock_rate);
                }
                else
                    Ex.setProp(_fData, eRolePropType.hp, CommonCode.Ex.max(Ex.getProp(_fData, eRolePropType.hp, this) * lock_rate, 1));
            }
        }

        #endregion

        #endregion
    }
}
