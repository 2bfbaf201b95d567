/*
 * Holds the shared display data for reward kinds and grants rewards to the player. The component
 * is loaded from the resource "Game_CompositeItem" and cached in _inst. CompositeItemData reads
 * its fixed ItemInfo entries, the ore list and the named entries in _iconDict. AddItem takes a
 * CompositeItemData, branches on its kind and adds num to the matching save, season or activity
 * store, generating equip and rune data where needed.
 */
using CommonCode;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Game_CompositeItem : MonoBehaviour
    {
        /// <summary>
        /// Loaded lazily on first access; while the load returns null, each access tries again.
        /// </summary>
        public static Game_CompositeItem Inst
        {
            get
            {
                if (_inst == null)
                {
                    _inst = ResLoader.Load<Game_CompositeItem>("Game_CompositeItem");
                }
                return _inst;
            }
        }

        private static Game_CompositeItem _inst;
        [SerializeField] ItemInfo _goldInfo;
        [SerializeField] ItemInfo _gemInfo;
        [SerializeField] ItemInfo _coinInfo;
        [SerializeField] ItemInfo _taskRewardInfo;
        /// <summary>
        /// Indexed by ore number 0 to 3, which is the order CompositeItemData and AddItem use for
        /// green, blue, violet and yellow.
        /// </summary>
        [SerializeField] ItemInfo[] _ore;
        /// <summary>
        /// Entries for kinds that share a single icon and for graded tickets, matched by their
        /// _name.
        /// </summary>
        [SerializeField] List<ItemInfo> _iconDict;

        /// <summary>
        /// Returns the first entry whose _name passes containWords against name, with '_' as the
        /// separator; List.Find gives null when none does.
        /// </summary>
        public ItemInfo GetIconInfo(string name)
        {
            return _iconDict.Find((item) => {
                return item._name.containWords(name, '_');
            });
        }

        /// <summary>
        /// Values are handled by name: CompositeItemData stores the name in typeStr and builds
        /// _iconDict keys from it, so renaming a value changes both.
        /// </summary>
        public enum eCompositeItem { none, gold, gem, coin, taskReward, item, headPortrait, seasonHonor, highDropRate
            , offline, guideMan, dungeonShard, freeRevive, potion, hole, roleLv, capsuleToysTicket, cookingWorkshopTicket
            , wheelDiscContestDice, ore, s3Ticket, medal, }

        public Sprite rGoldIcon { get { return _goldInfo._icon; } }
        public Sprite rGemIcon { get { return _gemInfo._icon; } }
        public Sprite rCoinIcon { get { return _coinInfo._icon; } }
        public Sprite rTaskReward { get { return _taskRewardInfo._icon; } }
        
        public ItemInfo rGoldInfo { get { return _goldInfo; } }
        public ItemInfo rGemInfo { get { return _gemInfo; } }
        public ItemInfo rCoinInfo { get { return _coinInfo; } }
        public ItemInfo rTaskRewardInfo { get { return _taskRewardInfo; } }
        public ItemInfo[] rOre { get { return _ore; } }

        /// <summary>
        /// A null itemData does nothing, and each handled kind returns after its grant. Kinds with
        /// no branch (none, highDropRate, offline, guideMan, dungeonShard, freeRevive, potion,
        /// medal) log an error. An item whose prefab is missing, a portrait that AddHead refuses, a
        /// season honor that is not higher, and roleLv all end without logging.
        /// </summary>
        public static void AddItem(CompositeItemData itemData)
        {
            if (itemData == null)
                return;

            if (itemData.rwType == eCompositeItem.gold)
            {
                Game_SaveLoad.rwGold += itemData.num;
                return;
            }
            else if (itemData.rwType == eCompositeItem.gem)
            {
                Game_SaveLoad.rwGem += itemData.num;
                return;
            }
            else if (itemData.rwType == eCompositeItem.coin)
            {
                Game_SaveLoad.wNotEventCoin += itemData.num;
                return;
            }
            else if (itemData.rwType == eCompositeItem.taskReward)
            {
                Game_SaveLoad.rwTaskReward += itemData.num;
                return;
            }
            else if (itemData.rwType == eCompositeItem.item)
            {
                Game_Item pfb = Game_Item.getPfb(itemData.itemID);
                if (pfb != null)
                {
                    // The loop runs num.max(1) times. Each equip or rune is generated separately
                    // so every copy gets its own data, and rwItemData is left with the last one.
                    for (int i = 0; i < itemData.num.max(1); ++i)
                    {
                        if (pfb.rType == eItemType.equip)
                        {
                            //生成一个装备
                            var itemLv = itemData.lv;
                            var quality = itemData.quality;
                            var itemEquipData = Game_ItemEquip.genNewEquip(itemData.itemID, itemLv, (eItemQuality)quality, "", null, null, false, 0f, false, true, GenEquipType.Normal);
                            itemData.rwItemData = itemEquipData;
                            Game_SaveLoad.addItem(itemEquipData);
                        }
                        else if (pfb.rType == eItemType.rune)
                        {
                            var rlv = itemData.lv;
                            var runeItemData = Game_ItemRune.genNewRune(itemData.itemID, rlv);
                            itemData.rwItemData = runeItemData;
                            Game_SaveLoad.addItem(runeItemData);
                        }
                        else
                        {
                            Game_SaveLoad.addItem(itemData.itemID);
                        }
                    }
                    return;
                }
            }
            else if (itemData.rwType == eCompositeItem.headPortrait)
            {
                var data = Game_AccountSaveLoad.GetHeadPortraitSave();
                // The account save is written only when AddHead reports the portrait as added.
                if (data.AddHead(itemData.itemID))
                {
                    Game_AccountSaveLoad.SetHeadPortraitSave(data);
                    Game_AccountSaveLoad.save(true);
                    return;
                }
            }
            else if (itemData.rwType == eCompositeItem.seasonHonor)
            {
                if (itemData.itemID.isNotNull())
                {
                    // itemID has the form season_level, so "3_2" is season 3, level 2. Extra parts
                    // are ignored, and a non-numeric part makes int.Parse throw.
                    var arrTemp = itemData.itemID.Split('_');
                    if(arrTemp.Length >= 2)
                    {
                        int season = int.Parse(arrTemp[0]);
                        int level = int.Parse(arrTemp[1]);
                        // Only a higher badge level replaces the stored one, so granting the same
                        // or a lower level changes nothing.
                        if (Game_AccountSaveLoad.GetSeasonBadgeLevel(season)._getlevel < level)
                        { 
                            var data = new SeasonBadgeDatas();
                            data._getlevel = level;
                            data._plevel = Game_SaveLoad.rwRoleLv;
                            data._pname = Game_SaveLoad.rwRoleName;
                            data._season = season;
                            data._headid = Game_SaveLoad.rwHeadIconId;
                            // Progress is the percent of the upgrade exp for the current level,
                            // truncated: exp 450 of maxExp 1000 gives 45.
                            int maxExp = Vals.Inst.getPlayerUpgradeExp(Game_SaveLoad.rwRoleLv - 1);
                            int exp = Game_SaveLoad.rwExp;
                            data._pexp = (int)(exp / (float)maxExp * 100f);

                            Game_AccountSaveLoad.SetSeasonBadgeLevel(season, data);
                            // Sends a process game log that carries the season number.
                            Ex_DataNetOp.SendGameLog(DataNet.LogTag.Process, "赛季奖杯", season.ToString());
                            return;
                        }
                    }
                }
            }
            else if (itemData.rwType == eCompositeItem.hole)
            {
                Season6.S6Data.Data.rwHole += itemData.num;
                return;
            }
            else if (itemData.rwType == eCompositeItem.capsuleToysTicket)
            {
                // An itemID of exactly "High" (case-sensitive) selects the high ticket grade; any
                // other value selects the normal grade.
                GActivity_CapsuleToysConfig.rInfo.AddTicket(itemData.itemID == "High", itemData.num);
                return;
            }
            else if (itemData.rwType == eCompositeItem.cookingWorkshopTicket)
            {
                GActivity_CookingWorkshop.rInfo.AddTicket(itemData.itemID == "High", itemData.num);
                return;
            }
            else if (itemData.rwType == eCompositeItem.wheelDiscContestDice)
            {
                // The argument order here is count first, then the grade flag.
                GActivity_WheelDiscContest.instance.AddDice(itemData.num, itemData.itemID == "High");
                return;
            }
            else if (itemData.rwType == eCompositeItem.s3Ticket)
            {
                // itemID uses the same format that CompositeItemData.GetItemInfo reads.
                // "s3_ticket" adds general tickets, a boss key adds that boss's tickets, and a
                // boss key with a part containing "hide" after the comma adds hide-boss battle
                // tickets.
                var cmd = itemData.itemID;
                var cmdArgsArr = cmd.Split(',');
                bool isHideToken = false;
                if (cmdArgsArr.Length > 1 && cmdArgsArr[1].Contains("hide"))
                {
                    isHideToken = true;
                }
                if (cmd == "s3_ticket")
                {
                    Season3.Season3Dao.AddTicket(itemData.num);
                }
                else
                {
                    if (isHideToken)
                        Season3.Season3Dao.AddHideBossBattleTicket(cmdArgsArr[0], itemData.num);
                    else
                        Season3.Season3Dao.AddBossTicketCount(cmdArgsArr[0], itemData.num);
                }
                return;
            }
            else if (itemData.rwType == eCompositeItem.roleLv)
            {
                // The stored level becomes num.max(rwRoleLv). This branch does not return early,
                // but nothing else runs after it.
                Game_SaveLoad.rwRoleLv = itemData.num.max(Game_SaveLoad.rwRoleLv);
            }
            else if (itemData.rwType == eCompositeItem.ore)
            {
                if (itemData.itemID.isNull())
                    return;

                // Uses the same ore mapping as GetItemInfo: a numeric itemID is the index,
                // otherwise green, blue, violet and yellow are 0 to 3. A negative number adds
                // nothing.
                int itemValue = -1;
                if (!int.TryParse(itemData.itemID, out itemValue))
                {
                    if (itemData.itemID == "green")
                        itemValue = 0;
                    else if (itemData.itemID == "blue")
                        itemValue = 1;
                    else if (itemData.itemID == "violet")
                        itemValue = 2;
                    else if (itemData.itemID == "yellow")
                        itemValue = 3;
                }

                if (itemValue >= 0)
                    Season6.S6Data.Data.AddOreCount(itemValue, itemData.num);
                return;
            }
            else
            {
                Debug.LogError("AddItem 类型无效");
            }
        }
    }

    /// <summary>
    /// Display data for one reward: icon, name and description. _isItemBook and _bookItemIcon are
    /// filled only by GetItemInfo, and only for book items.
    /// </summary>
    [Serializable]
    public class ItemInfo
    {
        public Sprite _icon;
        public string _name;
        public string _desc;
        public bool _isItemBook;
        public Sprite _bookItemIcon;
    }
}
