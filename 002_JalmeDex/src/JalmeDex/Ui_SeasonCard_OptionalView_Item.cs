using System;
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    /// <summary>
    /// One offered reward in the pick-your-rewards dialog; the plus and minus buttons ask the
    /// dialog to move one pick onto or off this item.
    /// </summary>
    public class Ui_SeasonCard_OptionalView_Item : MonoBehaviour
    {
        [SerializeField]
        private Image _icon;
        [SerializeField]
        private Image _bookItemIcon;
        [SerializeField]
        private Text _textNum;
        [SerializeField]
        private Text _textCount;
        [SerializeField]
        private GameObject _btnAdd;
        [SerializeField]
        private GameObject _btnSub;

        public CompositeItemData _itemData;
        private Func<Ui_SeasonCard_OptionalView_Item, int, bool> _onAdd;

        public void Init(CompositeItemData itemData, int num, Func<Ui_SeasonCard_OptionalView_Item, int, bool> onAdd)
        {
            _itemData = itemData;
            _onAdd = onAdd;
            _bookItemIcon.gameObject.SetActive(false);
            var itemInfo = itemData.GetItemInfo();
            itemData.SetIcon(_icon);
            if (itemInfo._isItemBook)
            {
                _bookItemIcon.sprite = itemInfo._bookItemIcon;
                _bookItemIcon.SetNativeSize();
                _bookItemIcon.gameObject.SetActive(true);
            }
            _textNum.textSet(itemData.num.ToString());
            RefreshCount(0, num);
        }

        /// <summary>
        /// Shows the picks on this item; plus stays usable while picks are left, minus while this
        /// item holds any.
        /// </summary>
        public void RefreshCount(int count, int leftNum)
        {
            _textCount.textSet(count.ToString());
            _btnAdd.SetActive(leftNum > 0);
            _btnSub.SetActive(count > 0);
        }

        public void BtnAdd()
        {
            _onAdd?.Invoke(this, 1);
        }

        public void BtnSub()
        {
            _onAdd?.Invoke(this, -1);
        }

        public void BtnClick()
        {
            _itemData?.ShowItemDesc("shop");
        }
    }
}
