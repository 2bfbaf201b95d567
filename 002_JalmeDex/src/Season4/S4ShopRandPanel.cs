/*
 * Builds the shop's strip of random goods. Group 0 is always open, and groups 1 to 3 open once the
 * end point of map area 0, 1 or 2 is occupied. An open group produces buyable S4ShopComItem
 * entries. A closed group produces a spacer, S4ShopLockedItem entries and a locked banner, all
 * placed by the running x offset in _nowWidth. Each enable clears the strip and rebuilds it from
 * the shop seed when a club exists and a battle is on. One entry at a time is selected; selecting
 * it shows its description and, for open entries with stock left, the buy button, which confirms
 * through SureBuy.
 */
using UnityEngine;
using UnityEngine.UI;
using Season2;
using System.Collections.Generic;
using JalmeDex;
using CommonCode;

namespace Season4
{
    public class S4ShopRandPanel : Ui_Generic
    {
        public S4ShopComItem comItemPre;
        public S4ShopLockedItem lockItemPre;
        public RectTransform lockSpacePre;
        public S4ShopLockedBg lockedBgPre;

        public RectTransform contentBg;
        public RectTransform contentRt;

        /// <summary>
        /// Every spawned entry and background object, destroyed by Clear before each rebuild.
        /// </summary>
        List<AS4ShopItem> _nowItems = new List<AS4ShopItem>();
        List<GameObject> _nowBgObjs = new List<GameObject>();

        AS4ShopItem _nowSelectItem;

        /// <summary>
        /// Number of open entries; this alone sets the width of contentBg.
        /// </summary>
        int _totalUnLockCount;
        /// <summary>
        /// Running x offset of the next element. Spacers and item groups add to it, and locked
        /// banners are placed at it.
        /// </summary>
        float _nowWidth;
        /// <summary>
        /// Frame on which the last open entry's popup was shown, read by that popup's close
        /// callback.
        /// </summary>
        int _showFrameCount;

        void Start()
        {
            // Entries are cloned under the templates' own parents, so the templates are hidden to
            // keep them out of the strip.
            comItemPre.gameObject.SetActive(false);
            lockItemPre.gameObject.SetActive(false);
            lockSpacePre.gameObject.SetActive(false);
            lockedBgPre.gameObject.SetActive(false);
        }

        private void OnEnable()
        {
            Refresh();
        }

        private void OnDisable()
        {
            _nowSelectItem = null;
        }

        bool IsUnlockList(int listIndex)
        {
            // List n (1 to 3) opens when the end point of map area n - 1 is occupied; list 2, for
            // example, checks areas[1]. Any other index counts as locked.
            if(listIndex == 0)
            {
                return true;
            }
            else if(listIndex == 1)
            {
                MapAreaData areaData = Season4Data.Data.global.mapData.areas[0];
                return areaData.points[areaData.endP].status == MapPointStatus.Occupied;
            }else if(listIndex == 2)
            {
                MapAreaData areaData = Season4Data.Data.global.mapData.areas[1];
                return areaData.points[areaData.endP].status == MapPointStatus.Occupied;
            }
            else if(listIndex == 3)
            {
                MapAreaData areaData = Season4Data.Data.global.mapData.areas[2];
                return areaData.points[areaData.endP].status == MapPointStatus.Occupied;
            }

            return false;
        }

        void Clear()
        {
            foreach(var l in _nowItems)
            {
                if(l != null)
                {
                    Destroy(l.gameObject);
                }
            }
            _nowItems.Clear();

            foreach(var l in _nowBgObjs)
            {
                if(l != null)
                {
                    Destroy(l.gameObject);
                }
            }
            _nowBgObjs.Clear();
        }

        void Refresh()
        {
            // Clearing first leaves the strip empty when there is no club or no battle.
            Clear();
            
            if(!Season4Data.Data.HasClub() || !Season4Data.Data.IsInBattle())
            {
                return;
            }

            _nowSelectItem = null;
            _totalUnLockCount = 0;
            _nowWidth = 0;
 
            // Groups are built in order 0 to 3 because each call adds to _nowWidth, and that
            // offset places the next group's banner.
            CreateUnLockItems(SingletonConfig<S4ShopConfig>.instance.rand0, 0);
 
            if (IsUnlockList(1))
            {
                CreateUnLockItems(SingletonConfig<S4ShopConfig>.instance.rand1, 1);
            }
            else
            {
                CreateLockedItems(SingletonConfig<S4ShopConfig>.instance.rand1, 1);
            }

            if (IsUnlockList(2))
            {
                CreateUnLockItems(SingletonConfig<S4ShopConfig>.instance.rand2, 2);
            }
            else
            {
                CreateLockedItems(SingletonConfig<S4ShopConfig>.instance.rand2, 2);
            }

            if (IsUnlockList(3))
            {
                CreateUnLockItems(SingletonConfig<S4ShopConfig>.instance.rand3, 3);
            }
            else
            {
                CreateLockedItems(SingletonConfig<S4ShopConfig>.instance.rand3, 3);
            }

            //刷新bg
            RectTransform rt = Instantiate(lockSpacePre, lockSpacePre.parent);
            // A closing spacer after the last group; its width is also added to _nowWidth.
            rt.gameObject.SetActive(true);
            float w = rt.sizeDelta.x;
            _nowWidth += w;
            _nowBgObjs.Add(rt.gameObject);

            Vector2 itemSize = (comItemPre.transform as RectTransform).sizeDelta;
            // The background covers only open entries: 6 of them at an item width of 150 give 900.
            float bgWidth = _totalUnLockCount * itemSize.x;
            Vector2 size = contentBg.sizeDelta;
            size.x = bgWidth;
            contentBg.sizeDelta = size;
        }

        void CreateLockedItems(List<S4ShopItemSetting> list, int listIndex)
        {
            //add space bg
            RectTransform rt = Instantiate(lockSpacePre, lockSpacePre.parent);
            rt.gameObject.SetActive(true);
            _nowBgObjs.Add(rt.gameObject);

            float w = rt.sizeDelta.x;
            _nowWidth += w;

            // Start of this group's items, just after the spacer, later used as the banner's x
            // position.
            float lastNowWidth = _nowWidth;

            // The picks come from the group's index and the map's shop seed; each value is an
            // index into list.
            List<int> randList = SingletonConfig<S4ShopConfig>.instance.CreateRandItem(listIndex, Season4Data.Data.global.mapData.shopSeed);

            for (int i = 0; i < randList.Count; i++)
            {
                int index = randList[i];
                S4ShopItemSetting shopItem = list[index];

                S4ShopLockedItem item = Instantiate(lockItemPre, lockItemPre.transform.parent);
                item.Init(shopItem);
                item.onClickEvent = OnLockedItemClick;
                item.gameObject.SetActive(true);
                _nowItems.Add(item);
            }

            Vector2 itemSize = (lockItemPre.transform as RectTransform).sizeDelta;
            float itemListWidth = randList.Count * itemSize.x;
            _nowWidth += itemListWidth;

            // This equals the width of the locked items alone. With _nowWidth at 600, a spacer of
            // 40 and 3 items of 150: lastNowWidth is 640, _nowWidth becomes 1090 and bgWidth is
            // 450.
            float bgWidth = _nowWidth - lastNowWidth;

            S4ShopLockedBg bgLine = Instantiate(lockedBgPre, lockedBgPre.transform.parent);
            // The area index is listIndex - 1, matching IsUnlockList: list 1 shows the unlock text
            // for area 0.
            bgLine.Show(listIndex - 1, bgWidth, lastNowWidth);
            _nowBgObjs.Add(bgLine.gameObject);

        }

        void CreateUnLockItems(List<S4ShopItemSetting> list, int listIndex)
        {
            List<int> randList = SingletonConfig<S4ShopConfig>.instance.CreateRandItem(listIndex, Season4Data.Data.global.mapData.shopSeed);
            // Only open entries count toward the background width set in Refresh.
            _totalUnLockCount += randList.Count;

            for (int i = 0; i < randList.Count;i++)
            {
                int index = randList[i];
                S4ShopItemSetting shopItem = list[index];

                S4ShopComItem item = Instantiate(comItemPre, comItemPre.transform.parent);
                // Index of this entry across all groups, built from its group and its position in
                // that group, and stored on the entry.
                int gIndex = S4ShopConfig.GetRandShopGIndex(listIndex,i);
                item.Init(shopItem,true);
                item.gIndex = gIndex;
                item.onClickEvent = OnComItemClick;
                item.gameObject.SetActive(true);
                _nowItems.Add(item);
            }

            Vector2 itemSize = (comItemPre.transform as RectTransform).sizeDelta;
            float itemListWidth = randList.Count * itemSize.x;
            _nowWidth += itemListWidth;
        }

        void OnDesPopClose()
        {
            // Undoes the selection when a shard or boss description closes, and hides the buy
            // button through both the static helper and the canvas instance.
            if(_nowSelectItem != null)
            {
                _nowSelectItem.Select(false);
                _nowSelectItem = null;
                S4ShopCanvas.HideBuyBttIfNotNull();
                AComCanvas<S4ShopCanvas>.instance.HideBuyBtt();
            }
        }

        void HidePopDes()
        {
            // Closes every item description popup and the shop description canvas, each only if it
            // exists.
            if (Glb<Ui_Desc_ItemBook>.hasInst)
            {
                Glb<Ui_Desc_ItemBook>.Inst.ui_destroy();
            }

            if (Glb<Ui_Desc_ItemRune>.hasInst)
            {
                Glb<Ui_Desc_ItemRune>.Inst.ui_destroy();
            }

            if (Glb<Ui_Desc_ItemEquip>.hasInst)
            {
                Glb<Ui_Desc_ItemEquip>.Inst.ui_destroy();
            }

            S4ShopItemDesShowCanvas.HideIfNotNull();
        }

        void ShowShopItemDes(S4ShopItemSetting shopItem, string itemStr, Game_Item gameItem, System.Action onPopClose)
        {
            S4ShopItemType type = shopItem.type;

            switch (type)
            {
                // Gold and gem entries have no description, so any open one is closed.
                case S4ShopItemType.Gold:
                    {
                        HidePopDes();
                        break;
                    }
                case S4ShopItemType.Gem:
                    {
                        HidePopDes();
                        break;
                    }
                case S4ShopItemType.Item:
                    {
                        // Game items close the shop description canvas and destroy the item
                        // description UIs except the one of their own kind. Books keep
                        // Ui_Desc_ItemBook, other non-equipment keeps Ui_Desc_ItemRune, and
                        // equipment clears all three.
                        S4ShopItemDesShowCanvas.HideIfNotNull();

                        eItemType gameItemType = gameItem.rType;

                        if (gameItemType == eItemType.equip)
                        {
                            if (Glb<Ui_Desc_ItemBook>.hasInst)
                            {
                                Glb<Ui_Desc_ItemBook>.Inst.ui_destroy();
                            }

                            if (Glb<Ui_Desc_ItemRune>.hasInst)
                            {
                                Glb<Ui_Desc_ItemRune>.Inst.ui_destroy();
                            }

                            if (Glb<Ui_Desc_ItemEquip>.hasInst)
                            {
                                Glb<Ui_Desc_ItemEquip>.Inst.ui_destroy();
                            }
                        }
                        else if (gameItemType == eItemType.book)
                        {
                            if (Glb<Ui_Desc_ItemRune>.hasInst)
                            {
                                Glb<Ui_Desc_ItemRune>.Inst.ui_destroy();
                            }

                            if (Glb<Ui_Desc_ItemEquip>.hasInst)
                            {
                                Glb<Ui_Desc_ItemEquip>.Inst.ui_destroy();
                            }
                        }
                        else
                        {
                            if (Glb<Ui_Desc_ItemBook>.hasInst)
                            {
                                Glb<Ui_Desc_ItemBook>.Inst.ui_destroy();
                            }

                            if (Glb<Ui_Desc_ItemEquip>.hasInst)
                            {
                                Glb<Ui_Desc_ItemEquip>.Inst.ui_destroy();
                            }
                        }

                        // Opens the item description from the entry's item string, with onPopClose
                        // as the close callback.
                        JalmeDex.Game_ExFunc.popItemDesc(itemStr,
                            "handbook_lock",
                            onPopClose);
                    }
                    break;
                case S4ShopItemType.DungeonShard:
                    HidePopDes();
                    // Shard and boss entries use S4ShopItemDesShowCanvas, whose close clears the
                    // selection through OnDesPopClose.
                    AComCanvas<S4ShopItemDesShowCanvas>.instance.Show(shopItem,OnDesPopClose);
                    break;
                case S4ShopItemType.S3Boss:
                    HidePopDes();
                    AComCanvas<S4ShopItemDesShowCanvas>.instance.Show(shopItem, OnDesPopClose);
                    break;
            }
        }

        void OnLockedItemClick(S4ShopLockedItem item)
        {
            // A second click on the selected entry deselects it and closes its popup.
            if (_nowSelectItem == item && item.isSelect)
            {
                _nowSelectItem.Select(false);
                _nowSelectItem = null;
                HidePopDes();
                AComCanvas<S4ShopCanvas>.instance.HideBuyBtt();
                return;
            }

            if (_nowSelectItem != null)
            {
                _nowSelectItem.Select(false);
            }

            // The selection is cleared while the new popup opens and set again afterwards, so any
            // close callback that runs during ShowShopItemDes finds nothing to undo.
            _nowSelectItem = null;

            // Clicking a locked entry only ever hides the buy button.
            AComCanvas<S4ShopCanvas>.instance.HideBuyBtt();
            ShowShopItemDes(item.shopItem, item.itemStr, item.item, item.OnPopClose);

            _nowSelectItem = item;
            _nowSelectItem.Select(true);
        }

        void OnComItemClick(S4ShopComItem item)
        {
            if (_nowSelectItem == item && item.isSelect)
            {
                _nowSelectItem.Select(false);
                _nowSelectItem = null;
                HidePopDes();
                return;
            }

            if (_nowSelectItem != null)
            {
                _nowSelectItem.Select(false);
            }

            _nowSelectItem = null;

            // Entries with no stock left get no buy button; the others show it with the entry's
            // cost and SureBuy as the confirm action.
            if (item.leftCount <= 0)
            {
                AComCanvas<S4ShopCanvas>.instance.HideBuyBtt();
            }
            else
            {
                AComCanvas<S4ShopCanvas>.instance.ShowBuyBtt(item.cost, SureBuy);
            }
            _showFrameCount = Time.frameCount;
            ShowShopItemDes(item.shopItem, item.itemStr, item.item,()=>
            {
                item.OnPopClose();
                // The close callback hides the buy button only while this entry is still selected
                // and more than five frames have passed since it was shown. If it was shown on
                // frame 100, a close on frame 104 keeps the button and a close on frame 106 hides
                // it.
                if (_nowSelectItem == item && _showFrameCount + 5 < Time.frameCount)
                {
                    AComCanvas<S4ShopCanvas>.instance.HideBuyBtt();
                }
            });

            _nowSelectItem = item;
            _nowSelectItem.Select(true);
        }

        void SureBuy()
        {
            // Only an open entry can be bought; if Buy returns false, the selection and the popup
            // stay as they are.
            if (_nowSelectItem is S4ShopComItem)
            {
                S4ShopComItem item = (S4ShopComItem)_nowSelectItem;

                if (item.Buy())
                {
                    // On success the entry is marked as bought and deselected, a sound plays, and
                    // both the description and the buy button close.
                    item.SetAsNoBuy();
                    item.Select(false);
                    _nowSelectItem = null;

                    JalmeDex.Ex.fmod_play("", "event:/s4/exchange_item", Vector3.zero);
                    //播放购买成功的音乐
                    //同时关掉描述
                    HidePopDes();
                    S4ShopCanvas.HideBuyBttIfNotNull();
                }
            }
        }
    }
}
