/*
 * Pick-your-own enchant pack: show builds one selectable slot per material listed for the pack's
 * enchant level, and the player spreads exactly _max picks over them. Tapping a slot makes it
 * _selectSlot and fills the info panel. plusOne and minusOne change that slot's _num, and each
 * change refreshes the count text and the button colour. purchaseItem proceeds only when the total
 * equals _max. On success it marks the pack bought, grants one item per pick, saves and reports
 * the picks to analytics.
 */
using CommonCode;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class UI_Shop_Packdesc_Enchant : UI_Shop_Packdesc
    {
        [SerializeField]
        private RectTransform _content;
        [SerializeField]
        private Text _numtText;
        [SerializeField]
        private GameObject _cell;
        [SerializeField]
        private GameObject _infoPanel;
        [SerializeField]
        private Button _purchaseBtn;
        [SerializeField]
        private Color color1;
        [SerializeField]
        private Color color2;
        private List<UI_Shop_PickItemSlot> _slotList = new List<UI_Shop_PickItemSlot>();
        private UI_Shop_PickItemSlot _selectSlot;
        [SerializeField]
        private Image _runeIcon;
        [SerializeField]
        private Text _runeName;
        [SerializeField]
        private Text _runeLv;
        [SerializeField]
        private Image _runeExp;
        [SerializeField]
        private Text _runeTypes;
        [SerializeField]
        private Text _runeDesc;
        /// <summary>
        /// Number of picks the pack allows. _now sums every slot's _num on each read, so it always
        /// matches the slots and is never cached.
        /// </summary>
        private DInt _max = 0;
        private int _now
        {
            get
            {
                int now = 0;
                foreach (var item in _slotList)
                {
                    now += item._num;
                }
                return now;
            }
        }

        public void show(IAP_EnchantPack packData)
        {
            gameObject.to(true);
            setIapProps(packData._iapProps);

            _mark = packData._mark;

            slowUpdate();
            StartCoroutine(coTimeUpdate());
            // Slots from a previous showing are destroyed, so repeated opens do not stack cells.
            foreach (var slot in _slotList)
            {
                GameObject.Destroy(slot.gameObject);
            }

            _slotList.Clear();
            _max = packData._ecnhantNum;
            updateNumText();
            _tagText.textSet(string.Format(Ex.local("ui_shop_pack_enchant_tip2"), _max), LangPack.rFontS);
            // _enchantLevel is 1-based, so level 1 reads entry 0. The entry is a '|'-separated
            // list of item ids; for example, "a|b|c" yields three slots.
            var strs = Vals.Inst._exVals._enchantMaterials[packData._enchantLevel - 1].Split('|');

            for (int i = 0; i < strs.Length; i++)
            {
                var gameitem = Game_Item.getPfb(strs[i]);
                var item = GameObject.Instantiate(_cell, _content).GetComponent<UI_Shop_PickItemSlot>();
                item.gameObject.to(true);
                _slotList.Add(item);
                // item and gameitem are declared inside the loop, so each click handler captures
                // its own slot and item.
                item.InitSlot(gameitem, eItemQuality.normal, 1, () =>
                {
                    _selectSlot = item;
                    showInfo(gameitem);

                }, null);
            }

            // When the content row is wider than its parent, it is shifted by half the difference.
            // With a parent 400 wide and content 600 wide, x = -(400 - 600) / 2 = 100.
            var parent = _content.parent.GetComponent<RectTransform>();

            if (parent.rect.width < _content.rect.width)
            {
                _content.anchoredPosition = new Vector2(-(parent.rect.width - _content.rect.width) / 2, 0);
            }
        }

        private void updateNumText()
        {
            _numtText.textSet(_now + "/" + _max, LangPack.rFontL);
            refreshBtn();
        }

        public override void purchaseItem()
        {
            // An exact match is required, so both too few and too many picks show the warning tip.
            if (_now != _max)
            {
                Ex.showTip(Ex.local("ui_shop_pack_enchant_tip3"), Color.yellow);
                return;
            }

            var item = new List<string>();
            var itemD = new List<IapItemData>();

            // item gets one entry per pick (a slot with _num 3 adds its name three times) and is
            // used for granting. itemD gets one summary per slot that has picks; slots with zero
            // are left out.
            foreach (var slot in _slotList)
            {
                for (int i = 0; i < slot._num; i++)
                {
                    item.Add(slot._name);
                }

                if (slot._num > 0)
                {
                    itemD.Add(new IapItemData()
                    {
                        _itemName = slot._name,
                        _num = slot._num
                    });
                }
            }

            IapItemData[] sitem = itemD.ToArray();
            // The callback grants from the item list built above, so changing slot counts after
            // this call does not change what is granted.
            Purchaser.Instance.BuyProduct(_iapProps._id, () =>
            {
                Ex.showTip(string.Format(Ex.local(_buyTipKey), Ex.local(_iapProps._name)), Color.green, false);
                Game_SaveLoad.setPackPurchased(_mark);
                var str = new StringBuilder();
                foreach (var i in item)
                {
                    addItem(i, 1, eItemQuality.normal);
                    str.Append(i + "!");
                }
                Game_SaveLoad.save();
                var s = str.ToString();
                // The analytics label is each picked id followed by '!', cut to its first 63
                // characters.
                Game_ExFunc.sendGa("IAP", "OptionalPacks", _iapProps._id, s.Length > 63 ? s.Substring(0, 63) : s);
            }, sitem);
        }

        public void showInfo(Game_Item item)
        {
            _infoPanel.to(true);
            initInfo(item);
        }

        public void hideInfo()
        {
            _infoPanel.to(false);
            _selectSlot = null;
        }

        /// <summary>
        /// Runes show the level row, the exp bar, the type tags and a level description, all for a
        /// level-1 rune with exLv 0. Other items hide those rows and show only their description.
        /// </summary>
        public void initInfo(Game_Item item, Action onClose = null)
        {
            _runeIcon.sprite = item.rIcon;
            _runeName.textSetLocal(item.rGameName, LangPack.rFontL);

            if (item.rType == eItemType.rune)
            {
                _runeLv.gameObject.to(true);
                _runeExp.transform.parent.gameObject.to(true);
                _runeTypes.transform.parent.gameObject.to(true);
                Game_ItemRune rune = item as Game_ItemRune;
                int lv = 1;
                int exLv = 0;
                _runeLv.textSet(string.Format("Lv{0}", lv), LangPack.rFontL);
                var data = Vals.Inst.getRuneUpgradeInfo(lv, exLv, 0, rune.rIsRuneforced);
                _runeExp.fillAmount = data.getVal(2, 0.0f);
                StringBuilder sb = new StringBuilder();
                var strs = rune.rRuneType.Split(' ');

                // An empty split or a blank first type is shown as the single tag for "all".
                // Otherwise each space-separated type becomes a localized tag, joined with single
                // spaces.
                if (strs.Length < 1 || strs[0].isNull())
                {
                    var s = $"{Vals.Inst.getRuneTagName("all")}";
                    sb.Append(CommonCode.Ex.local(s));
                }
                else
                {
                    for (int i = 0; i < strs.Length; i++)
                    {
                        if (sb.Length > 0)
                            sb.Append(' ');

                        var type = strs[i];
                        var s = $"{Vals.Inst.getRuneTagName(type)}";
                        sb.Append(CommonCode.Ex.local(s));
                    }
                }

                _runeTypes.textSet(sb.ToString(), LangPack.rFontS);
                // The description index is lv - 1 (0 for level 1), with rDesc passed as the
                // fallback value.
                var desc = rune.rLvDesc.getVal(Mathf.Max(lv, 1) - 1, rune.rDesc);
                _runeDesc.textSetLocal(desc, LangPack.rFontS);
            }
            else
            {
                _runeLv.gameObject.to(false);
                _runeExp.transform.parent.gameObject.to(false);
                _runeTypes.transform.parent.gameObject.to(false);
                _runeDesc.textSetLocal(item.rDesc, LangPack.rFontS);
            }
        }

        public void plusOne()
        {
            // Does nothing once the total reaches _max or when no slot is selected.
            if (_now >= _max)
            {
                return;
            }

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

            _selectSlot._num--;
            updateNumText();
        }

        public void refreshBtn()
        {
            // color1 marks the button ready (picks equal _max) and color2 marks it not ready.
            // purchaseItem checks the same condition.
            if (_now == _max)
            {
                _purchaseBtn.GetComponent<Image>().color = color1;
            }
            else
            {
                _purchaseBtn.GetComponent<Image>().color = color2;
            }
        }

        /// <summary>
        /// Also hides the info panel and clears the selection, so the next show starts with nothing
        /// selected.
        /// </summary>
        public override void close()
        {
            base.close();
            hideInfo();
        }
    }
}
