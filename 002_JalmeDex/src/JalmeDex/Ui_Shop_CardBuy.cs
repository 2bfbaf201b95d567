/*
 * Shows the season-card purchase panel with its store price. The panel is registered with
 * Game_SaveLoad, using Hide as its close action, and Hide removes that registration again.
 */
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_Shop_CardBuy : MonoBehaviour
    {
        [SerializeField]
        private Text _textMoney;

        public void Show()
        {
            checkPrice();
            Game_SaveLoad.addUIItem(this.gameObject, Hide);
            gameObject.to(true);
        }

        /// <summary>
        /// While the store price is still empty, it shows a localized placeholder and calls itself
        /// again after a delay of 1. The price text is set once the price becomes available.
        /// </summary>
        void checkPrice()
        {
            var price = Purchaser.Instance.getPrice(Vals.Inst._IAPCfgs._seasonCardCfg._iapProps._id);
            if (price.isNull())
            {
                Ex.textSetLocal(_textMoney, "ui_btn_iap_getPrice");
                Ex.delayCallAbsLite(1, () =>
                {
                    checkPrice();
                });
                return;
            }
            Ex.textSet(_textMoney, price);
        }
        public void Hide()
        {
            gameObject.to(false);
            Game_SaveLoad.removeUIItem(this.gameObject);
        }
    }
}
