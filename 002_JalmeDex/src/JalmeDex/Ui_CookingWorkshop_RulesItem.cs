/*
 * Shows one row of the rules list. Init sets a 128-sized icon and the localized item name, then
 * shows the row. A click opens that item's description.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_CookingWorkshop_RulesItem : MonoBehaviour
    {
        [SerializeField]
        private Image _icon;
        [SerializeField]
        private Text _textName;

        private CompositeItemData _itemData;

        public void Init(CompositeItemData itemData)
        {
            var itemInfo = itemData.GetItemInfo();
            itemData.SetIcon(_icon, 128);
            CommonCode.Ex.textSetLocal(_textName, itemInfo._name, null);
            _textName.MyBestFit();
            _itemData = itemData;

            gameObject.SetActive(true);
        }

        public void BtnClick()
        {
            // Relies on Init having stored _itemData before the row can be clicked.
            _itemData.ShowItemDesc("shop", null, false, 0, false, null);
        }
    }
}
