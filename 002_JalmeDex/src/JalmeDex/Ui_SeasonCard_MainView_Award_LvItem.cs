/*
 * Displays one level of the season pass track with its normal and high reward slots, level label
 * and progress fill, and claims one track of that level when a slot asks. The claim coroutine
 * collects the fixed items, asks the player to pick each selectable reward in turn, then calls the
 * save's ReceiveAward. Items are granted, the game saved and the award view shown only from that
 * callback. The owner can pass onReceiveAward through Init to be told after a successful claim.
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
using CommonCode;

namespace JalmeDex
{
    public class Ui_SeasonCard_MainView_Award_LvItem : MonoBehaviour
    {
        [SerializeField]
        private Ui_SeasonCard_MainView_Award_Item[] _normalItem;

        [SerializeField]
        private Ui_SeasonCard_MainView_Award_Item[] _highItem;

        [SerializeField]
        private CustomUiState _uiState;

        [SerializeField]
        private Text _textLv;

        [SerializeField]
        private Image _lvProg;

        protected SeasonCardAwardInfo _info;
        protected System.Action _onReceiveAward;
        public void Init(SeasonCardAwardInfo info, System.Action onReceiveAward = null)
        {
            _info = info;
            _onReceiveAward = onReceiveAward;
            Refresh();
        }

        public void Refresh()
        {
            RefreshLv();
            RefreshItems(false);
            RefreshItems(true);
            if (_uiState != null)
                _uiState.Change(_info._lv > SeasonCardSave.Data._awardData._lv ? "lock" : "unlock");
        }

        public void RefreshLv()
        {
            _textLv.textSet(_info._lv.ToString());
            if (_lvProg != null)
            {
                // The fill is 0 for levels above the player's, half for the current level, and
                // full for levels already passed.
                if (_info._lv > SeasonCardSave.Data._awardData._lv)
                {
                    _lvProg.fillAmount = 0;
                }
                else if (_info._lv == SeasonCardSave.Data._awardData._lv)
                {
                    _lvProg.fillAmount = 0.5f;
                }
                else
                {
                    _lvProg.fillAmount = 1;
                }
            }
        }

        public void RefreshItems(bool isHigh)
        {
            var itemInfos = isHigh ? _info._highData : _info._normalData;
            var items = isHigh ? _highItem : _normalItem;
            // Slots beyond the config's entries are hidden, and config entries beyond the slot
            // count are not shown.
            for (int i = 0; i < items.Length; ++i)
            {
                if (i >= itemInfos.Length)
                {
                    items[i].gameObject.SetActive(false);
                    continue;
                }
                items[i].Init(itemInfos[i], _info._lv, isHigh, Receive);
                items[i].gameObject.SetActive(true);
            }
        }

        protected void Receive(bool isHigh)
        {
            // Only one claim runs at a time per row.
            if (_ccoReceive != null)
                return;
            _ccoReceive = StartCoroutine(coReceive(isHigh));
        }

        private Coroutine _ccoReceive;
        private IEnumerator coReceive(bool isHigh)
        {
            yield return null;
            var itemInfos = isHigh ? _info._highData : _info._normalData;
            List<CompositeItemData> items = new List<CompositeItemData>();
            List<SeasonCardAwardItem> optionals = new List<SeasonCardAwardItem>();
            var unlockItems = new List<CompositeItemData>();
            var unlockGifts = new List<SeasonCardAwardItem>();
            foreach (var itemInfo in itemInfos)
            {
                if (itemInfo._itemType == (int)SeasonCardAwardItem.ItemType.Select)
                {
                    optionals.Add(itemInfo);
                    continue;
                }
                foreach (var item in itemInfo._itemData)
                    items.Add(item);
            }
            // Each picker is shown and awaited in turn. Cancelling any of them abandons the whole
            // claim before anything is recorded.
            if (optionals.Count > 0)
            {
                foreach (var optional in optionals)
                {
                    var wait = true;
                    var isCancel = false;
                    Ui_SeasonCard.Inst.ShowOptionalView(optional._itemData, optional._num, (list) =>
                    {
                        // Chosen items are appended as they arrive, without merging duplicates.
                        items.AddRange(list);
                        wait = false;
                        string ss = "";
                        foreach (var l in list)
                        {
                            if (ss.isNotNull())
                                ss += ",";
                            ss += l.typeStr;
                            if (l.itemID.isNotNull())
                                ss = ss + "+" + l.itemID;
                            ss = ss + "+" + l.num;
                        }
                        Game_ExFunc.sendGa("SeasonPass", "RewardChoose", isHigh ? "high" : "norm", $"{_info._lv}", ss);
                        Ex_DataNetOp.SendGameLog(DataNet.LogTag.Resource, "赛季通行证", $"自选礼包 {isHigh} {_info._lv} {ss}", DataNet.LogScene.None, DataNet.LogSourceType.None);
                    }, () => 
                    {
                        wait = false;
                        isCancel = true;
                    });
                    while (wait)
                        yield return null;
                    if (isCancel)
                    {
                        _ccoReceive = null;
                        yield break;
                    }
                }
            }
            // While the high track is locked, its rewards are collected for the award view as
            // items the player could unlock.
            if (!SeasonCardSave.Data._awardData._isUnlockHigh)
            {
                foreach (var itemInfo in _info._highData)
                {
                    if (itemInfo._itemType == (int)SeasonCardAwardItem.ItemType.Select)
                    {
                        unlockGifts.Add(itemInfo);
                        continue;
                    }
                    foreach (var item in itemInfo._itemData)
                        unlockItems.Add(item);
                }
            }
            // This callback may run later; its isAward flag decides whether anything is granted.
            SeasonCardSave.instance.ReceiveAward(_info._lv, isHigh, (isAward) => 
            {
                if (isAward)
                {
                    Refresh();
                    foreach (var item in items)
                        Game_CompositeItem.AddItem(item);
                    Game_SaveLoad.save(false);
                    _onReceiveAward?.Invoke();
                    Ui_SeasonCard.Inst.ShowAwardView(items, unlockItems, unlockGifts);
                }
            });
            // The award view opens only once the save reports the claim as awarded.
            _ccoReceive = null;
        }

        /// <summary>
        /// Called by the track's scroll culling to show or hide this row.
        /// </summary>
        public void ShowItem(bool isShow)
        {
            _uiState.Change(isShow ? "show" : "hide");
        }
    }
}
