/*
 * Detail popup for the mine booster: Show fills every count text from MineBoosterIapConfig, points
 * the price button at the product, then activates itself. BtnBuy starts the purchase and passes
 * RefreshCount from the mine booster shop entry as the completion callback. That entry is read
 * through its global instance at the moment the button is pressed.
 */
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_Shop_MineBoosterDesc : MonoBehaviour
    {
        [SerializeField] private Text _textUpgradeOreCount;
        [SerializeField] private Text _textSweepCount;
        [SerializeField] private Text _textDesc;
        [SerializeField] private Text _textHoleCount;
        [SerializeField] private Text[] _textOreCount;
        [SerializeField]
        private IapBtnPrice _iapCost;

        public void Show()
        {
            _textUpgradeOreCount.textSet("×" + MineBoosterIapConfig.Data._upgradeOreCount);
            _textSweepCount.textSet("×" + MineBoosterIapConfig.Data._addSweepCount);
            // The description key is formatted with the ore upgrade cap as {0} and the sweep cap
            // as {1}.
            _textDesc.textSet(string.Format(CommonCode.Ex.local("ui_shop_mineBooster_desc4"),
                MineBoosterIapConfig.Data._upgradeOreMaxCount, MineBoosterIapConfig.Data._maxSweepCount));
            _textDesc.MyBestFit();
            _textHoleCount.textSet("+" + MineBoosterIapConfig.Data._addHoleCount);
            // Every ore count text shows the same per-ore bonus.
            foreach (var textOreCount in _textOreCount)
            {
                textOreCount.textSet("+" + MineBoosterIapConfig.Data._addEachOreCount);
            }
            _iapCost.id = MineBoosterIapConfig.Data.rIapId;
            _iapCost.enabled = true;
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        public void BtnBuy()
        {
            MineBoosterIapConfig.instance.Purchase(Glb<Ui_Shop_MineBooster>.Inst.RefreshCount);
        }
    }
}
