/*
 * Describes one reward or price entry of mixed kind (currency, item, ticket, portrait, honor and
 * more) and turns it into display data. The kind is stored as text in typeStr and read back
 * through rwType. GetItemInfo resolves an icon, name and description for each kind from the
 * Game_CompositeItem asset, item prefabs and several season and activity tables. GetIcon,
 * ShowNotItemDesc and SetIcon build on GetItemInfo, while ShowItemDesc opens the matching
 * description popup; Game_CompositeItem.AddItem grants the entry to the save data. itemID carries
 * kind-specific text: an item id, an ore color or number, a ticket grade, a boss key or a resource
 * path.
 */
using CommonCode;
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    [Serializable]
    public class CompositeItemData
    {
        /// <summary>
        /// The kind, held as the name of an eCompositeItem value; rwType converts it on each read,
        /// so renaming an enum value changes which stored texts match.
        /// </summary>
        public string typeStr;
        /// <summary>
        /// Enum shown in the inspector; OnTypeEnumValueChanged copies its name into typeStr.
        /// </summary>
        [SerializeField] protected Game_CompositeItem.eCompositeItem typeStrTest;
        public string itemID;
        /// <summary>
        /// Cast to eItemQuality when an equip is built, for display or for granting.
        /// </summary>
        public int quality;
        /// <summary>
        /// Level passed to equip and rune generation.
        /// </summary>
        public int lv;
        /// <summary>
        /// Amount that AddItem grants; for items it is also the number of copies added.
        /// </summary>
        public int num;
        string _itemData = "";
        /// <summary>
        /// AddItem writes here the generated data of each equip or rune it grants, so when num is
        /// above one it holds the last one generated.
        /// </summary>
        public string rwItemData { get { return _itemData; } set { _itemData = value; } }

        private void OnTypeEnumValueChanged()
        {
            typeStr = typeStrTest.ToString();
        }

        public Game_CompositeItem.eCompositeItem rwType
        {
            // Converted on every access rather than cached, so a change to typeStr takes effect at
            // once.
            get { return Ex.toEnum<Game_CompositeItem.eCompositeItem>(typeStr); }
            set
            {
                typeStr = value.ToString();
            }
        }

        /// <summary>
        /// Gold, gem, coin and task reward return their fixed icons, items return the prefab icon
        /// (null for an unknown itemID), and season honors ask Vals_HonorAward. Every other kind
        /// falls through to GetItemInfo's icon.
        /// </summary>
        public Sprite GetIcon()
        {
            if (rwType == Game_CompositeItem.eCompositeItem.gold)
            {
                return Game_CompositeItem.Inst.rGoldIcon;
            }
            else if (rwType == Game_CompositeItem.eCompositeItem.gem)
            {
                return Game_CompositeItem.Inst.rGemIcon;
            }
            else if (rwType == Game_CompositeItem.eCompositeItem.coin)
            {
                return Game_CompositeItem.Inst.rCoinIcon;
            }
            else if (rwType == Game_CompositeItem.eCompositeItem.taskReward)
            {
                return Game_CompositeItem.Inst.rTaskReward;
            }
            else if (rwType == Game_CompositeItem.eCompositeItem.item)
            {
                Game_Item pfb = Game_Item.getPfb(itemID);

                if (pfb == null)
                    return null;

                return pfb.rIcon;
            }
            else if (rwType == Game_CompositeItem.eCompositeItem.seasonHonor)
            {
                return Vals_HonorAward.Inst.GetIcon(itemID);
            }
            else
            {
                var info = GetItemInfo();
                if (info == null)
                    return null;

                return info._icon;
            }
        }

        /// <summary>
        /// Closes any open description first, so only one popup is up at a time. Items are split by
        /// prefab type. Equips and runes are built as new display data from itemID, lv and quality,
        /// so the popup shows those stats. Skins open the skin shop view with itemID alone, and
        /// other items pop up by id. The popup arguments are forwarded in every case except skins.
        /// Non-item kinds go to ShowNotItemDesc.
        /// </summary>
        public void ShowItemDesc(string fromState = "shop", System.Action onClose = null, bool isLockMode = false, int posId = 0,
            bool isKeepBook = false, Game_Role fromRole = null)
        {
            Game_ExFunc.closeAllDesc();
            if (rwType == Game_CompositeItem.eCompositeItem.item)
            {
                Game_Item pfb = Game_Item.getPfb(itemID);

                if (pfb == null)
                    return;

                if (pfb.rType == eItemType.equip)
                {
                    // The equip is built with owner "none" and GenEquipType.None, unlike the
                    // GenEquipType.Normal that AddItem uses when it grants one.
                    var equipItemData = Game_ItemEquip.genNewEquip(itemID, lv, (eItemQuality)quality, "none", null, null, false, 0f, false, true, GenEquipType.None);
                    Game_ExFunc.popItemDesc(equipItemData, fromState, onClose, isLockMode, posId, isKeepBook, fromRole);
                }
                else if (pfb.rType == eItemType.rune)
                {
                    var runeItemData = Game_ItemRune.genNewRune(itemID, lv);
                    Game_ExFunc.popItemDesc(runeItemData, fromState, onClose, isLockMode, posId, isKeepBook, fromRole);
                }
                else if (pfb.rType == eItemType.skin)
                {
                    Glb.glbInst(Vals_Skins.Inst._uiDesc_ItemSkin.loaded).GetComponent<Ui_Desc_ItemSkin_Shop>().init(itemID);
                }
                else
                {
                    Game_ExFunc.popItemDesc(itemID, fromState, onClose, isLockMode, posId, isKeepBook, fromRole);
                }
            }
            else
            {
                ShowNotItemDesc(onClose, posId);
            }
        }

        /// <summary>
        /// Shows the icon, name and description in the rune description popup. When GetItemInfo
        /// yields null, nothing opens and onClose is passed nowhere.
        /// </summary>
        public void ShowNotItemDesc(System.Action onClose = null, int posId = 0)
        {
            var info = GetItemInfo();
            if (info == null)
                return;

            Ui_Desc_ItemRune.ShowDesc(info._icon, info._name, info._desc, onClose, posId);
        }

        /// <summary>
        /// Builds or looks up display info for each kind. Gold, gem, coin and task reward return
        /// ItemInfo objects shared by the Game_CompositeItem asset, so a caller that changes them
        /// changes every later lookup; most other kinds build a new ItemInfo. dungeonShard, and
        /// kinds with no case such as none and roleLv, return null.
        /// </summary>
        public ItemInfo GetItemInfo()
        {
            switch (rwType)
            {
                case Game_CompositeItem.eCompositeItem.item:
                    {
                        Game_Item pfb = Game_Item.getPfb(itemID);
                        var itemInfo = new ItemInfo()
                        {
                            _icon = pfb.rIcon,
                            _name = pfb.rGameName,
                            _desc = pfb.rDesc,
                        };

                        // For a book, the icon of the item the book generates is added, so the UI
                        // can show both.
                        if (pfb.rType == eItemType.book)
                        {
                            itemInfo._isItemBook = true;
                            var bookItem = pfb as Game_ItemBook;
                            Game_Item bookPfb = Game_Item.getPfb(bookItem.rGenItem._itemId);
                            itemInfo._bookItemIcon = bookPfb.rIcon;
                        }

                        return itemInfo;
                    }
                case Game_CompositeItem.eCompositeItem.gold:
                    return Game_CompositeItem.Inst.rGoldInfo;
                case Game_CompositeItem.eCompositeItem.gem:
                    return Game_CompositeItem.Inst.rGemInfo;
                case Game_CompositeItem.eCompositeItem.coin:
                    return Game_CompositeItem.Inst.rCoinInfo;
                case Game_CompositeItem.eCompositeItem.taskReward:
                    return Game_CompositeItem.Inst.rTaskRewardInfo;
                case Game_CompositeItem.eCompositeItem.headPortrait:
                    {
                        Vals_HeadPortrait.HeadPortraitData headPortraitData = Vals_HeadPortrait.Inst.GetData(itemID);
                        if(headPortraitData == null)
                            return null;
                        return new ItemInfo { _icon = headPortraitData._spriteIcon , _name = headPortraitData._headName , _desc = headPortraitData._headDesc };
                    }
                case Game_CompositeItem.eCompositeItem.seasonHonor:
                    {
                        Vals_HonorAward.honorIconData honorIconData = Vals_HonorAward.Inst.GetData(itemID);
                        if(honorIconData == null)
                            return null;
                        return new ItemInfo { _icon = honorIconData._icon, _name = honorIconData._name, _desc = honorIconData._desc };
                    }
                case Game_CompositeItem.eCompositeItem.ore:
                    {
                        if (itemID.isNull())
                            return null;

                        // A numeric itemID is used directly as the index: "2" reads rOre[2], and a
                        // negative number returns null. Otherwise the names green, blue, violet
                        // and yellow map to 0 to 3.
                        int itemValue = -1;
                        if (!int.TryParse(itemID, out itemValue))
                        {
                            if (itemID == "green")
                                itemValue = 0;
                            else if (itemID == "blue")
                                itemValue = 1;
                            else if (itemID == "violet")
                                itemValue = 2;
                            else if (itemID == "yellow")
                                itemValue = 3;
                        }

                        if (itemValue < 0)
                            return null;
                        return Game_CompositeItem.Inst.rOre[itemValue];
                    }
                // Each of these kinds has one entry in the asset's _iconDict, found by the enum
                // name alone; itemID is not used.
                case Game_CompositeItem.eCompositeItem.highDropRate:
                case Game_CompositeItem.eCompositeItem.offline:
                case Game_CompositeItem.eCompositeItem.guideMan:
                case Game_CompositeItem.eCompositeItem.freeRevive:
                case Game_CompositeItem.eCompositeItem.hole:
                    {
                        return Game_CompositeItem.Inst.GetIconInfo(rwType.ToString());
                    }

                case Game_CompositeItem.eCompositeItem.potion:
                    {
                        var itemData = Vals_Season.Inst.getS1ItemData(itemID);
                        if (itemData == null)
                            return null;
                        return new ItemInfo()
                        {
                            _icon = itemData.Icon,
                            _name = itemData.Name,
                            _desc = itemData.Desc,
                        };
                    }
                // Ticket and dice kinds append itemID to the kind name to pick a grade entry; for
                // example, capsuleToysTicket with itemID High looks up "capsuleToysTicketHigh".
                case Game_CompositeItem.eCompositeItem.capsuleToysTicket:
                    {
                        return Game_CompositeItem.Inst.GetIconInfo(rwType.ToString() + itemID);
                    }
                case Game_CompositeItem.eCompositeItem.cookingWorkshopTicket:
                    {
                        return Game_CompositeItem.Inst.GetIconInfo(rwType.ToString() + itemID);
                    }
                case Game_CompositeItem.eCompositeItem.wheelDiscContestDice:
                    {
                        return Game_CompositeItem.Inst.GetIconInfo(rwType.ToString() + itemID);
                    }
                case Game_CompositeItem.eCompositeItem.s3Ticket:
                    {
                        // itemID is either exactly "s3_ticket" for the general ticket, or a boss
                        // key that may be followed by a comma and a part containing "hide", as in
                        // "X,hide".
                        var cmd = itemID;
                        var cmdArgsArr = cmd.Split(',');
                        bool isHideToken = false;
                        if (cmdArgsArr.Length > 1 && cmdArgsArr[1].Contains("hide"))
                        {
                            isHideToken = true;
                        }
                        var info = new ItemInfo();
                        if (cmd == "s3_ticket")
                        {
                            info._icon = Season3.Season3Config.instance.ticketSet.normal;
                            info._name = "ticket_s3_normal";
                            info._desc = "ticket_s3_normal_desc";
                        }
                        else
                        {
                            var bossData = Season3.Season3BattleConfig.instance.GetBossDataLevel(cmdArgsArr[0]);
                            if (bossData != null)
                            {
                                // The hide-boss ticket look is used only for a hide token on a
                                // boss marked _isHideBoss whose _layer is below 3; anything else
                                // shows the boss's own ticket.
                                if (isHideToken && bossData._isHideBoss && bossData._layer < 3)
                                {
                                    info._icon = Season3.Season3Config.instance.ticketSet.hideBossNeed;
                                    info._name = "ticket_s3_hide";
                                    info._desc = "ticket_s3_hide_desc";
                                }
                                else
                                {
                                    info._icon = bossData.GetIcon();
                                    info._name = bossData._ticketItem;
                                    info._desc = bossData._ticketItemDes;
                                }
                            }
                        }
                        // When no boss data matches, the result is a non-null ItemInfo with no
                        // icon, name or description.
                        return info;
                    }
                case Game_CompositeItem.eCompositeItem.dungeonShard:
                    {
                        return null;
                    }
                case Game_CompositeItem.eCompositeItem.medal:
                    {
                        // For medals, itemID is a resource path; the path also serves as the name,
                        // and the description is empty.
                        var spr = ResLoader.Load<Sprite>(itemID);
                        if(spr == null)
                            return null;
                        return new ItemInfo { _icon = spr,_name = itemID,_desc = ""};
                    }
            }

            return null;
        }

        /// <summary>
        /// Sets the sprite, resizes the image to its native size, then scales it so that
        /// sizeDelta.x.max(sizeDelta.y) becomes maxWh, with an extra shrink factor for some kinds.
        /// Example: with maxWh 128 and a native 256 by 128 gold icon where that value is 256, scale
        /// is 0.5 × 0.7 = 0.35, giving 89.6 by 44.8. A null GetItemInfo leaves the image unchanged.
        /// </summary>
        public void SetIcon(Image image, float maxWh = 128f)
        {
            var info = GetItemInfo();
            if (info == null)
                return;
            image.sprite = info._icon;
            image.SetNativeSize();
            var trans = image.transform as RectTransform;
            float scale = maxWh / trans.sizeDelta.x.max(trans.sizeDelta.y);
            if (rwType == Game_CompositeItem.eCompositeItem.gold || rwType == Game_CompositeItem.eCompositeItem.gem || rwType == Game_CompositeItem.eCompositeItem.coin)
            {
                scale *= 0.7f;
            }
            else if (rwType == Game_CompositeItem.eCompositeItem.item && itemID == "s6_sweepCard")
            {
                scale *= 0.8f;
            }
            else if (rwType == Game_CompositeItem.eCompositeItem.headPortrait)
            {
                scale *= 0.95f;
            }
            else if (rwType == Game_CompositeItem.eCompositeItem.s3Ticket)
            {
                scale *= 0.9f;
            }
            else if (rwType == Game_CompositeItem.eCompositeItem.wheelDiscContestDice)
            {
                scale *= 0.8f;
            }
            // Both axes use the same factor, so the aspect ratio of the native size is kept.
            trans.sizeDelta = trans.sizeDelta * scale;
        }
    }
}
