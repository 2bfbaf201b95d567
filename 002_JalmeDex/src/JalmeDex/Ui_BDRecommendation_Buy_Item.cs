/*
 * Fills one row with an item's icon, localized name and either a level or a count. Equipment shows
 * the purchase level from config, and other items show the passed count. A null or empty id, or an
 * id with no item, hides the row.
 */
using UnityEngine;
using UnityEngine.UI;
using CommonCode;
using static CommonCode.Ex;

namespace JalmeDex
{
    public class Ui_BDRecommendation_Buy_Item : MonoBehaviour
    {
        [SerializeField] private Text _textName;
        [SerializeField] private Text _textLv;
        [SerializeField] private Text _textNum;
        [SerializeField] private Image _icon;

        /// <summary>
        /// num defaults to 0, which leaves the count text blank.
        /// </summary>
        public void Init(string itemId, int num = 0)
        {
            if (CommonCode.Ex.isNull(itemId))
            {
                gameObject.SetActive(false);
                return;
            }

            var item = Game_Item.getPfb(itemId);
            if (item == null)
            {
                gameObject.SetActive(false);
                return;
            }

            if (item.rType == eItemType.equip)
            {
                CommonCode.Ex.textSet(_textLv, $"Lv.{Vals_BDRecommendation.Inst.rPurchaseData._equipLv}");
                _textLv.MyBestFit();
            }
            else
            {
                // A count of 2 shows "X2", and 0 shows an empty string.
                CommonCode.Ex.textSet(_textNum, num == 0 ? "" : $"X{num}");
            }
            CommonCode.Ex.textSetLocal(_textName, item.rGameName);
            _textName.MyBestFit();
            // SetNativeSize sizes the icon to its sprite, so icons of different sizes keep their
            // own dimensions.
            _icon.sprite = item.rIcon;
            _icon.SetNativeSize();
            gameObject.SetActive(true);
        }
    }
}
