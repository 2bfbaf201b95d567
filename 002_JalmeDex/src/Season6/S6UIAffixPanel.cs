/*
 * Lists a node's fixed pit-area affix and its random affixes, and handles selecting and rerolling
 * them. Show reads the random affix codes from floorData, rerolls and saves them when S6AffixUtil
 * judges them invalid, and builds one S6UIAffix per code. Only one row can be selected: clicking
 * the selected row clears the selection, and clicking another row moves it there. A reroll
 * replaces one code in the list by the row's index, charges gold unless the row is free, and
 * writes both the list and the gold back to save data.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using JalmeDex;
using CommonCode;
using Season7;
using Ex = CommonCode.Ex;

namespace Season6
{
    public class S6UIAffixPanel : MonoBehaviour
    {
        public Text fixAffixDesTxt;
        public GameObject fixAffixRoot;
        public S6UIAffix affixPre;
        public ScrollRect scrollRect;

        /// <summary>
        /// Affix codes for the current node; rows refer into this list by index.
        /// </summary>
        List<int> _nowRandAffixes;
        List<S6UIAffix> _nowList = new List<S6UIAffix>();
        S6UIAffix _nowSelectAffixUI;
        Vector2Int _pos;
        int _nodeCode;
        S6PitArea _pitArea;
        void Start()
        {
            affixPre.gameObject.SetActive(false);
        }
        public void Show(Vector2Int pos)
        {
            _pos = pos;
            foreach (S6UIAffix item in _nowList)
            {
                if (item != null)
                {
                    Destroy(item.gameObject);
                }
            }
            _nowList.Clear();
            _nowSelectAffixUI = null;

            int nodeCode = S6Data.Data.floorData[pos];
            _nodeCode = nodeCode;
            S6NodeCode.ParseNodeCode(nodeCode, out int pitAreaIndex, out int nodeType);
            _nowRandAffixes = S6Data.Data.floorData.GetAffixes(pos);
            // Stored affixes that fail validation are replaced and saved at once, so the next Show
            // reads the new set.
            if (!S6AffixUtil.IsValidRandAffixs(pos, nodeCode, _nowRandAffixes))
            {
                _nowRandAffixes = S6AffixUtil.RandAffixs(pos, nodeCode);
                S6Data.Data.floorData.SetAffixes(pos, _nowRandAffixes);
                S6Dao.Save(false);
            }
            _pitArea = null;
            // pitAreaIndex is one-based; 0 means no pit area and no fixed-affix row.
            if (pitAreaIndex > 0)
            {
                _pitArea = SingletonConfig<S6ResConfig>.instance.GetPitArea(pitAreaIndex-1);
                if (_pitArea.fixAffix!=null)
                {
                    fixAffixRoot.SetActive(true);
                    string str = string.Format(Ex.local(_pitArea.fixAffix.rDesc), _pitArea.fixAffix.GetValue());
                    string fixAffixStr = Ex.local("s6_pitAreaAffixLabel") + str;
                    fixAffixDesTxt.text = fixAffixStr;
                }
                else
                {
                    fixAffixRoot.SetActive(false);
                }
            }
            else
            {
                fixAffixRoot.SetActive(false);
            }

            for (int i = 0; i < _nowRandAffixes.Count; i++)
            {
                int affixCode = _nowRandAffixes[i];
                S6UIAffix item = Instantiate(affixPre, affixPre.transform.parent);
                item.index = i;
                item.Show(pos, affixCode, _pitArea);
                item.gameObject.SetActive(true);
                item.Select(false);
                item.onNormalClick = OnNormalClick;
                item.onRefreshClick = OnRefreshClick;
                _nowList.Add(item);
            }
            // Scrolls the list back to the top after rebuilding it.
            scrollRect.verticalNormalizedPosition = 1f;
        }
        // 选择回调
        void OnNormalClick(S6UIAffix affixUI)
        {
            // Clicking the selected row again clears the selection.
            if (_nowSelectAffixUI == affixUI)
            {
                _nowSelectAffixUI.Select(false);
                _nowSelectAffixUI = null;
            }
            else
            {
                if (_nowSelectAffixUI != null)
                {
                    _nowSelectAffixUI.Select(false);
                }
                _nowSelectAffixUI = affixUI;
                _nowSelectAffixUI.Select(true);
            }
        }

        // 重新随机回调
        void OnRefreshClick(S6UIAffix affixUI)
        {
            int refreshCost = (int)SingletonConfig<S6Config>.instance.data.refreshAffixCost;
            if (affixUI.free)
            {
                // A free refresh costs nothing, so the gold check passes even with 0 gold.
                refreshCost = 0;
            }
            if (Game_SaveLoad.rwGold < refreshCost)
            {
                JalmeDex.Ex.showTip(Ex.local("s6_refreshAffix_noGold"), Color.red);
                return;
            }
            // 重新随机词条
            int newAffix = S6AffixUtil.SelectOneAffix(_pos, _nodeCode, _nowRandAffixes);
            // A negative result means no replacement was picked; nothing then changes and no gold
            // is spent.
            if (newAffix >= 0)
            {
                affixUI.Select(false);
                _nowSelectAffixUI = null;

                _nowRandAffixes[affixUI.index] = newAffix;
                // The new gold is computed here but written only after the rows have refreshed and
                // redrawn.
                int newG = Game_SaveLoad.rwGold - refreshCost;
                // 刷新成功后
                if (affixUI.free)
                {
                    // A free refresh records the node position in S7 data and saves it before the
                    // rows recompute their costs.
                    S7Data.Data.self.s6RefreshPoints.Add(_pos);
                    S7Dao.Save(false);
                }
                foreach (S6UIAffix item in _nowList)
                {
                    item.RefreshCost();
                }
                affixUI.Show(_pos, newAffix, _pitArea);
                affixUI.PlayRefreshEffect();
                // The new gold is set first, then the affix list, the S6 data and the game save
                // are written.
                Game_SaveLoad.rwGold = newG;
                S6Data.Data.floorData.SetAffixes(_pos, _nowRandAffixes);
                S6Dao.Save(false);
                Game_SaveLoad.save();
            }
        }
    }
}
