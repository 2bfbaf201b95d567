/*
 * Holds the per-item save state of a piece of equipment and derives its effective stats from that
 * state. The state covers runes, level, quality, random props, rebuild ("重铸") entries, suits and a
 * legend prop. JSON strings are turned into instances through a static cache, so callers that load
 * the same string share one object. Rebuild entries live in two parallel arrays, which
 * RebuildEquip and RefreshRebuildEquip fill from Vals_Rebuild. getRoleDataMod and getSubType then
 * apply those entries on top of the base equipment, caching the results until clearPropCache
 * resets them. Legend props are rolled or set through Vals_LegendProp, and each change is followed
 * by LegendPropOnCreate with the new and previous levels.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using CodeStage.AntiCheat.ObscuredTypes;
using CommonCode;
using UnityEngine;
using static CommonCode.Ex;

namespace JalmeDex
{
    /// <summary>
    /// 装备道具的存档数据
    /// </summary>
    [System.Serializable]
    public class Game_ItemEquip_Save
    {
        /// <summary>
        /// A fresh id from Game_Item.genId is assigned to every new instance. The id also prefixes
        /// the skill ids that removeRandProp passes to the player.
        /// </summary>
        public long _id = Game_Item.genId();

        /// <summary>
        /// Six rune slots. A slot counts as empty when CommonCode.Ex.isNull holds for it, which is
        /// what getNullRuneSlot and hasRune test.
        /// </summary>
        public string[] _rune = new string[6];

        public int _lv;

        public int _exp;

        public eItemQuality _quality;

        // 重铸属性
        public string[] _rebuildProps = new string[] {};

        /// <summary>
        /// Parallel to _rebuildProps: the roll at index i belongs to the rebuild id at index i, so
        /// every swap or resize must touch both arrays together.
        /// </summary>
        public float[] _rebuildPropVal = new float[] {};

        public string _randPropLegend = "";

        public float _randPropLegendVal;

        public float _randPropLegendExVal;

        public bool _randPropLegendIsIntensify;

        public int _rebuildNewCount = 0;

        public string _suitName;

        public string _exSuitName;

        public string _enchant;

        /// <summary>
        /// Written through setEquipPower, which caps it at rMaxEquipPower. _rEquipPower caps it
        /// again on read, because the maximum can change when an ex_equipPower rebuild entry is
        /// added.
        /// </summary>
        public float _equipPower;

        // 随机属性
        public Dictionary<string, object[]> _randProps = new Dictionary<string, object[]>(8);

        /// <summary>
        /// Bonus to the power cap for each whole point of an ex_equipPower rebuild value. With a
        /// value of 5 the cap rises by 0.05.
        /// </summary>
        private ObscuredFloat exPowerPerAdd = 0.01f;

        public string _exRandPropPool;

        /// <summary>
        /// Stat type name chosen by a dataMainChange_wp rebuild. getRoleDataMod parses it
        /// case-insensitively into eRolePropType.
        /// </summary>
        public string _changeMainType;

        public bool _isLocked;

        public static string saveStr(Game_ItemEquip_Save saveData)
        {
            return JsonRW.saveStr(saveData);
        }

        public static Game_ItemEquip_Save loadStr(string str)
        {
            // A Hashtable returns null for a missing key, so a miss falls through to parsing. A
            // hit returns the very instance cached earlier, so changes made through one caller are
            // seen by every other caller that loads the same string until removeCache or
            // clearCache runs.
            var ret = _cache[str] as Game_ItemEquip_Save;
            if (ret == null)
            {
                ret = JsonRW.loadStr<Game_ItemEquip_Save>(str);

                _cache[str] = ret;
            }

            return ret;
        }

        public static void removeCache(string str)
        {
            _cache.Remove(str);
        }

        public static void clearCache()
        {
            _cache.Clear();
        }

        /// <summary>
        /// Keyed by the full JSON string. Entries are never evicted here apart from removeCache and
        /// clearCache.
        /// </summary>
        private static Hashtable _cache = new Hashtable(128);

        public float _rEquipPower => CommonCode.Ex.min(_equipPower, (float) rMaxEquipPower);

        public void setEquipPower(float power)
        {
            _equipPower = CommonCode.Ex.min(power, (float) rMaxEquipPower);
        }

        /// <summary>
        /// The configured maximum plus getExPowerAdd. With an ex_equipPower entry whose int value
        /// is 3, the cap is the configured maximum plus 0.03.
        /// </summary>
        public ObscuredFloat rMaxEquipPower => Vals.Inst._exVals._equipMaxPower + getExPowerAdd();

        /// <summary>
        /// Returns the index of the first empty slot among the first quaNum slots, or -1 when all
        /// of them are filled. quaNum must not exceed the length of _rune (six by default), or
        /// indexing throws.
        /// </summary>
        public int getNullRuneSlot(int quaNum)
        {
            for (int i = 0; i < quaNum; i++)
            {
                if (CommonCode.Ex.isNull(_rune[i]))
                {
                    return i;
                }
            }

            return -1;
        }

        public bool hasRune()
        {
            foreach (var str in _rune)
            {
                if (CommonCode.Ex.isNotNull(str))
                {
                    return true;
                }
            }

            return false;
        }

        public bool hasRandProps()
        {
            return _randProps != null && _randProps.Count > 0;
        }

        public object[] getRandProp(string key)
        {
            if (_randProps == null)
            {
                return null;
            }

            return _randProps.getVal(key, null);
        }

        /// <summary>
        /// Element 0 of randPropData must be the string id: it becomes the key, and a null key
        /// would make the dictionary throw.
        /// </summary>
        public void setRandProp(params object[] randPropData)
        {
            if (_randProps == null)
            {
                return;
            }

            string id = randPropData[0] as string;

            _randProps[id] = randPropData;
        }

        /// <summary>
        /// Picks a key uniformly by walking the enumeration to a random position. On an empty
        /// dictionary Range(0, 0) yields 0, the loop never runs, and null is returned.
        /// </summary>
        public string randGetPropKey()
        {
            if (_randProps == null)
            {
                return null;
            }

            int i = 0;
            int idx = UnityEngine.Random.Range(0, _randProps.Count);
            foreach (var pair in _randProps)
            {
                if (i == idx)
                {
                    return pair.Key;
                }

                i++;
            }

            return null;
        }

        public void
            removeRandProp(string key, bool needRemoveSkill = false) //needRemoveSkill 是用来区分重铸属性还是随出来的属性
        {
            if (_randProps == null)
            {
                return;
            }

            // A null or empty key does nothing. A key that is present is removed. A key that is
            // absent triggers a scan for a corrupted entry instead.
            if (CommonCode.Ex.isNotNull(key))
            {
                if (_randProps.ContainsKey(key))
                {
                    //有无需要判断
                    if (needRemoveSkill)
                    {
                        // With needRemoveSkill set, element 1 names the skill prefab. The player's
                        // skill under "<_id>_<skill name>" is removed first, but only when Vals
                        // still knows the prop id. The entry itself is removed in either case.
                        var prop = getRandProp(key);
                        var skill =
                            Game_RoleSkill.getPfb(prop.getVal<string>(1, ""));
                        if (skill != null)
                        {
                            if (Vals.Inst.getItemRandProp(prop.getVal<string>(0, "")) == null)
                            {
                                ("无效的随机属性： " + prop.getVal<string>(0, "")).log(Color.red);
                            }
                            else
                            {
                                var skillId = _id + "_" + skill.name;
                                Game_Level.rwInst.rPlayer.removeRandSkill(skillId, skill.rSkillType);
                            }
                        }
                    }

                    _randProps.Remove(key);
                }
                else
                {
                    // Finds the first entry whose element 0 differs from its key. It logs each
                    // character code of the stored id, reports the joined codes through sendGa and
                    // SendGameLog, and removes that one entry.
                    foreach (KeyValuePair<string, object[]> keyValuePair in _randProps)
                    {
                        if (keyValuePair.Value.getVal<string>(0, "") != keyValuePair.Key)
                        {
                            var builder = new StringBuilder();
                            string errorProp = keyValuePair.Value.getVal<string>(0, "");
                            foreach (var charId in errorProp)
                            {
                                ((int) charId).log(Color.red);
                                builder.Append(charId).Append("_");
                            }

                            Game_ExFunc.sendGa("cheat", "randProps",
                                "ErrorId_" + Ex_DataNetOp.getServerName() + "_" + Game_SaveLoad.rwRoleId,
                                builder.ToString());

                            Ex_DataNetOp.SendGameLog(DataNet.LogTag.Error, "随机属性异常",
                                $"异常数据：{builder.ToString()}");
                            _randProps.Remove(keyValuePair.Key);
                            // Returning right after Remove keeps the foreach from advancing over a
                            // modified dictionary, which would throw. At most one mismatched entry
                            // is removed per call.
                            return;
                        }
                    }
                }
            }
        }

        public string randRemoveProp()
        {
            if (_randProps == null)
            {
                return null;
            }

            // Removes one random entry and returns its key. It returns null when the dictionary is
            // empty.
            string key = randGetPropKey();
            if (CommonCode.Ex.isNotNull(key))
            {
                _randProps.Remove(key);
            }

            return key;
        }

        public void clearRandProps()
        {
            if (_randProps == null)
            {
                return;
            }

            _randProps.Clear();
        }

        public string[] getIgnoreIds()
        {
            if (_randProps == null)
            {
                return null;
            }

            // Returns a snapshot array of the current keys, so later changes to _randProps do not
            // alter it.
            var ret = new string[_randProps.Count];
            _randProps.Keys.CopyTo(ret, 0);
            return ret;
        }

        public Dictionary<string, object[]>.ValueCollection getRandProps()
        {
            if (_randProps == null)
            {
                return null;
            }

            // Returns the live value view, not a copy: it reflects later adds and removes, and it
            // must not be enumerated while the dictionary changes.
            return _randProps.Values;
        }

        /// <summary>
        /// isNew uses the configured count for the quality, raised to at least 1. Otherwise the
        /// count is the quality's enum number plus one, so quality value 2 gives 3. Both add
        /// getExRandPropNum.
        /// </summary>
        public int getRandPropNumMax(bool isNew = false)
        {
            if (isNew)
            {
                return Mathf.Max(Vals.Inst.getRandPropNum(_quality), 1) + getExRandPropNum();
            }

            // 旧数据
            return (int) _quality + 1 + getExRandPropNum();
        }


        /// <summary>
        /// Rebuilding is allowed only while no rebuild entries exist yet (null or empty).
        /// RebuildEquip and selfRebuild stop early otherwise.
        /// </summary>
        public bool rCanRebuild => _rebuildProps == null || _rebuildProps.Length < 1;
        public int rRebuildNewCount => _rebuildNewCount;

        /// <summary>
        /// Reading this property can reorder the arrays. When there are at least two entries, the
        /// first lightToHeavy, heavyToLight or dataMainChange_wp entry is swapped into slot 0,
        /// together with its value. For example, [ex_slot, lightToHeavy] becomes [lightToHeavy,
        /// ex_slot]. randChangeWPDataMain and getRoleDataMod depend on the main-stat entry being at
        /// index 0.
        /// </summary>
        public string[] rRebuildProps
        {
            get {
                if (_rebuildProps != null && _rebuildProps.Length > 1)
                {
                    for (int i = 0; i < _rebuildProps.Length; i++)
                    {
                        if (CommonCode.Ex.isNull(_rebuildProps[i]))
                        {
                            continue;
                        }

                        if (!_rebuildProps[i].Equals(rebuildId.lightToHeavy.ToString()) &&
                            !_rebuildProps[i].Equals(rebuildId.heavyToLight.ToString()) &&
                            !_rebuildProps[i].Equals(rebuildId.dataMainChange_wp.ToString()))
                        {
                            continue;
                        }

                        if (i > 0)
                        {
                            //将主词条移到第一位
                            var temp1 = _rebuildProps[0];
                            _rebuildProps[0] = _rebuildProps[i];
                            _rebuildProps[i] = temp1;

                            var temp2 = _rebuildPropVal[0];
                            _rebuildPropVal[0] = _rebuildPropVal[i];
                            _rebuildPropVal[i] = temp2;
                        }

                        // Only the first matching entry is moved; if slot 0 already matches,
                        // nothing is moved.
                        break;
                    }
                }

                return _rebuildProps;
            }
        }

        public float[] rRebuildVals => _rebuildPropVal;


        /// <summary>
        /// Re-rolls a single existing slot at index. The arrays must already be at least index+1
        /// long, because they are not resized here.
        /// </summary>
        public Game_ItemEquip_Save RefreshRebuildEquip(Game_ItemEquip equip, int index)
        {
            Game_ItemEquip_Save ret = this;
            string equipName = "";
            var propAndVal =
                Vals_Rebuild.Inst.randRebuildProp(equip.rEquipType + " " + equip.rSubType,
                    equip, this);
            // Reading rRebuildProps after these writes may swap a main-stat entry into slot 0, so
            // later code in this method sees the reordered arrays.
            ret._rebuildProps[index] = propAndVal.Key;
            ret._rebuildPropVal[index] = propAndVal.Value;
            $"刷新重铸属性{index}:{ret.rRebuildProps[index]} val = {propAndVal.Value}".log(Color.yellow);
            // Some rebuild ids need extra data. ex_suit rolls an extra suit name from the quality,
            // the current sub type and the existing suit name. ex_randPropPool picks an extra prop
            // pool. dataMainChange_wp picks a new main stat and its value.
            if (propAndVal.Key == rebuildId.ex_suit.ToString())
            {
                //处理附加套装
                string exSuitName = Vals.Inst._suitCfgs.genRandSuitName(ret._quality, ret.getSubType(equip), true,
                    ret._suitName);
                ret._exSuitName = exSuitName;
            }

            if (propAndVal.Key == rebuildId.ex_randPropPool.ToString())
            {
                ret._exRandPropPool =
                    getExRandEquipType(getRandPropAllowType(equip, false), propAndVal.Key);
            }

            if (propAndVal.Key == rebuildId.dataMainChange_wp.ToString())
            {
                randChangeWPDataMain(equip);
            }

            // The rebuild entries just changed, so the cached stat mods and sub type are dropped.
            // They are rebuilt on the next getRoleDataMod or getSubType call.
            clearPropCache();
            Game_ItemEquip tempEquip = equip;
            if (CommonCode.Ex.isNotNull(equipName))
            {
                tempEquip = JalmeDex.Game_Item.getPfb(equipName) as Game_ItemEquip;
            }

            if (tempEquip != null)
            {
                // Runs the random-prop validity check against this save. The callback formats the
                // count it receives into a localized hint and shows it as a tip.
                Check.CheckRandPropValidation(tempEquip, ret, delegate(int removeCount)
                {
                    Ex.showTip(string.Format(CommonCode.Ex.local("ui_hint_rebuild_loseInvalidProps"), removeCount));
                });
            }

            return ret;
        }

        /// <summary>
        /// Works like the random overload, but the rebuild id is given by the caller. exData
        /// supplies the extra data instead of rolling it: the suit name, the prop pool, or a
        /// "type,v1 v2 v3" main-stat string.
        /// </summary>
        public Game_ItemEquip_Save RefreshRebuildEquip(Game_ItemEquip equip, int index, string id, string exData = null)
        {
            Game_ItemEquip_Save ret = this;
            string equipName = "";
            var propAndVal =
                Vals_Rebuild.Inst.GetRebuildProp(id, equip.rEquipType + " " + equip.rSubType,
                    equip, this);
            ret._rebuildProps[index] = propAndVal.Key;
            ret._rebuildPropVal[index] = propAndVal.Value;
            $"刷新重铸属性{index}:{ret.rRebuildProps[index]} val = {propAndVal.Value}".log(Color.yellow);
            if (propAndVal.Key == rebuildId.ex_suit.ToString())
            {
                ret._exSuitName = exData;
            }

            if (propAndVal.Key == rebuildId.ex_randPropPool.ToString())
            {
                ret._exRandPropPool = exData;
            }

            if (propAndVal.Key == rebuildId.dataMainChange_wp.ToString())
            {
                // If the main type in exData equals the equipment's current main type,
                // GetChangeWPDataMain falls back to a random choice.
                GetChangeWPDataMain(equip, exData);
            }

            clearPropCache();
            Game_ItemEquip tempEquip = equip;
            if (CommonCode.Ex.isNotNull(equipName))
            {
                tempEquip = JalmeDex.Game_Item.getPfb(equipName) as Game_ItemEquip;
            }

            if (tempEquip != null)
            {
                Check.CheckRandPropValidation(tempEquip, ret, delegate(int removeCount)
                {
                    Ex.showTip(string.Format(CommonCode.Ex.local("ui_hint_rebuild_loseInvalidProps"), removeCount));
                });
            }

            return ret;
        }

        public Game_ItemEquip_Save RebuildEquip(Game_ItemEquip equip, bool isDouble = false,
            System.Action<string> onChangeToVariant = null)
        {
            if (!rCanRebuild)
            {
                return this;
            }

            // Two entries when isDouble is set, otherwise a count rolled by Vals_Rebuild. Fresh
            // arrays replace any previous ones, so the arrays are always exactly that long.
            int rebuildPowerNum = isDouble ? 2 : Vals_Rebuild.Inst.randRebuildPower;
            Game_ItemEquip_Save ret = this;
            ret._rebuildProps = new string[rebuildPowerNum];
            ret._rebuildPropVal = new float[rebuildPowerNum];
            string equipName = "";
            for (int i = 0; i < rebuildPowerNum; i++)
            {
                // Each roll receives this save, whose arrays already hold the earlier rolls of
                // this loop.
                var propAndVal =
                    Vals_Rebuild.Inst.randRebuildProp(equip.rEquipType + " " + equip.rSubType, equip,
                        this);
                ret._rebuildProps[i] = propAndVal.Key;
                ret._rebuildPropVal[i] = propAndVal.Value;
                $"新增重铸属性{i}:{ret.rRebuildProps[i]} val = {propAndVal.Value}".log(Color.yellow);
                if (propAndVal.Key == rebuildId.ex_suit.ToString())
                {
                    //处理附加套装
                    string exSuitName = Vals.Inst._suitCfgs.genRandSuitName(ret._quality, ret.getSubType(equip), true,
                        ret._suitName);
                    ret._exSuitName = exSuitName;
                }

                if (propAndVal.Key == rebuildId.ex_randPropPool.ToString())
                {
                    ret._exRandPropPool =
                        getExRandEquipType(getRandPropAllowType(equip, false), propAndVal.Key);
                }

                if (propAndVal.Key == rebuildId.dataMainChange_wp.ToString())
                {
                    ret.randChangeWPDataMain(equip);
                }
            }

            clearPropCache();
            Game_ItemEquip tempEquip = equip;
            if (CommonCode.Ex.isNotNull(equipName))
            {
                tempEquip = JalmeDex.Game_Item.getPfb(equipName) as Game_ItemEquip;
            }

            if (tempEquip != null)
            {
                Check.CheckRandPropValidation(tempEquip, ret, delegate(int removeCount)
                {
                    Ex.showTip(string.Format(CommonCode.Ex.local("ui_hint_rebuild_loseInvalidProps"), removeCount));
                });
            }

            return ret;
        }

        /// <summary>
        /// Picks a random pool from the rebuild config's _typeStrs. It keeps re-picking while the
        /// banned type string matches the pick, so the result is always a pool the equipment's own
        /// type string does not already match.
        /// </summary>
        public string getExRandEquipType(string banType, string id)
        {
            string pool = Vals_Rebuild.Inst.GetRebuildProp(id)._typeStrs.randGet();

            if (banType.hasMatchWords(pool))
            {
                return getExRandEquipType(banType, id);
            }

            return pool;
        }

        public void randChangeWPDataMain(Game_ItemEquip equip)
        {
            // The config string has the form "type,v1 v2 v3". Picks are retried until the type
            // differs from the equipment's current main stat at rRoleDataMod[0].
            var mainTypeValStr = Vals_Rebuild.Inst.GetRebuildProp(rRebuildProps[0])._typeStrs.randGet();
            string mainType = mainTypeValStr.Split(',', StringSplitOptions.None)[0];
            string[] mainVal = mainTypeValStr.Split(',', StringSplitOptions.None)[1].Split(' ');
            if (mainType == equip.rRoleDataMod[0]._prop._type.ToString())
            {
                randChangeWPDataMain(equip);
                return;
            }

            // The value is chosen by the second base mod. If there is none, if it is not atkSpd or
            // castSpd, or if its value is above 1.1, v1 is used. A value above 0.9 uses v2, and
            // anything lower uses v3. For example, atkSpd 1.0 gives v2 and atkSpd 0.8 gives v3.
            _changeMainType = mainType;
            //攻速和释放都要判断
            if (equip.rRoleDataMod.Length < 2 || (equip.rRoleDataMod[1]._prop._type != eRolePropType.atkSpd &&
                equip.rRoleDataMod[1]._prop._type != eRolePropType.castSpd) || equip.rRoleDataMod[1]._prop._val > 1.1f)
            {
                // The value is written to slot 0, which assumes the dataMainChange_wp entry sits
                // at index 0, as the rRebuildProps getter arranges. InvariantCulture makes '.' the
                // decimal separator whatever the device locale.
                _rebuildPropVal[0] = float.Parse(mainVal[0], CultureInfo.InvariantCulture);
            }
            else if (equip.rRoleDataMod[1]._prop._val > 0.9f)
            {
                _rebuildPropVal[0] = float.Parse(mainVal[1], CultureInfo.InvariantCulture);
            }
            else
            {
                _rebuildPropVal[0] = float.Parse(mainVal[2], CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Same parsing and value choice as randChangeWPDataMain, but the string comes from the
        /// caller.
        /// </summary>
        public void GetChangeWPDataMain(Game_ItemEquip equip, string wpName)
        {
            var mainTypeValStr = wpName;
            string mainType = mainTypeValStr.Split(',', StringSplitOptions.None)[0];
            string[] mainVal = mainTypeValStr.Split(',', StringSplitOptions.None)[1].Split(' ');
            if (mainType == equip.rRoleDataMod[0]._prop._type.ToString())
            {
                randChangeWPDataMain(equip);
                return;
            }

            _changeMainType = mainType;
            //攻速和释放都要判断
            if (equip.rRoleDataMod.Length < 2 || (equip.rRoleDataMod[1]._prop._type != eRolePropType.atkSpd &&
                equip.rRoleDataMod[1]._prop._type != eRolePropType.castSpd) || equip.rRoleDataMod[1]._prop._val > 1.1f)
            {
                _rebuildPropVal[0] = float.Parse(mainVal[0], CultureInfo.InvariantCulture);
            }
            else if (equip.rRoleDataMod[1]._prop._val > 0.9f)
            {
                _rebuildPropVal[0] = float.Parse(mainVal[1], CultureInfo.InvariantCulture);
            }
            else
            {
                _rebuildPropVal[0] = float.Parse(mainVal[2], CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Returns the int value of the first ex_randProp entry, which getRandPropNumMax adds to
        /// the allowed prop count. It returns 0 when there is no such entry.
        /// </summary>
        public int getExRandPropNum()
        {
            if (rRebuildProps == null || rRebuildProps.Length < 1)
            {
                return 0;
            }

            for (int i = 0; i < rRebuildProps.Length; i++)
            {
                if (rRebuildProps[i] == rebuildId.ex_randProp.ToString())
                {
                    return (int) Vals_Rebuild.Inst.GetPropValInt(rRebuildProps[i], rRebuildVals[i]);
                }
            }

            return 0;
        }

        /// 强制重铸为最初的一条重铸属性
        public Game_ItemEquip_Save selfRebuild(Game_ItemEquip equip)
        {
            if (!rCanRebuild)
            {
                return this;
            }
            
            if (CommonCode.Ex.isNotNull(equip.rOrigRebuildProp))
            {
                _rebuildProps = new[] {equip.rOrigRebuildProp};
                _rebuildPropVal= new float[1];
            }

            return this;
        }

        /// <summary>
        /// Copies the listed fields into the target, cloning the collections rather than sharing
        /// them. Fields not listed, such as _id, _lv, _quality and the legend fields, keep the
        /// target's values.
        /// </summary>
        private void copyDataToEquip(Game_ItemEquip_Save newEquipSave)
        {
            newEquipSave._isLocked = _isLocked;
            newEquipSave._randProps = _randProps.deepClone();
            newEquipSave._exp = _exp;
            newEquipSave._enchant = _enchant;
            newEquipSave._equipPower = _equipPower;
            newEquipSave._rebuildProps = rRebuildProps == null ? rRebuildProps : rRebuildProps.copyArray();
            newEquipSave._rebuildPropVal = rRebuildVals == null ? rRebuildVals : rRebuildVals.copyArray();
            newEquipSave._rune = _rune.copyArray();
            newEquipSave._suitName = _suitName;
            newEquipSave._exSuitName = _exSuitName;
        }


        private void clearPropCache()
        {
            _exRoleDataMod = null;
            // An empty string marks the sub type cache as unset, which is what getSubType checks.
            _subType = "";
        }

        /// <summary>
        /// Returns the int value of the first ex_slot entry, or 0 when there is none.
        /// </summary>
        public int getExSolt()
        {
            if (rRebuildProps == null || rRebuildProps.Length < 1)
            {
                return 0;
            }

            for (int i = 0; i < rRebuildProps.Length; i++)
            {
                if (rRebuildProps[i] == rebuildId.ex_slot.ToString())
                {
                    return (int) Vals_Rebuild.Inst.GetPropValInt(rRebuildProps[i], rRebuildVals[i]);
                }
            }

            return 0;
        }

        /// <summary>
        /// The int value of the first ex_equipPower entry times exPowerPerAdd. An int value of 5
        /// gives 0.05, and no entry gives 0.
        /// </summary>
        public ObscuredFloat getExPowerAdd()
        {
            if (rRebuildProps == null || rRebuildProps.Length < 1)
            {
                return 0f;
            }

            for (int i = 0; i < rRebuildProps.Length; i++)
            {
                if (rRebuildProps[i] == rebuildId.ex_equipPower.ToString())
                {
                    return (int) Vals_Rebuild.Inst.GetPropValInt(rRebuildProps[i], rRebuildVals[i]) * (float) exPowerPerAdd;
                }
            }

            return 0f;
        }

        /// <summary>
        /// Cache of the equipment's stat mods after the rebuild entries are applied. Null means it
        /// must be rebuilt, and clearPropCache resets it.
        /// </summary>
        private Game_Role_PropMod[] _exRoleDataMod;

        private string _subType = "";

        /// <summary>
        /// Starts from a deep clone of the equipment's base mods and a copy of its prop
        /// descriptions. It then applies each rebuild entry in rRebuildProps order and caches both
        /// results. Because the getter puts a main-stat change first, later entries scale or adjust
        /// the new main stat.
        /// </summary>
        public Game_Role_PropMod[] getRoleDataMod(Game_ItemEquip equip)
        {
            if (_exRoleDataMod == null)
            {
                _exRoleDataMod = equip.rRoleDataMod.deepClone<Game_Role_PropMod[]>();
                _exPropDesc = equip.rPropDesc.copyArray();
                List<eRolePropType> exPropDescList = new List<eRolePropType>(_exPropDesc);
                if (rRebuildProps == null || rRebuildProps.Length < 1)
                {
                    return _exRoleDataMod;
                }
                for (int i = 0; i < rRebuildProps.Length; i++)
                {
                    if (CommonCode.Ex.isNull(rRebuildProps[i]))
                    {
                        continue;
                    }

                    if (rRebuildProps[i].Equals(rebuildId.variant.ToString()))
                    {
                        // 变形外壳不增加属性
                        continue;
                    }

                    var rebuildProp = Vals_Rebuild.Inst.GetRebuildProp(rRebuildProps[i]);
                    if (rebuildProp == null)
                    {
                        continue;
                    }

                    // The stored roll is converted through the config's GetVal. The resulting
                    // value scales every effect of this entry.
                    float val = rebuildProp.GetVal(rRebuildVals[i]);
                    // ex_dataMain scales the main stat at index 0 by (1 + val). For example, a
                    // base of 100 with val 0.2 becomes 120.
                    if (rRebuildProps[i].Equals(rebuildId.ex_dataMain.ToString()))
                    {
                        var newMod = new List<Game_Role_PropMod>(_exRoleDataMod);
                        newMod[0]._prop._val *= 1 + val;
                        _exRoleDataMod = newMod.ToArray();
                        continue;
                    }

                    // dataMainChange_wp replaces mod 0 with an additive mod of _changeMainType. It
                    // uses the raw stored value, not the converted val, and it also replaces
                    // description 0.
                    if (rRebuildProps[i].Equals(rebuildId.dataMainChange_wp.ToString()))
                    {
                        var newMod = new List<Game_Role_PropMod>(_exRoleDataMod);
                        var changeType = (eRolePropType) Enum.Parse(typeof(eRolePropType), _changeMainType, true);
                        newMod[0] = new Game_Role_PropMod()
                        {
                            _op = eOp.add,
                            _prop = new Game_Role_Property(changeType, _rebuildPropVal[i])
                        };
                        exPropDescList[0] = changeType;
                        _exRoleDataMod = newMod.ToArray();
                        continue;
                    }

                    if (rebuildProp._exRoleDataMod == null || rebuildProp._exRoleDataMod.Length == 0)
                    {
                        continue;
                    }

                    // Each config mod is scaled by val. del removes the first existing mod of the
                    // same type and its description. rep overwrites the first same-type value. A
                    // matching op and type adds to the existing value. Anything else is appended
                    // and its type added to the descriptions.
                    var newModDataMod = new List<Game_Role_PropMod>(_exRoleDataMod);
                    foreach (var mod in rebuildProp._exRoleDataMod)
                    {
                        var addAsNewMod = true;
                        var newModData = mod.deepClone<Game_Role_PropMod>();
                        newModData._prop._val = mod._prop._val * val;
                        var modPropType = mod._prop._type;
                        foreach (var oldMod in newModDataMod)
                        {
                            // For del and rep, addAsNewMod is cleared even when no matching type
                            // exists, so these never append a new mod.
                            if (mod._op == eOp.del)
                            {
                                addAsNewMod = false;
                                if (!oldMod._prop._type.Equals(modPropType))
                                {
                                    continue;
                                }

                                if (exPropDescList.Contains(modPropType))
                                {
                                    exPropDescList.Remove(modPropType); //只有一个OP.add，所以不用遍历所有条件
                                }

                                // The list is modified here, so the loop breaks at once;
                                // continuing the foreach would throw.
                                newModDataMod.Remove(oldMod);
                                break;
                            }

                            if (mod._op == eOp.rep)
                            {
                                addAsNewMod = false;
                                if (!oldMod._prop._type.Equals(modPropType))
                                {
                                    continue;
                                }

                                oldMod._prop._val = newModData._prop._val;
                                break;
                            }

                            if (oldMod._op.Equals(mod._op) && oldMod._prop._type.Equals(modPropType))
                            {
                                addAsNewMod = false;
                                oldMod._prop._val += newModData._prop._val;
                                break;
                            }
                        }

                        //除remove（不会执行到该方法）和调整主词条以外，其他情况都为新增词条，需要放到提示词条列表
                        if (addAsNewMod)
                        {
                            if (!exPropDescList.Contains(newModData._prop._type))
                            {
                                exPropDescList.Add(newModData._prop._type);
                            }

                            newModDataMod.Add(newModData);
                        }
                    }

                    _exRoleDataMod = newModDataMod.ToArray();
                }

                // Only reached when rebuild entries exist. The early return above keeps the plain
                // copy of the base descriptions.
                _exPropDesc = exPropDescList.ToArray();
            }

            return _exRoleDataMod;
        }

        public eRolePropType[] _exPropDesc;

        /// <summary>
        /// Descriptions are computed together with the mods, so the mod cache is built first when
        /// it is empty.
        /// </summary>
        public eRolePropType[] getPropDesc(Game_ItemEquip equip)
        {
            if (_exRoleDataMod == null)
            {
                getRoleDataMod(equip);
            }

            return _exPropDesc;
        }


        /// <summary>
        /// Cached after the first call. Each lightToHeavy entry turns "light" in the sub type into
        /// "heavy", and each heavyToLight entry does the reverse. Because an empty result counts as
        /// unset, an empty base sub type is recomputed on every call.
        /// </summary>
        public string getSubType(Game_ItemEquip equip)
        {
            if (CommonCode.Ex.isNull(_subType))
            {
                _subType = equip.rSubType;
                if (rRebuildProps == null || rRebuildProps.Length < 1)
                {
                    return _subType;
                }

                for (int i = 0; i < rRebuildProps.Length; i++)
                {
                    if (CommonCode.Ex.isNull(rRebuildProps[i]))
                    {
                        continue;
                    }

                    if (rRebuildProps[i].Equals(rebuildId.lightToHeavy.ToString()))
                    {
                        _subType = _subType.Replace("light", "heavy");
                    }
                    else if (rRebuildProps[i].Equals(rebuildId.heavyToLight.ToString()))
                    {
                        _subType = _subType.Replace("heavy", "light");
                    }
                }
            }

            return _subType;
        }

        /// <summary>
        /// Builds a space-separated "equipType subType pool" string, which getExRandEquipType
        /// matches words against. useOldSubType uses the unconverted base sub type.
        /// </summary>
        public string getRandPropAllowType(Game_ItemEquip equip, bool useOldSubType = false)
        {
            if (useOldSubType)
            {
                return string.Format("{0} {1} {2}", equip.rEquipType.ToString(), equip.rSubType, _exRandPropPool);
            }
            else
            {
                return string.Format("{0} {1} {2}", equip.rEquipType.ToString(), getSubType(equip), _exRandPropPool);
            }
        }

        /// <summary>
        /// True when any rebuild entry is ex_enchant.
        /// </summary>
        public bool rIsMulEnchant
        {
            get
            {
                if (rRebuildProps == null || rRebuildProps.Length < 1)
                {
                    return false;
                }

                for (int i = 0; i < rRebuildProps.Length; i++)
                {
                    if (rRebuildProps[i].Equals(rebuildId.ex_enchant.ToString()))
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Requires both an ex_suit entry and a stored extra suit name.
        /// </summary>
        public bool rHasExSuit
        {
            get
            {
                if (rRebuildProps == null || rRebuildProps.Length < 1)
                {
                    return false;
                }

                return rRebuildProps.contains(rebuildId.ex_suit.ToString()) && CommonCode.Ex.isNotNull(_exSuitName);
            }
        }

        public bool rHasSuit => CommonCode.Ex.isNotNull(_suitName) || CommonCode.Ex.isNotNull(_exSuitName);

        /// <summary>
        /// Re-rolls the extra suit name when an ex_suit entry exists but the name is empty. The
        /// cached _subType is used as-is and is not recomputed here.
        /// </summary>
        public void checkExSuit()
        {
            if (CommonCode.Ex.isNull(_exSuitName) && rRebuildProps != null && rRebuildProps.contains(rebuildId.ex_suit.ToString()))
            {
                _exSuitName = Vals.Inst._suitCfgs.genRandSuitName(_quality, _subType, true,
                    _suitName);
                ("你回到旧版本导致重铸套装属性被清空了，重随为:" + CommonCode.Ex.local(_exSuitName)).logError();
            }
        }

        /// <summary>
        /// A stored id without a config in Vals_LegendProp reads as null. An empty or null stored
        /// id is returned unchanged.
        /// </summary>
        public string rRandPropLegend
        {
            get
            {
                if (CommonCode.Ex.isNotNull(_randPropLegend))
                {
                    if (Vals_LegendProp.Inst.GetLegendPropCfg(_randPropLegend) == null)
                    {
                        return null;
                    }
                    else
                    {
                        return _randPropLegend;
                    }
                }
                else
                {
                    return _randPropLegend;
                }
            }
        }

        /// <summary>
        /// Both legend rolls are capped at 1 on read.
        /// </summary>
        public float rRandPropLegendVal => CommonCode.Ex.min(_randPropLegendVal, 1f);
        public float rRandPropLegendExVal => CommonCode.Ex.min(_randPropLegendExVal, 1f);
        public bool rRandPropLegendIsIntensify => _randPropLegendIsIntensify;

        /// <summary>
        /// Rolls a legend prop for the equipment's type. If the resulting value already counts as
        /// maximum for that prop, the stored roll is set to exactly 1. The on-create effect then
        /// runs with the new level and a previous level of 0. Nothing changes when the roll returns
        /// no key.
        /// </summary>
        public void genRandPropLegend(Game_ItemEquip equip, GenEquipType genEquipType = GenEquipType.Normal)
        {
            var propAndVal =
                Vals_LegendProp.Inst.randLegendProp((equip.rEquipType + " " + equip.rSubType), equip, this,
                    genEquipType);
            if (CommonCode.Ex.isNotNull(propAndVal.Key))
            {
                _randPropLegend = propAndVal.Key;
                var prop = Vals_LegendProp.Inst.GetLegendPropCfg(rRandPropLegend);
                var val = Vals_LegendProp.Inst.GetPropValFloat(rRandPropLegend, propAndVal.Value);
                var toVal = Vals_LegendProp.Inst.GetPropValFloat(rRandPropLegend, 1f);
                if (Vals_LegendProp.Inst.rIsPropMax(prop, val, toVal))
                {
                    _randPropLegendVal = 1f;
                }
                else
                {
                    _randPropLegendVal = propAndVal.Value;
                }

                int lastLv;
                int lv;
                bool isPreAwaken;
                Vals_LegendProp.Inst.GetPropInfo(this, out lv, out lastLv, out isPreAwaken);
                LegendPropOnCreate.EffectLegendPropOnCreate(this, equip, lv, 0);
            }
        }

        /// <summary>
        /// The level under the current legend is read before the id changes, so the on-create
        /// effect receives both the new and the previous level. When there is no valid current
        /// legend, the previous level stays 0.
        /// </summary>
        public void genRandPropLegend(Game_ItemEquip equip, string propId, float val, bool isIntensify = false)
        {
            int lastLv = 0;
            int lv = 0;

            if (CommonCode.Ex.isNotNull(rRandPropLegend))
            {
                bool isPreAwaken;
                Vals_LegendProp.Inst.GetPropInfo(this, out lastLv, out _, out isPreAwaken);
            }

            _randPropLegend = propId;
            _randPropLegendVal = val;
            // The intensify flag is only ever set to true in this class, never cleared, so one
            // intensified set keeps it on.
            if (isIntensify)
            {
                _randPropLegendIsIntensify = true;
            }

            bool isPreAwaken_;
            Vals_LegendProp.Inst.GetPropInfo(this, out lv, out _, out isPreAwaken_);
            LegendPropOnCreate.EffectLegendPropOnCreate(this, equip, lv, lastLv);
        }

        /// <summary>
        /// Same flow as genRandPropLegend with an explicit id, but the value goes to
        /// _randPropLegendExVal and the main roll is left unchanged.
        /// </summary>
        public void genRandPropExLegend(Game_ItemEquip equip, string propId, float val, bool isIntensify = false)
        {
            int lastLv = 0;
            int lv = 0;

            if (CommonCode.Ex.isNotNull(rRandPropLegend))
            {
                bool isPreAwaken;
                Vals_LegendProp.Inst.GetPropInfo(this, out lastLv, out _, out isPreAwaken);
            }

            _randPropLegend = propId;
            _randPropLegendExVal = val;
            if (isIntensify)
            {
                _randPropLegendIsIntensify = true;
            }

            bool isPreAwaken_;
            Vals_LegendProp.Inst.GetPropInfo(this, out lv, out _, out isPreAwaken_);
            LegendPropOnCreate.EffectLegendPropOnCreate(this, equip, lv, lastLv);
        }
    }

    /// <summary>
    /// 道具符文的强化数据
    /// </summary>
    [Serializable]
    public class Game_ItemRune_LvData
    {
        /// <summary>
        /// Stat, buff and runtime modifier arrays grouped for one rune level. Any of them may be
        /// null after loading.
        /// </summary>
        public Game_RoleSkill_PropMod[] _skillDataMod;
        public Game_Role_PropMod[] _roleDataMod;
        public Game_RoleBuff_Mod[] _roleBuffMod;
        public Game_RoleSkill_RtMod[] _rtMod;
    }

    /// <summary>
    /// Pairs a source role prop type with a target skill prop type and a rate. It defaults to hp as
    /// the source and atk as the target, with a rate of 0.
    /// </summary>
    [System.Serializable]
    public class PropRate
    {
        public eRolePropType _from = eRolePropType.hp;
        public eRoleSkillPropType _to = eRoleSkillPropType.atk;
        public float _rate;
    }
}
