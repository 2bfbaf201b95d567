/*
 * Draws one reward slot: an icon sized by reward type plus an optional count label. ShowExItem
 * handles item, headPortrait, gold and gem rewards, and hides the slot for any other type or for
 * an item or head portrait that cannot be resolved. ShowSkin only sets a sprite and hides the
 * count.
 */
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_Shop_SuitSkinIapPanel_Item : MonoBehaviour
    {
        [SerializeField] Image _icon = default;
        [SerializeField] Text _textNum = default;

        public void ShowExItem(CompositeItemData data)
        {
            if (data.rwType == Game_CompositeItem.eCompositeItem.item)
            {
                // The id is first resolved as a regular item prefab and then as a skin prefab.
                // Only if both lookups fail is the slot hidden.
                var itPfb = Game_Item.getPfb(data.itemID);
                if (itPfb == null)
                {
                    itPfb = Ui_SkinChange.getSkinPfb(data.itemID);
                    if (itPfb == null)
                    {
                        gameObject.SetActive(false);
                        return;
                    }
                }

                // Scale depends on the prefab type: 0.6 for skins, 0.5 for goods and 0.8 for
                // anything else, applied after SetNativeSize gives the sprite its native pixel
                // size.
                if (itPfb.rType == eItemType.skin)
                {
                    _icon.transform.localScale = new Vector3(0.6f, 0.6f, 1);
                }
                else if (itPfb.rType == eItemType.goods)
                {
                    _icon.transform.localScale = new Vector3(0.5f, 0.5f, 1);   
                }
                else
                    _icon.transform.localScale = new Vector3(0.8f, 0.8f, 1);
                _icon.sprite = itPfb.rIcon;
                _icon.SetNativeSize();
            }
            else if (data.rwType == Game_CompositeItem.eCompositeItem.headPortrait)
            {
                _icon.transform.localScale = new Vector3(0.6f, 0.6f, 1);
                var headData = Vals_HeadPortrait.Inst.GetData(data.itemID);
                if (headData == null)
                {
                    gameObject.SetActive(false);
                    return;
                }
                // Head portraits get a fixed 166×166 size instead of their native size.
                _icon.rectTransform.sizeDelta = new Vector2(166, 166);
                _icon.sprite = headData._spriteIcon;
            }
            else if (data.rwType == Game_CompositeItem.eCompositeItem.gold)
            {
                _icon.transform.localScale = new Vector3(0.6f, 0.6f, 1);
                _icon.sprite = data.GetIcon();
                _icon.SetNativeSize();
            }
            else if (data.rwType == Game_CompositeItem.eCompositeItem.gem)
            {
                _icon.transform.localScale = new Vector3(0.8f, 0.8f, 1);
                _icon.sprite = data.GetIcon();
                _icon.SetNativeSize();
            }
            else
            {
                gameObject.SetActive(false);
                return;
            }

            // The count label is optional. It is shown only for amounts above one, so a reward of
            // 1 shows no label, and a reward of 3 shows "x" followed by the toKMBStr text for 3.
            if (_textNum)
            {
                _textNum.gameObject.SetActive(data.num > 1);
                _textNum.textSet("x" + data.num.toKMBStr());
            }
        }
        
        /// <summary>
        /// Scale is not changed here, so the icon keeps whatever scale the template or an earlier
        /// ShowExItem call set.
        /// </summary>
        public void ShowSkin(Sprite icon)
        {
            _icon.sprite = icon;
            _icon.SetNativeSize();

            if (_textNum)
            {
                _textNum.gameObject.SetActive(false);
            }
        }
    }
}
