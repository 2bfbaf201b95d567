/*
 * Holds only inspector-assigned references for one skin sale slot, such as texts, images, a
 * sold-out object and a glow colour, for other code to fill in; the class has no behaviour of its
 * own.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_Shop_SaleSkinSlot : MonoBehaviour
    {
        public GameObject _imgFrame;
        public Text _itemName;
        public Image _frame;
        public Image _frameFree;
        public Image _itemIcon;
        public Image _itemShadow;
        public Image _itemIconCover;
        public Text _cost;
        public Image _iconGold;
        public Image _iconGem;
        public Text _costFree;
        public GameObject _soldOut;
        public Image _sphint;
        public Color mGlowColor;
    }
}
