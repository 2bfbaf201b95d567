/*
 * Panel for points that are not occupied, or that the canvas routes here. On top of the base name
 * and type, it shows finish progress capped at 100 percent as text, bar fill and a marker along
 * the bar. It also shows the proxy button for Village, Start and Tower points and the point's
 * buffs. Battle buttons with the current cost appear only outside mark mode for attackable points.
 */
using Season2;
using UnityEngine;
using UnityEngine.UI;

namespace Season4 {
public class NotOcPointPanel : APointInfoPanel {
    public Text          progressTxt;
    public Image         progressBar;
    public RectTransform   effectRt;
    public GameObject      bttsRoot;
    public PointBuffShow buffShow;
    public VerticalLayoutGroup vLayout;


    public Text battleCostTxt;

    public GameObject proxyBtt;

    public float barWidth = 200f;

    public override void Show() {
        base.Show();
        var gpIndex = infoCanvas.gpIndex;
        var finishP = Season4Data.Data.global.GetFinishProgress(gpIndex);
        if (finishP > 100) {
            finishP = 100;
        }

        progressTxt.text = ((int) finishP) + "%";
        var fi = finishP / 100f;
        progressBar.fillAmount = fi;
        
        var point = Season4Data.Data.global.mapData.GetPos(gpIndex);
        if (point.type == MapPointType.Village || point.type == MapPointType.Start || point.type == MapPointType.Tower) {
            proxyBtt.SetActive(true);
        }
        else {
            proxyBtt.SetActive(false);
        }

        buffShow.Show(gpIndex);

        // The marker x is barWidth times the fill fraction, e.g. 200 × 0.45 = 90; the marker is
        // hidden at zero progress.
        var effectPos = barWidth * fi;
        effectRt.anchoredPosition = new Vector2(effectPos, 0f);
        effectRt.gameObject.SetActive(fi > 0f);
        if (!MapCanvas.instance.markBtts.isMarkMode() && (Season4Data.Data.IsAttackable(gpIndex))) {
            bttsRoot.SetActive(true);
            // This call also refreshes the canvas's cached _cost, which the battle button later
            // charges.
            var battleCost = GetBattleCost();
            battleCostTxt.text = "-" + battleCost;
        }
        else {
            bttsRoot.SetActive(false);
        }
    }

    int GetBattleCost() {
        return infoCanvas.GetBattleCost();
    }

    public void OnProxyBttClick() {
        ProxyCanvas.instance.Show(infoCanvas.gpIndex, null);
    }

    public void OnBattleBttClick() {
        
        infoCanvas.EnterBattle();
    }
}
}
