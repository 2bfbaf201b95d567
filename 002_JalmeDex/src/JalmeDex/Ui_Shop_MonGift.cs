/*
 * Monthly gift card in the shop. Buy and detail taps are forwarded to Ui_Shop with the configured
 * _productId. checkAndShow shows the remaining-days row only while the save data reports that gift
 * active. On enable, the optional accumulated-pay widget is bound to the monthly config's product
 * id rather than to _productId.
 */
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_Shop_MonGift : MonoBehaviour
    {
        [SerializeField]
        protected string _productId;
        [SerializeField]
        protected Text _timeLeft;
        [SerializeField]
        protected GameObject _go_leftTime;
        [SerializeField]
        private ui_accumulatedPayCost _accumulatedPayCost;
        private void OnEnable()
        {
            if (_accumulatedPayCost)
            {
                _accumulatedPayCost._iapId = Vals_IAPCfg.Inst._IAPCfgs._monthlyCfg._iapProps._id;
                _accumulatedPayCost.Refresh();
            }
        }

        public void purchaseItem()
        {
            Ui_Shop.Inst.ui_btnIapPurchase(_productId);
        }
        public void showDesc()
        {
            Ui_Shop.Inst.showDesc(_productId, false);
        }

        public virtual void checkAndShow()
        {
            if (Game_SaveLoad.rIsMonthlyGift(_productId))
            {
                _go_leftTime.to(true);

                var day = Game_SaveLoad.rMonthlyGiftRemainDays(_productId);

                // The '&' in the template becomes day - 1 rounded down, so 5 days shows 4. At zero
                // or fewer days the row stays visible with its previous text.
                if (day > 0)
                {
                    _timeLeft.textSet(CommonCode.Ex.local("ui_shop_timeLeft_days")
                        .Replace("&", Mathf.FloorToInt(day - 1).ToString()));
                }
            }
            else
            {
                _go_leftTime.to(false);
            }
        }

        public bool isIdMarch(string id)
        {
            return _productId == id;
        }
    }
}
