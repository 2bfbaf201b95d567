/*
 * Fills one award row with a localized title, a message, a message state and reward icons. The
 * icons are cloned from the hidden _item template, kept in _items for reuse, and extras left
 * hidden.
 */
using System;
using System.Collections.Generic;
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_SAAwardView_Item : MonoBehaviour
    {
        [SerializeField] private Text _textTitle;
        [SerializeField] private Text _textMsg;
        [SerializeField] private CustomUiState _msgState;
        [SerializeField] private Ui_Item _item;
        
        public void Init(SAAwardViewData data)
        {
            _item.gameObject.SetActive(false);
            _textTitle.textSetLocal(data._title);
            _textTitle.MyBestFit();
            _textMsg.textSet(data._msg);
            _msgState.Change(data._msgStateId);
            foreach (var item in _items)
            {
                item.gameObject.SetActive(false);
            }
            // Creates a clone only when the pool is shorter than the item list, so repeated Init
            // calls reuse earlier clones.
            for (int i = 0; i < data._items.Length; i++)
            {
                if (_items.Count <= i)
                {
                    var item = Instantiate(_item, _item.transform.parent);
                    _items.Add(item);
                }

                _items[i].Init(data._items[i], false);
            }
            gameObject.SetActive(true);
        }

        private List<Ui_Item> _items = new List<Ui_Item>();
    }
}
