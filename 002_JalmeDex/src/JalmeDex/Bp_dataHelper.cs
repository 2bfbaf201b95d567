/*
 * Tracks backpack space for four item groups (Equip, Rune, Smelt, Other), each stored under its
 * own save key in Game_SaveLoad. A group's capacity is rows × 4 slots. Rows are the configured
 * free lines plus 2 for each gold-bought row and 2 for each gem-bought row, and free slots are
 * capacity minus the items stored under the group key. Unlock costs come from the next entry of
 * the config's cost arrays. checkOldItems moves items once from the single "item" list into the
 * group lists. During the move fakeBackpack suppresses full checks, and afterwards rows are bought
 * until the moved items fit.
 */
using CommonCode;
using DataNet;
using UnityEngine;

namespace JalmeDex
{
    public static class Bp_dataHelper
    {
        #region 背包

        /// <summary>
        /// Key of the old undivided item list; getGroupKey also returns it for any group without
        /// its own case.
        /// </summary>
        const string _key_item = "item";
        const string _key_item_equip = "bp_equips";
        const string _key_item_rune = "bp_runes";
        const string _key_item_smelt = "bp_smelt";
        const string _key_item_other = "bp_others";

        /// <summary>
        /// While true, IsBackPackFull reports no group as full. It is set only while checkOldItems
        /// moves items and is cleared in a finally block.
        /// </summary>
        static bool fakeBackpack = false;

        public static bool rIsAllBackpackFull => IsBackPackFull(ItemGroup.Equip) && IsBackPackFull(ItemGroup.Rune) && IsBackPackFull(ItemGroup.Smelt) && IsBackPackFull(ItemGroup.Other);
        public static bool rIsAnyBakcpackFull => IsBackPackFull(ItemGroup.Equip) || IsBackPackFull(ItemGroup.Rune) || IsBackPackFull(ItemGroup.Smelt) || IsBackPackFull(ItemGroup.Other);

        /// <summary>
        /// With onlyOverflow false, a group is full when no slot is left. With true, it counts only
        /// when items exceed capacity: 40 slots and 40 items is full but not overflowing. Groups
        /// whose enum value is greater than Other are never full.
        /// </summary>
        public static bool IsBackPackFull(ItemGroup group, bool onlyOverflow = false)
        {
            if (fakeBackpack) { return false; }
            if (group > ItemGroup.Other) { return false; }

            if (onlyOverflow)
            {
                return GetBackPackSlotLeft(group) < 0;
            }
            else
            {
                return GetBackPackSlotLeft(group) <= 0;
            }
        }

        public static bool IsItemGroupPackFull(string itemStr)
        {
            return IsBackPackFull(getItemGroup(itemStr));
        }

        public static int GetBackPackSlotLeft(ItemGroup group)
        {
            var useSlot = Game_SaveLoad.GetGroupItemCount(getGroupKey(group));
            // Can be negative when more items are stored than capacity allows; adjustPbRow relies
            // on this to detect overflow.
            return GetGroupSlotNum(group) - useSlot;
        }

        public static string getGroupKey(ItemGroup group)
        {
            string key = _key_item;
            switch (group)
            {
                case ItemGroup.Equip: key = _key_item_equip; break;
                case ItemGroup.Rune: key = _key_item_rune; break;
                case ItemGroup.Smelt: key = _key_item_smelt; break;
                case ItemGroup.Other: key = _key_item_other; break;
                default: break;
            }
            return key;
        }

        /// <summary>
        /// The first field of toItemData is used as the prefab id. An unknown prefab, or any type
        /// other than the cases below, maps to Other. The exception is a string starting with
        /// "bosscard_", which maps to None.
        /// </summary>
        public static ItemGroup getItemGroup(string itemStr)
        {
            var pfb = Game_Item.getPfb(itemStr.toItemData()[0]);
            ItemGroup group = ItemGroup.Other;
            if (pfb != null)
            {
                switch (pfb.rType)
                {
                    case eItemType.equip:
                        group = ItemGroup.Equip;
                        break;
                    case eItemType.rune:
                        group = ItemGroup.Rune;
                        break;
                    case eItemType.smelt:
                        group = ItemGroup.Smelt;
                        break;
                    case eItemType.enchant:
                        group = ItemGroup.Enchant;
                        break;
                    default:
                        if (itemStr.StartsWith("bosscard_"))
                        {
                            group = ItemGroup.None;
                        }
                        break;
                }
            }
            return group;
        }

        public static int getGroupSlotRow(ItemGroup group)
        {
            var cfg = Vals_Backpack.Inst.GetgroupCfg(group);
            if (cfg == null)
            {
                // A missing group config is logged and treated as 16 rows (64 slots).
                CommonCode.Ex.logError($"背包分类配置缺失：{group} , 请检查配置Vals_Backpack");
                return 16;
            }
            var groupKey = getGroupKey(group);
            var goldRow = Game_SaveLoad.getBpGoldRow(groupKey);
            // A saved row count above the config's cost array length is clamped to it and written
            // back to the save.
            if (goldRow > cfg._goldBuyCosts.Length)
            { 
                //这里是不正常情况
                goldRow = cfg._goldBuyCosts.Length;
                Game_SaveLoad.setBpGoldRow(group, goldRow);
            }
            var gemRow = Game_SaveLoad.getBpGemRow(groupKey);
            if (gemRow > cfg._gemBuyCosts.Length)
            {
                //这里是不正常情况
                gemRow = cfg._gemBuyCosts.Length;
                Game_SaveLoad.setBpGemRow(group, gemRow);
            }
            // Example: _freeLines 4, goldRow 2, gemRow 1 → 4 + 4 + 2 = 10 rows → 40 slots.
            return cfg._freeLines + goldRow * 2 + gemRow *2;
        }
        public static int GetGroupSlotNum(ItemGroup group)
        {
            return getGroupSlotRow(group) * 4;
        }

        /// <summary>
        /// True while either gem or gold rows are still available to buy; a group with no config
        /// has nothing locked.
        /// </summary>
        public static bool HasGroupSlotLocked(ItemGroup group)
        {
            var cfg = Vals_Backpack.Inst.GetgroupCfg(group);
            if (cfg == null) { return false; }

            var groupKey = getGroupKey(group);
            var gemRow = Game_SaveLoad.getBpGemRow(groupKey);
            if (gemRow < cfg._gemBuyCosts.Length)
            {
                return true;
            }

            var goldRow = Game_SaveLoad.getBpGoldRow(groupKey);
            if (goldRow < cfg._goldBuyCosts.Length)
            {
                return true;
            }

            return false;
        }

        public static int GetNextGoldSlotUnlockCost(ItemGroup group)
        {
            var cfg = Vals_Backpack.Inst.GetgroupCfg(group);
            if (cfg == null) { return 0; }

            var groupKey = getGroupKey(group);
            var goldRow = Game_SaveLoad.getBpGoldRow(groupKey);

            // Returns 0 once every configured gold row is bought; adjustPbRow treats 0 as "no more
            // gold rows".
            if (goldRow >= cfg._goldBuyCosts.Length)
            {
                return 0;
            }
            return cfg._goldBuyCosts[goldRow];
        }
        public static int GetNextGemSlotUnlockCost(ItemGroup group)
        {
            var cfg = Vals_Backpack.Inst.GetgroupCfg(group);
            if (cfg == null) { return 0; }

            var groupKey = getGroupKey(group);
            var gemRow = Game_SaveLoad.getBpGemRow(groupKey);
            if (gemRow >= cfg._gemBuyCosts.Length)
            {
                return 0;
            }
            return cfg._gemBuyCosts[gemRow];
        }

        private static void resetBpUnlock(ItemGroup group)
        {
            Game_SaveLoad.setBpGoldRow(group, 0);
            Game_SaveLoad.setBpGemRow(group, 0);
        }

        public static void checkOldItems()
        {
            CommonCode.Ex.log($"背包：检测是否需要进行背包转换 {Game_SaveLoad.rwChangeNewBackpackNum}:{IsGroupEmpty(_key_item_equip)}，{IsGroupEmpty(_key_item_rune)}，{IsGroupEmpty(_key_item_smelt)}，{IsGroupEmpty(_key_item_other)}");
            // Runs only when the counter is 0 and all four group lists hold no items and no bought
            // rows, so grouped data already in place is never migrated again. If there is nothing
            // to move, the counter stays 0 and a later call checks again.
            if (Game_SaveLoad.rwChangeNewBackpackNum > 0) { return; }
            if (!IsGroupEmpty(_key_item_equip)) { return; }
            if (!IsGroupEmpty(_key_item_rune)) { return; }
            if (!IsGroupEmpty(_key_item_smelt)) { return; }
            if (!IsGroupEmpty(_key_item_other)) { return; }
            CommonCode.Ex.log($"背包：进行背包转换");

            try
            {
                string[] itemNameKeys = Game_SaveLoad.getItems();
                // Set before items are added so IsBackPackFull reports no group as full while the
                // whole old list is poured in.
                fakeBackpack = true;
                int count = 0;
                foreach (var itemKey in itemNameKeys)
                {
                    int num = Game_SaveLoad.getItemNum(itemKey);
                    //这里需要做一次转换
                    var items = itemKey.toItemData();
                    var pfb = Game_Item.getPfb(items[0]);
                    if (pfb != null)
                    {
                        switch (pfb.rType)
                        {
                            // Enchant items are not moved into any group. changeToHide handles
                            // them, and continue skips both the transfer and the count.
                            case eItemType.enchant:
                                //强化符不进行背包处理，转化为隐藏属性
                                Game_SaveLoad.changeToHide(items[0]);
                                continue; //跳过继续转化后面的道具
                            case eItemType.rune:
                                // A rune with only its id field is deleted and replaced by a newly
                                // generated rune with quantity 1, whatever num was.
                                if (items.Length <= 1)
                                {
                                    //版本问题，没有对强化符合并，因此符文会在背包没有初始属性读值，此时需要生成老符文
                                    CommonCode.Ex.log($"旧版符文{itemKey}");
                                    Game_SaveLoad.delItem(itemKey);
                                    Game_SaveLoad.addItem(Game_ItemRune.genNewRune(items[0], 1), 1, true, false);
                                    count++;
                                    continue;
                                }
                                break;
                            case eItemType.smelt:
                                //版本问题，将强化的熔炼石拆分回熔炼石
                                if (items.Length > 1)
                                {
                                    CommonCode.Ex.log($"旧版熔炼石{itemKey}");
                                    Game_SaveLoad.addOldItem(itemKey, num * -1, true, false);
                                    Game_SaveLoad.addItem(items[0], num, true, false);
                                    count++;
                                    continue;
                                }
                                break;
                            default:
                                break;
                        }
                    }

                    //数据转移
                    Game_SaveLoad.addOldItem(itemKey, num * -1, true, false);
                    Game_SaveLoad.addItem(itemKey, num, true, false);

                    count++;
                }
                // Cleared before adjustPbRow so the row expansion below sees real capacity.
                fakeBackpack = false;

                //根据解锁情况，扩充到恰当行数
                adjustPbRow(ItemGroup.Equip);
                adjustPbRow(ItemGroup.Rune);
                adjustPbRow(ItemGroup.Smelt);
                adjustPbRow(ItemGroup.Other);
                // Besides overflow expansion, the Equip group gets at least the row counts bought
                // in the old global backpack.
                if (Game_SaveLoad.getBpGoldRow(_key_item_equip) < Game_SaveLoad.rwBackpackGoldRow)
                {
                    Game_SaveLoad.setBpGoldRow(ItemGroup.Equip, Game_SaveLoad.rwBackpackGoldRow);
                }
                if (Game_SaveLoad.getBpGemRow(_key_item_equip) < Game_SaveLoad.rwBackpackGemRow)
                {
                    Game_SaveLoad.setBpGemRow(ItemGroup.Equip, Game_SaveLoad.rwBackpackGemRow);
                }

                // A nonzero count blocks later runs through the guard above.
                Game_SaveLoad.rwChangeNewBackpackNum = count;
                Game_SaveLoad.save();
                CommonCode.Ex.log($"背包：完成背包转换 {count}");
                Ex_DataNetOp.SendGameLog(LogTag.Data, $"完成背包数据分组", $"{count}个：{Game_SaveLoad.GetGroupItemCount(_key_item_equip)}/{Game_SaveLoad.GetGroupItemCount(_key_item_rune)}/{Game_SaveLoad.GetGroupItemCount(_key_item_smelt)}/{Game_SaveLoad.GetGroupItemCount(_key_item_other)}");
            }
            catch (System.Exception e)
            {
                // Items moved before the exception stay where they were moved. The counter is not
                // set and save is not called on this path.
                Ex_DataNetOp.SendGameLog(LogTag.Error, $"老背包数据分组出错", $"{e.ToString()}");
            }
            finally
            {
                fakeBackpack = false;
            }
        }

        private static void adjustPbRow(ItemGroup group)
        {
            // Each pass buys one gold row if any remain, otherwise one gem row; each purchase adds
            // 2 rows (8 slots). Example: 40 slots with 50 items → 48 → 56, then stop. The loop
            // also stops when both cost lists are used up, even if items still overflow.
            while (IsBackPackFull(group, true))
            {
                CommonCode.Ex.log($"背包： 扩容一次背包 {group}");
                if (GetNextGoldSlotUnlockCost(group) > 0)
                {
                    Game_SaveLoad.addBpGoldRow(group);
                }
                else if (GetNextGemSlotUnlockCost(group) > 0)
                {
                    Game_SaveLoad.addBpGemRow(group);
                }
                else { break; }
            }
        }

        /// <summary>
        /// A group counts as empty only with no stored items and no bought gold or gem rows.
        /// </summary>
        private static bool IsGroupEmpty(string key)
        {
            if (Game_SaveLoad.GetGroupItemCount(key) > 0) { return false; }
            if (Game_SaveLoad.getBpGoldRow(key) > 0) { return false; }
            if (Game_SaveLoad.getBpGemRow(key) > 0) { return false; }
            return true;
        }

        /// <summary>
        /// Sends the same tag, item, amount and group both to the server game log and to the local
        /// error log.
        /// </summary>
        public static void logBpError(string tag,string itemName, int addVal, ItemGroup group)
        {
            Ex_DataNetOp.SendGameLog(LogTag.Error, $"{tag}", $"{itemName} -> {addVal} @ {group}");
            CommonCode.Ex.logError($"{tag}：{itemName} -> {addVal} @ {group}");
        }
        #endregion
    }
}
