/*
 * Lets the player buy season pass levels with gems. _addLv is the number of levels to buy, reset
 * to 1 whenever the view is enabled and adjusted by BtnAddLv. Refresh shows that count, the
 * resulting level, the cost at _buyLvGemCost per level, and a preview of the rewards of every
 * level crossed. BtnOk checks the gem balance, then raises the level directly, saves, reports
 * analytics and refreshes the main view's red dot; onAddLv lets other code react to the new level.
 */
using System;
using System.Collections.Generic;
using CommonCode;
using JalmeDex;
using FENNERA;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_SeasonCard_BuyExpView : MonoBehaviour
    {
        [SerializeField] private Text _textCount;
        [SerializeField] private Text _textTitle;
        [SerializeField] private Ui_SeasonCard_BuyExpView_Item _item;
        [SerializeField] private Text _textCost;
        [SerializeField] private Ui_SeasonCard_MainView _mainView;
        /// <summary>
        /// After BtnAddLv this is at least 1, unless the player is already at the maximum level,
        /// where the clamp makes it 0.
        /// </summary>
        private int _addLv = 1;
        public Action onAddLv;

        private List<Ui_SeasonCard_BuyExpView_Item> _items = new List<Ui_SeasonCard_BuyExpView_Item>();

        private void Start()
        {
            _item.gameObject.SetActive(false);
        }

        private void OnEnable()
        {
            // Each opening starts again at one level.
            _addLv = 1;
            Refresh();
        }

        public void Refresh()
        {
            CommonCode.Ex.textSet(_textCount, _addLv.ToString(), null);
            CommonCode.Ex.textSet(_textTitle,
                string.Format(CommonCode.Ex.local("ui_seasonCard_buyExpView_msg"),
                    SeasonCardSave.Data._awardData._lv + _addLv), null);
            // Cost is linear in the count: with _buyLvGemCost 30, buying 4 levels shows 120.
            CommonCode.Ex.textSet(_textCost, (SingletonConfig<SeasonCardConfig>.instance.rData._awardData._buyLvGemCost * _addLv).ToString(), null);
            _textCost.MyBestFit();
            RefreshItems();
        }

        public void RefreshItems()
        {
            foreach (var obj in _items)
            {
                obj.gameObject.SetActive(false);
            }

            // The preview covers levels curLv + 1 through targetLv inclusive; for example level 5
            // buying 3 covers levels 6, 7 and 8.
            var curLv = SeasonCardSave.Data._awardData._lv;
            var targetLv = SeasonCardSave.Data._awardData._lv + _addLv;
            List<CompositeItemData> itemList = new List<CompositeItemData>();
            List<SeasonCardAwardItem> optionalList = new List<SeasonCardAwardItem>();
            // Merges plain entries by rwType and itemID into deep clones whose num starts at 0 and
            // then adds each amount, so the config's own item objects are not changed; Select
            // entries are kept whole in a separate list.
            Action<SeasonCardAwardItem[]> calAward = (data) =>
            {
                foreach (var d in data)
                {
                    if (d._itemType == (int)SeasonCardAwardItem.ItemType.Select)
                    {
                        optionalList.Add(d);
                        continue;
                    }

                    foreach (var item in d._itemData)
                    {
                        var existItem = itemList.Find(val => val.rwType == item.rwType && val.itemID == item.itemID);
                        if (existItem == null)
                        {
                            existItem = item.deepClone();
                            existItem.num = 0;
                            itemList.Add(existItem);
                        }

                        existItem.num += item.num;
                    }
                }
            };

            for (int i = 0; i < SingletonConfig<SeasonCardConfig>.instance.rData._awardData._info.Length; i++)
            {
                var awardData = SingletonConfig<SeasonCardConfig>.instance.rData._awardData._info[i];
                if (awardData._lv >= curLv + 1 && awardData._lv <= targetLv)
                {
                    calAward(awardData._normalData);
                    // Premium rewards are previewed only once the premium track is unlocked.
                    if (SeasonCardSave.Data._awardData._isUnlockHigh)
                    {
                        calAward(awardData._highData);
                    }
                }
            }

            for (int i = 0; i < itemList.Count; i++)
            {
                if (_items.Count <= i)
                {
                    var newItem = Instantiate(_item, _item.transform.parent);
                    _items.Add(newItem);
                }

                _items[i].Init(itemList[i]);
                _items[i].gameObject.SetActive(true);
            }

            // Select entries are shown after the merged items, starting at slot itemList.Count in
            // the same pool.
            for (int i = 0; i < optionalList.Count; i++)
            {
                var index = itemList.Count + i;
                if (_items.Count <= index)
                {
                    var newItem = Instantiate(_item, _item.transform.parent);
                    _items.Add(newItem);
                }

                _items[index].Init(optionalList[i]);
                _items[index].gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// lv is added to the count and may be negative. A target above _maxLv clamps the count to
        /// the levels left (level 48, max 50, count 1 plus 5 gives 2), and a count below 1 is reset
        /// to 1; both cases show a tip.
        /// </summary>
        public void BtnAddLv(int lv)
        {
            _addLv += lv;
            var targetLv = SeasonCardSave.Data._awardData._lv + _addLv;
            if (targetLv > SingletonConfig<SeasonCardConfig>.instance.rData._awardData._maxLv)
            {
                _addLv = SingletonConfig<SeasonCardConfig>.instance.rData._awardData._maxLv - SeasonCardSave.Data._awardData._lv;
                Ex.showTip(CommonCode.Ex.local("hint_seasonCard_buyExpView_addMax"), Color.red);
            }
            else if (targetLv < SeasonCardSave.Data._awardData._lv + 1)
            {
                _addLv = 1;
                Ex.showTip(CommonCode.Ex.local("hint_seasonCard_buyExpView_subMax"), Color.red);
            }

            Refresh();
        }

        public void BtnOk()
        {
            // Zero levels to buy, or more than reach the maximum level (the view opens with 1
            // even at the maximum), only closes the view.
            if (_addLv <= 0 || SeasonCardSave.Data._awardData._lv + _addLv > SingletonConfig<SeasonCardConfig>.instance.rData._awardData._maxLv)
            {
                this.gameObject.SetActive(false);
                return;
            }

            var buyAddCnt = _addLv;
            var costGem = SingletonConfig<SeasonCardConfig>.instance.rData._awardData._buyLvGemCost * buyAddCnt;

            if (costGem > Game_SaveLoad.rwGem)
            {
                // Without enough gems a message box is shown; its callback runs any pending
                // interrupt action, closes the season card window and calls the battle UI's
                // ui_btnShop with 1.
                Game_ExFunc.popMsgBox(@"ui_msgBox_title_gemPurchase", @"ui_msgBox_msg_lackGem", @"ok", false,
                    () =>
                    {
                        if (Ui_Generic._opOnInterrupt != null)
                            Ui_Generic._opOnInterrupt.Invoke();

                        Glb<Ui_SeasonCard>.Inst.ui_destroy();
                        Glb<Ui_Battle>.Inst.ui_btnShop(1);
                    });
                return;
            }

            // The level is raised directly rather than through AddExp, so _exp and the weekly
            // experience counter are unchanged; the check above already keeps the result within
            // _maxLv.
            var oldLevel = SeasonCardSave.Data._awardData._lv;
            Game_SaveLoad.rwGem -= costGem;
            SeasonCardSave.Data._awardData._lv += buyAddCnt;
            onAddLv?.Invoke();
            this.gameObject.SetActive(false);
            Game_SaveLoad.save(false);
            //道具上报
            Game_ExFunc.sendGaSourceEvt(GA_source.gems, GAResourceFlowType.Sink, costGem,
                GA_itemType.unknown, "gemPurchase");
            // The VIP value is sent in tens, truncated, so VIP 25 reports 2; -1 is sent when the
            // VIP level is 0 or below.
            int LvInt = -1;
            if (Game_SaveLoad.rwVipLv > 0)
                LvInt = (int)(Game_SaveLoad.rwVipLv / 10f);
            Game_ExFunc.sendGa("SeasonPass", "BuyLv", $"{oldLevel}_{buyAddCnt}", LvInt.ToString(), $"{Game_SaveLoad.rwEndlessRecordLevel}_{Game_SaveLoad.rwRoleLv}");
            // A higher level can make more award levels claimable, so the main view's red dot is
            // recomputed.
            _mainView.RefreshRedState();
        }
    }
}
