/*
 * A suit-skin sale slot that keeps its UI references plus a resource name and skin data set by
 * other code, and marks itself as selected by swapping the icon's material for a glow material.
 */
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_Shop_SaleSuitSkinSlot : MonoBehaviour
    {
        public GameObject _imgFrame;
        public Text _itemName;
        public Image _frame;
        public Image _itemIcon;
        public Image _itemShadow;
        public Image _itemIconCover;
        public Image _spHint;

        [HideInInspector]
        public string _resName;
        [HideInInspector]
        public Game_ItemSkin mItemSkinData;
        private Material mBackMater;

        public void SetSelect(bool value)
        {
            if (value)
            {
                // The current material is saved before the swap so that deselecting can put it
                // back.
                mBackMater = _itemIcon.material;
                Material mater = ResLoader.Load<Material>("uiItemGlow");
                _itemIcon.material = mater;
            }
            else
            {
                // If the slot is deselected before it was ever selected, nothing was saved, so the
                // icon keeps whatever material it has.
                if (mBackMater != null)
                {
                    _itemIcon.material = mBackMater;
                }
            }
        }
    }
}
