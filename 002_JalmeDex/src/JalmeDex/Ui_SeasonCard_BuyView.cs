/*
 * Builds the purchase panel for the season card's high track. It totals the rewards of every
 * configured award level into one list, shows each in a pooled row, and points the price and
 * accumulated-pay widgets at the configured IAP id. A successful purchase closes this panel,
 * reactivates the main view and refreshes it. While enabled, the panel registers Hide with
 * Game_SaveLoad and unregisters it on disable.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using CommonCode;

namespace JalmeDex
{
    public class Ui_SeasonCard_BuyView : MonoBehaviour
    {
        [SerializeField]
        private Ui_SeasonCard_BuyView_Item _item;
        [SerializeField]
        private GameObject _generalItem;
        [SerializeField]
        private IapBtnPrice _iapCost;
        [SerializeField]
        private ui_accumulatedPayCost _accumulatedPayCost;
        [SerializeField]
        private Ui_SeasonCard_MainView _mainView;
        [SerializeField]
        private CompositeItemData[] _showItem;

        private List<Ui_SeasonCard_BuyView_Item> _items = new List<Ui_SeasonCard_BuyView_Item>();

        void Start()
        {
            // The template row is hidden so only clones filled by Refresh appear.
            _item.gameObject.SetActive(false);
            Refresh();
        }

        void OnEnable()
        {
            Game_SaveLoad.addUIItem(gameObject, Hide);
        }

        void OnDisable()
        {
            Game_SaveLoad.removeUIItem(gameObject);
            Game_ExFunc.closeAllDesc();
        }

        public void Refresh()
        {
            RefreshPayCost();
            RefreshaccumulatedPayCost();
            // Rows are pooled: all are hidden, the first N are reused, and new clones of the
            // template are made under its parent only when the list outgrows the pool.
            foreach (var item in _items)
            {
                item.gameObject.SetActive(false);
            }
            var itemDatas = GetItems();
            for (int i = 0; i < itemDatas.Length; i++)
            {
                if(_items.Count <= i)
                {
                    var inst = Instantiate(_item, _item.transform.parent);
                    _items.Add(inst);
                }
                _items[i].Init(itemDatas[i]);
                _items[i].gameObject.SetActive(true);
            }
            // Moves the general item after any newly created rows so it stays last.
            _generalItem.transform.SetAsLastSibling();
        }

        public void RefreshPayCost()
        {
            _iapCost.id = SingletonConfig<SeasonCardConfig>.instance.rData.rIapId;
            _iapCost.enabled = true;
        }

        public void RefreshaccumulatedPayCost()
        {
            // The accumulated-pay widget is optional; a null reference skips it.
            if(_accumulatedPayCost)
            {
                _accumulatedPayCost._iapId = SingletonConfig<SeasonCardConfig>.instance.rData.rIapId;
                _accumulatedPayCost.Refresh();
            }
        }

        public CompositeItemData[] GetItems()
        {
            var itemDatas = new List<CompositeItemData>();
            var showItemDatas = new List<CompositeItemData>();
            // Rewards from every award level are merged by typeStr and itemID.
            var awardDatas = SingletonConfig<SeasonCardConfig>.instance.rData._awardData._info;
            foreach (var award in awardDatas)
            {
                foreach (var item in award._highData)
                {
                    foreach (var itmeData in item._itemData)
                    {
                        // Items listed in _showItem are collected even when the level's
                        // _buyViewShow is false, and go in a separate list appended at the end;
                        // other items count only for levels with _buyViewShow set.
                        if (_showItem != null &&
                            _showItem.find(val => val.typeStr == itmeData.typeStr && val.itemID == itmeData.itemID) != null)
                        {
                            var findData = showItemDatas.Find(
                                        val => val.typeStr == itmeData.typeStr && val.itemID == itmeData.itemID);
                            if (findData == null)
                            {
                                // Each new entry starts as a clone with num 0 and counts are added
                                // into it, so two levels each giving 50 of the same gem yield one
                                // entry of 100.
                                findData = itmeData.deepClone();
                                findData.num = 0;
                                showItemDatas.Add(findData);
                            }
                            findData.num += itmeData.num;
                        }
                        else if(item._buyViewShow)
                        {
                            var findData = itemDatas.Find(
                                        val => val.typeStr == itmeData.typeStr && val.itemID == itmeData.itemID);
                            if (findData == null)
                            {
                                findData = itmeData.deepClone();
                                findData.num = 0;
                                itemDatas.Add(findData);
                            }
                            findData.num += itmeData.num;
                        }
                    }
                }
            }
            itemDatas.AddRange(showItemDatas);
            return itemDatas.ToArray();
        }

        public void Hide()
        {
            gameObject.SetActive(false);
            _mainView.gameObject.SetActive(true);
        }

        public void BtnBuy()
        {
            // Once the high track is unlocked, the buy button does nothing.
            if (SeasonCardSave.Data._awardData._isUnlockHigh)
                return;

            SingletonConfig<SeasonCardConfig>.instance.Purchase(() =>
            {
                // Refreshing the main view replays its spine for the new unlock state.
                Hide();
                _mainView.Refresh();
            });
        }
    }
}
