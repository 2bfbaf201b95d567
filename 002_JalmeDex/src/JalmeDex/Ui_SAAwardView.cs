/*
 * Shows season activity award rows for one difficulty at a time. Show takes one SAAwardViewInfo
 * per difficulty and the mode to open on. BtnDifficulty steps through that list. RefreshItem fills
 * the rows, reusing clones of the hidden _item template and hiding any rows that are not used.
 */
using System.Collections.Generic;
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class SAAwardViewInfo
    {
        public SeasonActivity.eSADifficultyMode _difficultyMode;
        public SAAwardViewData[] _data;
    }

    public class SAAwardViewData
    {
        public string _title;
        public string _msg;
        public CompositeItemData[] _items;
        public string _msgStateId;
    }
    
    public class Ui_SAAwardView : MonoBehaviour
    {
        [SerializeField] private CustomUiState _difficultyState;
        [SerializeField] private Ui_SAAwardView_Item _item;

        /// <summary>
        /// Show sets _awardInfo and _curDifficultyIndex, which RefreshItem and BtnDifficulty read.
        /// </summary>
        private List<SAAwardViewInfo> _awardInfo;
        private int _curDifficultyIndex;

        private List<Ui_SAAwardView_Item> _items = new List<Ui_SAAwardView_Item>();

        private void OnDisable()
        {
            Game_ExFunc.closeAllDesc();
        }

        public void Show(List<SAAwardViewInfo> info, SeasonActivity.eSADifficultyMode difficultyMode)
        {
            _awardInfo = info;
            // Only when there is more than one difficulty does it look up the requested mode and
            // switch the selector state; otherwise it uses index 0.
            if (_awardInfo.Count > 1)
            {
                _curDifficultyIndex = _awardInfo.FindIndex(val => val._difficultyMode == difficultyMode);
                _difficultyState.Change(_awardInfo[_curDifficultyIndex]._difficultyMode.ToString()); 
            }
            else
            {
                _curDifficultyIndex = 0;
            }
            RefreshItem();
            gameObject.SetActive(true);
        }

        public void RefreshItem()
        {
            // The template stays hidden; all pooled rows are hidden, and rows are re-enabled by
            // Init as they are filled.
            _item.gameObject.SetActive(false);
            foreach (var item in _items)
            {
                item.gameObject.SetActive(false);
            }
            for (int i = 0; i < _awardInfo[_curDifficultyIndex]._data.Length; i++)
            {
                if (_items.Count <= i)
                {
                    var item = Instantiate(_item, _item.transform.parent);
                    _items.Add(item);
                }

                var data = _awardInfo[_curDifficultyIndex]._data[i];
                _items[i].Init(data);
            }
        }

        public void BtnDifficulty(int num)
        {
            var oldDifficultyIndex = _curDifficultyIndex;
            _curDifficultyIndex += num;
            // Clamps the index to the list's range. For example, index 1 of 3 with num +5 becomes
            // 2, and an unchanged index skips the refresh.
            _curDifficultyIndex = Ex.min(Ex.max(_curDifficultyIndex, 0), _awardInfo.Count - 1);
            if (oldDifficultyIndex != _curDifficultyIndex)
            {
                _difficultyState.Change(_awardInfo[_curDifficultyIndex]._difficultyMode.ToString());
                RefreshItem();
            }
        }
        
        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
