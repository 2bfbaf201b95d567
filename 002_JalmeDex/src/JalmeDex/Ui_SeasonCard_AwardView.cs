/*
 * Popup that lists rewards just obtained. Show fills two pooled rows of item widgets cloned from
 * hidden templates, one for the ordinary items and one for the premium-unlock rewards, and plays a
 * sound and an effect. Widgets are reused by index across calls and are only hidden, never
 * destroyed. The unlock prompt state depends on whether the premium track is already unlocked, and
 * ClickUnlockHigh hands over to the main view's purchase view.
 */
using System.Collections.Generic;
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_SeasonCard_AwardView : MonoBehaviour
    {
        [SerializeField] private CustomUiState _uiState;
        [SerializeField] private Ui_SeasonCard_BuyExpView_Item _item;
        [SerializeField] private Ui_SeasonCard_BuyExpView_Item _unlockItem;
        [SerializeField] private Ui_SeasonCard_MainView _mainView;
        [SerializeField] private RectTransform _content;
        [SerializeField] private RefGameObject _fx;

        private List<Ui_SeasonCard_BuyExpView_Item> _itemList = new List<Ui_SeasonCard_BuyExpView_Item>();
        private List<Ui_SeasonCard_BuyExpView_Item> _unlockItemList = new List<Ui_SeasonCard_BuyExpView_Item>();

        /// <summary>
        /// The templates stay hidden; Show clones them to build the visible rows.
        /// </summary>
        private void Start()
        {
            _item.gameObject.SetActive(false);
            _unlockItem.gameObject.SetActive(false);
        }

        private void OnEnable()
        {
            Game_ExFunc.closeAllDesc();
        }

        private void OnDisable()
        {
            Game_ExFunc.closeAllDesc();
        }

        public void Show(List<CompositeItemData> items, List<CompositeItemData> unlockItems,
            List<SeasonCardAwardItem> unlockGift)
        {
            gameObject.SetActive(true);
            Ex.fmod_eventPlay("", "UI/ui_seasoncard_click");
            var isUnlock = SeasonCardSave.Data._awardData._isUnlockHigh;
            _uiState.Change(isUnlock ? "hideUnlock" : "showUnlock");

            // A new copy of the effect is instantiated under this view on every Show call once the
            // reference has loaded.
            if (_fx.loaded) Instantiate(_fx.loaded, this.transform);
            // Every pooled widget is hidden first so that rows left from a longer earlier list do
            // not stay visible; for example a pool of 5 shown with 2 items reactivates only the
            // first 2.
            foreach (var obj in _itemList)
            {
                obj.gameObject.SetActive(false);
            }

            foreach (var obj in _unlockItemList)
            {
                obj.gameObject.SetActive(false);
            }

            // Clones the template only when the pool is shorter than the list, so a pool of 3 with
            // 5 items reuses 3 widgets and adds 2.
            for (int i = 0; i < items.Count; i++)
            {
                if (_itemList.Count <= i)
                {
                    var newItem = Instantiate(_item, _item.transform.parent);
                    _itemList.Add(newItem);
                }

                _itemList[i].Init(items[i]);
                _itemList[i].gameObject.SetActive(true);
            }

            // Select gifts and unlock items share one running index into the unlock pool, gifts
            // first: 2 gifts and 3 items fill slots 0-1 and then 2-4.
            int index = 0;
            for (int i = 0; i < unlockGift.Count; i++)
            {
                if (_unlockItemList.Count <= index)
                {
                    var newItem = Instantiate(_unlockItem, _unlockItem.transform.parent);
                    _unlockItemList.Add(newItem);
                }

                _unlockItemList[index].Init(unlockGift[i]);
                _unlockItemList[index].gameObject.SetActive(true);
                index++;
            }

            for (int i = 0; i < unlockItems.Count; i++)
            {
                if (_unlockItemList.Count <= index)
                {
                    var newItem = Instantiate(_unlockItem, _unlockItem.transform.parent);
                    _unlockItemList.Add(newItem);
                }

                _unlockItemList[index].Init(unlockItems[i]);
                _unlockItemList[index].gameObject.SetActive(true);
                index++;
            }

            // Scrolls the content back to the top and rebuilds the layout immediately, so sizes
            // are correct in the same frame.
            var pos = _content.anchoredPosition;
            pos.y = 0;
            _content.anchoredPosition = pos;
            LayoutRebuilder.ForceRebuildLayoutImmediate(_content);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Hides this popup before asking the main view to show its purchase view.
        /// </summary>
        public void ClickUnlockHigh()
        {
            Hide();
            _mainView.ShowBuyView();
        }
    }
}
