/*
 * Lists the common-shop entries and coordinates selection, description popups and buying. Each
 * time the panel is enabled, it destroys the old entries and clones itemPre once per entry in the
 * config's comShops, initialising each as a common-shop item wired to OnItemClick. Selecting an
 * entry shows the canvas buy bar with its cost, or hides the bar when none are left, and opens a
 * description chosen by item type. Clicking the selected entry again closes everything. The buy
 * bar calls SureBuy, which buys the selected entry and marks it sold out on success.
 */
using CommonCode;
using Season2;
using JalmeDex;
using System;
using System.Collections.Generic;
using UnityEngine;
using Ex = JalmeDex.Ex;


namespace Season4
{
    public class S4ShopComPanel : Ui_Generic
    {
        public S4ShopComItem itemPre;
        public RectTransform contentRt;
        private List<S4ShopComItem> _nowItems = new List<S4ShopComItem>();
        private S4ShopComItem _nowSelectItem = null;
        /// <summary>
        /// Frame of the last selection, used to ignore popup-close callbacks that arrive within 5
        /// frames of it.
        /// </summary>
        private int _showFrameCount = 0;

        private void Start()
        {
            itemPre.gameObject.SetActive(false);
        }

        private void OnEnable()
        {
            Refresh();
        }

        private void OnDisable()
        {
            _nowSelectItem = null;
        }

        /// <summary>
        /// Entries may already be destroyed, so only live ones are destroyed before the list is
        /// emptied.
        /// </summary>
        private void Clear()
        {
            foreach (var item in _nowItems)
            {
                if (item != null)
                {
                    GameObject.Destroy(item.gameObject);
                }
            }

            _nowItems.Clear();
        }

        private void Refresh()
        {
            Clear();
            _nowSelectItem = null;
            for (int i = 0; i < SingletonConfig<S4ShopConfig>.instance.comShops.Count; i++)
            {
                var shopItem = SingletonConfig<S4ShopConfig>.instance.comShops[i];
                // Clones go under the template's parent so they share its layout. The template
                // itself stays hidden.
                var item = UnityEngine.Object.Instantiate(itemPre, itemPre.transform.parent);
                item.Init(shopItem, false);
                item.onClickEvent = OnItemClick;
                item.gameObject.SetActive(true);
                _nowItems.Add(item);
            }
        }

        /// <summary>
        /// Close callback for the shard and S3Boss description canvas. It deselects the current
        /// entry and hides the buy bar.
        /// </summary>
        private void OnDesPopClose()
        {
            if (_nowSelectItem != null)
            {
                _nowSelectItem.Select(false);
                _nowSelectItem = null;
                S4ShopCanvas.HideBuyBttIfNotNull();
                S4ShopCanvas.instance.HideBuyBtt();
            }
        }

        /// <summary>
        /// Unlike the canvas version, this also nulls the three description singletons after
        /// closing them.
        /// </summary>
        private void HidePopDes()
        {
            if (Ui_Desc_ItemBook.hasInst)
            {
                Ui_Desc_ItemBook.Inst.ui_destroy();
            }

            if (Ui_Desc_ItemRune.hasInst)
            {
                Ui_Desc_ItemRune.Inst.ui_destroy();
            }

            if (Ui_Desc_ItemEquip.hasInst)
            {
                Ui_Desc_ItemEquip.Inst.ui_destroy();
            }

            Glb<Ui_Desc_ItemBook>.Inst = null;
            Glb<Ui_Desc_ItemRune>.Inst = null;
            Glb<Ui_Desc_ItemEquip>.Inst = null;
            S4ShopItemDesShowCanvas.HideIfNotNull();
        }

        /// <summary>
        /// Gold and gem show no popup. Items close the other description kinds, keep the one
        /// matching their type and open the item popup with itemStr, which is the generated equip
        /// string for equipment. DungeonShard and S3Boss use the shop description canvas with
        /// OnDesPopClose. Other types do nothing.
        /// </summary>
        private void ShowShopItemDes(S4ShopItemSetting shopItem, string itemStr, Game_Item gameItem, Action onPopClose)
        {
            switch (shopItem.type)
            {
                case S4ShopItemType.Gold:
                    HidePopDes();
                    return;

                case S4ShopItemType.Gem:
                    HidePopDes();
                    return;

                case S4ShopItemType.Item:
                    S4ShopItemDesShowCanvas.HideIfNotNull();
                    switch (gameItem.rType)
                    {
                        case eItemType.equip:
                            if (Ui_Desc_ItemBook.hasInst)
                            {
                                Ui_Desc_ItemBook.Inst.ui_destroy();
                            }

                            if (Ui_Desc_ItemRune.hasInst)
                            {
                                Ui_Desc_ItemRune.Inst.ui_destroy();
                            }

                            break;

                        case eItemType.book:
                            if (Ui_Desc_ItemRune.hasInst)
                            {
                                Ui_Desc_ItemRune.Inst.ui_destroy();
                            }

                            if (Ui_Desc_ItemEquip.hasInst)
                            {
                                Ui_Desc_ItemEquip.Inst.ui_destroy();
                            }
                            break;

                        default:
                            if (Ui_Desc_ItemBook.hasInst)
                            {
                                Ui_Desc_ItemBook.Inst.ui_destroy();
                            }

                            if (Ui_Desc_ItemEquip.hasInst)
                            {
                                Ui_Desc_ItemEquip.Inst.ui_destroy();
                            }
                            break;
                    }

                    JalmeDex.Game_ExFunc.popItemDesc(itemStr, "handbook_lock", onPopClose);
                    return;

                case S4ShopItemType.DungeonShard:
                    HidePopDes();
                    S4ShopItemDesShowCanvas.instance.Show(shopItem, OnDesPopClose);
                    return;

                case S4ShopItemType.S3Boss:
                    HidePopDes();
                    S4ShopItemDesShowCanvas.instance.Show(shopItem, OnDesPopClose);
                    return;
            }
        }

        private void OnItemClick(S4ShopComItem item)
        {
            // A second click on the selected entry closes it completely.
            if (_nowSelectItem == item && _nowSelectItem.isSelect)
            {
                _nowSelectItem.Select(false);
                _nowSelectItem = null;
                HidePopDes();
                S4ShopCanvas.instance.HideBuyBtt();
                return;
            }

            if (_nowSelectItem != null)
            {
                _nowSelectItem.Select(false);
            }

            // Cleared before the popup opens. If a close callback from the previous popup runs
            // during ShowShopItemDes, it finds no match and leaves the new buy bar alone.
            _nowSelectItem = null;

            if (item.leftCount <= 0)
            {
                S4ShopCanvas.instance.HideBuyBtt();
            }
            else
            {
                S4ShopCanvas.instance.ShowBuyBtt(item.cost, SureBuy);
            }

            _showFrameCount = Time.frameCount;

            ShowShopItemDes(item.shopItem, item.itemStr, item.item, () =>
            {
                item.OnPopClose();

                if (_nowSelectItem == item)
                {
                    // Example: selected at frame 100, a close at frame 105 keeps the buy bar (105
                    // is not less than 105), while a close at frame 106 hides it.
                    if (_showFrameCount + 5 < Time.frameCount)
                    {
                        S4ShopCanvas.instance.HideBuyBtt();
                    }
                }
            });

            _nowSelectItem = item;
            _nowSelectItem.Select(true);
        }

        /// <summary>
        /// Acts only when Buy succeeds. When money is short or shard storage is full, the selection
        /// and buy bar stay as they are.
        /// </summary>
        private void SureBuy()
        {
            if (_nowSelectItem.Buy())
            {
                _nowSelectItem.SetAsNoBuy();
                _nowSelectItem.Select(false);
                _nowSelectItem = null;
                Ex.fmod_play("", "event:/s4/exchange_item");
                HidePopDes();
                S4ShopCanvas.HideBuyBttIfNotNull();
            }
        }
    }
}
