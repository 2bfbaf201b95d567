/*
 * Info panel for an occupied point: Show fills the tower buff display, shows the normal finish
 * tip, writes the battle cost as a negative number and hides the battle buttons in mark mode. Both
 * battle actions go through the owning info canvas: a single battle with count 1, or a count
 * chosen on the multi-battle canvas.
 */
using CommonCode;
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;

namespace Season4
{
    public class OcPointPanel : APointInfoPanel
    {
        public Text       battleCostTxt;
        public GameObject bttRoot;
        public PointBuffShow buffShow;
        public VerticalLayoutGroup vLayout;
        public GameObject finalFinishTip;
        public GameObject normalFinishTip;

        public override void Show()
        {
            base.Show();
            int nodeIndex = infoCanvas.gpIndex;
            buffShow.Show(nodeIndex);
            int pi;
            int ei;
            MapData.ChangeGlobalToLocal(nodeIndex, out ei, out pi);

            finalFinishTip.SetActive(false);
            normalFinishTip.SetActive(true);

            int battleCost = GetBattleCost();
            battleCostTxt.text = "-" + (battleCost);
            if (MapCanvas.instance.markBtts.isMarkMode())
            {
                bttRoot.SetActive(false);
            }
            else
            {
                bttRoot.SetActive(true);
            }
        }

        private int GetBattleCost()
        {
            return infoCanvas.GetBattleCost();
        }

        public void OnBattleBttClick()
        {
            infoCanvas.EnterBattle(1);
        }

        public void UI_MulBattleClick()
        {
            int battleCost = GetBattleCost();

            // The multi-battle canvas receives the per-battle cost and returns the chosen count to
            // EnterBattle.
            S4MulBattleCanvas.instance.Show(battleCost, (count)=>{
                infoCanvas.EnterBattle(count);  
            });

        }
    }
}
