/*
 * Reads and writes the player's saved progress through the shared Inst store: dungeon shards and
 * star levels, kill and boss-kill marks, backpack size, perk points, level progress, currencies,
 * role and weapon levels, and arena values. Many counters are stored encoded with Sec_Bit under
 * _secKey or _secKey_s, and the getters decode them, so every write of such a value must go
 * through its setter or the matching encode call. Several getters clamp against limits from
 * Vals.Inst and write the clamped value back. The rwReachLevel setter ties the parts together: it
 * may raise rwEndlessRecordLevel, reports the change, and clears the kill counters that
 * getLevelKill and addLevelKill use. The arena values live in PlayerPrefs under keys suffixed with
 * rwNetSaveSlot instead of in Inst.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using DataNet;
using UnityEngine;

namespace JalmeDex
{
    public static partial class Game_SaveLoad
    {
        #region 加密存储

        #region 副本碎片
        /// <summary>
        /// Returns the shard count stored under this id in the _key_dungeonShard table. When the id
        /// has no entry, the encoded form of 0 is passed as the default before decoding.
        /// </summary>
        public static int getDungeonShardNum(string id)
        {
            return Sec_Bit.decode(Inst.getData<int>(_key_dungeonShard, id, Sec_Bit.encode(0, _secKey)), _secKey);
        }
        /// <summary>
        /// Private writer that stores the count encoded with _secKey. addDungeonShard is the public
        /// path and also keeps the global total and the tip logic in step.
        /// </summary>
        static void setDungeonShardNum(string id, int val)
        {
            Inst.setData(_key_dungeonShard, id, Sec_Bit.encode(val, _secKey));
        }

        /// <summary>
        /// shardNum小于0表示消耗
        /// </summary>
        public static void addDungeonShard(string id, int addVal = 1, bool customCost = false, bool forceAdd = false)
        {

            // The full check only blocks positive additions, so spending (addVal < 0) always goes
            // through. forceAdd skips the check, which lets a caller add past the limit.
            if (!forceAdd && (addVal > 0 && isShardFull()))
            {
                Ex.showTip(CommonCode.Ex.local("ui_tip_dungeonShardFull"), Color.yellow);
                return;
            }
            // The global shard total is adjusted before the per-id count, and by the same signed
            // amount, so both move together.
            addShardNum(addVal);
            int newVal = getDungeonShardNum(id) + addVal;
            // A count that falls to 0 or below removes the key instead of storing it. For example,
            // holding 2 and calling with addVal -2 gives 0 and deletes the entry, which keeps the
            // table free of empty records.
            if (newVal < 1)
            {
                Inst.delData(_key_dungeonShard, id);
            }
            else
            {
                setDungeonShardNum(id, newVal);
                // Any remaining positive count clears the global "hasNoShardBefore" flag.
                Inst.setData(_key_glbVal, "hasNoShardBefore", false);
            }
            // Only spending marked as customCost counts toward the season achievement, and the
            // amount passed is the positive number of shards used.
            if (customCost && addVal < 0)
            {
                AddSeasonAchvProgress(Season.eActiveAchvType.DungeonShardUse, -addVal);
            }
        }
        /// <summary>
        /// The completion state is a plain counter that is not encoded. Any value above 0 counts as
        /// complete.
        /// </summary>
        public static bool isDungeonShardComplete(string id)
        {
            return Inst.getData(_key_dungeonShardState, id, 0) > 0;
        }
        public static void addDungeonShardComplete(string id)
        {
            // Each call adds one to the stored counter, so repeated completions build up until
            // clearDungeonShardComplete deletes the key.
            int val = Inst.getData(_key_dungeonShardState, id, 0);
            Inst.setData(_key_dungeonShardState, id, ++val);
        }
        public static void clearDungeonShardComplete(string id)
        {
            Inst.delData(_key_dungeonShardState, id);
        }
        /// <summary>
        /// Builds a list of the shard ids that pass cmpFunc, each paired with its decoded count.
        /// When the table does not exist yet, an empty one with room for 128 entries is created and
        /// stored first, so the loop always has a table to run over.
        /// </summary>
        public static List<KeyValuePair<string, int>> getDungeonShards(Func<string, bool> cmpFunc)
        {
            var li = new List<KeyValuePair<string, int>>();
            var hash = Inst.getData<Hashtable>(_key_dungeonShard, null);
            if (hash == null)
            {
                hash = new Hashtable(128).sync();
                Inst.setData(_key_dungeonShard, hash);
            }
            foreach (DictionaryEntry de in hash)
            {
                if (cmpFunc(de.Key as string))
                {
                    // The table values are the encoded ints written by setDungeonShardNum, so each
                    // one is decoded here with the same _secKey.
                    li.Add(new KeyValuePair<string, int>(de.Key as string, Sec_Bit.decode((int)de.Value, _secKey)));
                }
            }
            return li;
        }
        /// <summary>
        /// Deletes every shard whose config (looked up through Vals.Inst.getDungeonShard) names
        /// this dungeon in _belong. Matching keys are gathered first and deleted afterwards,
        /// because removing entries from a Hashtable while enumerating it makes the enumerator
        /// throw.
        /// </summary>
        public static void CleanDungeonShards(string dungeonId) {
            var hash = Inst.getData<Hashtable>(_key_dungeonShard, null);
            if (hash == null)
            {
                return;
            }
            var keyList = new List<string>(hash.Count);
            foreach (DictionaryEntry de in hash)
            {
                string itemId = de.Key as string;
                if (Vals.Inst.getDungeonShard(itemId)._belong !=dungeonId)
                {
                    continue;
                }
                keyList.Add(itemId);
            }
            for (int i = 0, count = keyList.Count; i < count; i++)
            {
                Inst.delData(_key_dungeonShard,keyList[i]);
            }
        }

        /// <summary>
        /// Stores a single key/number pair as the text "key,value", with an empty string meaning
        /// null. The getter splits at the first comma only, so a key that contains a comma would be
        /// cut at that comma.
        /// </summary>
        public static KeyValF _rwRecoveryShards
        {
            get
            {
                string data = Inst.getData<string>(_key_recoveryShards, string.Empty);
                if (data == string.Empty)
                {
                    // Nothing stored, or a stored empty string, is reported to callers as null.
                    return null;
                }
                string[] sp = data.Split(new char[] { ',' }, 2);
                return new KeyValF() { _key = sp[0], _val = float.Parse(sp[1]) };
            }
            set
            {
                if (value == null)
                {
                    Inst.setData(_key_recoveryShards, string.Empty);
                }
                else
                {
                    Inst.setData(_key_recoveryShards, value._key + ',' + value._val.ToString());
                }
            }
        }
        #endregion

        /// <summary>
        /// 获取副本高星等级
        /// </summary>
        /// <param name="Tn"></param>
        public static int getDungeonStarLevel(string Tn)
        {
            int lv = Inst.getData(_key_dungeonStarLevel, Tn, 0);
            // A privilege package level of 3 or higher adds a bonus star level from
            // PrivilegePackageIapConfig, except for T11 and T12. The sum is then passed through
            // CommonCode.Ex.min with 3. The bonus is applied only on read, so the stored value is
            // left unchanged.
            if (rwPrivilegePackageDungeonLv >= 3 && Tn != "T11" && Tn != "T12")
            {
                int addStarLevel = (int)PrivilegePackageIapConfig.instance.GetDungeonPackageData(3)._value;
                lv = CommonCode.Ex.min(lv + addStarLevel, 3);
            }
            return lv;
        }

        /// <summary>
        /// 增加副本高星等级
        /// </summary>
        /// <param name="Tn"></param>
        public static void addDungeonStarLevel(string Tn)
        {
            // This increments the raw stored value without the privilege bonus that
            // getDungeonStarLevel adds on read.
            int lv = Inst.getData(_key_dungeonStarLevel, Tn, 0) + 1;
            Inst.setData(_key_dungeonStarLevel, Tn, lv);

            //刷新副本三星成就
            Vals_GameActivity.Inst.rAllServerRacing.SaveSeverData(Game_ActivityAllServerRacing.eAllServerRacingModel.DungeonsStar, Game_ActivityAllServerRacing.eAllServerRacingType.dungeonsStar.ToString(), Vals.Inst.getTotalDunegonStars(), true);
        }

        public static void ClearDungeonStarLevelExp(string Tn)
        {
            Inst.delData(_key_dungeonStarLevelExp, Tn);
        }
        /// <summary>
        /// Records an index in a comma-joined string stored under this key, skipping duplicates.
        /// For example, a stored "3" with index 5 becomes "3,5", and a second call with 3 leaves
        /// the string as it is. A negative index is only logged as an error and nothing is stored.
        /// </summary>
        public static void wNewUnlockDungeonIndex(string key, int index)
        {
            if (index >= 0)
            {
                string unLockedIndex = Inst.getData(KeyNewUnlockDungeonIndex, key, "");
                string[] tempArray = unLockedIndex.Split(',');
                if ((tempArray != null && tempArray.Length != 0))
                {
                    var indexStr = index.ToString();
                    // The stored string is split and each part is compared with the index as text.
                    // When the search reports a position of 0 or more, the index is already
                    // present and the method returns without writing.
                    int existIndex = CommonCode.Ex.findIndex(tempArray, (string val) =>
                    {
                        return val == indexStr;
                    });
                    if (existIndex >= 0)
                    {
                        return;
                    }
                }

                // When the stored string already has content, the new index is appended after a
                // comma. Otherwise the index becomes the whole string.
                if (CommonCode.Ex.isNotNull(unLockedIndex))
                {
                    unLockedIndex = unLockedIndex + "," + index;
                }
                else
                {
                    unLockedIndex = index.ToString();
                }
                Inst.setData(KeyNewUnlockDungeonIndex, key, unLockedIndex);
            }
            else
            {
                Debug.LogError("副本解锁奖励领取ID异常,ID为：" + index);
            }

        }

        /// <summary>
        /// Rebuilds the comma-joined list without any entry equal to index, and removes every copy
        /// of it. For example, "3,5,7" with index 5 becomes "3,7".
        /// </summary>
        public static void RemoveUnlockDungeonIndex(string key, int index)
        {
            string unLockedIndex = Inst.getData(KeyNewUnlockDungeonIndex, key, "");
            string[] tempArray = unLockedIndex.Split(',');
            if (tempArray == null || tempArray.Length == 0)
            {
                return;
            }
            unLockedIndex = string.Empty;
            bool first = true;
            for (int i = 0; i < tempArray.Length; i++)
            {
                // The first kept entry is written without a leading comma. Matching entries are
                // skipped and do not reset the flag, so the result never starts with a comma.
                if (first)
                {
                    if (tempArray[i] != index.ToString())
                    {
                        unLockedIndex = tempArray[i];
                        first = false;
                    }
                }
                else
                {
                    if (tempArray[i] != index.ToString())
                    {
                        unLockedIndex = unLockedIndex + "," + tempArray[i];
                    }
                }
            }
            Inst.setData(KeyNewUnlockDungeonIndex, key, unLockedIndex);
        }

        /// <summary>
        /// Parses the stored list into ints. It returns null when the string is empty or when no
        /// entry is a non-negative integer.
        /// </summary>
        public static int[] rNewUnlockDungeonIndex(string key)
        {
            string unLockedIndex = Inst.getData(KeyNewUnlockDungeonIndex, key, "");
            if (CommonCode.Ex.isNull(unLockedIndex))
            {
                return null;
            }
            string[] tempArray = unLockedIndex.Split(',');
            var indexList = new List<int>();
            bool hasInvalidData = false;
            for (int i = 0; i < tempArray.Length; i++)
            {
                int index = -1;
                if (int.TryParse(tempArray[i], out index))
                {
                    if (index >= 0)
                    {
                        indexList.Add(index);
                    }
                    else
                    {
                        hasInvalidData = true;
                    }
                }
                else
                {
                    hasInvalidData = true;
                }
            }
            // When some entries failed to parse or were negative, but at least one was valid, the
            // stored string is rewritten with only the valid ones. For example, "3,x,5" is saved
            // back as "3,5" and [3, 5] is returned. When every entry is invalid, the stored string
            // is left unchanged.
            if (hasInvalidData && indexList.Count > 0)
            {
                string validIndex = indexList[0].ToString();
                for (int i = 1; i < indexList.Count; i++)
                {
                    validIndex = validIndex + "," + indexList[i].ToString();
                }
                Inst.setData(KeyNewUnlockDungeonIndex, key, validIndex);
            }
            if (indexList.Count > 0)
            {
                return indexList.ToArray();
            }
            return null;
        }
        #endregion

        /// <summary>
        /// Returns 10000 for endless levels, inside a dungeon, and for numeric levels at or below
        /// rwReachLevel. Otherwise it returns the legacy per-level "levelKill" entry plus the
        /// shared "levelKillNew" total.
        /// </summary>
        public static int getLevelKill(string levelId)
        {
            if (Check.isEndlessLevel(levelId))
            {
                return 10000;//送全部击杀技能
            }

            if (Check.isDungeonLevel)//防止副本提前触发击杀技能
            {
                return 10000;
            }
            if (int.TryParse(levelId, out int lv) && lv <= rwReachLevel)
            {
                return 10000;//送全部击杀技能
            }
            int level = Inst.getData<int>("levelKill", levelId, 0);
            int levelKillNew = Inst.getData<int>("levelKillNew", 0);
            return level + levelKillNew;
        }
        /// <summary>
        /// 这里收到数据量会有调整，非核心数据走的是这个函数
        /// </summary>
        /// <param name="levelId"></param>
        /// <param name="val"></param>
        public static void addLevelKill(string levelId, int val = 1)
        {

            // Kills in endless levels go to the season challenge count and are not saved here.
            if (Check.isEndlessLevel(levelId))
            {
                Season.SeasonDataOp.ChallengeInfo.addKill(val);
                return;
            }
            if (Check.isDungeonLevel)//不存击杀他地方也不会去读
            {
                return;
            }
            if (CommonCode.Ex.isNull(levelId)) { return; }
            try
            {
                // Level ids that are not numeric are ignored, so only numbered normal levels add
                // kills.
                if (!int.TryParse(levelId, out int levelID))
                {
                    return;
                }
                if (levelID <= rwReachLevel)//旧存档已经走过则，不用击杀技能
                {
                    return;
                }
                // Kills are added to the single global "levelKillNew" counter, not to a per-level
                // entry. getLevelKill adds this counter for whichever level it is asked about.
                int levelKillNew = Inst.getData<int>("levelKillNew", 0);
                Inst.setData("levelKillNew", levelKillNew + val);
            }
            catch (Exception)
            {
                // Any exception is swallowed and reported as an analytics event that carries the
                // level id and the amount.
                Game_ExFunc.sendGa("data", "error_levelKill", levelId + "_" + val);
            }
        }

        /// <summary>
        /// 通到新关卡后清击杀记录,减少存储空间
        /// </summary>
        public static void clearLevelKill()
        {
            // The rwReachLevel setter calls this, so both counters start again from zero each time
            // a new level is reached.
            Inst.delData("levelKill"); //清除原击杀写法
            Inst.delData("levelKillNew"); //统一击杀字段
        }
        /// <summary>
        /// levelID T26 bossId b10008
        /// </summary>
        /// <param name="levelId"></param>
        public static bool isBossKilled(string levelId, string bossId)
        {
            // Endless levels and dungeons never report a boss as killed, and neither does a level
            // id that is not an integer.
            if (Check.isEndlessLevel(levelId))
            {
                return false;
            }

            if (Check.isDungeonLevel)
            {
                return false;
            }
            int levelID;
            try
            {
                levelID = int.Parse(levelId);
            }
            catch
            {
                return false;
            }

            // "bossKillNew" holds the highest level number whose boss is counted as killed, so one
            // int stands in for every level up to it.
            int oldBossKill = Inst.getData<int>("bossKillNew", 0);
            // One-time migration from the legacy "bossKill" data. The mark is raised to a gate
            // taken from rwClearLevel + 1 and the normal level count, but only if that gate is
            // higher than the current mark. The legacy key is then deleted and save(false) is
            // called, so the migration does not run again.
            if (Inst.hasData("bossKill"))
            {
                int gate1 = CommonCode.Ex.min(rwClearLevel + 1, Vals.Inst.getTotalNormalLevelCount());
                if (gate1 > oldBossKill)
                {
                    Inst.setData("bossKillNew", gate1);
                    oldBossKill = gate1;
                }
                Inst.delData("bossKill"); //清除原boss统计

                save(false);
            }
            // For example, with a mark of 10, levels 1 to 10 report true and level 11 reports
            // false.
            if (oldBossKill >= levelID)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Raises the "bossKillNew" high-water mark to this level number, and never lowers it.
        /// </summary>
        public static void setBossKilled(string levelId, string bossId)
        {
            if (Check.isEndlessLevel(levelId))
            {
                Season.SeasonDataOp.ChallengeInfo.addKill(1);
                return;
            }
            if (Check.isDungeonLevel)
            {
                return; //不存击杀
            }
            // When the id fails to parse, levelID stays 0. A result of 0 or below falls to the
            // error report below instead of being stored.
            int levelID = 0;
            try
            {
                levelID = int.Parse(levelId);
            }
            catch
            {
            }
            if (levelID > 0)
            {
                int old = Inst.getData<int>("bossKillNew", 0);
                if (levelID > old)
                {
                    //防重启重复触发技能的问题
                    Inst.setData("bossKillNew", levelID);
                }
            }
            else
            {
                // The report combines level and boss ids as "levelId_bossId".
                string value = $"{levelId}_{bossId}";
                Game_ExFunc.sendGa("data", "error_oldBossKill", value);
            }
        }
        #region 背包 存,nol和Sgame都有调用
        /// <summary>
        /// 初始是2， 现已没有道具分类了，两者合并。当前按1000掉落4件算格子数。数量可能明显小与实际道具
        /// </summary>
        public static int rBackpackRow {
            // Row count is (2 + gold rows + gem rows) * 2. For example, 1 gold row and 2 gem rows
            // give (2 + 1 + 2) * 2 = 10.
            get {
                return (2 + rwBackpackGoldRow + rwBackpackGemRow) * 2;
            }
        }

        /// <summary>
        /// 金币非商店格子增加(行)
        /// </summary>
        public static int rwBackpackGoldRow {
            get {
                // The gold-row count is saved under the key text "rBackpackRow", not under this
                // property's own name. Renaming that property would change the key, and saved
                // values would no longer be found.
                int v = Inst.getData<int>(_key_glbData, nameof(rBackpackRow), 0);
                // The count is clamped to the length of the gold expansion cost table, and the
                // clamped value is written back.
                if (v > Vals.Inst._exVals._packExGoldCost_Sct.Length)
                {
                    v = Vals.Inst._exVals._packExGoldCost_Sct.Length;
                    Inst.setData(_key_glbData, nameof(rBackpackRow), v);
                }
                return v;
            }
            set {
                Inst.setData(_key_glbData, nameof(rBackpackRow), value);
            }
        }

        /// <summary>
        /// 钻石非商店格子增加(格)
        /// </summary>
        public static int rwBackpackGemRow {
            get {
                // The gem count is clamped the same way against the length of the gem cost table.
                int v = Inst.getData(_key_glbData, nameof(rwBackpackGemRow), 0);
                if (v > Vals.Inst._exVals._packExGemCost_Sct.Length)
                {
                    v = Vals.Inst._exVals._packExGemCost_Sct.Length;
                    Inst.setData(_key_glbData, nameof(rwBackpackGemRow), v);
                }
                return v;
            }
            set {
                Inst.setData(_key_glbData, nameof(rwBackpackGemRow), value);
            }
        }

        /// <summary>
        /// 装备和道具部分的格子
        /// </summary>
        public static int rBackpackSlotNum {
            get {
                // Four slots per row. With the 10-row example above, this gives 40 slots.
                return rBackpackRow * 4;
            }
        }
        public static int rUsedSlotsCount {
            get {
                // Each entry in the item table counts as one used slot, however many of that item
                // the entry holds.
                Hashtable bagData = Inst.getData<Hashtable>(_key_item, null);
                if (bagData == null)
                {
                    return 0;
                }
                return bagData.Count;
            }
        }

        public static bool rIsOldBackpackFull {
            get {
                // The backpack counts as full once the used slots reach or pass the slot total.
                return rUsedSlotsCount >= rBackpackSlotNum;
            }
        }

        public static int GetGroupItemCount(ItemGroup group)
        {
            // Converts the group to its storage key and counts the entries in that table. A
            // missing table counts as 0.
            return GetGroupItemCount(Bp_dataHelper.getGroupKey(group));
        }

        public static int GetGroupItemCount(string key)
        {
            var data = Inst.getData<Hashtable>(key, null);
            if (data == null)
            {
                return 0;
            }
            return data.Count;
        }
        #endregion

        #region 角色技能池

        public static DInt rUsedPerkPoint { get {
                // Each entry in the perk table uses one point.
                var perks = getPerks(false);

                if (perks == null)
                {
                    return 0;
                }
                return perks.Count;
            }
        }

        public static DInt rUsedNormalPerkPoint { get {
                var perks = getPerks(false);
                if (perks == null)
                {
                    return 0;
                }
                var keys = new string[perks.Count];
                perks.Keys.CopyTo(keys, 0);
                // Keys that start with "weapon_" are weapon perks and are left out of the
                // normal-perk count.
                return keys.findAll((string x) => !x.StartsWith("weapon_")).Count;
            }
        }

        /// <summary>
        /// 技能点总和
        /// </summary>
        public static event Func<int> onCalTotalPerkPointAddEvent;
        public static DInt rTotalPerkPoint { get {
                // Adds the level of the weapon type held in rwUseWeaponPerk to the normal perk
                // point total.
                return rTotolNormalPerkPoint + rWeaponLv(rwUseWeaponPerk);
            }
        }

        public static DInt rTotolNormalPerkPoint { get {
                // The base is role level plus the task-reward perk points.
                int point = rwRoleLv + rwExPerkPoint;
                if (onCalTotalPerkPointAddEvent != null)
                {
                    // Each subscriber is called on its own through the invocation list and its
                    // result is added. Calling a multicast Func directly would return only the
                    // last subscriber's value.
                    foreach (var item in onCalTotalPerkPointAddEvent.GetInvocationList())
                    {
                        point += (int)item.DynamicInvoke();
                    }
                }

                return point;
            }
        }

        /// <summary>
        /// 任务奖励技能数
        /// </summary>
        public static int rwExPerkPoint {
            get {
                // Read under the key "rwExPerkPoint_e" and capped at _exPerkMaxCount on read. The
                // setter stores the value without a cap.
                int point = Sec_Bit.decode(Inst.getData<int>(_key_glbData, "rwExPerkPoint_e", Sec_Bit.encode(0, _secKey)), _secKey);
                if (point >= Vals.Inst._exVals._exPerkMaxCount)
                {
                    return Vals.Inst._exVals._exPerkMaxCount;
                }
                return point;
            }
            set {
                Inst.setData(_key_glbData, nameof(rwExPerkPoint) + "_e", Sec_Bit.encode(value, _secKey));
            }
        }
        #endregion

        #region 关卡
        /// <summary>
        /// 当前玩玩家的关卡
        /// </summary>
        public static int rwPlayLevel {
            get {
                // The play level is clamped to the total level count, and a stored value above
                // that count is written back clamped.
                int pl = Inst.getData(_key_glbData, nameof(rwPlayLevel), 0);
                if (pl > Vals.Inst.getTotalLevelCount())
                {
                    Inst.setData(_key_glbData, nameof(rwPlayLevel), Vals.Inst.getTotalLevelCount());
                }
                return (pl <= Vals.Inst.getTotalLevelCount()) ? pl : Vals.Inst.getTotalLevelCount();
            }
            set {
                Inst.setData(_key_glbData, nameof(rwPlayLevel), value);
            }
        }


        /// <summary>
        /// 已通关的关卡
        /// </summary>
        public static int rwClearLevel {
            get {

                // When nothing is stored, the default is -1. The result is at most total level
                // count - 1. A stored value is only rewritten when it is above the total, and then
                // it is set to total - 1.
                int cl = Inst.getData(_key_glbData, nameof(rwClearLevel), -1);

                if (cl > Vals.Inst.getTotalLevelCount())
                {
                    Inst.setData(_key_glbData, nameof(rwClearLevel), Vals.Inst.getTotalLevelCount() - 1);
                }

                return (cl <= Vals.Inst.getTotalLevelCount() - 1) ? cl : Vals.Inst.getTotalLevelCount() - 1;
            }
            set {
                Inst.setData(_key_glbData, nameof(rwClearLevel), value);
            }
        }



        /// <summary>
        /// 储存 当前 角色 玩到几层 通过到达几层计算
        /// </summary>
        public static int rwReachLevel {
            get {
                // The stored value is clamped to the total level count, the same way as
                // rwPlayLevel.
                int cl = Inst.getData(_key_glbData, $"{nameof(rwReachLevel)}", 0);
                if (cl > Vals.Inst.getTotalLevelCount())
                {
                    Inst.setData(_key_glbData, $"{nameof(rwReachLevel)}", Vals.Inst.getTotalLevelCount());
                }
                return (cl <= Vals.Inst.getTotalLevelCount()) ? cl : Vals.Inst.getTotalLevelCount();
            }
            set {
                // Reaching past the endless record moves that record forward and logs the new
                // floor. Values inside the normal level range are logged as well.
                if (value > rwEndlessRecordLevel)
                {
                    rwEndlessRecordLevel = value;
                    Ex_DataNetOp.SendGameLog(LogTag.Process, "到达新楼层", value.ToString());
                }
                else if (value <= Vals.Inst.getTotalNormalLevelCount())
                {
                    //已经更新了无尽挑战层数的前提下，层数恢复到了正常值，判断为前进步骤，向服务器发送记录
                    Ex_DataNetOp.SendGameLog(LogTag.Process, "到达新楼层", value.ToString());
                }

                // The change count is taken against the old rwReachLevel before the new value is
                // stored. This order matters: after the write the difference would be 0. For
                // example, going from 10 to 11 adds 1.
                CheckManager.instance.AddCount(CheckManager.eCheckType.level, value - rwReachLevel);
                Inst.setData(_key_glbData, nameof(rwReachLevel), value);

                // Analytics report the level as value + 1 together with the current gold, then
                // report each equipped item's quality and level for that level.
                Game_ExFunc.sendGa("data", rwGold, new string[] { "reachLevel_golds", (value + 1).ToString() });
                Game_ExFunc.sendYbEventStatistics("unlockLevel", value + 1);
                foreach (string item in rEquips)
                {
                    if (item.isNotNull())
                    {
                        string[] itemArgs = Ex.toItemData(item);
                        if (itemArgs.Length >= 2)
                        {
                            Game_ItemEquip_Save equip = Game_ItemEquip_Save.loadStr(itemArgs[1]);
                            Game_ExFunc.sendGa("data", "reachLevel_equips", (value + 1).ToString(), equip._quality.ToString() + "_" + equip._lv.ToString(), itemArgs[0]);
                        }
                    }
                }
                // Reaching a level resets the kill counters; see clearLevelKill.
                clearLevelKill();
            }
        }

        public static int rwEndlessRecordLevel {
            get {

                // While the season is locked, the record is derived as rwClearLevel + 1 and
                // nothing is read from the store.
                if (!Check.isSeasonUnlocked())
                {
                    return rwClearLevel + 1;
                }

                int el = Inst.getData(_key_glbData, $"{nameof(rwEndlessRecordLevel)}", Vals.Inst.getTotalNormalLevelCount());
                // The stored record is kept between the normal level count and the total level
                // count, and any correction is written back.
                if (el < Vals.Inst.getTotalNormalLevelCount())
                {
                    el = Vals.Inst.getTotalNormalLevelCount();
                    Inst.setData(_key_glbData, $"{nameof(rwEndlessRecordLevel)}", el);
                }
                if (el > Vals.Inst.getTotalLevelCount())
                {
                    el = Vals.Inst.getTotalLevelCount();
                    Inst.setData(_key_glbData, $"{nameof(rwEndlessRecordLevel)}", el);
                }
                return el;
            }
            set {

                // While the season is locked, writes are ignored, so the rwReachLevel setter
                // cannot move the record until the season opens.
                if (!Check.isSeasonUnlocked())
                {
                    return;
                }

                // Each accepted write marks a new endless record and adds one step of season Level
                // achievement progress, whatever the value is.
                Season.SeasonDataOp.rwIsNewEndlessRecord = true;
                Inst.setData(_key_glbData, $"{nameof(rwEndlessRecordLevel)}", value); //存层数
                AddSeasonAchvProgress(Season.eActiveAchvType.Level, 1);
            }
        }
        #endregion

        #region 金钱属性
        /// <summary>
        /// 主货币
        /// </summary>
        public static int rwGold {
            get {
                return Sec_Bit.decode(Inst.getData<int>(_key_glbData, nameof(rwGold), Sec_Bit.encode(0, _secKey)), _secKey);
            }
            set {
                // The old value is read before the write so that the change check, the log line
                // and the BI report all use value - old. For example, going from 100 to 150
                // reports 50.
                int old = rwGold;
                CheckManager.instance.AddCount(CheckManager.eCheckType.gold, value - old);
                Inst.setData(_key_glbData, nameof(rwGold), Sec_Bit.encode(value, _secKey));
                Ex_DataNetOp.SendGameLog(LogTag.Resource, "金币", old + "->" + rwGold, LogScene.None, LogSourceType.Golds);
                Game_ExFunc.SendBI("resource_change", new Dictionary<string, object>(){
                {"resource_type",  "gold" },
                {"nums",value - old},
                {"balance_resource",value}
            });
            }
        }

        /// <summary>
        /// 任务奖励的金币
        /// </summary>
        public static int rwTaskReward {
            get {
                // Task-reward gold is stored encoded with _secKey, with no logging or change
                // checks.
                return Sec_Bit.decode(Inst.getData<int>(_key_glbData, nameof(rwTaskReward), Sec_Bit.encode(0, _secKey)), _secKey);
            }
            set {
                Inst.setData(_key_glbData, nameof(rwTaskReward), Sec_Bit.encode(value, _secKey));
            }
        }

        /// <summary>
        /// 金币偏移，用于丢失掉落金币
        /// </summary>
        public static int rwGoldOffset {
            get {
                return Sec_Bit.decode(Inst.getData<int>(_key_glbData, nameof(rwGoldOffset), Sec_Bit.encode(0, _secKey)), _secKey);
            }
            set {
                // The value is passed through max(0) before it is encoded.
                Inst.setData(_key_glbData, nameof(rwGoldOffset), Sec_Bit.encode(value.max(0), _secKey));
            }
        }


        /// <summary>
        /// 保存玩家当前的钻石货币
        /// </summary>
        public static int rwGem {
            get {
                return Sec_Bit.decode(Inst.getData<int>(_key_glbData, nameof(rwGem), Sec_Bit.encode(0, _secKey)), _secKey);
            }
            set {
                // Follows the same old-value, change count, store, log and BI order as rwGold.
                int old = rwGem;
                CheckManager.instance.AddCount(CheckManager.eCheckType.gem, value - old);
                Inst.setData(_key_glbData, nameof(rwGem), Sec_Bit.encode(value, _secKey));
                Ex_DataNetOp.SendGameLog(LogTag.Resource, "钻石", old + "->" + rwGem
                    , LogScene.None, LogSourceType.Gems, null, true
                );
                Game_ExFunc.SendBI("resource_change", new Dictionary<string, object>(){
                {"resource_type",  "gem" },
                {"nums",value - old},
                {"balance_resource",value}
            });
            }
        }

        /// <summary>
        /// 保存玩家当前的合金
        /// </summary>
        public static int rwCoin {
            get {
                // Coins are encoded with _secKey_s, not _secKey. Every read and write of the coin
                // key must use that same key.
                return Sec_Bit.decode(Inst.getData<int>(_key_glbData, nameof(rwCoin), Sec_Bit.encode(0, _secKey_s)), _secKey_s);
            }
            set {
                int old = rwCoin;
                CheckManager.instance.AddCount(CheckManager.eCheckType.coin, value - old);

                // Only increases count toward the season coin achievement. Spending does not.
                if (value > old)
                {
                    AddSeasonAchvProgress(Season.eActiveAchvType.BreakUpCoinCnt, value - old);
                }

                Inst.setData(_key_glbData, nameof(rwCoin), Sec_Bit.encode(value, _secKey_s));
                Ex_DataNetOp.SendGameLog(LogTag.Resource, "合金", old + "->" + rwCoin,
                    LogScene.None, LogSourceType.Coins
                );
                Game_ExFunc.SendBI("resource_change", new Dictionary<string, object>(){
                {"resource_type",  "coin" },
                {"nums",value - old},
                {"balance_resource",value}
            });
            }
        }


        /// <summary>
        /// 不计入成就的设置合金
        /// </summary>
        public static int wNotEventCoin {
            // Reads and writes the same stored coin value as rwCoin. Its setter skips the season
            // achievement and the BI report but still records the change count and the log.
            get {
                return Sec_Bit.decode(Inst.getData<int>(_key_glbData, nameof(rwCoin), Sec_Bit.encode(0, _secKey_s)), _secKey_s);
            }
            set {
                int old = rwCoin;
                CheckManager.instance.AddCount(CheckManager.eCheckType.coin, value - old);
                Inst.setData(_key_glbData, nameof(rwCoin), Sec_Bit.encode(value, _secKey_s));
                Ex_DataNetOp.SendGameLog(LogTag.Resource, "合金", old + "->" + rwCoin + "_不加成就", LogScene.None, LogSourceType.Coins);
            }
        }
        #endregion

        #region 角色
        /// <summary>
        /// 清空角色经验
        /// </summary>
        public static void EmptyRoleExp()
        {
            // Writes 0 straight to the role experience key. This bypasses the rwExp setter, which
            // would send the value to the weapon once the role level is full.
            Inst.setData(_key_glbData, nameof(rwExp), 0);
        }
        public static int rwExp {
            get {
                // Once the role level is full, experience is read from and written to the current
                // main weapon instead. The setter stores the value there and saves 0 as role
                // experience.
                if (rIsRoleLvFull)
                {
                    return rWeaponExp(rMainEquipType);
                }
                return Inst.getData<int>(_key_glbData, nameof(rwExp), 0);
            }
            set {
                if (rIsRoleLvFull)
                {
                    wWeaponExp(rMainEquipType, value);
                    value = 0;
                }
                Inst.setData(_key_glbData, nameof(rwExp), value);
            }
        }

        /// <summary>
        /// 角色等级
        /// </summary>
        public static int rwRoleLv {
            get {
                // The default when nothing is stored is level 1. The decoded value is passed
                // through CommonCode.Ex.min with the player max level.
                return CommonCode.Ex.min(Sec_Bit.decode(Inst.getData<int>(_key_glbData, nameof(rwRoleLv), Sec_Bit.encode(1, _secKey)), _secKey), Vals.Inst.getPlayerMaxLv());
            }
            set {
                int old = rwRoleLv;
                // The setter clamps to the player max level before it records the change, stores
                // the value, logs it and raises onRoleLvUp.
                if (value >= Vals.Inst.getPlayerMaxLv())
                {
                    value = Vals.Inst.getPlayerMaxLv();
                }
                CheckManager.instance.AddCount(CheckManager.eCheckType.roleLv, value - old);
                Inst.setData(_key_glbData, nameof(rwRoleLv), Sec_Bit.encode(value, _secKey));
                Ex_DataNetOp.SendGameLog(LogTag.Process, "角色升级=", old + "->" + value);
                onRoleLvUp?.Invoke(value);
            }
        }

        /// <summary>
        /// 储存玩家当前使用的武器等级，对标 rwRoleLv
        /// </summary>
        public static int rwCurWeaponLv {
            get {
                return rWeaponLv(rMainEquipType);
            }
            set {
                wWeaponLv(rMainEquipType, value);
            }
        }


        /// <summary>
        /// 储存玩家使用的武器经验，对标 rwExp
        /// </summary>
        public static int rwCurWeaponExp {
            get {
                return rWeaponExp(rMainEquipType);
            }
            set {
                wWeaponExp(rMainEquipType, value);
            }
        }
        /// <summary>
        /// An empty weapon slot has no stored level and reads as 0.
        /// </summary>
        public static int rWeaponLv(eWeaponType type)
        {
            if (type == eWeaponType.empty)
            {
                return 0; //武器栏是否有装备
            }
            return Sec_Bit.decode(Inst.getData<int>(_keyWeaponLv, type.ToString(), Sec_Bit.encode(0, _secKey)), _secKey);
        }

        public static void wWeaponLv(eWeaponType type, int lv)
        {
            if (type == eWeaponType.empty)
            {
                return; //武器栏是否有装备
            }
            // The weapon level is clamped to the weapon max level before it is stored.
            if (lv >= Vals.Inst.getWeaponMaxLv())
            {
                lv = Vals.Inst.getWeaponMaxLv();
            }
            Inst.setData(_keyWeaponLv, type.ToString(), Sec_Bit.encode(lv, _secKey));
        }
        /// <summary>
        /// Deletes the older _key_WeaponPerk entry and the four slot keys "_key_WeaponPerksID_0" to
        /// "_key_WeaponPerksID_3".
        /// </summary>
        public static void delAllUseWeaponPerk()
        {
            Inst.delData(_key_WeaponPerk);//废弃
            for (int i = 0; i < 4; i++)
            {
                Inst.delData("_key_WeaponPerksID_" + i);
            }
        }

        public static int rWeaponExp(eWeaponType type)
        {
            if (type == eWeaponType.empty)
            {
                return 0;
            }
            return Sec_Bit.decode(Inst.getData<int>(_keyWeaponExp, type.ToString(), Sec_Bit.encode(0, _secKey)), _secKey);
        }

        public static void wWeaponExp(eWeaponType type, int exp)
        {
            if (type == eWeaponType.empty)
            {
                return;
            }
            // A weapon at max level always stores 0 experience, whatever value is passed in.
            if (rIsWeaponLvFull(type))
            {
                exp = 0;
            }
            Inst.setData(_keyWeaponExp, type.ToString(), Sec_Bit.encode(exp, _secKey));
        }

        public static bool rIsWeaponLvFull(eWeaponType type)
        {
            return rWeaponLv(type) >= Vals.Inst.getWeaponMaxLv();
        }

        public static float rwVipLv {
            get {
                // The VIP level is saved as a float under the key "rwViplv".
                return Inst.getData<float>(_key_glbData, "rwViplv", 0f);
            }
            set {
                Inst.setData(_key_glbData, "rwViplv", value);
            }
        }

        /// <summary>
        /// 记录玩家游戏总游戏时间，超过60min(1h)则触发adjust事件
        /// </summary>
        public static float rwTotalPlayTimeInMin {
            get {
                return Inst.getData<float>(_key_glbData, nameof(rwTotalPlayTimeInMin), 0);
            }
            set {
                // The check runs before the new value is stored, so the one-hour event fires only
                // on the write that moves the total from below 60 to 60 or more.
                if (rwTotalPlayTimeInMin < 60 && value >= 60)//玩家游戏时间达60min 上报adjust事件 playTime1h
                {
                    SingletonUnity<ExVersionFunManager>.Instance.SendAdjustEvent(adjustKey.playTime1h);
                    Game_ExFunc.sendGa("Process", "GameTime", "60min");
                }
                Inst.setData(_key_glbData, nameof(rwTotalPlayTimeInMin), value);
            }
        }

        public static bool rIsRoleLvFull {
            get {
                return rwRoleLv >= Vals.Inst.getPlayerMaxLv();
            }
        }
        public static string rwRoleName {
            get {
                // When no name is stored, origNickName is returned.
                return Inst.getData<string>(_key_glbData, nameof(rwRoleName), origNickName);
            }
            set {
                // Saves the name and then refreshes the all-server racing kill info so that it
                // shows the new name.
                Inst.setData(_key_glbData, nameof(rwRoleName), value);
                //角色名改变，刷新击杀层数信息
                Vals_GameActivity.Inst.rAllServerRacing.UpdateKillInfo();
            }
        }

        public static string rwRoleId {
            get {
                return Inst.getData<string>(_key_glbData, nameof(rwRoleId), origRoleId);
            }
            set {
                Inst.setData(_key_glbData, nameof(rwRoleId), value);
            }
        }

        public static int rwRoleId_real {
            get {
                // Stored under the shorter key "rwRoleId_r".
                return Inst.getData<int>(_key_glbData, "rwRoleId_r", 0);
            }
            set {
                Inst.setData(_key_glbData, "rwRoleId_r", value);
            }
        }

        public static int rwEquipExp {
            get {
                return Inst.getData<int>(_key_glbData, nameof(rwEquipExp), 0);
            }
            set {
                Inst.setData(_key_glbData, nameof(rwEquipExp), value);
            }
        }

        /// <summary>
        /// 获取竞技场等级(段位)
        /// </summary>
        public static int rArenaLv {
            get {
                // The arena rank is not stored. It is derived from the current arena score each
                // time.
                return Vals.Inst.getArenaLv(rwArenaScore);
            }
        }

        /// <summary>
        /// 竞技场地图等级
        /// </summary>
        public static int rwArenaMapLv {
            get {
                // Arena values are kept in PlayerPrefs rather than in Inst, with the save slot
                // added to the key, so each slot keeps its own map level.
                return Sec_Bit.decode(PlayerPrefs.GetInt(nameof(rwArenaMapLv) + rwNetSaveSlot, Sec_Bit.encode(0, _secKey)), _secKey);
            }
            set {
                PlayerPrefs.SetInt(nameof(rwArenaMapLv) + rwNetSaveSlot, Sec_Bit.encode(value, _secKey));
            }
        }
        /// <summary>
        /// Holds the score that was stored just before the last rwArenaScore write.
        /// </summary>
        public static int rOldArenaScore => _rtOldArenaScore;

        /// <summary>
        /// 竞技场积分
        /// </summary>
        public static int rwArenaScore {
            get {
                return Sec_Bit.decode(PlayerPrefs.GetInt(nameof(rwArenaScore) + rwNetSaveSlot, Sec_Bit.encode(0, _secKey)), _secKey);
            }
            set {
                // The previous stored score is captured into _rtOldArenaScore before the new one
                // is written, so rOldArenaScore gives the value before the latest change.
                _rtOldArenaScore = Sec_Bit.decode(PlayerPrefs.GetInt(nameof(rwArenaScore) + rwNetSaveSlot, Sec_Bit.encode(0, _secKey)), _secKey);
                PlayerPrefs.SetInt(nameof(rwArenaScore) + rwNetSaveSlot, Sec_Bit.encode(value, _secKey));
            }
        }

        /// <summary>
        /// 展示竞技场每周周日结算时刻的tips的时间信息
        /// </summary>
        public static string rwArenaLastShowWeekEndRuleTime {
            get {
                // This key is not suffixed with the save slot, so every slot shares this one
                // value.
                return PlayerPrefs.GetString("rwArenaLastShowWeekEndRuleTile");
            }
            set {
                PlayerPrefs.SetString("rwArenaLastShowWeekEndRuleTile", value);
            }
        }

        /// <summary>
        /// 竞技场特殊tag(每周奖励领取状态)
        /// </summary>
        public static string rwArenaTag {
            get {
                // Empty string when unset. The key is suffixed with the save slot, as are the
                // other arena strings below.
                return PlayerPrefs.GetString(nameof(rwArenaTag) + rwNetSaveSlot, "");
            }
            set {
                PlayerPrefs.SetString(nameof(rwArenaTag) + rwNetSaveSlot, value);
            }
        }

        /// <summary>
        /// 竞技场地图道具状态
        /// </summary>
        public static string rwArenaMapStay {
            get {
                return PlayerPrefs.GetString(nameof(rwArenaMapStay) + rwNetSaveSlot, "");
            }
            set {
                PlayerPrefs.SetString(nameof(rwArenaMapStay) + rwNetSaveSlot, value);
            }
        }

        /// <summary>
        /// 竞技场buff数据
        /// </summary>
        public static string rwArenaBuff {
            get {
                return PlayerPrefs.GetString(nameof(rwArenaBuff) + rwNetSaveSlot, "");
            }
            set {
                PlayerPrefs.SetString(nameof(rwArenaBuff) + rwNetSaveSlot, value);
            }
        }


        /// <summary>
        /// 竞技场地图数据
        /// </summary>
        public static string rwArenaMapData {
            get {
                return PlayerPrefs.GetString(nameof(rwArenaMapData) + rwNetSaveSlot, "");
            }
            set {
                PlayerPrefs.SetString(nameof(rwArenaMapData) + rwNetSaveSlot, value);
            }
        }

        static string rwArenaMapData_PreLoadKey {
            get {
                // The preload key combines the role id and the save slot, so two roles or two
                // slots never share it.
                return $"{nameof(rwArenaMapData)}_PreLoad_{rwRoleId}_{rwNetSaveSlot}"; //适配存档槽位
            }
        }
        #endregion

    }//end of class
}
