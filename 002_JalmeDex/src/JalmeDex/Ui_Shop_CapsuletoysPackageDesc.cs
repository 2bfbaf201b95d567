/*
 * Shows a capsule-toy package popup. Show stores the buy callback, points the IAP price button at
 * the given id, sets the localized title, then RefreshItem fills the reward rows before the panel
 * is activated. BtnBuy only forwards to the callback stored by the latest Show.
 */
using CommonCode;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_Shop_CapsuletoysPackageDesc : MonoBehaviour
    {
        [SerializeField]
        GameObject[] _items;
        [SerializeField]
        IapBtnPrice _iapCost;
        [SerializeField]
        private Text _textTitle;

        int _packIndex;

        Action _onBuy = null;

        public void Show(CompositeItemData[] items, string title, string iapId, Action onBuy = null)
        {
            _onBuy = onBuy;
            _iapCost.id = iapId;
            _iapCost.enabled = true;

            Ex.textSetLocal(_textTitle, title);
            _textTitle.MyBestFit();
            RefreshItem(items);
            gameObject.SetActive(true);
        }

        /// <summary>
        /// Hides every row first, so rows left over from a longer earlier package stay off. It then
        /// fills only the first min(_items.Length, items.Length) rows: with 5 rows and 3 rewards,
        /// rows 3 and 4 stay hidden.
        /// </summary>
        void RefreshItem(CompositeItemData[] items)
        {
            foreach (var item in _items)
            {
                item.gameObject.SetActive(false);
            }

            for (int i = 0; i < _items.Length; i++)
            {
                if (i >= items.Length)
                    break;

                var icon = Ex.uiImage(_items[i], "icon");
                var num = Ex.uiText(_items[i], "textNum");
                var text = Ex.uiText(_items[i], "textName");
                var itemInfo = items[i].GetItemInfo();

                icon.sprite = itemInfo._icon;
                icon.SetNativeSize();

                // Entries of the item kind keep their native sprite size, and every other kind is
                // shrunk to 80%.
                if (items[i].rwType == Game_CompositeItem.eCompositeItem.item)
                {
                    icon.transform.localScale = new Vector3(1f, 1f, 1f);
                }
                else
                {
                    icon.transform.localScale = new Vector3(0.8f, 0.8f, 1f);
                }

                Ex.textSet(num, "x" + items[i].num.ToString());
                num.MyBestFit();

                Ex.textSetLocal(text, itemInfo._name);
                text.MyBestFit();

                _items[i].gameObject.SetActive(true);
            }

        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        public void BtnBuy()
        {
            _onBuy?.Invoke();
        }
    }
}
