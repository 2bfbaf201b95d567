/*
 * Award popup that fills in a title, a description and a pooled list of reward rows, then shows
 * itself and slows time almost to a stop. Rows are clones of a hidden template under the same
 * parent and are reused between calls.
 */
using CommonCode;
using JalmeDex;
using Season2;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static JalmeDex.Ex;
namespace SeasonWildpark
{
    [Path("ui/SWRankAwardCanvas", true, true)]
    public class SWRankAwardCanvas : AComCanvas<SWRankAwardCanvas>
    {
        [SerializeField]
        private Text _textTitle;
        [SerializeField]
        private Text _textDesc;
        [SerializeField]
        private GameObject _item;
        private List<GameObject> _items=new List<GameObject>();
        void Start()
        {
            // The template is only cloned and is never shown itself.
            _item.SetActive(false);
        }
        public void Show(CompositeItemData[] itemData,string title,string desc)
        {
            _textTitle.textSet(title);
            _textTitle.MyBestFit();

            _textDesc.textSet(desc);
            _textDesc.MyBestFit();

            RefreshAwardItem(itemData);

            gameObject.SetActive(true);

            // Nearly freezes gameplay while the popup is open.
            Game_ExFunc.timeScaleSet(0.00001f);
        }

        public void RefreshAwardItem(CompositeItemData[] itemData)
        {
            // Hiding every row first keeps rows beyond the new item count hidden.
            for (int i = 0; i < _items.Count; i++)
            {
                _items[i].SetActive(false);
            }
            for (int i = 0; i < itemData.Length; i++)
            {
                // The pool only grows: a clone is added whenever index i has no row yet.
                while (_items.Count <= i)
                {
                    GameObject newItem = GameObject.Instantiate(_item, _item.transform.parent);
                    _items.Add(newItem);
                }

                ItemInfo info = itemData[i].GetItemInfo();
                Text title=_items[i].uiText("textTitle");
                Text count=_items[i].uiText("textCount");
                Image icon=_items[i].uiImage("icon");

                title.textSetLocal(info._name);
                title.MyBestFit();
                count.textSet(string.Format("X{0}",itemData[i].num));
                count.MyBestFit();

                icon.sprite = info._icon;
                icon.SetNativeSize();

                // Scales the icon so its larger side becomes 128 units, so a 256×64 sprite gets
                // 128/256 = 0.5.
                Vector2 size= icon.GetComponent<RectTransform>().sizeDelta;
                float rate = 128/max(size.x,size.y);
                icon.transform.localScale = new Vector3(rate, rate, rate);

                _items[i].SetActive(true);
            }
        }

        public void Hide()
        {
            AComCanvas<SWRankAwardCanvas>.Release();
        }
    }
}
