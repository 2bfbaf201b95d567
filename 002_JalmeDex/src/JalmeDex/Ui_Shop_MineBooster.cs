/*
 * Shop entry for the mine booster. On enable it registers itself as the global instance and sets
 * its own active state from Check.isS6Unlocked. It then fills the bonus percentage, price button,
 * optional accumulated-pay widget and count texts from MineBoosterIapConfig and the season save
 * data. Ui_Shop_MineBoosterDesc reaches RefreshCount through the global instance after a purchase.
 */
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    /// <summary>
    /// 赛季6商店界面（矿工加持）
    /// </summary>
    public class Ui_Shop_MineBooster : MonoBehaviour
    {
        [SerializeField]
        private Text _textUpgrade;
        [SerializeField]
        private Text _textUpgradeCount;
        [SerializeField]
        private Text _textSweepCount;
        [SerializeField]
        private IapBtnPrice _iapCost;
        [SerializeField]
        private ui_accumulatedPayCost _accumulatedPayCost;

        void OnEnable()
        {
            Glb<Ui_Shop_MineBooster>.Inst = this;
            gameObject.SetActive(Check.isS6Unlocked());
            RefreshUpgrade();
            RefreshPayCost();
            RefreshaccumulatedPayCost();
            RefreshCount();
        }

        void OnDisable()
        {
            // Unregisters the instance, so Glb does not keep pointing at an inactive panel.
            Glb<Ui_Shop_MineBooster>.Inst = null;
        }

        public void RefreshCount()
        {
            _textUpgradeCount.textSet(string.Format(CommonCode.Ex.local("ui_count"), Season6.S6Data.Data.mineBoosterIapNum));
            _textSweepCount.textSet(string.Format(CommonCode.Ex.local("ui_count"), Season6.S6Data.Data.rwSweepCount));
        }

        public void RefreshUpgrade()
        {
            // _upgradeOre is a fraction that is multiplied by 100, so 0.25 shows as "+25%".
            _textUpgrade.textSet($"+{MineBoosterIapConfig.Data._upgradeOre * 100f}%");
        }


        public void RefreshPayCost()
        {
            _iapCost.id = MineBoosterIapConfig.Data.rIapId;
            _iapCost.enabled = true;
        }

        public void RefreshaccumulatedPayCost()
        {
            // The accumulated-pay widget is optional; without one this step is skipped.
            if (_accumulatedPayCost)
            {
                _accumulatedPayCost._iapId = MineBoosterIapConfig.Data.rIapId;
                _accumulatedPayCost.Refresh();
            }
        }

        public void BtnShow()
        {
            Ui_Shop.Inst.ShowMineBooster();
        }
    }
}
