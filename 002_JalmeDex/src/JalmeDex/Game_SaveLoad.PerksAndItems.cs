/*
 * Keeps perk, item and shard data in the save store, reading and writing through Inst's keyed
 * getData, setData and delData calls. Perks are held in one hashtable per group, and
 * rwCurPerksGroupIndex picks the group that lookups, writes and the consistency checks act on;
 * group 0 is read from the legacy _key_perks key. The perk checks compare the saved perks with
 * point limits, and may set a repair flag and push the saved set to the player; delPerksState
 * clears that flag again. addItem chooses a backpack group from the item's prefab type, and
 * addOldItem updates the single _key_item table. Both send full backpacks to a temporary store and
 * enchant items to a hidden store. Some counts are saved through Sec_Bit.encode with a key and
 * read back with Sec_Bit.decode, while others are plain ints.
 */
using System;
using CommonCode;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Random = UnityEngine.Random;

namespace JalmeDex
{
    public static partial class Game_SaveLoad
    {
        #region 常用

        public static int rwPerkspackGemRow
        {
            // Stored encoded with _secKey under _key_EquipGroup. When nothing is saved, the
            // default is encode(0), so the getter decodes to 0.
            get => Sec_Bit.decode(Inst.getData(_key_EquipGroup, "rwPerkspackGemRow", Sec_Bit.encode(0, _secKey)), _secKey);
            set => Inst.setData(_key_EquipGroup, "rwPerkspackGemRow", Sec_Bit.encode(value, _secKey));
        }

        /// <summary>
        /// Matches by the bound skill's resource name, not by perk id. It scans every entry of the
        /// current group, looks each key up in Vals.Inst.getPerk, and skips keys that have no
        /// config.
        /// </summary>
        public static bool hasPerk(string name)
        {
            var perks = rwPerksGroup(rwCurPerksGroupIndex);

            if (perks == null)
                return false;

            foreach (DictionaryEntry dictionaryEntr in perks)
            {
                var data = Vals.Inst.getPerk(dictionaryEntr.Key as string);

                if (data != null && data._bindSkill.rResName.Equals(name))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// The Hashtable indexer gives null for a missing key, so a missing group or a missing perk
        /// both give level 0.
        /// </summary>
        public static int getPerk(string perkId)
        {
            var perks = rwPerksGroup(rwCurPerksGroupIndex);

            if (perks == null)
                return 0;

            var val = perks[perkId];

            if (val != null)
                return (int) val;

            return 0;
        }

        /// <summary>
        /// Held only in a static field and never written through Inst. setPerk also assigns it
        /// whenever it stores a positive level.
        /// </summary>
        public static void setNewAddedPerk(string perkID)
        {
            _rtNewAddedPerk = perkID;
        }

        public static string getNewAddedPerk()
        {
            return _rtNewAddedPerk;
        }

        public static void removeNewAddedPerkHint()
        {
            _rtNewAddedPerk = null;
        }

        public static void setPerk(string perkId, int lv = 1)
        {
            setPerk(rwCurPerksGroupIndex, perkId, lv);
        }

        /// <summary>
        /// A level above 0 writes the perk, and a level of 0 or less deletes it. Group 0 is written
        /// to _key_perks, and that table is then also stored under key_PerksGroup_0, so both keys
        /// hold group 0; rwPerksGroup(0), however, reads only _key_perks. For example, setPerk(2,
        /// "x", 0) deletes "x" from key_PerksGroup_2 only, while setPerk(0, "x", 0) deletes it from
        /// both keys.
        /// </summary>
        public static void setPerk(int groupID, string perkId, int lv = 1)
        {
            if (lv > 0)
            {
                if (groupID == 0)
                {
                    Inst.setData(_key_perks, perkId, lv);

                    var hashtable = Inst.getData<Hashtable>(_key_perks, null);

                    Inst.setData("key_PerksGroup_" + groupID, hashtable);
                }
                else
                    Inst.setData("key_PerksGroup_" + groupID, perkId, lv);

                _rtNewAddedPerk = perkId;
            }
            else
            {
                if (groupID == 0)
                    Inst.delData(_key_perks, perkId);

                Inst.delData("key_PerksGroup_" + groupID, perkId);
            }
        }


        /// <summary>
        /// The first call after isCheckOldSeasonPerks is set runs checkUselessPerks once, then
        /// clears the flag. Without checkCheat the current group is returned as stored. With
        /// checkCheat, a group that fits in rTotalPerkPoint is returned unchanged.
        /// </summary>
        public static Hashtable getPerks(bool checkCheat = false)
        {
            if (isCheckOldSeasonPerks)
            {
                checkUselessPerks();
                isCheckOldSeasonPerks = false;
            }

            if (checkCheat)
            {
                var data = rwPerksGroup(rwCurPerksGroupIndex);
                var perkpoint = (int)rTotalPerkPoint;
                if (data != null && data.Count > perkpoint)
                {
                    // The cheat ceiling is role level plus _exPerkMaxCount. For example, with
                    // level 10, an extra of 5 and 12 total points, a group of 13 perks goes to
                    // repair and returns null. A group of 16 perks is reported, has its group
                    // cleared, and also returns null.
                    var maxPerkHaveCount = rwRoleLv + (int)Vals.Inst._exVals._exPerkMaxCount;
                    if (data.Count > maxPerkHaveCount)
                    {
                        //防止作弊?
                        Game_ExFunc.sendGaCheat(rwRoleId, _key_perks);
                        Game_ExFunc.popMsgBox("error", "error_msg_cheat_perks", "ok", true);
                        // clearPerks removes the whole current group, including the legacy key
                        // when the group is 0, before data is nulled and returned.
                        clearPerks(rwCurPerksGroupIndex);
                        data = null;
                    }
                    //超出等级 但是 没有超出最大值 弹修复界面， 防止作弊和错误
                    else
                    {
                        // Sets the repair flag only once. The player then gets the saved perks so
                        // that spare points are worked out from them.
                        if (getPerksState() == false)
                            setPerksState();

                        //直接使用期望的技能点数, 计算出剩余属性点数
                        if (Game_Level.rwInst != null && Game_Level.rwInst.rPlayer != null)
                            Game_Level.rwInst.rPlayer.setPerks(data, true);

                        // Returns null instead of the oversized set, so callers cannot use it
                        // while the repair is pending.
                        return null;
                    }
                }


                return data;
            }
            else
                return rwPerksGroup(rwCurPerksGroupIndex);
        }

        /// <summary>
        /// Gives null when nothing has been saved for the group. Group 0 goes through
        /// getOldDataPerks, and the other groups read key_PerksGroup_N.
        /// </summary>
        public static Hashtable rwPerksGroup(int groupID)
        {
            if (groupID == 0) return getOldDataPerks(groupID);

            return Inst.getData<Hashtable>("key_PerksGroup_" + groupID, null);
        }

        public static eWeaponType rwUseWeaponPerk
        {
            get
            {
                // The stored weapon type is per perk group.
                eWeaponType type = rWeaponPerk(rwCurPerksGroupIndex);
                if (type == eWeaponType.empty)
                {
                    // When nothing is stored for the current group, it falls back to the main
                    // equip type, or to prop_sword when that is empty too. The setter then saves
                    // the fallback, so later reads skip this branch.
                    type = rMainEquipType == eWeaponType.empty ? eWeaponType.prop_sword : rMainEquipType;
                    rwUseWeaponPerk = type;
                }
                return type;
            }
            set
            {
                wWeaponPerk(rwCurPerksGroupIndex, value);
            }
        }

        public static eWeaponType rWeaponPerk(int groupID)
        {
            // Saved as the enum name string, with the name of eWeaponType.empty as the default.
            return Inst.getData($"_key_WeaponPerks_{groupID}", eWeaponType.empty.ToString()).toEnum<eWeaponType>();
        }

        public static void wWeaponPerk(int groupID, eWeaponType type)
        {
            Inst.setData($"_key_WeaponPerks_{groupID}", type.ToString());
        }

        /// <summary>
        /// checkUselessPerks and CheckPerksState read this table by weapon type name. The value
        /// they expect is a comma-separated list of perk ids.
        /// </summary>
        public static Hashtable rWeaponPerkID(int groupID)
        {
            return Inst.getData<Hashtable>($"_key_WeaponPerksID_{groupID}", null);
        }

        public static void wWeaponPerkID(int groupID, Hashtable value)
        {
            Inst.setData($"_key_WeaponPerksID_{groupID}", value);
        }

        /// <summary>
        /// The groupID argument is not used, so the result is always the legacy _key_perks table.
        /// </summary>
        public static Hashtable getOldDataPerks(int groupID)
        {
            return Inst.getData<Hashtable>(_key_perks, null);
        }

        public static void checkUselessPerks()
        {
            // Uses the current group and its current weapon type from rwUseWeaponPerk. That getter
            // may itself save a fallback weapon type.
            var data = rwPerksGroup(rwCurPerksGroupIndex);
            if (data == null || data.Count <= 0)
                return;

            // The keys are copied first because setPerk(…, 0) deletes from this same hashtable,
            // and changing a Hashtable while enumerating it throws.
            string[] keys = new string[data.Count];
            data.Keys.CopyTo(keys, 0);
            for (int i = 0; i < keys.Length; i++)
            {
                var item = Vals.Inst.getPerk(keys[i]);
                // A perk survives only if it has config, its key does not start with "ss_", and
                // its category is atk, def or the current weapon type's name. Any other key,
                // including an "ss_" key or one with no config, reaches the delete below.
                if (item != null && !keys[i].StartsWith("ss_"))
                {
                    if (item._category.Equals("atk") || item._category.Equals("def"))
                    {
                        //通用类转为不处理
                        continue;
                    }
                    else
                    {
                        if (item._category.Equals(rwUseWeaponPerk.ToString()))
                        {
                            //武器类技能，如果是当前主武器，则不处理
                            continue;
                        }
                    }
                }
                //删除不是自己武器类型的技能
                setPerk(keys[i], 0);
            }

            //为了兼容以前的技能，以前技能没有保存武器技能项，所以可以增加对应技能
            var hashtable = rWeaponPerkID(rwCurPerksGroupIndex);
            // An empty default keeps the re-add loop at zero passes when no id list is saved for
            // this weapon type.
            string[] weaponPerks = new string[0];
            if (hashtable != null)
            {
                var names = hashtable[rwUseWeaponPerk.ToString()] as string;
                if (names.isNotNull())
                {
                    weaponPerks = names.Split(',');
                }
            }

            for (int i = 0; i < weaponPerks.Length; i++)
            {
                // Every listed id that has config and is currently at level 0 is added back at
                // level 1. Each such setPerk also updates _rtNewAddedPerk.
                if (Vals.Inst.getPerk(weaponPerks[i]) != null && getPerk(weaponPerks[i]) == 0)
                {
                    setPerk(weaponPerks[i]);
                }
            }
        }

        /// <summary>
        /// 是否超过总技能点
        /// </summary>
        /// <returns></returns>
        public static bool CheckPerksState()
        {
            // Returns true on the first limit that is exceeded, in this order: total perk count
            // against rTotalPerkPoint, then atk and def perks against rTotolNormalPerkPoint, then
            // the current weapon's id list against rWeaponLv. Only when all three pass does it
            // clear the repair state and return false.
            var perks = rwPerksGroup(rwCurPerksGroupIndex);

            if (perks != null && perks.Count > (int)rTotalPerkPoint)
            {
                return true;
            }

            if (perks != null && perks.Count > 0)
            {
                var totalpoint = 0;
                string[] keys = new string[perks.Count];
                perks.Keys.CopyTo(keys, 0);
                for (int i = 0; i < keys.Length; i++)
                {
                    var item = Vals.Inst.getPerk(keys[i]);
                    if (item != null && (item._category.Equals("atk") || item._category.Equals("def")))
                    {
                        totalpoint++;
                    }
                }

                // For example, if rTotolNormalPerkPoint is 4 and five perks have category atk or
                // def, the method returns true even when the overall count is within the total.
                if (totalpoint > (int)rTotolNormalPerkPoint)
                {
                    return true;
                }
            }

            //检查越权武器类技能
            var hashtable = rWeaponPerkID(rwCurPerksGroupIndex);
            if (hashtable != null)
            {
                string[] weaponPerks = new string[0];
                var names = hashtable[rwUseWeaponPerk.ToString()] as string;
                if (names.isNotNull())
                {
                    weaponPerks = names.Split(',');
                }

                // For example, with weapon level 2 and a saved list "a,b,c", the list length of 3
                // is greater than 2, so the method returns true.
                var wLv = rWeaponLv(rwUseWeaponPerk);
                if (weaponPerks.Length > wLv)
                {
                    return true;
                }
            }

            // Reached only when none of the three limits is exceeded.
            delPerksState();
            return false;
        }

        /// <summary>
        /// Only the total-count limit is checked here. It dereferences Game_Level.rwInst.rPlayer
        /// directly, so it needs a running level whenever the repair branch is taken.
        /// </summary>
        public static bool CheckPerksExceptionState()
        {
            //异常修复要修复的是超出最大总技能点而已的, 其他属于正常的
            var perks = rwPerksGroup(rwCurPerksGroupIndex);
            
            //检查    严重错误, 大于等于技能树点数
            if (perks != null
                && perks.Count > (int)rTotalPerkPoint)
            {
                //排除作弊检查的数量外的    可以受到自动学习等影响, 不在最开始时检查(自动学习只能学已经学过的)
                if (perks.Count <= rwRoleLv + (int)Vals.Inst._exVals._exPerkMaxCount)
                {
                    // Sets the flag once, then gives the player the saved perks so that spare
                    // points are computed from them.
                    if (!getPerksState())
                        setPerksState();
                    
                    //直接使用期望的技能点数, 计算出剩余属性点数
                    Game_Level.rwInst.rPlayer.setPerks(perks, true);

                    //防止暂停可以窃取修复界面,并且直接打开背包偷秘宝
                    var t = Time.timeScale;
                    // The previous timeScale was captured in t first. Both callbacks passed to
                    // popMsgBox put it back, so play stays nearly frozen until the message box
                    // calls one of them.
                    Game_ExFunc.timeScaleSet(0.00001f);
                
                    // This exclamation marker on the perks menu is removed again in delPerksState.
                    BattleUiEventManager.Inst.AddMenuState(BattleUiEventManager.eMenuEventState.exclamationPoint, eMenuFunctionType.perks);
                    Game_ExFunc.popMsgBox("error", "error_msg_repair_perks", "ok", true,
                        () =>
                        {
                            Game_ExFunc.timeScaleSet(t);
                        }, () =>
                        {
                            Game_ExFunc.timeScaleSet(t);
                        });
                }

                // Returns true for any count above the total. When the count is also past the
                // cheat ceiling, this method does nothing else.
                return true;
            }
            else
            {
                // Because the count fits, the repair state is cleared and the player's perks are
                // refreshed if the flag was set.
                delPerksState();
                return false;
            }
        }

        public static bool getPerksState()
        {
            // The flag defaults to false when it has never been saved.
            return Inst.getData(_key_perksRepair, false);
        }

        public static void setPerksState()
        {
            Inst.setData(_key_perksRepair, true);
        }
        
        public static void delPerksState()
        {
            // Only when the repair flag is set does it delete the flag, push the current group to
            // the player and remove the menu marker; that step also needs Game_Level.rwInst. The
            // first-state flag is cleared in every case.
            var data = rwPerksGroup(rwCurPerksGroupIndex);
            if (getPerksState())
            {
                Inst.delData(_key_perksRepair);
                
                Game_Level.rwInst.rPlayer.setPerks(data, true);
                BattleUiEventManager.Inst.RemoveMenuState(BattleUiEventManager.eMenuEventState.exclamationPoint, eMenuFunctionType.perks);
            }
            
            delPerksFirstState();
        }

        public static void delPerksFirstState()
        {
            Inst.delData(_key_perksRepairFirst);
        }

        public static bool gelPerksFirstState()
        {
            // Reads _key_perksRepairFirst, which defaults to false. selPerksFirstState sets it and
            // delPerksFirstState deletes it.
            return Inst.getData(_key_perksRepairFirst, false);
        }

        public static void selPerksFirstState()
        {
            Inst.setData(_key_perksRepairFirst, true);
        }

        public static void savePerks()
        {
            // Uses getPerks without checkCheat, so the one-time checkUselessPerks pass may run
            // here first.
            var data = getPerks();
            if (data != null)
            {
                // Each backup is cleared only when its source exists. With a null source, the
                // previous backup is kept.
                _perksBackup.Clear();
                foreach (DictionaryEntry entry in data)
                {
                    _perksBackup[entry.Key] = entry.Value;
                }
            }

            var hash = rWeaponPerkID(rwCurPerksGroupIndex);
            if (hash != null)
            {
                _weaponPerksBackup.Clear();
                foreach (DictionaryEntry entry in hash)
                {
                    _weaponPerksBackup[entry.Key] = entry.Value;
                }
            }
        }

        public static void restorePerks()
        {
            // Writes the backups back into the same hashtable objects that getPerks and
            // rWeaponPerkID return, clearing them first. When a source is null, nothing is
            // recreated from the backup. The tables get whatever the backups hold when this runs,
            // so savePerks needs to run before it.
            var data = getPerks();
            if (data != null)
            {
                data.Clear();
                foreach (DictionaryEntry entry in _perksBackup)
                {
                    data[entry.Key] = entry.Value;
                }
            }

            var hash = rWeaponPerkID(rwCurPerksGroupIndex);
            if (hash != null)
            {
                hash.Clear();
                foreach (DictionaryEntry entry in _weaponPerksBackup)
                {
                    hash[entry.Key] = entry.Value;
                }
            }
        }

        public static void clearPerks(int groupID)
        {
            // Group 0 also has its legacy _key_perks key removed, because rwPerksGroup(0) reads
            // from there.
            if (groupID == 0)
                Inst.delData(_key_perks);

            Inst.delData("key_PerksGroup_" + groupID);
        }

        public static void clearAllPerks()
        {
            // Clears groups 0 through rwPerksGroupUnlockCount - 1, then the saved weapon types
            // through delAllUseWeaponPerk.
            for (int i = 0; i < rwPerksGroupUnlockCount; i++)
            {
                clearPerks(i);
            }

            delAllUseWeaponPerk();
        }

        public static void resetSeasonCard(int seasonNumber)
        {
            // Season 2 maps to the key "season3Card", with no leading underscore, and returns
            // early. Any other number n deletes "_season{n}Card"; for example, 4 deletes
            // "_season4Card".
            if (seasonNumber == 2)
            {
                Inst.delData("season3Card");
                return;
            }

            Inst.delData($"_season{seasonNumber}Card");
        }
        #endregion

        //--------------------词缀------------------------

        #region 词缀

        public static void reCalTotalShardNums()
        {
            // Rebuilds the encoded total by adding getDungeonShardNum over every entry of
            // Vals.Inst._dungeonShards, then overwrites the stored value.
            var nums = 0;

            foreach (var item in Vals.Inst._dungeonShards)
            {
                nums += getDungeonShardNum(item._id);
            }

            Inst.setData(_key_dungeonShardTotalNums, Sec_Bit.encode(nums, _secKey));
        }

        public static void addShardNum(int count)
        {
            // The sum is not capped at _maxShardNum here; isShardFull compares against that limit
            // separately.
            var totalNum = getTotalShardNums() + count;

            // The stored value goes through max(0), while the log below records the unclamped sum.
            // For example, a total of 3 plus a count of -5 logs -2.
            Inst.setData(_key_dungeonShardTotalNums, Sec_Bit.encode(totalNum.max(0), _secKey));

            Ex_DataNetOp.SendMergeLog(DataNet.LogTag.Resource, "副本词缀", $"{totalNum}", DataNet.LogScene.None, DataNet.LogSourceType.Shards);
        }

        public static int getTotalShardNums()
        {
            var val = Inst.getData(_key_dungeonShardTotalNums, Sec_Bit.encode(0, _secKey));
            return Sec_Bit.decode(val, _secKey);
        }

        /// <summary>
        /// True once the decoded total reaches _maxShardNum or goes above it.
        /// </summary>
        public static bool isShardFull() => getTotalShardNums() >= _maxShardNum;


        #endregion

        #region 临时物品

        static int getTempItemNum(string itemName, string id = "")
        {
            // The table key is _key_tempItem plus the id. The default id "" gives the main
            // temporary store, and "2" gives the second one. Counts here are plain ints.
            return Inst.getData(_key_tempItem + id, itemName, 0);
        }

        static void setTempItemNum(string itemName, int val, string id = "")
        {
            Inst.setData(_key_tempItem + id, itemName, val);
        }

        static void addTempItem(string itemName, int addVal = 1, string id = "")
        {
            // A result below 1 deletes the entry, so saved temporary counts are always at least 1.
            // For example, 2 plus -2 gives 0, and the entry is removed.
            int cur = getTempItemNum(itemName, id) + addVal;
            if (cur < 1)
                Inst.delData(_key_tempItem + id, itemName);
            else
                setTempItemNum(itemName, cur, id);
        }

        //获取临时物品清单
        public static Hashtable getTempItems(string id = "")
        {
            // When the table is missing, it creates a hashtable with capacity 128, saves it and
            // returns it.
            var ret = Inst.getData<Hashtable>(_key_tempItem + id, null);
            if (ret == null)
            {
                ret = new Hashtable(128).sync();
                Inst.setData(_key_tempItem + id, ret);

            }
            return ret;
        }

        //秘宝的,特殊物品两个临时背包
        public static int getAllTempItemCount()
        {
            // Counts distinct entries in both stores, not quantities, and creates either table if
            // it is missing.
            return getTempItems().Count + getTempItems("2").Count;
        }

        //临时物品清空
        public static void clearTempItems()
        {
            // 暂时性措施，因为旧的秘宝的临时背包是共享的，所以按新的做法，要分开
            Inst.delData(_key_tempItem2);
            // The order matters: the main table is read and saved under _key_tempItem2 before
            // _key_tempItem is deleted. Its contents therefore move to _key_tempItem2 rather than
            // being discarded.
            Inst.setData(_key_tempItem2, getTempItems());
            Inst.delData(_key_tempItem);
        }

        public static void changeTempToHide(string itemName, string id)
        {
            CommonCode.Ex.log("转移材料：" + itemName + " @ " + id, Color.red);

            // Moves the whole count for that store and id into the hidden store. A zero count does
            // nothing.
            int num = getTempItemNum(itemName, id);

            if (num > 0)
            {
                addTempItem(itemName, -num, id);
                addHideItem(itemName, num);
            }
        }

        #endregion
        
        #region 保存隐藏物品HideItem
        
        public static int getHideItemNum(string itemName)
        {
            // Hidden counts are encoded with _secKey_s, which is a different key from the _secKey
            // used for the shard total.
            var val = Inst.getData(_key_hideItem, itemName, Sec_Bit.encode(0, _secKey_s));
            return Sec_Bit.decode(val, _secKey_s);
        }

        static void setHideItemNum(string itemName, int val)
        {
            Inst.setData(_key_hideItem, itemName, Sec_Bit.encode(val, _secKey_s));
        }

        static void addHideItem(string itemName, int addVal = 1)
        {
            // Uses the same rule as the temporary store: a result below 1 deletes the entry.
            int cur = getHideItemNum(itemName) + addVal;
            if (cur < 1)
                Inst.delData(_key_hideItem, itemName);
            else
                setHideItemNum(itemName, cur);
        }

        //获取隐藏物品清单
        public static Hashtable getHideItems()
        {
            // Uses the same create-on-miss rule as getTempItems, with capacity 128, saving the new
            // table.
            var ret = Inst.getData<Hashtable>(_key_hideItem, null);
            if (ret == null)
            {
                ret = new Hashtable(128).sync();
                Inst.setData(_key_hideItem, ret);
            }
            return ret;
        }

        //隐藏碎片清空
        public static void clearHideItems()
        {
            Inst.delData(_key_hideItem);
        }

        public static int rwChangeNewBackpackNum
        {
            get
            {
                // Saved under "hasChangeNewBackpack" and defaults to 0.
                return Inst.getData("hasChangeNewBackpack", 0);
            }

            set
            {
                Inst.setData("hasChangeNewBackpack", value);
            }
        }
        #endregion
        //--------------------背包------------------------

        #region 背包
        public static int getItemNum(string itemName)
        {
            // Reads the old single _key_item table. The prefab type decides whether the entry is
            // decoded with _secKey_s (smelt) or read as a plain int.
            Game_Item pfb = Game_Item.getPfb(itemName);

            if (pfb != null && pfb.rType == eItemType.smelt)
                return getItemNumSec(itemName);
            else return Inst.getData(_key_item, itemName, 0);
        }
        public static int getItemNumSec(string itemName)
        {
            var val = Inst.getData(_key_item, itemName, Sec_Bit.encode(0, _secKey_s));
            var t = Sec_Bit.decode(val, _secKey_s);
            return t;
        }

        public static void delItem(string itemName)
        {
            Inst.delData(_key_item, itemName);
        }
        public static void addOldItem(string itemName, int addVal = 1, bool isNew = true, bool skipEnchant = false)
        {
            // The route order is: ban check, proxies, boss cards, enchant to the hidden store,
            // medicine to season data, the skin voucher, and skins with no Game_Item prefab. Only
            // after those does the count in _key_item change.
            Check.checkBanItem(itemName, Vals.Inst._exVals._banItemIDList.Split(','));
            
            //背包增加的检查 先把不增加到背包里的事物检查或者走别的逻辑处理了
            if (addItemProxy != null)
            {
                // Each delegate is called with the name and count. The first one that returns true
                // stops the add, because false != true.
                var listeners = addItemProxy.GetInvocationList();
                foreach (var invo in listeners)
                {
                    if (false != (bool)invo.DynamicInvoke(new object[] { itemName, addVal }))
                        return;
                }
            }

            //资源副本boss卡
            if (itemName.StartsWith("bosscard_"))
            {
                // The text after "bosscard_" must parse as an int, or int.Parse throws. For
                // example, "bosscard_7" adds to boss card 7.
                int num = int.Parse(itemName.Replace("bosscard_", ""));
                addEndlessBossCardNum(num, addVal);
                return;
            }

            Game_Item pfb = Game_Item.getPfb(itemName);
            // Passing skipEnchant keeps an enchant item in _key_item, which changeToHide needs
            // when it removes one.
            if (!skipEnchant && pfb != null && pfb.rType == eItemType.enchant)
            {
                addHideItem(itemName, addVal);
                return;
            }

            if (pfb != null && pfb.rType == eItemType.medicine)
            {
                Season.SeasonDataOp.addItem(itemName, addVal, isNew);
                return;
            }

            if (pfb != null && pfb.rType == eItemType.goods && string.Equals(itemName, "voucher_skin_normal"))
            {
                AddSkinRewardKeys(addVal);
                return;
            }

            if (pfb == null)
            {
                // Skins are looked up only when no Game_Item prefab exists.
                Game_ItemSkin pfb2 = Ui_SkinChange.getSkinPfb(itemName);
                if (pfb2 != null && pfb2.rType == eItemType.skin)
                {
                    addSkinItemByName(itemName);
                    return;
                }
            }

            bool sm = pfb != null && pfb.rType == eItemType.smelt;
            int cur = sm ? getItemNumSec(itemName) : getItemNum(itemName);

            if (sm)
                Ex_CheatCheck.Inst.checkSmeltLog(itemName, cur, addVal);
            
            //背包满且增减数量>0
            if (rIsOldBackpackFull && cur < 1 && addVal > 0)
            {
                addTempItem(itemName, addVal);
                return;
            }

            //将物品作为新物品进行标识
            if (isNew && addVal > 0)
                setItemHint(itemName);

            int next = cur + addVal;

            // For example, a current count of 3 with an add of -5 gives -2, and the entry is
            // deleted instead of being stored below 1.
            if (next < 1)
            {
                Inst.delData(_key_item, itemName);
                return;
            }
            // Smelt items are saved encoded and other items as plain ints, matching how getItemNum
            // reads them back.
            if (sm)
                setItemNumSec(_key_item, itemName, next);
            else
                setItemNum(_key_item, itemName, next);
        }

        public static void clearItem()
        {
            // Deletes the whole _key_item table.
            Inst.delData(_key_item);
        }

        public static string[] getItems(System.Comparison<string> cmpFunc = null)
        {
            // GetPureItems creates the table if it is missing. Without cmpFunc, the keys come back
            // in Hashtable order.
            ICollection _keys = GetPureItems().Keys;
            string[] sortedKeys = new string[_keys.Count];
            _keys.CopyTo(sortedKeys, 0);
            if (cmpFunc == null)
                return sortedKeys;

            return sortedKeys.sort(cmpFunc);
        }

        public static void changeToHide(string itemName)
        {
            CommonCode.Ex.log("转移材料：" + itemName, Color.red);
            // The count comes from the old _key_item table.
            int num = getItemNum(itemName);
            if (num > 0)
            {
                // The item is removed from the backpack first and then added to the hidden store.
                // The old backpack's add is used, which is where the count was read from;
                // skipEnchant keeps the removal from being sent to the hidden store itself.
                addOldItem(itemName, -num, true, true);
                addHideItem(itemName, num);
            }
        }
        #endregion

        //--------------------背包分类------------------------
        #region 背包新
        public static int getItemNumInAnyGroup(string itemName)
        {
            // Smelt items are read only from the encoded Smelt group. Other items are checked in
            // Other, then Rune, then Equip, and the first positive count is returned; the Enchant
            // group is not checked. For example, 0 in Other and 1 in Rune returns 1.
            Game_Item pfb = Game_Item.getPfb(itemName);

            if (pfb != null && pfb.rType == eItemType.smelt)
            {
                return getItemNumSec(itemName, ItemGroup.Smelt);
            }
            else
            {
                int num = 0;
                num = getItemNum(itemName, ItemGroup.Other);
                if (num > 0)
                    return num;

                num = getItemNum(itemName, ItemGroup.Rune);
                if (num > 0)
                    return num;

                num = getItemNum(itemName, ItemGroup.Equip);
                return num;
            }

        }

        public static int getItemNum(string itemName, ItemGroup group)
        {
            // The Smelt group is read encoded, and every other group is read as a plain int under
            // its group key.
            if (group == ItemGroup.Smelt)
            {
                return getItemNumSec(itemName, group);
            }
            string key = Bp_dataHelper.getGroupKey(group);
            return Inst.getData(key, itemName, 0);
        }

        static void setItemNum(string groupKey, string itemName, int val)
        {
            Inst.setData(groupKey, itemName, val);
        }
        public static int getItemNumSec(string itemName, ItemGroup group)
        {
            string key = Bp_dataHelper.getGroupKey(group);
            var val = Inst.getData(key, itemName, Sec_Bit.encode(0, _secKey_s));
            var t = Sec_Bit.decode(val, _secKey_s);
            return t;
        }

        static void setItemNumSec(string groupKey, string itemName, int val)
        {
            Inst.setData(groupKey, itemName, Sec_Bit.encode(val, _secKey_s));
            // After saving, it logs the group's new item count from GetGroupItemCount.
            CommonCode.Ex.log($"{groupKey} + {val} => {GetGroupItemCount(groupKey)}");
        }


        /// <summary>
        /// 或者符文到普通背包不用符文背包？记得更改key和rank，和down！
        /// </summary>
        /// <param name="itemName"></param>
        /// <param name="addVal"></param>
        /// <param name="group"></param>
        public static void addItem(string itemName, int addVal = 1, bool isNew = true, bool skipEnchant = false, ItemGroup group = ItemGroup.None)
        {
            // A zero change returns before the checks, the proxies or any logging run.
            if (addVal == 0)
                return;

            // The count is recorded with CheckManager before the ban check and the proxies, so it
            // is recorded even when a proxy takes the item.
            CheckManager.instance.AddCount(CheckManager.eCheckType.item, addVal, itemName);
            Check.checkBanItem(itemName, Vals.Inst._exVals._banItemIDList.Split(','));
            
            //背包增加的检查 先把不增加到背包里的事物检查或者走别的逻辑处理了
            if (addItemProxy != null)
            {
                var listeners = addItemProxy.GetInvocationList();
                foreach (var invo in listeners)
                {
                    if (false != (bool)invo.DynamicInvoke(new object[] { itemName, addVal }))
                        return;
                }
            }

            //资源副本boss卡
            if (itemName.StartsWith("bosscard_"))
            {
                string t = itemName.Replace("bosscard_", "");
                int num = int.Parse(t);
                addEndlessBossCardNum(num, addVal);

                string currency = "resource_change";
                var currencyProperty = new Dictionary<string, object>();
                currencyProperty.Add("resource_type", "bossCard");
                currencyProperty.Add("nums", addVal);
                // The balance sent to BI is read after the add, so it already includes addVal.
                currencyProperty.Add("balance_resource", getEndlessBossCardNum(int.Parse(t)));

                Game_ExFunc.SendBI(currency, currencyProperty);

                return;
            }
            // The prefab is looked up by the first element of Ex.toItemData(itemName), but every
            // storage key below uses the full itemName.
            Game_Item pfb = Game_Item.getPfb(Ex.toItemData(itemName)[0]);
            //通过物品类型判断加到哪个背包
            //装备用自己的，如果是其他物品用其他背包
            if (group == ItemGroup.None)
            {
                // With no group given, smelt, rune, equip and enchant prefabs pick their own
                // group, and everything else goes to Other. An explicit group skips this mapping,
                // but each case below checks the prefab type again.
                group = ItemGroup.Other;
                if (pfb != null)
                {
                    switch (pfb.rType)
                    {
                        case eItemType.smelt:
                            group = ItemGroup.Smelt;
                            break;
                        case eItemType.rune:
                            group = ItemGroup.Rune;
                            break;
                        case eItemType.equip:
                            group = ItemGroup.Equip;
                            break;
                        case eItemType.enchant:
                            group = ItemGroup.Enchant;
                            break;
                    }
                }
            }
            string key = Bp_dataHelper.getGroupKey(group);

            switch (group)
            {
                case ItemGroup.Equip:
                    // Equip and rune entries hold one per name. A positive add for a name that is
                    // already present is logged and dropped.
                    if (pfb == null || pfb.rType != eItemType.equip)
                    {
                        Bp_dataHelper.logBpError("背包：addItem", itemName, addVal, group);
                        return;
                    }

                    if (addVal > 0 && getItemNum(itemName, group) > 0)
                    {
                        Bp_dataHelper.logBpError("背包：加重复装备", itemName, addVal, group);
                        return;
                    }
                    //满了 ，加到临时背包
                    if (Bp_dataHelper.IsBackPackFull(group) && addVal > 0)
                    {
                        addTempItem(itemName, addVal);
                        return;
                    }

                    //将物品作为新物品进行标识
                    if (isNew && addVal > 0)
                        setItemHint(itemName);

                    // Any add below 1 deletes the entry outright, whatever the amount.
                    if (addVal < 1)
                    {
                        Inst.delData(key, itemName);
                        return;
                    }

                    // For example, an add of 3 logs an anomaly but still stores 1.
                    if (addVal > 1)
                    {
                        Bp_dataHelper.logBpError("背包：装备数量异常", itemName, addVal, group);
                    }
                    setItemNum(key, itemName, 1);
                    break;
                case ItemGroup.Rune:

                    // Uses the same rules as the Equip case, applied to the rune type and the Rune
                    // group.
                    if (pfb == null || pfb.rType != eItemType.rune)
                    {
                        Bp_dataHelper.logBpError("背包：addItem", itemName, addVal, group);
                        return;
                    }
                    if (addVal > 0 && getItemNum(itemName, group) > 0)
                    {
                        Bp_dataHelper.logBpError("背包：加重复符文", itemName, addVal, group);
                        return;
                    }
                    //满了 ，加到临时背包
                    if (Bp_dataHelper.IsBackPackFull(group) && addVal > 0)
                    {
                        addTempItem(itemName, addVal);
                        return;
                    }

                    //将物品作为新物品进行标识
                    if (isNew && addVal > 0)
                        setItemHint(itemName);

                    if (addVal < 1)
                    {
                        Inst.delData(key, itemName);
                        return;
                    }
                    if (addVal > 1)
                    {
                        Bp_dataHelper.logBpError("背包：符文数量异常", itemName, addVal, group);
                    }
                    setItemNum(key, itemName, 1);

                    break;

                case ItemGroup.Smelt:
                    if (pfb == null || pfb.rType != eItemType.smelt)
                    {
                        Bp_dataHelper.logBpError("背包：addItem", itemName, addVal, group);
                        return;
                    }

                    // The smelt count is encoded, and it is passed to checkSmeltLog before any
                    // change is made.
                    int curSmelt = getItemNumSec(itemName, group);
                    Ex_CheatCheck.Inst.checkSmeltLog(itemName, curSmelt, addVal);
                    //背包满了且准备增减数量>0  增到临时背包
                    if (Bp_dataHelper.IsBackPackFull(group) && curSmelt < 1 && addVal > 0)
                    {
                        addTempItem(itemName, addVal);
                        return;
                    }

                    //将物品作为新物品进行标识
                    if (isNew && addVal > 0)
                        setItemHint(itemName);

                    int nextSmelt = curSmelt + addVal;
                    if (nextSmelt < 1)
                        Inst.delData(key, itemName);
                    else
                        setItemNumSec(key, itemName, nextSmelt);

                    string currency = "resource_change";
                    var currencyProperty = new Dictionary<string, object>();
                    currencyProperty.Add("resource_type", $"{pfb.rType}");
                    currencyProperty.Add("resource_id", itemName);
                    currencyProperty.Add("nums", addVal);
                    // BI gets nextSmelt even when it is below 1 and the entry has just been
                    // deleted.
                    currencyProperty.Add("balance_resource", nextSmelt);

                    Game_ExFunc.SendBI(currency, currencyProperty);
                    break;
                case ItemGroup.Other:
                    // Medicine, the skin voucher and skin prefabs leave the Other group for their
                    // own handlers before any count is read.
                    if (pfb != null)
                    {
                        if (pfb.rType == eItemType.medicine)
                        {
                            Season.SeasonDataOp.addItem(itemName, addVal, isNew);
                            return;
                        }
                        else if (pfb.rType == eItemType.goods && string.Equals(itemName, "voucher_skin_normal"))
                        {
                            AddSkinRewardKeys(addVal);
                            return;
                        }
                        else if (pfb.rType == eItemType.skin)
                        {
                            addSkinItemByName(itemName);
                            return;
                        }
                    }
                    int curother = getItemNum(itemName, group);
                    //材料背包满了，放到临时背包
                    Ex_CheatCheck.Inst.checkSmeltLog(itemName, curother, addVal);
                    // Follows the smelt rule: only a new entry with a positive add goes to the
                    // temporary store when the group is full.
                    if (Bp_dataHelper.IsBackPackFull(group) && curother < 1 && addVal > 0)
                    {
                        addTempItem(itemName, addVal);
                        return;
                    }
                    //将物品作为新物品进行标识
                    if (isNew && addVal > 0)
                        setItemHint(itemName);

                    int nextother = curother + addVal;
                    // Counts in this group are plain ints, and a result below 1 removes the entry.
                    if (nextother < 1)
                        Inst.delData(key, itemName);
                    else
                        setItemNum(key, itemName, nextother);
                    break;
                // With skipEnchant, or a prefab that is not an enchant, this case stores nothing
                // and simply breaks.
                case ItemGroup.Enchant:
                    //附魔放在隐藏背包
                    if(!skipEnchant)
                        if (pfb != null && pfb.rType == eItemType.enchant)
                        {
                            addHideItem(itemName, addVal);
                            return;
                        }
                    break;
                default:
                    // Reached for any group value other than the five handled cases.
                    Bp_dataHelper.logBpError("背包：addItem", itemName, addVal, group);
                    CommonCode.Ex.logError($"物品增删异常：未定义的类型，请看到的呼叫程序检查逻辑是否存在问题！{group}");
                    break;
            }
        }

        public static void clearGroupItems(ItemGroup group)
        {
            // Deletes the whole table for the group's key.
            Inst.delData(Bp_dataHelper.getGroupKey(group));
        }

        public static Hashtable GetPureItems(string key = _key_item)
        {
            // The default is the old _key_item table. A missing table is created with capacity 128
            // and saved, as with the temporary and hidden stores.
            var ret = Inst.getData<Hashtable>(key, null);
            if (ret == null)
            {
                ret = new Hashtable(128).sync();
                Inst.setData(key, ret);
            }
            return ret;
        }

        public static string[] getGroupItems(ItemGroup group, System.Comparison<string> cmpFunc = null)
        {
            Hashtable ht = GetPureItems(Bp_dataHelper.getGroupKey(group));

            // Returns a new empty array when the group has no items.
            if (ht == null || ht.Count == 0)
                return new string[0];

            ICollection keys = ht.Keys;
            string[] sortedKeys = new string[keys.Count];
            keys.CopyTo(sortedKeys, 0);
            if (cmpFunc == null)
                return sortedKeys;

            return sortedKeys.sort(cmpFunc);
        }

        public static string[] getAllGroupItems(System.Comparison<string> cmpFunc = null)
        {
            // Merges Other, Smelt, Rune and Equip, leaving out Enchant. Unlike getGroupItems, it
            // always passes the result to sort, even when cmpFunc is null.
            var other = getGroupItems(ItemGroup.Other);
            var smelt = getGroupItems(ItemGroup.Smelt);
            var rune = getGroupItems(ItemGroup.Rune);
            var equip = getGroupItems(ItemGroup.Equip);

            var ret = other.merge(smelt).merge(rune).merge(equip);
            return ret.sort(cmpFunc);
        }

        public static int getBpGoldRow(string key)
        {
            // Takes the group key string, whereas the setter and adder take an ItemGroup and
            // convert it. Values sit in _key_glbData under "rGoldRow_" plus the group key.
            return Inst.getData<int>(_key_glbData, "rGoldRow_" + key, 0);

        }

        public static void setBpGoldRow(ItemGroup group, int val)
        {
            string key = Bp_dataHelper.getGroupKey(group);
            Inst.setData(_key_glbData, "rGoldRow_" + key, val);

        }

        public static void addBpGoldRow(ItemGroup group, int val = 1)
        {
            CommonCode.Ex.log($"背包金币解锁{val}");
            string key = Bp_dataHelper.getGroupKey(group);
            int cur = getBpGoldRow(key);
            // Adds to the saved value. For example, a stored 2 with val 1 becomes 3.
            Inst.setData(_key_glbData, "rGoldRow_" + key, cur + val);
        }

        public static int getBpGemRow(string key)
        {
            // Uses the same layout as the gold rows, with the prefix "rGemRow_".
            return Inst.getData<int>(_key_glbData, "rGemRow_" + key, 0);
        }

        public static void setBpGemRow(ItemGroup group, int val)
        {
            string key = Bp_dataHelper.getGroupKey(group);
            Inst.setData(_key_glbData, "rGemRow_" + key, val);
        }

        public static void addBpGemRow(ItemGroup group, int val = 1)
        {
            CommonCode.Ex.log($"背包钻石解锁{val}");
            string key = Bp_dataHelper.getGroupKey(group);
            int cur = getBpGemRow(key);
            // Adds to the saved value under the same "rGemRow_" key.
            Inst.setData(_key_glbData, "rGemRow_" + key, cur + val);
        }
        #endregion

        public static bool hasDungeonFireChallenge(string dungeonId)
        {
            //开局第一轮战场挑战关闭
            if (dungeonId == "T11" || dungeonId == "T12")
                return false;

            // T11 and T12 always give false. Any other dungeon gives true until
            // AddDungeonFireChallenge writes false for it.
            return Inst.getData(_key_dungeonFireChallenge, dungeonId, true);
        }

        public static void AddDungeonFireChallenge(string dungeonId)
        {
            //开局第一轮战场挑战关闭
            if (dungeonId == "T11" || dungeonId == "T12")
                return;

            // Writes false, so later calls to hasDungeonFireChallenge for this dungeon return
            // false.
            Inst.setData(_key_dungeonFireChallenge, dungeonId, false);
        }

        public static bool hasNoShardBefore()
        {
            // Defaults to true when it has never been written, and nothing shown here writes it.
            return Inst.getData(_key_glbVal, "hasNoShardBefore", true);
        }
    }
}
