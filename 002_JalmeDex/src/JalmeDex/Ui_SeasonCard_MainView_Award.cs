/*
 * Drives the season pass reward track. It builds one row for each configured reward level from a
 * pooled template, scrolls the track to the player's level once, and hides rows outside the
 * visible window on each frame. Claim-all runs as a coroutine. It first asks the player to pick
 * each selectable reward, then gathers the fixed rewards of every reached, unclaimed level, marks
 * those levels claimed, grants the items, saves and shows the result. The lists _itemDatas,
 * _normalReceiveList and _highReceiveList carry state between coOptionalItems, GetAwardDataList
 * and coGetAllAward, so their contents only mean something during one claim-all run.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine.UI;
using System.Linq;
using DG.Tweening;
using Unity.Mathematics;
using YooAsset;
using CommonCode;

namespace JalmeDex
{
    public class Ui_SeasonCard_MainView_Award : Ui_SeasonCard_MainView_Child
    {
        /// <summary>
        /// Row template. Start hides it, RefreshItem clones it into _items, and its width drives
        /// both the first scroll offset and the visible window in Update.
        /// </summary>
        [SerializeField]
        private Ui_SeasonCard_MainView_Award_LvItem _item;

        /// <summary>
        /// Separate row beside the track that previews an upcoming level; RefreshItem fills it.
        /// </summary>
        [SerializeField]
        private Ui_SeasonCard_MainView_Award_LvItem _rightItem;

        [SerializeField]
        private RectTransform _content;

        [SerializeField]
        private RectTransform _scrollView;

        [SerializeField]
        private Ui_SeasonCard_MainView_Exp _uiExp;

        [SerializeField]
        private Ui_SeasonCard_BuyExpView _buyExpView;

        [SerializeField]
        private GameObject _redState;

        [SerializeField]
        private HorizontalLayoutGroup _horizontalLayoutGroup;

        /// <summary>
        /// Content x position seen by the last Update. Update only recomputes row visibility when
        /// the live position differs from this value.
        /// </summary>
        private float _contentPosX;

        /// <summary>
        /// Number of consecutive rows kept visible, counted from the first row under the scroll
        /// position.
        /// </summary>
        [SerializeField]
        private int _showItemNum = 7;

        /// <summary>
        /// Pool of cloned rows. It only grows, and rows past the config's length stay deactivated.
        /// </summary>
        private List<Ui_SeasonCard_MainView_Award_LvItem> _items = new List<Ui_SeasonCard_MainView_Award_LvItem>();

        /// <summary>
        /// Cleared once the first delayed scroll has run, so later enables keep the player's own
        /// scroll position.
        /// </summary>
        private bool _firstRefreshContentPos = true;

        private void Start()
        {
            _item.gameObject.SetActive(false);
            // The experience subscription lasts for the object's whole lifetime and is removed in
            // OnDestroy, unlike the buy view subscription, which follows enable and disable.
            SeasonCardSave.instance.onAddExp += OnAddExp;
        }
        private void OnDestroy()
        {
            SeasonCardSave.instance.onAddExp -= OnAddExp;
        }

        /// <summary>
        /// Rows are rebuilt every time the view is shown. Level purchases from the buy-experience
        /// view are listened to only while this view is enabled, matching the removal in OnDisable.
        /// </summary>
        private void OnEnable()
        {
            _uiExp.Init();
            RefreshItem();
            RefreshContentPos();
            _buyExpView.onAddLv += RefreshItem;
        }

        private void OnDisable()
        {
            // Hides the get-all button and drops the coroutine handle, so a later BtnGetAll is not
            // blocked by a stale handle.
            this.onShowGetAllBtn?.Invoke(false);
            _coGetAllAward = null;
            _buyExpView.onAddLv -= RefreshItem;
            Game_ExFunc.closeAllDesc();
        }

        public void RefreshItem()
        {
            // Resetting the cached position makes the next Update recompute row visibility, unless
            // the content sits exactly at x 0.
            _contentPosX = 0;
            foreach (var i in _items)
                i.gameObject.SetActive(false);
            // The preview level is the current level rounded down to a multiple of 5, plus the
            // smaller of 10 and the max level. For level 7 with a max of 50 this gives 5 + 10 =
            // 15.
            int showRightLv = (SeasonCardSave.Data._awardData._lv / 5) * 5 + CommonCode.Ex.min(10, SingletonConfig<SeasonCardConfig>.instance.rData._awardData._maxLv);
            var isShowAllBtn = false;
            bool isSetRight = false;
            for (int i = 0; i < SingletonConfig<SeasonCardConfig>.instance.rData._awardData._info.Length; ++i)
            {
                // The pool grows on demand. Each clone is placed under the template's parent so
                // the same layout group positions it.
                if (i >= _items.Count)
                {
                    var item = Instantiate(_item, _item.transform.parent);
                    _items.Add(item);
                }
                // The row calls this after claiming a single level, so the red dot is refreshed.
                _items[i].Init(SingletonConfig<SeasonCardConfig>.instance.rData._awardData._info[i], () =>
                {
                    this.CheckRedState();
                });
                _items[i].gameObject.SetActive(true);
                // The preview takes the config entry whose level equals showRightLv and falls back
                // to the last entry when none matched. If several entries match, the later one
                // wins.
                if (showRightLv == SingletonConfig<SeasonCardConfig>.instance.rData._awardData._info[i]._lv 
                    || (!isSetRight && i == SingletonConfig<SeasonCardConfig>.instance.rData._awardData._info.Length - 1))
                {
                    _rightItem.Init(SingletonConfig<SeasonCardConfig>.instance.rData._awardData._info[i]);
                    isSetRight = true;
                }
                var lv = SingletonConfig<SeasonCardConfig>.instance.rData._awardData._info[i]._lv;
                // The get-all button is shown if any reached level still has an unclaimed normal
                // reward, or an unclaimed high reward once the high track is unlocked, as reported
                // by GetAwardstatus.
                if (SeasonCardSave.Data._awardData._lv >= lv && 
                    (!SeasonCardSave.instance.GetAwardstatus(lv, false) || 
                    (SeasonCardSave.Data._awardData._isUnlockHigh && !SeasonCardSave.instance.GetAwardstatus(lv, true))))
                    isShowAllBtn = true;
            }
            this.onShowGetAllBtn?.Invoke(isShowAllBtn);
        }

        /// <summary>
        /// Scrolls the track so the current level's row sits at the left edge. This only happens on
        /// the first call whose delayed callback completes.
        /// </summary>
        public void RefreshContentPos()
        {
            if (!_firstRefreshContentPos)
                return;
            // Sizes are read after a 0.02 s delay rather than in the same frame. The flag is
            // cleared only inside the callback, so every call made before it fires schedules
            // another move.
            CommonCode.Ex.delayCallAbs(0.02f, ()=>
            {
                // The offset is the row width times the number of levels below the current one,
                // clamped to the scrollable range. With width 200, level 5, content 3000 and view
                // 1000 this gives 800, under the limit of 2000, so x becomes -800.
                var contentPosX = (_item.transform as RectTransform).sizeDelta.x * (SeasonCardSave.Data._awardData._lv - 1);
                var max = CommonCode.Ex.max(_content.rect.width - _scrollView.rect.width, 0);
                if (contentPosX > max)
                    contentPosX = max;
                var contentPos = _content.anchoredPosition;
                contentPos.x = contentPosX * -1;
                _content.anchoredPosition = contentPos;
                _firstRefreshContentPos = false;
            });
        }

        private Coroutine _coGetAllAward;
        /// <summary>
        /// Presses are ignored while a claim-all run is active.
        /// </summary>
        public override void BtnGetAll()
        {
            if (_coGetAllAward != null)
                return;
            _coGetAllAward = StartCoroutine(coGetAllAward());
        }

        /// <summary>
        /// Working state for one claim-all run, cleared when the run starts: the merged rewards to
        /// grant, and the levels to mark claimed on each track.
        /// </summary>
        private List<CompositeItemData> _itemDatas = new List<CompositeItemData>();
        private List<int> _normalReceiveList = new List<int>();
        private List<int> _highReceiveList = new List<int>();
        private IEnumerator coGetAllAward()
        {
            yield return null;
            _itemDatas.Clear();
            _normalReceiveList.Clear();
            _highReceiveList.Clear();
            var unlockItems = new List<CompositeItemData>();
            var unlockGifts = new List<SeasonCardAwardItem>();
            // Selectable rewards are resolved first, because the choices decide which levels the
            // next pass is allowed to claim.
            yield return coOptionalItems();
            foreach (var info in SingletonConfig<SeasonCardConfig>.instance.rData._awardData._info)
            {
                if (SeasonCardSave.Data._awardData._lv >= info._lv)
                {
                    if (!SeasonCardSave.Data._awardData._normalReceiveList.Contains(info._lv))
                    {
                        // Looks for an entry with _itemType 1. If the level has one, its fixed
                        // rewards are taken only when coOptionalItems already added the level to
                        // the list, so a cancelled choice leaves the whole level unclaimed.
                        var awardOp = CommonCode.Ex.find(info._normalData, (val) => 
                        {
                            return val._itemType == 1;
                        });
                        if(awardOp == null || (awardOp != null && _normalReceiveList.FindIndex((val)=> { return val == info._lv; }) >= 0))
                        {
                            GetAwardDataList(info._normalData);
                            // While the high track is locked, this level's high rewards are also
                            // collected for the award view as items the player could unlock.
                            GetUnlcokAwardDataList(info, ref unlockItems, ref unlockGifts);
                            _normalReceiveList.Add(info._lv);
                        }
                    }
                    if (SeasonCardSave.Data._awardData._isUnlockHigh && !SeasonCardSave.Data._awardData._highReceiveList.Contains(info._lv))
                    {
                        var awardOp = CommonCode.Ex.find(info._highData, (val) => 
                        {
                            return val._itemType == 1;
                        });
                        if (awardOp == null || (awardOp != null && _highReceiveList.FindIndex((val) => { return val == info._lv; }) >= 0))
                        {
                            GetAwardDataList(info._highData);
                            _highReceiveList.Add(info._lv);
                        }
                    }
                }
            }
            // Claims are recorded only after every choice and total is known. The items are then
            // granted and the game saved in a single pass.
            foreach (var lv in _normalReceiveList)
                SeasonCardSave.instance.ReceiveAward(lv, false, null);
            foreach (var lv in _highReceiveList)
                SeasonCardSave.instance.ReceiveAward(lv, true, null);
            foreach (var item in _itemDatas)
                Game_CompositeItem.AddItem(item);
            Game_SaveLoad.save(false);
            RefreshItem();
            // The award view is skipped when nothing was gathered, for example when every choice
            // was cancelled and no fixed rewards were due.
            if(_itemDatas.Count > 0)
                Ui_SeasonCard.Inst.ShowAwardView(_itemDatas, unlockItems, unlockGifts);
            _coGetAllAward = null;
            this.CheckRedState();
        }

        /// <summary>
        /// Walks the reached, unclaimed levels twice. The first pass only counts selectable
        /// entries, so each picker can show its position out of the total. The second pass opens
        /// one picker per entry and waits for it to close.
        /// </summary>
        private IEnumerator coOptionalItems()
        {
            int indeTtotal = 0;
            int index = 0;
            foreach (var info in SingletonConfig<SeasonCardConfig>.instance.rData._awardData._info)
            {
                if (SeasonCardSave.Data._awardData._lv >= info._lv)
                {
                    if (!SeasonCardSave.Data._awardData._normalReceiveList.Contains(info._lv))
                    {
                        var itemList = info._normalData.findAll((val) =>
                        {
                            return val._itemType == (int)SeasonCardAwardItem.ItemType.Select;
                        });
                        indeTtotal += itemList.Count;
                    }
                    if (SeasonCardSave.Data._awardData._isUnlockHigh && !SeasonCardSave.Data._awardData._highReceiveList.Contains(info._lv))
                    {
                        var itemList = info._highData.findAll((val) =>
                        {
                            return val._itemType == (int)SeasonCardAwardItem.ItemType.Select;
                        });
                        indeTtotal += itemList.Count;
                    }
                }
            }
            foreach (var info in SingletonConfig<SeasonCardConfig>.instance.rData._awardData._info)
            {
                if (SeasonCardSave.Data._awardData._lv >= info._lv)
                {
                    if (!SeasonCardSave.Data._awardData._normalReceiveList.Contains(info._lv))
                    {
                        var itemList = info._normalData.findAll((val) =>
                        {
                            return val._itemType == (int)SeasonCardAwardItem.ItemType.Select;
                        });
                        for(int i = 0; i < itemList.Count; ++i)
                        {
                            var item = itemList[i];
                            // The coroutine polls this flag once per frame; either the confirm
                            // callback or the cancel callback clears it.
                            var wait = true;
                            Ui_SeasonCard.Inst.ShowOptionalView(item._itemData, item._num, (list) => 
                            {
                                string ss = "";
                                for(int i = 0; i < list.Count; ++i)
                                {
                                    var listItem = list[i];
                                    // Each chosen item is merged into _itemDatas by rwType and
                                    // itemID. A new entry starts as a clone with num 0, and then
                                    // the chosen count is added.
                                    var awardInfoData = _itemDatas.Find((val) =>
                                    {
                                        return val.rwType == listItem.rwType && val.itemID == listItem.itemID;
                                    });
                                    if (awardInfoData == null)
                                    {
                                        awardInfoData = listItem.deepClone();
                                        awardInfoData.num = 0;
                                        _itemDatas.Add(awardInfoData);
                                    }
                                    awardInfoData.num += listItem.num;
                                    // Builds a comma-separated summary of typeStr, itemID when
                                    // present, and num, joined by '-'. The num written is the
                                    // merged total in _itemDatas, not just this choice.
                                    if (ss.isNotNull())
                                        ss += ",";
                                    ss += awardInfoData.typeStr;
                                    if (awardInfoData.itemID.isNotNull())
                                        ss = ss + "-" + awardInfoData.itemID;
                                    ss = ss + "-" + awardInfoData.num;
                                }
                                wait = false;
                                // Confirming adds the level to the normal list, which allows
                                // coGetAllAward to claim it.
                                _normalReceiveList.Add(info._lv);
                                Game_ExFunc.sendGa("SeasonPass", "RewardChoose", "norm", $"{info._lv}", ss);
                                Ex_DataNetOp.SendGameLog(DataNet.LogTag.Resource, "赛季通行证", $"自选礼包 false {info._lv} {ss}", DataNet.LogScene.None, DataNet.LogSourceType.None);
                            }, ()=> 
                            {
                                // Cancel only ends the wait, so the level stays out of
                                // _normalReceiveList.
                                wait = false;
                            }, ++index, indeTtotal);
                            while (wait)
                                yield return null;
                        }
                    }
                    if (SeasonCardSave.Data._awardData._isUnlockHigh && !SeasonCardSave.Data._awardData._highReceiveList.Contains(info._lv))
                    {
                        var itemList = info._highData.findAll((val) =>
                        {
                            return val._itemType == (int)SeasonCardAwardItem.ItemType.Select;
                        });
                        for (int i = 0; i < itemList.Count; ++i)
                        {
                            var item = itemList[i];
                            var wait = true;
                            Ui_SeasonCard.Inst.ShowOptionalView(item._itemData, item._num, (list) =>
                            {
                                string ss = "";
                                for (int i = 0; i < list.Count; ++i)
                                {
                                    var listItem = list[i];
                                    var awardInfoData = _itemDatas.Find((val) =>
                                    {
                                        return val.rwType == listItem.rwType && val.itemID == listItem.itemID;
                                    });
                                    if (awardInfoData == null)
                                    {
                                        awardInfoData = listItem.deepClone();
                                        awardInfoData.num = 0;
                                        _itemDatas.Add(awardInfoData);
                                    }
                                    awardInfoData.num += listItem.num;
                                    if (ss.isNotNull())
                                        ss += ",";
                                    ss += awardInfoData.typeStr;
                                    if (awardInfoData.itemID.isNotNull())
                                        ss = ss + "+" + awardInfoData.itemID;
                                    ss = ss + "+" + awardInfoData.num;
                                }
                                wait = false;
                                // Confirming marks the level for the high-track claim.
                                _highReceiveList.Add(info._lv);
                                Game_ExFunc.sendGa("SeasonPass", "RewardChoose", "high", $"{info._lv}", ss);
                                Ex_DataNetOp.SendGameLog(DataNet.LogTag.Resource, "赛季通行证", $"自选礼包 true {info._lv} {ss}", DataNet.LogScene.None, DataNet.LogSourceType.None);
                            }, () =>
                            {
                                wait = false;
                            }, ++index, indeTtotal);
                            while (wait)
                                yield return null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Merges the fixed rewards of one track into _itemDatas and skips selectable entries.
        /// Items are matched by typeStr and itemID, so gold 100 and gold 50 from different levels
        /// become one entry of 150.
        /// </summary>
        public void GetAwardDataList(SeasonCardAwardItem[] itemConfig)
        {
            foreach (var itemData in itemConfig)
            {
                if (itemData._itemType == (int)SeasonCardAwardItem.ItemType.Select)
                    continue;
                foreach (var data in itemData._itemData)
                {
                    var awardInfoData = _itemDatas.Find((val) =>
                    {
                        return val.typeStr == data.typeStr && val.itemID == data.itemID;
                    });
                    if (awardInfoData == null)
                    {
                        awardInfoData = data.deepClone();
                        awardInfoData.num = 0;
                        _itemDatas.Add(awardInfoData);
                    }
                    awardInfoData.num += data.num;
                }
            }
        }

        /// <summary>
        /// Gathers one level's high-track rewards into the two lists. Items are merged the same way
        /// as in GetAwardDataList, and selectable entries are kept whole. Nothing is added once the
        /// high track is unlocked.
        /// </summary>
        public void GetUnlcokAwardDataList(SeasonCardAwardInfo itemConfig, ref List<CompositeItemData> unlockItems, ref List<SeasonCardAwardItem> unlockGifts)
        {
            if (SeasonCardSave.Data._awardData._isUnlockHigh)
                return;
            foreach (var itemData in itemConfig._highData)
            {
                if (itemData._itemType == (int)SeasonCardAwardItem.ItemType.Select)
                {
                    unlockGifts.Add(itemData);
                    continue;
                }
                foreach (var data in itemData._itemData)
                {
                    var awardInfoData = unlockItems.Find((val) =>
                    {
                        return val.typeStr == data.typeStr && val.itemID == data.itemID;
                    });
                    if (awardInfoData == null)
                    {
                        awardInfoData = data.deepClone();
                        awardInfoData.num = 0;
                        unlockItems.Add(awardInfoData);
                    }
                    awardInfoData.num += data.num;
                }
            }
        }
        public override void Refresh()
        {
            RefreshItem();
            CheckRedState();
        }
        /// <summary>
        /// Sets the red dot from the save's own check. While this view is active, it also copies
        /// that value onto the get-all button, replacing the value RefreshItem sent.
        /// </summary>
        public override bool CheckRedState()
        {
            var isShow = SeasonCardSave.instance.CheckAwardRedDotState();
            _redState.SetActive(isShow);
            if (this.gameObject.activeSelf)
                this.onShowGetAllBtn?.Invoke(isShow);
            return isShow;
        }

        /// <summary>
        /// Any experience change re-evaluates the red dot, whether or not a level was gained.
        /// </summary>
        protected void OnAddExp(int oldExp, int newExp, bool isUpgrade)
        {
            CheckRedState();
        }

        /// <summary>
        /// Manual culling: rows outside the window under the scroll position switch to their hidden
        /// state.
        /// </summary>
        private void Update()
        {
            if (_content.anchoredPosition.x != _contentPosX)
            {
                var itemRt = _item.transform as RectTransform;
                // The first visible row is the whole number of row widths scrolled. An x of -450
                // with width 200 gives -2.25, which truncates to -2, so rows 2 to 8 are shown when
                // _showItemNum is 7.
                var showStartIndex = math.abs((int)(_content.anchoredPosition.x / itemRt.sizeDelta.x));
                // Dragging past the start gives a positive x, which keeps the window at row 0.
                if (_content.anchoredPosition.x > 0)
                    showStartIndex = 0;
                for (int i = 0; i < _items.Count; ++i)
                    _items[i].ShowItem(i >= showStartIndex && i < (showStartIndex + _showItemNum));
                _contentPosX = _content.anchoredPosition.x;
            }
        }
    }
}
