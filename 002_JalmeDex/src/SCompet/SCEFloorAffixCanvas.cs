/*
 * Lists the floor affixes the player has met so far in the endless run for the current difficulty.
 * Show only displays them, while ShowSelectOne lets the player pick one. Both entry points store
 * which affix tiers to include, call Refresh to rebuild the item list from the saved per-floor
 * affix indexes, and slow game time nearly to a stop. Each item reports clicks back here.
 * Selection is only highlighted in pick mode, and an item's OK button closes the canvas and hands
 * its global index to the stored callback. Hide closes without a choice, restores time scale 1 and
 * reports -1.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.UI;

namespace SCompet
{
    [Season2.Path("Canvas_SCompet/SCEFloorAffixCanvas", true, true)]
    public class SCEFloorAffixCanvas : Season2.AComCanvas<SCEFloorAffixCanvas>
    {
        //=========================
        //所有词条
        //=========================
        public Text selectDesTxt;
        /// <summary>
        /// Template row, hidden in Start; Refresh clones it under the same parent for each affix
        /// shown.
        /// </summary>
        public SCEFloorAffixItem affixPre;

        public GameObject normalTitleRoot;
        public GameObject selectOneTitleRoot;
        //================================
        //内部数据
        //================================
        private Action<int> _selectAffixCB;
        /// <summary>
        /// Clones made by the last Refresh, destroyed at the start of the next one.
        /// </summary>
        private List<SCEFloorAffixItem> _nowAffixes = new List<SCEFloorAffixItem>();
        private SCEFloorAffixItem _nowSelectItem;

        /// <summary>
        /// Tier filters kept from the last Show or ShowSelectOne call and read by Refresh.
        /// </summary>
        private bool _showLow;
        private bool _showMid;
        private bool _showHigh;
        //================================
        //方法
        //================================
        void Start()
        {
            affixPre.gameObject.SetActive(false);
        }

        /// <summary>
        /// 展示
        /// </summary>
        public void Show(bool showLow=true,bool showMid=true,bool showHigh=true)
        {
            // Clears any callback left from an earlier ShowSelectOne, so this view-only display
            // neither highlights items nor reports a choice.
            this._selectAffixCB = null;

            gameObject.SetActive(true);
            normalTitleRoot.SetActive(true);
            selectOneTitleRoot.SetActive(false);

            this._showLow = showLow;
            this._showMid = showMid;
            this._showHigh = showHigh;

            Refresh();

            // Game time stays near zero until Hide or an OK click sets it back to 1.
            JalmeDex.Game_ExFunc.timeScaleSet(0.0001f);
        }

        public void ShowSelectOne(string selectDesStr,Action<int> selectAffixCB, bool showLow = true, bool showMid = true, bool showHigh = true)
        {
            this._selectAffixCB = selectAffixCB;

            gameObject.SetActive(true);
            normalTitleRoot.SetActive(false);
            selectOneTitleRoot.SetActive(true);

            selectDesTxt.text = selectDesStr;

            this._showLow = showLow;
            this._showMid = showMid;
            this._showHigh = showHigh;

            Refresh();

            JalmeDex.Game_ExFunc.timeScaleSet(0.0001f);
        }

        /// <summary>
        /// 隐藏
        /// </summary>
        public void Hide()
        {
            GameObject.Destroy(gameObject);
            JalmeDex.Game_ExFunc.timeScaleSet(1);
            // -1 is never a shown index, since Refresh keeps only indexes >= 0, so a caller can
            // tell a close without a choice from a pick. Destroy takes effect at the end of the
            // frame, so this call still runs.
            _selectAffixCB?.Invoke(-1);
        }

        /// <summary>
        /// 刷新词条显示
        /// </summary>
        void Refresh()
        {
            foreach(var a in _nowAffixes)
            {
                GameObject.Destroy(a.gameObject);
            }
            _nowAffixes.Clear();

            //先统计词条数量
            var countDic = new Dictionary<int, int>();
            // Each set keeps an affix once; how many floors carried it lives in countDic and is
            // shown as the item's count.
            var lowIndexs = new HashSet<int>();
            var midIndexs = new HashSet<int>();
            var highIndexs = new HashSet<int>();
            var difData = SCData.Data.endlessData.GetDifModeData(SCBattleManager.difficultyMode);
            // Walks floors 0 to nowFloor-1 and stops at the first floor with no saved affix.
            // Example: nowFloor 4 and floorAffixes [3, 3, -1, 7] give countDic {3: 2, 7: 1}; floor
            // 2 is skipped for its negative index.
            for (int i = 0; i < SCEndlessBHandler.nowFloor; i++)
            {
                if(i< difData.floorAffixes.Count)
                {
                    int gIndex = difData.floorAffixes[i];
                    // Negative and banned indexes are left out of both the counts and the tier
                    // sets.
                    if (gIndex >= 0 &&
                        !SingletonConfig<SCEndlessConfig>.instance.affixBan.IsBan(gIndex, SCBattleManager.difficultyMode))
                    {
                        SCAffixUtil.ParseGlobalIndex(gIndex,out var type,out var localIndex);
                        // The tier comes from the global index; any type other than Low or Mid
                        // goes into the high set.
                        if (type == SCEndlessAffixType.Low)
                        {
                            lowIndexs.Add(gIndex);
                        }else if(type == SCEndlessAffixType.Mid)
                        {
                            midIndexs.Add(gIndex);
                        }else
                        {
                            highIndexs.Add(gIndex);
                        }

                        if (countDic.ContainsKey(gIndex))
                        {
                            countDic[gIndex] += 1;
                        }
                        else
                        {
                            countDic[gIndex] = 1;
                        }
                    }
                }
                else
                {
                    break;
                }
            }


            //显示
            if(_showLow)
            {
                // Groups are laid out Low, then Mid, then High; inside a group the order is that
                // of the HashSet, which is not specified.
                foreach (var index in lowIndexs)
                {
                    // Only affixes found in the current mode's affix set get an item, which
                    // matters because SCEFloorAffixItem.Show reads the description from that
                    // lookup without a null check.
                    if (SingletonConfig<SCEndlessConfig>.instance.affixSet.GetAffixSet(SCBattleManager.difficultyMode).FindAffixByGlobalIndex(index) != null)
                    {
                        // countDic holds every index placed in the tier sets, so this lookup
                        // always finds it.
                        int count = countDic[index];
                        var item = GameObject.Instantiate<SCEFloorAffixItem>(affixPre, affixPre.transform.parent);
                        item.Show(index, count);
                        item.onSelectEvent = OnSelectAffix;
                        item.onOkBttClickEvent = OnAffixOkBttClick;
                        _nowAffixes.Add(item);

                    }
                }
            }

            if(_showMid)
            {
                foreach (var index in midIndexs)
                {
                    if (SingletonConfig<SCEndlessConfig>.instance.affixSet.GetAffixSet(SCBattleManager.difficultyMode).FindAffixByGlobalIndex(index) != null)
                    {
                        int count = countDic[index];
                        var item = GameObject.Instantiate<SCEFloorAffixItem>(affixPre, affixPre.transform.parent);
                        item.Show(index, count);
                        item.onSelectEvent = OnSelectAffix;
                        item.onOkBttClickEvent = OnAffixOkBttClick;
                        _nowAffixes.Add(item);

                    }
                }
            }

            if(_showHigh)
            {
                foreach (var index in highIndexs)
                {
                    if (SingletonConfig<SCEndlessConfig>.instance.affixSet.GetAffixSet(SCBattleManager.difficultyMode).FindAffixByGlobalIndex(index) != null)
                    {
                        int count = countDic[index];
                        var item = GameObject.Instantiate<SCEFloorAffixItem>(affixPre, affixPre.transform.parent);
                        item.Show(index, count);
                        item.onSelectEvent = OnSelectAffix;
                        item.onOkBttClickEvent = OnAffixOkBttClick;
                        _nowAffixes.Add(item);

                    }
                }
            }

            // The previous selection was among the destroyed items, so it is cleared.
            _nowSelectItem = null;
        }

        void OnSelectAffix(SCEFloorAffixItem affixItem)
        {
            // View-only mode: clicks do nothing.
            if (_selectAffixCB == null)
                return;
            // Turning the old highlight off first keeps at most one item selected.
            if(_nowSelectItem!=null)
            {
                _nowSelectItem.Select(false);
            }

            _nowSelectItem = affixItem;
            _nowSelectItem.Select(true);
        }

        void OnAffixOkBttClick(SCEFloorAffixItem affixItem)
        {
            // Destroy is deferred to the end of the frame, so the callback below still runs on
            // this instance.
            GameObject.Destroy(gameObject);
            JalmeDex.Game_ExFunc.timeScaleSet(1);

            _selectAffixCB?.Invoke(affixItem.affixGIndex);
            // Cleared so that a later Hide on this instance does not call it again with -1.
            _selectAffixCB = null;
        }
    }
}
