/*
 * Fills in and shows the description panel for one wheel disc contest shop package. Show stores
 * the buy callback, binds the price button to the IAP id, and picks the UI state and localized
 * title from the package index. It then fills the reward slots and activates the panel. BtnBuy
 * only forwards to the stored callback, and Hide deactivates the panel.
 */
using System;
using CommonCode;
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;

namespace MiroVex {
    public class Ui_Shop_WheelDiscContestDesc : MonoBehaviour {
        [SerializeField] private IapBtnPrice _iapCost;
        [SerializeField] private Text _textTitle;
        [SerializeField] private JalmeDex.Ui_Item[] _items;
        [SerializeField] private CustomUiState _uiState;
        Action _onBuy;

        public void Show(JalmeDex.CompositeItemData[] items, int packgeIndex, string iapId, Action onBuy) {
            _onBuy = onBuy;

            // 设置价格
            _iapCost.id = iapId;
            _iapCost.enabled = true;

            // 设置 title
            _uiState.Change($"package{packgeIndex + 1}");
            _textTitle.textSetLocal($"ui_wheelDiscContestIap_title{packgeIndex + 1}");
            _textTitle.MyBestFit();
            
            // 设置 reward 数据
            RefreshItem(items);

            gameObject.SetActive(true);
        }

        void RefreshItem(JalmeDex.CompositeItemData[] items) {
            // 清空所有 item
            foreach (var item in _items) {
                item.gameObject.SetActive(false);
            }
            
            // Only the first min(slots, items) pairs are filled. With four slots and two items,
            // slots 2 and 3 stay hidden; items beyond the slot count are not shown.
            for (int i = 0; i < _items.Length; i++) {
                if (i >= items.Length)
                {
                    break;
                }

                var image_icon = _items[i]._icon;
                var text_num = _items[i]._textNum;
                var text_name = _items[i]._textName;
                
                JalmeDex.ItemInfo _data = items[i].GetItemInfo();
                items[i].SetIcon(image_icon);
                // The count is shown after an "x", for example "x5" for five items.
                text_num.textSet("x"+items[i].num.ToString());
                text_num.MyBestFit();
                // The item's _name is used as a localization key, not shown as raw text.
                text_name.textSetLocal(_data._name);
                text_name.MyBestFit();
                _items[i].gameObject.SetActive(true);
            }
        }

        public void Hide() {
            gameObject.SetActive(false);
        }

        public void BtnBuy() {
            // Nothing happens if Show has not yet stored a callback.
            _onBuy?.Invoke();
        }
    }
}
