/*
 * An emoticon picker with two-tap confirmation. The first tap highlights a cell, a second tap on
 * the same cell reports its index through onSelectPhiz, and a tap on a different cell moves the
 * highlight. The cells are cloned from phizPre on the first Show and reused afterwards, and every
 * Show clears the highlight.
 */
using System;
using System.Collections.Generic;
using Season2;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Season7
{
    public class S7ChatPhizPanel : MonoBehaviour
    {
        public Action<int> onSelectPhiz;
        public S7ChatPhizItem phizPre;
        private List<S7ChatPhizItem> _nowList;
        private S7ChatPhizItem _nowSelectItem;
        void Start()
        {
            phizPre.gameObject.SetActive(false);
        }
        public void Show()
        {
            this.gameObject.SetActive(true);
            // Cells are built only on the first Show, one per configured emoticon; later calls
            // reuse the same clones.
            if (this._nowList == null)
            {
                _nowList = new List<S7ChatPhizItem>();
                for (int i = 0; i < S7PhizConfig.instance.phizs.Count; i++)
                {
                    // Clones become siblings of the hidden prefab, and the loop index i is the
                    // emoticon index each cell reports.
                    var t = GameObject.Instantiate(phizPre, phizPre.transform.parent);
                    t.gameObject.SetActive(true);
                    t.Show(i);
                    t.onClickEvent = OnPhizClick;
                    _nowList.Add(t);
                }
            }
            if (_nowSelectItem != null)
            {
                _nowSelectItem.Select(false);
            }
            // Nothing is selected after Show, so the next tap only highlights a cell.
            _nowSelectItem = null;
        }
        public void Hide()
        {
            this.gameObject.SetActive(false);
        }
        void OnPhizClick(S7ChatPhizItem item)
        {
            if (_nowSelectItem == null)
            {
                _nowSelectItem = item;
                _nowSelectItem.Select(true);
            }
            else
            {
                if (_nowSelectItem == item)
                {
                    // A second tap on the highlighted cell confirms it and leaves the highlight in
                    // place.
                    onSelectPhiz?.Invoke(item.index);
                }
                else
                {
                    _nowSelectItem.Select(false);
                    _nowSelectItem = item;
                    _nowSelectItem.Select(true); ;
                }
            }
        }
    }
}
