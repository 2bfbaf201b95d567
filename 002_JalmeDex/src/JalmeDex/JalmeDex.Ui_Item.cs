/*
 * Displays one composite item as a tile with an icon, a name, a count and quality colors. Init
 * stores the data and the color flag, runs each refresh step and shows the object. The refresh
 * methods read only that stored data, so they can be called again after it changes. ShowDesc opens
 * a description through a different call for inventory items and for other kinds.
 */
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_Item : MonoBehaviour
    {
        public Image _bg;
        public Image _icon;
        public Text _textName;
        public Text _textNum;
        /// <summary>
        /// Multiplier on the 128-unit target size for the icon's longest side.
        /// </summary>
        public float _iconBaseScale = 1.5f;
        private CompositeItemData _data;
        private bool _isShowQualityColor;
        public int posId;

        public void Init(CompositeItemData item, bool isShowQualityColor = true)
        {
            _data = item;
            _isShowQualityColor = isShowQualityColor;
            RefreshIcon();
            RefreshName();
            RefreshNum();
            RefreshQuaColor();
            gameObject.SetActive(true);
        }

        public void RefreshIcon()
        {

            _icon.sprite = _data.GetIcon();
            _icon.SetNativeSize();
            float _max = CommonCode.Ex.max(_icon.rectTransform.sizeDelta.x,  _icon.rectTransform.sizeDelta.y);
            // Scales the sprite so its longest side becomes 128 times _iconBaseScale; a 256×64
            // sprite with 1.5 gets a scale of 0.75, so it shows 192 wide.
            float _scale = (1 / _max) * 128f * _iconBaseScale;
            _icon.rectTransform.localScale = new Vector2(_scale, _scale);

        }

        public void RefreshName()
        {
            _textName.textSet(_data.GetItemInfo()._name.local());
            _textName.MyBestFit();
        }

        public void RefreshQuaColor()
        {
            if (!_isShowQualityColor) return;
            // Only equipment items use the stored quality; other items and non-item kinds use
            // index 0, with white passed as the default value.
            if (_data.rwType == Game_CompositeItem.eCompositeItem.item)
            {
                var _item = Game_Item.getPfb(_data.itemID);
                if (_item == null || _item.rType != eItemType.equip)
                {
                    _textName.color = Vals.Inst._itemQuaColorBright.getVal(0, Color.white);
                    _bg.color = Vals.Inst._itemQuaColorDark.getVal(0, Color.white);
                }
                else
                {
                    _textName.color = Vals.Inst._itemQuaColorBright.getVal(_data.quality, Color.white);
                    _bg.color = Vals.Inst._itemQuaColorDark.getVal(_data.quality, Color.white);
                }
            }
            else
            {
                _textName.color = Vals.Inst._itemQuaColorBright.getVal(0, Color.white);
                _bg.color = Vals.Inst._itemQuaColorDark.getVal(0, Color.white);
            }
        }

        public void RefreshNum()
        {
            // A count of zero or less leaves the label empty.
            _textNum.textSet(_data.num > 0 ? $"X{_data.num}" : "");
            _textNum.MyBestFit();
        }

        public void ShowDesc()
        {
            if (Game_CompositeItem.eCompositeItem.item == _data.rwType)
            {
                _data.ShowItemDesc("shop", null, true, this.posId);
            }
            else
            {
                _data.ShowNotItemDesc(null, this.posId);
            }
        }
    }
}
