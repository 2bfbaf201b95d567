/*
 * Renders one reward slot in an item box from a CompositeItemData: a random tilt, an icon resized
 * to about 128 units with smaller sizes for currencies, a localized name, an optional book badge
 * and the amount. Init must run before Refresh or BtnClick, since both read the stored item data.
 */
using UnityEngine;
using UnityEngine.UI;
using CommonCode;

namespace JalmeDex
{
    public class Ui_ItemsBox_Slot : MonoBehaviour
    {
        [SerializeField] Text _textName;
        [SerializeField] Image _icon;
        [SerializeField] Image _bookItemIcon;
        [SerializeField] Text _textNum;

        /// <summary>
        /// Set by Init and read by Refresh and BtnClick.
        /// </summary>
        CompositeItemData _itemData;

        public void Init(CompositeItemData itemData)
        {
            _itemData = itemData;
            
            // Tilts each slot by a random angle between -8 and 8 degrees around Z, so a grid of
            // slots looks scattered.
            transform.localEulerAngles = new Vector3(0, 0, Random.Range(-8f, 8f) );
            Refresh();
        }

        public void Refresh()
        {
            // Hidden first so a slot refreshed with a non-book item does not keep the previous
            // book badge.
            _bookItemIcon.gameObject.SetActive(false);

            var itemInfo = _itemData.GetItemInfo();
            _icon.sprite = itemInfo._icon;
            // Resets the icon to the sprite's own size before the scaling below, so repeated
            // Refresh calls do not compound the scale.
            _icon.SetNativeSize();
            Ex.textSetLocal(_textName, itemInfo._name);
            _textName.MyBestFit();
            if (itemInfo._isItemBook)
            {
                _bookItemIcon.sprite = itemInfo._bookItemIcon;
                _bookItemIcon.SetNativeSize();
                _bookItemIcon.gameObject.SetActive(true);
            }

            var rt = _icon.transform as RectTransform;
            // Scale factor that brings Ex.max of width and height to 128; for a 256x64 sprite
            // where that is 256, s = 0.5 and the icon becomes 128x32.
            var s = 128 / Ex.max(rt.sizeDelta.x, rt.sizeDelta.y);
            if (_itemData.rwType == Game_CompositeItem.eCompositeItem.gold 
                || _itemData.rwType == Game_CompositeItem.eCompositeItem.gem
                || _itemData.rwType == Game_CompositeItem.eCompositeItem.coin)
            {
                // Gold, gem and coin icons end up at 70% of that target size.
                s *= 0.7f;
            }
            else if(_itemData.rwType == Game_CompositeItem.eCompositeItem.item)
            {
                // Only this item id gets an 80% size among plain items.
                if(_itemData.itemID == "s6_sweepCard")
                    s *= 0.8f;
            }    
            
            rt.sizeDelta = rt.sizeDelta * s;


            Ex.textSet(_textNum, _itemData.num.ToString());
            _textNum.MyBestFit();
        }

        public void BtnClick()
        {
            _itemData.ShowItemDesc( "shop" );
        }
    }
}
