/*
 * Lays out the monster rows and sizes the scroll content so it holds them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CommonCode;

namespace SeasonActivity
{
    public class SALvInfoMonRoot : MonoBehaviour
    {
        [SerializeField] private SALvInfoMonItem _item;
        [SerializeField] private RectTransform _content;
        
        private List<SALvInfoMonItem> _items = new List<SALvInfoMonItem>();

        /// <summary>
        /// Hides every pooled row and the template, then reuses or clones one row per entry in
        /// order. Init reactivates each row it fills, so rows past roles.Count stay hidden. The
        /// content height is the sum of the active row heights plus the top padding: rows of 60, 80
        /// and 60 with padding 10 give 210. _content must carry a VerticalLayoutGroup.
        /// </summary>
        public void InitMonInfo(List<SALvInfoMonData> roles)
        {
            foreach (var item in _items)
            {
                item.gameObject.SetActive(false);
            }
            var height = 0f;
            _item.gameObject.SetActive(false);

            for (int i = 0; i < roles.Count; i++)
            {
                if (_items.Count <= i)
                {
                    var item = Instantiate(_item, _item.transform.parent);
                    _items.Add(item);
                }
                _items[i].Init(roles[i]);
                if (_items[i].gameObject.activeSelf)
                {
                    height += (_items[i].transform as RectTransform).sizeDelta.y; 
                }
            }

            var content = _content.GetComponent<UnityEngine.UI.VerticalLayoutGroup>();
            _content.sizeDelta = new Vector2(_content.sizeDelta.x, height+content.padding.top);
        }
    }
}
