/*
 * Detail popup for the monthly mine booster: Show writes the hole, drill bit and bomb bonuses from
 * MonMineBoosterConfig, fits each text, binds the price button and activates itself. BtnBuy starts
 * the purchase without a completion callback, and the shop entry's per-frame check updates its
 * time label.
 */
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_Shop_MonMineBoosterDesc : MonoBehaviour
    {
        [SerializeField] private Text _textHole;
        [SerializeField] private Text _textDrillBit;
        [SerializeField] private Text _textBomb;

        [SerializeField]
        private IapBtnPrice _iapCost;

        public void Show()
        {
            _textHole.textSet("+" + MonMineBoosterConfig.Data._holeCount);
            _textDrillBit.textSet("+" + MonMineBoosterConfig.Data._drillBitCount);
            _textBomb.textSet("+" + MonMineBoosterConfig.Data._bombCount);
            _textHole.MyBestFit();
            _textDrillBit.MyBestFit();
            _textBomb.MyBestFit();
            _iapCost.id = MonMineBoosterConfig.Data.rIapId;
            _iapCost.enabled = true;
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        public void BtnBuy()
        {
            MonMineBoosterConfig.instance.Purchase(null);
        }
    }
}
