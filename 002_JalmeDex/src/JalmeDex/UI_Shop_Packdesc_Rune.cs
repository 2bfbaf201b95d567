/*
 * Drives a rune pack panel where the player spreads a fixed number of rune picks over the runes a
 * loot table offers, then buys them. show resets the panel and builds one pick slot per loot rune.
 * Clicking a slot makes it the selected slot and shows its rune details. plusOne and minusOne then
 * change that slot's count. The purchase only starts when the summed counts equal the pack's rune
 * number. On success each picked rune is added once per count, the game is saved and an analytics
 * event is sent.
 */
using Sirenix.OdinInspector;
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using CommonCode;
using DG.Tweening;


namespace JalmeDex
{
    public class UI_Shop_Packdesc_Rune : UI_Shop_Packdesc
    {
        [SerializeField] private RectTransform _content;
        [SerializeField] private Text _numtText;
        [SerializeField] private GameObject _cell;
        [SerializeField] private GameObject _infoPanel;
        [SerializeField] private Button _purchaseBtn;
        [SerializeField] private Color color1;
        [SerializeField] private Color color2;
        private UI_Shop_PickItemSlot _selectSlot;

        [SerializeField] private Image _runeIcon;
        [SerializeField] private Text _runeName;
        [SerializeField] private Text _runeLv;
        [SerializeField] private Image _runeExp;
        [SerializeField] private Text _runeTypes;
        [SerializeField] private Text _runeDesc;
        /// <summary>
        /// Recomputed on every read from the slots' counts, so no separate total can drift; slots
        /// holding 2, 0 and 1 give 3.
        /// </summary>
        private int _now => _slotList.Sum((x) => x._num);

        List<UI_Shop_PickItemSlot> _slotList = new List<UI_Shop_PickItemSlot>();
        /// <summary>
        /// The pack's required pick total; show sets it before the first text update, so the
        /// counter first reads 0/N.
        /// </summary>
        private DInt _max = 0;
        public void show(IAP_RunePack packData)
        {
            Ex_GameObject.to(gameObject, true);
            setIapProps(packData._iapProps);
            _mark = packData._mark;
            slowUpdate();
            StartCoroutine(coTimeUpdate());
            // Slots from an earlier show are destroyed, so reopening the panel does not stack
            // duplicate cells.
            foreach (UI_Shop_PickItemSlot s in _slotList)
                UnityEngine.Object.Destroy(s.gameObject);
            _slotList.Clear();
            _max = (DInt)packData._runeNum;

            updateNumText();
            _tagText.textSet(string.Format(CommonCode.Ex.local("ui_shop_pack_rune_tip2"), _max), LangPack.rFontS);
            Game_Item[] loot;

            Vals.Inst.getHandbookCfg(HandbookType.Dungeon).getHandbookItem(packData._runeLevel - 1, 0);
            // Only rune-type entries of the pack's loot table are requested.
            loot = Vals.Inst.GetLootItem(packData._lootId, true, eItemType.rune);
            for (int i = 0; i < loot.Length; i++)
            {
                Game_Item gameitem = loot[i];
                UI_Shop_PickItemSlot slot = UnityEngine.Object.Instantiate(_cell, _content).GetComponent<UI_Shop_PickItemSlot>();
                Ex_GameObject.to(slot.gameObject, true);
                _slotList.Add(slot);
                // slot and gameitem are declared inside the loop, so each click closure captures
                // its own slot and rune. Every slot starts at normal quality and level 1.
                slot.InitSlot(gameitem, eItemQuality.normal, 1, () =>
                {
                    _selectSlot = slot;
                    showInfo(gameitem);
                });
            }

            RectTransform scorllView = _content.parent.GetComponent<RectTransform>();
            // When the content is wider than its parent view, the content shifts by half the
            // overflow; a 800-wide view with 1200-wide content gives x = 200.
            if (scorllView.rect.width < _content.rect.width)
                _content.anchoredPosition = new Vector2(-(scorllView.rect.width - _content.rect.width) / 2, 0);
        }
        private void updateNumText()
        {
            _numtText.textSet($"{_now}/{_max}", LangPack.rFontL);
            refreshBtn();
        }

        public override void purchaseItem()
        {
            // Purchase needs exactly the full number of picks; anything else shows a yellow tip
            // and stops.
            if (_now != _max)
            {
                Ex.showTip(CommonCode.Ex.local("ui_shop_pack_rune_tip3"), Color.yellow, true);
                return;
            }
            List<string> items = new List<string>();
            List<IapItemData> IapItems = new List<IapItemData>();
            // Each slot's count expands into that many separate entries, so a slot holding 3 adds
            // its rune name three times to both lists.
            foreach (UI_Shop_PickItemSlot s in _slotList)
            {
                for (int i = 0; i < s._num; i++)
                {
                    items.Add(s._name);
                    IapItems.Add(new IapItemData { _itemName = s._name });
                }
            }
            // Both lists are built before BuyProduct, so the success callback grants the picks as
            // they stood when the purchase began.
            IapItemData[] IapItemDatas = IapItems.ToArray();

            Purchaser.Instance.BuyProduct(_iapProps._id, () =>
            {
                Ex.showTip(string.Format(CommonCode.Ex.local(_buyTipKey), CommonCode.Ex.local(_iapProps._name)), Color.green, false);
                // The pack is marked purchased and every rune is added before the single save.
                Game_SaveLoad.setPackPurchased(_mark);
                StringBuilder sb = new StringBuilder();
                foreach (string s in items)
                {
                    addItem(s, 1, eItemQuality.normal);
                    sb.Append(s + "!");
                }
                Game_SaveLoad.save();
                string itemGa = sb.ToString();
                // The analytics value joins names with "!", drops the "rune_" prefix and is cut to
                // 63 characters; "rune_a!rune_b!" becomes "a!b!".
                itemGa = itemGa.Replace("rune_", "");
                Game_ExFunc.sendGa("IAP", new string[] { "OptionalPacks", _iapProps._id, itemGa.Length > 63 ? itemGa.Substring(0, 63) : itemGa });


            }, IapItemDatas);
        }
        public void showInfo(Game_Item item)
        {
            Ex_GameObject.to(_infoPanel, true);
            initInfo(item);
        }
        public void hideInfo()
        {
            Ex_GameObject.to(_infoPanel, false);
            // Clearing the selection makes plusOne and minusOne do nothing until another slot is
            // clicked.
            _selectSlot = null;
        }
        public void initInfo(Game_Item item, Action onClose = null)
        {

            _runeIcon.sprite = item.rIcon;
            _runeName.textSetLocal(item.rGameName, LangPack.rFontL);
            // Level, experience, tags and description are filled only for runes; other items
            // update just the icon and name.
            if (item.rType == eItemType.rune)
            {
                Ex_GameObject.to(_runeLv.gameObject, true);
                Ex_GameObject.to(_runeExp.transform.parent.gameObject, true);
                Ex_GameObject.to(_runeTypes.transform.parent.gameObject, true);
                Game_ItemRune rune = item as Game_ItemRune;
                // The preview always shows a fresh rune: level 1 with zero experience.
                int lv = 1;
                int currExp = 0;
                _runeLv.textSet($"Lv{lv}", LangPack.rFontL);
                object[] alv = Vals.Inst.getRuneUpgradeInfo(lv, currExp, 0, rune.rIsRuneforced);
                // The fill amount comes from element 2 of the upgrade info array, or 0 if it is
                // missing.
                _runeExp.fillAmount = alv.getVal<float>(2, 0f);
                StringBuilder sb = new StringBuilder();
                string[] types = rune.rRuneType.Split(' ');
                // A rune with no first tag shows the "all" tag name. Otherwise each
                // space-separated tag is localized and joined with single spaces.
                if (types.Length < 1 || types[0].isNull())
                {
                    string runeTagDesc = $"{Vals.Inst.getRuneTagName("all")}";
                    sb.Append(CommonCode.Ex.local(runeTagDesc));
                }
                else
                {
                    for (int i = 0; i < types.Length; i++)
                    {
                        if (sb.Length > 0) sb.Append(' ');
                        string tagName = types[i];
                        string runeTagDesc = $"{Vals.Inst.getRuneTagName(tagName)}";
                        sb.Append(CommonCode.Ex.local(runeTagDesc));
                    }
                }

                _runeTypes.textSet(sb.ToString(), LangPack.rFontS);
                // The level description at index lv-1 is shown, never below index 0, with the
                // general description as the fallback.
                string desc = rune.rLvDesc.getVal(lv.max(1) - 1, rune.rDesc);
                _runeDesc.textSetLocal(desc, LangPack.rFontS);
            }
        }

        public void plusOne()
        {
            // Adding stops once the total reaches _max, and minusOne stops at zero, so a slot
            // count stays between 0 and what the total allows.
            if (_now >= _max) return;
            if (_selectSlot == null)
            {
                return;
            }
            _selectSlot._num++;
            updateNumText();
        }
        public void minusOne()
        {
            if (_selectSlot == null)
            {
                return;
            }
            if (_selectSlot._num <= 0) return;
            _selectSlot._num--;
            updateNumText();
        }
        public void refreshBtn()
        {
            // color1 marks a complete selection that can be bought; color2 marks an incomplete
            // one.
            if (_now == _max)
                _purchaseBtn.GetComponent<Image>().color = color1;
            else _purchaseBtn.GetComponent<Image>().color = color2;
        }
        public override void close()
        {
            base.close();
            // Closing also hides the info panel and drops the selected slot.
            hideInfo();
        }
    }
}
