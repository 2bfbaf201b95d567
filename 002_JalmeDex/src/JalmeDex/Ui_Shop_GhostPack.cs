/*
 * Shop entry for the ghost pack: shows the single-open gem cost when enabled, opens the pack
 * description panel, and passes true or false to `to` depending on whether the reached level meets
 * the configured unlock level.
 */
using UnityEngine;
using UnityEngine.UI;
using CommonCode;

namespace JalmeDex
{
    public class Ui_Shop_GhostPack : MonoBehaviour
    {
        [SerializeField]
        private Text _textCost;

        [SerializeField]
        private Ui_Shop_GhostPackDesc _descView;

        public void OnEnable()
        {
            _textCost.textSet(Vals_GhostPack.Inst.rCfg._oneCost.ToString());
        }

        public void ui_btnOpen()
        {
            _descView.gameObject.SetActive(true);
        }

        public void checkAndShow()
        {
            // For example, with an unlock level of 10 and a reached level of 9, false is passed.
            if (Game_SaveLoad.rwReachLevel < Vals_GhostPack.Inst.rCfg._unlockLevel)
            {
                gameObject.to(false);
                return;
            }
            gameObject.to(true);
        }
    }
}
