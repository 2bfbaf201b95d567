/*
 * Shop entry for the monthly mine booster. On enable it registers as the global instance and sets
 * its active state from the unlock check. It binds the price button and optional accumulated-pay
 * widget to MonMineBoosterConfig's product and refreshes the time label. Update calls checkAndShow
 * every frame, so the label follows the save data for the fixed gift id "s6MonGift" with no other
 * refresh needed.
 */
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_Shop_MonMineBooster : MonoBehaviour
    {
        [SerializeField]
        private Text _textTime;
        [SerializeField]
        private IapBtnPrice _iapCost;
        [SerializeField]
        private ui_accumulatedPayCost _accumulatedPayCost;
        [SerializeField]
        private Ui_Shop_MonMineBoosterDesc _uiDesc;

        void OnEnable()
        {
            Glb<Ui_Shop_MonMineBooster>.Inst = this;
            gameObject.SetActive(Check.isS6Unlocked());
            RefreshPayCost();
            RefreshaccumulatedPayCost();
            checkAndShow();
        }

        public virtual void checkAndShow()
        {
            if (Game_SaveLoad.rIsMonthlyGift("s6MonGift"))
            {
                _textTime.to(true);

                var day = Game_SaveLoad.rMonthlyGiftRemainDays("s6MonGift");

                // The text is the prefix plus the days template, with '&' replaced by day - 1
                // rounded down. At zero days the label is shown but keeps its previous text.
                if (day > 0)
                {
                    _textTime.textSet(CommonCode.Ex.local("ui_shop_timeLeft_desc") + CommonCode.Ex.local("ui_shop_timeLeft_days")
                        .Replace("&", Mathf.FloorToInt(day - 1).ToString()));
                }
            }
            else
            {
                _textTime.to(false);
            }
        }


        public void RefreshPayCost()
        {
            _iapCost.id = MonMineBoosterConfig.Data.rIapId;
            _iapCost.enabled = true;
        }

        public void RefreshaccumulatedPayCost()
        {
            if (_accumulatedPayCost)
            {
                _accumulatedPayCost._iapId = MonMineBoosterConfig.Data.rIapId;
                _accumulatedPayCost.Refresh();
            }
        }
        public void ShowDesc()
        {
            Ui_Shop.Inst.ShowMonMineBooster();
        }

        void Update()
        {
            checkAndShow();
        }
    }
}
