/*
 * Fills a season race reward panel from the current competition's info string. initReward deletes
 * earlier entries next to the template item, splits info on commas and each reward on '+', and
 * clones the template for each itemRank reward. A known item gets its icon, a quality background,
 * generated item data and a click callback; gem, gold, coin and seasonCoin get a fixed sprite and
 * an "x" count. The clicked cell is remembered and destroyed with the panel, which also registers
 * itself as the global instance while open.
 */
namespace JalmeDex
{
    using CommonCode;
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;

    public class Ui_SeasonRaceReward : Ui_Generic_ex
    {
        [SerializeField]
        private Ui_SeasonRaceView_DataItem _item;
        [SerializeField]
        private Text _descText;
        [SerializeField]
        private Sprite _gem;
        [SerializeField]
        private Sprite _gold;
        [SerializeField]
        private Sprite _coin;
        [SerializeField]
        private Sprite _seasonCoin;
        private Game_Cell _curPopItem;

        protected override void onInit()
        {
            base.onInit();
            // Registers the panel as the global instance; ui_destroy clears it.
            Glb<Ui_SeasonRaceReward>.Inst = this;
        }

        public override void ui_destroy()
        {
            // The remembered popup cell is destroyed before the base teardown.
            if (this._curPopItem)
            {
                Ex_GameObject.safeDestory(_curPopItem.gameObject);
            }
            this._curPopItem = null;
            base.ui_destroy();
            Glb<Ui_SeasonRaceReward>.Inst = null;
        }

        public void initReward(string _mode)
        {
            // Every sibling of the template under its parent is deleted, leaving only the template
            // for cloning.
            for (int i = 0; i < this._item.transform.parent.childCount; i++)
            {
                Transform child = this._item.transform.parent.GetChild(i);
                if (child != this._item.transform)
                {
                    Ex_GameObject.safeDestory(child.gameObject);
                }
            }
            // Entries are comma separated with '+' between fields, such as "itemRank+gold+500" or
            // "itemRank+<item id>+<level>+<quality>"; entries whose first field is not itemRank
            // are skipped.
            string[] rewards = NetSeasonRace.rInst.rCurCompet.info.Split(new char[] { ',' });
            // The template is active while cloning so the clones start active, and it is hidden
            // again at the end.
            this._item.gameObject.SetActive(true);
            foreach (string reward in rewards)
            {
                string[] parts = reward.Split(new char[] { '+' });
                if (parts[0] != "itemRank")
                {
                    continue;
                }
                int level = 0;
                int quality = 0;
                // A level or quality that fails to parse is logged and left at 0; quality is read
                // only when a fourth field exists.
                if (!int.TryParse(parts[2], out level))
                {
                    Debug.LogError("赛季竞赛奖励 等级格式有误！");
                }
                if ((parts.Length >= 4) && !int.TryParse(parts[3], out quality))
                {
                    Debug.LogError("赛季竞赛奖励 品质格式有误！");
                }
                // An item id known to Game_Item wins; the currency keywords are checked only when
                // getPfb returns null.
                Game_Item itemPfb = Game_Item.getPfb(parts[1]);
                if (itemPfb != null)
                {
                    Ui_SeasonRaceView_DataItem rewardItem = Instantiate<Ui_SeasonRaceView_DataItem>(this._item, this._item.transform.parent);
                    rewardItem._item.sprite = itemPfb.rIcon;
                    rewardItem._item.SetNativeSize();
                    rewardItem._bg.gameObject.SetActive(true);
                    rewardItem._num.gameObject.SetActive(false);
                    // Quality indexes the background sprite list; without a fourth field the first
                    // sprite is used.
                    if (parts.Length >= 4)
                    {
                        rewardItem._bg.sprite = rewardItem._itemSprites[quality];
                    }
                    else
                    {
                        rewardItem._bg.sprite = rewardItem._itemSprites[0];
                    }
                    string itemData = string.Empty;
                    if (itemPfb.rType == eItemType.equip)
                    {
                        // Equipment is generated at the given level and quality, then its save
                        // data is reloaded with random properties and suit name cleared before
                        // being stored for display.
                        itemData = Game_ItemEquip.genNewEquip(parts[1], level, (eItemQuality) quality, "", null, null, false, 0f, false, true, GenEquipType.Normal);
                        string[] dataParts = itemData.toItemData();
                        Game_ItemEquip_Save save = Game_ItemEquip_Save.loadStr(dataParts[1]);
                        save._randProps = new Dictionary<string, object[]>();
                        save._suitName = string.Empty;
                        itemData = Game_ItemEquip.updateSaveData(dataParts[0], save);
                    }
                    else if (itemPfb.rType == eItemType.rune)
                    {
                        itemData = Game_ItemRune.genNewRune(parts[1], level);
                    }
                    else
                    {
                        // Other item types store just the id as their data.
                        itemData = parts[1];
                    }
                    rewardItem._itemData = itemData;
                    // Clicking a real item stores its cell so ui_destroy can remove it.
                    rewardItem._onClick = new Action<Game_Cell>(this.ItemClickOnBack);
                }
                else if (parts[1] == "gem")
                {
                    // Currency entries hide the background, carry no item data and show "x" plus
                    // the third field, such as "x500".
                    Ui_SeasonRaceView_DataItem gemItem = Instantiate<Ui_SeasonRaceView_DataItem>(this._item, this._item.transform.parent).GetComponent<Ui_SeasonRaceView_DataItem>();
                    gemItem._item.sprite = this._gem;
                    gemItem._item.SetNativeSize();
                    gemItem._bg.gameObject.SetActive(false);
                    gemItem._itemData = string.Empty;
                    gemItem._num.gameObject.SetActive(true);
                    Ex.textSet(gemItem._num, "x" + parts[2], null);
                }
                else if (parts[1] == "gold")
                {
                    Ui_SeasonRaceView_DataItem goldItem = Instantiate<Ui_SeasonRaceView_DataItem>(this._item, this._item.transform.parent).GetComponent<Ui_SeasonRaceView_DataItem>();
                    goldItem._item.sprite = this._gold;
                    goldItem._item.SetNativeSize();
                    goldItem._bg.gameObject.SetActive(false);
                    goldItem._itemData = string.Empty;
                    goldItem._num.gameObject.SetActive(true);
                    Ex.textSet(goldItem._num, "x" + parts[2], null);
                }
                else if (parts[1] == "coin")
                {
                    Ui_SeasonRaceView_DataItem coinItem = Instantiate<Ui_SeasonRaceView_DataItem>(this._item, this._item.transform.parent).GetComponent<Ui_SeasonRaceView_DataItem>();
                    coinItem._item.sprite = this._coin;
                    coinItem._item.SetNativeSize();
                    coinItem._bg.gameObject.SetActive(false);
                    coinItem._itemData = string.Empty;
                    coinItem._num.gameObject.SetActive(true);
                    Ex.textSet(coinItem._num, "x" + parts[2], null);
                }
                else if (parts[1] == "seasonCoin")
                {
                    Ui_SeasonRaceView_DataItem seasonCoinItem = Instantiate<Ui_SeasonRaceView_DataItem>(this._item, this._item.transform.parent).GetComponent<Ui_SeasonRaceView_DataItem>();
                    seasonCoinItem._item.sprite = this._seasonCoin;
                    seasonCoinItem._item.SetNativeSize();
                    seasonCoinItem._bg.gameObject.SetActive(false);
                    seasonCoinItem._itemData = string.Empty;
                    seasonCoinItem._num.gameObject.SetActive(true);
                    Ex.textSet(seasonCoinItem._num, "x" + parts[2], null);
                }
                else
                {
                    // An id that is neither a known item nor a currency keyword is logged and
                    // shown nowhere.
                    Debug.LogError("赛季竞赛奖励 道具ID未找到！");
                }
            }
            this._item.gameObject.SetActive(false);
        }

        public void ItemClickOnBack(Game_Cell item)
        {
            this._curPopItem = item;
        }
    }
}
