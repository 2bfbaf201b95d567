/*
 * Shows one reward row in the purchase panel: localized name, an icon fitted to 128 units, an
 * optional book badge and a count, with the item description opened on click.
 */
using UnityEngine;
using UnityEngine.UI;
using CommonCode;

namespace JalmeDex
{
    public class Ui_SeasonCard_BuyView_Item : MonoBehaviour
    {
        [SerializeField]
        private Text _textName;
        [SerializeField]
        private Image _icon;
        [SerializeField]
        private Image _bookItemIcon;
        [SerializeField]
        private Text _textNum;

        private CompositeItemData _itemData;

        public void Init(CompositeItemData itemData)
        {
            _itemData = itemData;
            Refresh();
        }

        public void Refresh()
        {
            // The badge is hidden first so a reused row does not keep a previous item's badge.
            _bookItemIcon.gameObject.SetActive(false);
            var itemInfo = _itemData.GetItemInfo();
            _icon.sprite = itemInfo._icon;
            _icon.SetNativeSize();
            _textName.textSetLocal(itemInfo._name);
            _textName.MyBestFit();
            if(itemInfo._isItemBook)
            {
                _bookItemIcon.sprite = itemInfo._bookItemIcon;
                _bookItemIcon.SetNativeSize();
                _bookItemIcon.gameObject.SetActive(true);
            }
            var rt = _icon.transform as RectTransform;
            // The longer side becomes 128, and gold, gem and coin icons are then scaled to 70%, so
            // a 64x64 gem scales by 2 to 128x128 and ends at 89.6x89.6.
            var scale = 128f / rt.sizeDelta.x.max(rt.sizeDelta.y);
            if (_itemData.rwType == Game_CompositeItem.eCompositeItem.gold ||
                _itemData.rwType == Game_CompositeItem.eCompositeItem.gem ||
                _itemData.rwType == Game_CompositeItem.eCompositeItem.coin)
            {
                scale *= 0.7f;
            }
            rt.sizeDelta *= scale;
            _textNum.textSet(_itemData.num.ToString());
            _textNum.MyBestFit();
        }

        public void BtnClick()
        {
            // Relies on Init having run, since it is the only place _itemData is set.
            _itemData.ShowItemDesc("shop");
        }
    }
}
