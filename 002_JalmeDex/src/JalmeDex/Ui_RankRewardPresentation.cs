/*
 * Shows reward rows for rank bands under a localized title. While enabled, it registers Hide with
 * Game_SaveLoad, and on disable it unregisters and closes any open descriptions. Show expects
 * entries sorted by ascending rank, where each entry's rank is the upper end of its band.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using CommonCode;
using Season2;

namespace JalmeDex {
    [Path("ui/Ui_RankRewardPresentation", true, true)]
    public class Ui_RankRewardPresentation : AComCanvas<Ui_RankRewardPresentation> {
        [Serializable]
        public class RankData {
            public int _rank;
            public CompositeItemData[] _item;
        }
        [SerializeField]
        private Text _textTitle;
        [SerializeField]
        private Ui_RankRewardPresentation_Item _item;
        List<Ui_RankRewardPresentation_Item> _itemList = new List<Ui_RankRewardPresentation_Item>();

        private void OnEnable() {
            Game_SaveLoad.addUIItem(gameObject, Hide);
        }
        private void OnDisable() {
            Game_SaveLoad.removeUIItem(gameObject);
            Game_ExFunc.closeAllDesc();
        }
        public void Show(RankData[] rankData, string title) {
            _item.gameObject.SetActive(false);
            Ex.textSetLocal(_textTitle, title);
            _textTitle.MyBestFit();
            // All pooled rows are hidden first, so a shorter list than the last one leaves the
            // extra rows hidden.
            foreach (var item in _itemList) {
                item.gameObject.SetActive(false);
            }
            for (int i = 0; i < rankData.Length; i++) {
                if (_itemList.Count <= i)
                {
                    Ui_RankRewardPresentation_Item item = Instantiate(_item, _item.transform.parent);
                    _itemList.Add(item);
                }
                string str = "";
                // The first entry shows its own rank. Each later entry shows a single number when
                // it directly follows the previous rank, and otherwise a range. For example, ranks
                // 1, 2, 3, 10 give "1", "2", "3", "4-10".
                if (i == 0)
                {
                    str = rankData[i]._rank.ToString();
                }
                else
                {
                    int org = rankData[i - 1]._rank;
                    if (rankData[i]._rank - org == 1)
                        str = rankData[i]._rank.ToString();
                    else
                        str = string.Format("{0}-{1}"  , org+1, rankData[i]._rank);
                }
                // Rows whose rank is 3 or lower get the top3 style.
                _itemList[i].Init(str, rankData[i]._item, (rankData[i]._rank <= 3));
            }
            gameObject.SetActive(true);
        }
        public void Hide() {
            Release();
        }
    }
}
