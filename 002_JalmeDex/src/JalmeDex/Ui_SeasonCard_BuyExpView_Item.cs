/*
 * Shows one reward slot with an icon fitted to 128 units and a count, filled either from a
 * composite item or from a season-card award item. Each Init clears the field the other one sets,
 * so whichever Init ran last decides what BtnClick opens.
 */
using UnityEngine;
using UnityEngine.UI;
using CommonCode;

namespace JalmeDex
{
    public class Ui_SeasonCard_BuyExpView_Item : MonoBehaviour
    {
        [SerializeField]
        private Image _icon;
        [SerializeField]
        private Image _bookItemIcon;
        [SerializeField]
        private Text _textNum;
        [SerializeField]
        private Sprite _giftIcon;

        private CompositeItemData _itemData;
        private SeasonCardAwardItem _awardItem;

        public void Init(CompositeItemData itemData)
        {
            _itemData = itemData;
            _awardItem = null;
            var itemInfo = itemData.GetItemInfo();
            _icon.sprite = itemInfo._icon;
            _icon.SetNativeSize();
            _bookItemIcon.gameObject.SetActive(false);
            if(itemInfo._isItemBook)
            {
                _bookItemIcon.sprite = itemInfo._bookItemIcon;
                _bookItemIcon.SetNativeSize();
                _bookItemIcon.gameObject.SetActive(true);
            }
            var rt = _icon.transform as RectTransform;
            // The native-size icon is scaled so its longer side becomes 128; a 256x64 sprite gets
            // scale 0.5 and ends at 128x32.
            var scale = 128f / rt.sizeDelta.x.max(rt.sizeDelta.y);
            if(itemData.rwType == Game_CompositeItem.eCompositeItem.gold ||
                itemData.rwType == Game_CompositeItem.eCompositeItem.gem ||
                itemData.rwType == Game_CompositeItem.eCompositeItem.coin)
            {
                // Gold, gem and coin icons are scaled to 70% on top of that, so the 256x64 case
                // ends at 89.6x22.4.
                scale *= 0.7f;
            }
            rt.sizeDelta *= scale;
            _textNum.textSet(itemData.num.ToString());
        }

        public void Init(SeasonCardAwardItem awardItem)
        {
            _itemData = null;
            _awardItem = awardItem;
            // Gift mode shows the serialized gift sprite, a count of 1 and no book badge, and
            // skips the currency shrink.
            _icon.sprite = _giftIcon;
            _icon.SetNativeSize();
            _bookItemIcon.gameObject.SetActive(false);
            var rt = _icon.transform as RectTransform;
            var scale = 128f / rt.sizeDelta.x.max(rt.sizeDelta.y);
            rt.sizeDelta *= scale;
            _textNum.textSet("1");
        }

        public void BtnClick()
        {
            // Item data is checked first; with neither field set, a click does nothing.
            if (_itemData != null)
                _itemData.ShowItemDesc("shop");
            else if(_awardItem != null)
            {
                Ui_Desc_ItemRune.ShowDesc(_giftIcon, _awardItem._itemDataNameLang,_awardItem._itemDataLang);
            }
        }
    }
}
