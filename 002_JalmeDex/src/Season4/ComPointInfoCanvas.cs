/*
 * Concrete point info canvas. Show records the point, tells the map's mark buttons the panel is
 * open, picks one of three panels through Refresh, and chains tutorial guides, first by point type
 * and then by battle state. GetBattleCost computes the physical cost and caches it in _cost.
 * EnterBattle multiplies that cached cost by the battle count, charges the player, and then either
 * resolves the battle at once or hands off to the map scroll controller. Hiding withdraws the
 * mark-button notice and closes the node tip.
 */
using CommonCode;
using Season2;
using UnityEngine;
using UnityEngine.UI;

namespace Season4 {
[Path("Canvas_S4/ComPointInfoCanvas", true, true)]
public class ComPointInfoCanvas : APointInfoCanvas<ComPointInfoCanvas> {
    public GameObject topRoot;
    public NotFoundPointPanel notFoundPanel;
    public OcPointPanel ocPanel;
    public NotOcPointPanel notOcPanel;
    /// <summary>
    /// Indexed by GetTxtColor: 0 for Start and Village, 1 for Tower, 2 for Fort, 3 for every other
    /// type, so it needs at least four entries.
    /// </summary>
    public Color[] nameColors = new Color[4];
    /// <summary>
    /// When set, EnterBattle finishes the battle locally through Season4Dao.FinishOneBattle instead
    /// of handing off to the map scroll controller.
    /// </summary>
    public bool simulateBattle;
    public MapBattleGuide battleGuide;
    public MapBattlleProgressGuide progressGuide;
    public MapProxyGuid proxyGuid;
    public MapComTowerGuide comTowerGuide;
    public MapDeBuffTowerGuide deBuffTowerGuide;
    public MapBuffTowerGuide buffTowerGuide;
    public MapFortGuide fortGuide;
    public MapCastleGuide castleGuide;

    /// <summary>
    /// Last value computed by GetBattleCost. EnterBattle charges from this cached value, so
    /// GetBattleCost must run for the current point first; NotOcPointPanel.Show does this when the
    /// battle buttons appear.
    /// </summary>
    int _cost;
    public Color GetTxtColor(MapPointType pointType) {
        switch (pointType) {
            case MapPointType.Start:
            case MapPointType.Village:
                return nameColors[0];
            case MapPointType.Tower:
                return nameColors[1];
            case MapPointType.Fort:
                return nameColors[2];
            default:
                return nameColors[3];
        }
    }

    /// <summary>
    /// Called when mark mode toggles, so an open canvas re-lays out its top area and panels.
    /// </summary>
    public static void OnMarkModeChange() {
        if (_instance != null && _instance.gameObject.activeSelf) {
            _instance.Refresh();
        }
    }

    /// <summary>
    /// Runs the base deactivation first, then tells the mark buttons the info panel is gone and
    /// hides the node tip.
    /// </summary>
    protected override void OnHideCanvas() {
        base.OnHideCanvas();
        MapCanvas.instance.markBtts.OnPointInfoShow(false);
        SelectNodeTip.HideTip();
    }

    /// <summary>
    /// The callback given to PointTypeGuide runs after the type guide finishes. It continues only
    /// outside mark mode, when the point is attackable and its status is Found. If the basic battle
    /// guide is already finished, the progress guide runs and then the proxy guide; otherwise the
    /// basic battle guide runs.
    /// </summary>
    public override void Show(MapAreaRenderer areaRender, int pIndex) {
        base.Show(areaRender, pIndex);
        MapCanvas.instance.markBtts.OnPointInfoShow(true);
        Refresh();
        PointTypeGuide(() => {
            if (MapCanvas.instance.markBtts.isMarkMode()) {
                return;
            }

            if (!Season4Data.Data.IsAttackable(gpIndex)) {
                return;
            }

            var point = areaRender.areaData.points[pIndex];
            if (point.status != MapPointStatus.Found) {
                return;
            }

            if (battleGuide.IsFinish()) {
                progressGuide.GuidEnter(() => { proxyGuid.GuidEnter(null); });
            }
            else {
                battleGuide.GuidEnter(null);
            }
        });

        
    }

    /// <summary>
    /// Forts and buff towers get their guide in any status. Other points get a guide only when
    /// Found or Occupied: castles get the castle guide, common towers the common tower guide, and
    /// any other tower type the debuff tower guide. Every remaining case calls onFinish directly,
    /// and each guide receives onFinish so the caller's chain continues from it.
    /// </summary>
    void PointTypeGuide(System.Action onFinish) {
        
        var point = _areaRender.areaData.points[_pIndex];
        if (point.type == MapPointType.Fort) {
            fortGuide.GuidEnter(onFinish);
            return;
        }

        if (point.type == MapPointType.Tower && point.towerType == TowerType.Buff) {
            buffTowerGuide.GuidEnter(onFinish);
            return;
        }

        if (point.status != MapPointStatus.Found && point.status != MapPointStatus.Occupied) {
            onFinish?.Invoke();
            return;
        }

        if (point.type == MapPointType.Fort) {
            fortGuide.GuidEnter(onFinish);
        }
        else if (point.type == MapPointType.Castle) {
            castleGuide.GuidEnter(onFinish);
        }
        else if (point.type == MapPointType.Tower) {
            if (point.towerType == TowerType.Com)
            {
                comTowerGuide.GuidEnter(onFinish);
            }
            else if (point.towerType == TowerType.Buff)
            {
                buffTowerGuide.GuidEnter(onFinish);
            }
            else
            {
                deBuffTowerGuide.GuidEnter(onFinish);
            }
        }
        else {
            onFinish?.Invoke();
        }
    }

    /// <summary>
    /// Keeps exactly one of the three panels active. Each panel's infoCanvas is set before its Show
    /// because Show reads it. The top area is hidden while mark mode is on.
    /// </summary>
    void Refresh() {
        if (MapCanvas.instance.markBtts.isMarkMode()) {
            topRoot.SetActive(false);
        }
        else {
            topRoot.SetActive(true);
        }

        var point = _areaRender.areaData.points[_pIndex];
        if (point.status == MapPointStatus.Occupied) {
            ocPanel.infoCanvas = this;
            ocPanel.Show();
            notFoundPanel.gameObject.SetActive(false);
            notOcPanel.gameObject.SetActive(false);
        }
        else if (point.type == MapPointType.Fort || point.type == MapPointType.Tower && point.towerType == TowerType.Buff) {
            notOcPanel.infoCanvas = this;
            notOcPanel.Show();
            ocPanel.gameObject.SetActive(false);
            notFoundPanel.gameObject.SetActive(false);
        }
        else if (point.status == MapPointStatus.NotFound) {
            if (point.marked) {
                notOcPanel.infoCanvas = this;
                notOcPanel.Show();
                ocPanel.gameObject.SetActive(false);
                notFoundPanel.gameObject.SetActive(false);
            }
            else {
                notFoundPanel.infoCanvas = this;
                notFoundPanel.Show();
                ocPanel.gameObject.SetActive(false);
                notOcPanel.gameObject.SetActive(false);
            }
        }
        else {
            notOcPanel.infoCanvas = this;
            notOcPanel.Show();
            ocPanel.gameObject.SetActive(false);
            notFoundPanel.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Starts from the configured cost for the point type. A non-occupied point in the player's
    /// proxy list costs 0, and so does a point that passes CanUseNailisl in an area whose affix is
    /// S4NailislAffix. Otherwise the half-physical shop buff halves the cost (truncated, minimum
    /// 1), the affix may add to it, and the sum is rounded and clamped at 0. Finally the Season 7
    /// reduction is subtracted and the result clamped at 0. Example: base 5 with the half buff
    /// gives (int)2.5 = 2, an affix add of 1 makes 3, and a reduction of 1 leaves 2.
    /// </summary>
    public int GetBattleCost() {
        var point = Season4Data.Data.global.mapData.GetPos(gpIndex);
        var cost  = SingletonConfig<Season4Config>.instance.data.GetBattleCost(point.type);
        if (point.status != MapPointStatus.Occupied && Season4Data.Data.self.proxyPosList.Contains(gpIndex)) {
            cost = 0;
        }
        else {
            var areaIndex = _areaRender.index;
            var affix     = _areaRender.areaData.affix;
            var mAffix    = SingletonConfig<Season4Config>.instance.affixes.GetAffix(affix);
            if (mAffix != null && mAffix is S4NailislAffix && CanUseNailisl(point)) {
                cost = 0;
            }
            else {
                if (Season4Data.Data.IsActiveShopBuff<S4HalfPhyBuff>()) {
                    cost = (int) (cost * 0.5f);
                    cost = Mathf.Max(cost, 1);
                }

                var module = (float) cost;
                if (mAffix != null) {
                    module += mAffix.CalPhyCostAdd(areaIndex, _pIndex, cost);
                }

                cost = Mathf.RoundToInt(module);

                
                cost = Mathf.Max(0, cost);
            }
        }

        _cost = cost;
        
        _cost -= Season7.S7BuffDao.GetS4PhyCostMinus(point.type);
        
        _cost = Mathf.Max(0, _cost);
        return _cost;
    }

    /// <summary>
    /// True only for a Start or Village point that is not occupied while the area's end point is
    /// not occupied either.
    /// </summary>
    bool CanUseNailisl(MapPointData point) {
        if (point.type == MapPointType.Start || point.type == MapPointType.Village) {
            if (point.status != MapPointStatus.Occupied
                && _areaRender.areaData.points[_areaRender.areaData.endP].status != MapPointStatus.Occupied) {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns early outside play mode or when the point is not attackable. The start sound plays
    /// before the affordability check. The charge is the cached _cost times count, e.g. _cost 3
    /// with count 2 charges 6. If that exceeds the player's physical value, a tip is shown and
    /// nothing is charged; otherwise the display is reduced and the physical value is deducted and
    /// saved before the task event and the battle start.
    /// </summary>
    public override void EnterBattle(int count = 1) {
        if (!Application.isPlaying) {
            return;
        }

        var gpIndex = MapData.GetGlobalPosIndex(_pIndex, _areaRender.index);
        if (!Season4Data.Data.IsAttackable(gpIndex)) {
            Debug.Log("该点还不可进攻");
            return;
        }


        JalmeDex.Ex.fmod_play("", "event:/s4/place_fight_start", default(Vector3), null);

        var cost = _cost * count;
        if (cost > Season4Data.Data.self.physical) {
            JalmeDex.Ex.showTip("s4_phyNotEnough".local());
            return;
        }
        MapCanvas.instance.phyShow.Minus(cost);
        Season4Dao.AddPhy(-cost);
        Season4Dao.SaveSelfToServer();

        Vals_Task.Inst.TaskEvent(Vals_Task.eTaskType.s4challenge,0,-1,count);
        if (simulateBattle) {
            // Simulated path: resolves the battle in place, refreshes the map and canvas checks,
            // saves again and redraws this canvas's panels.
            Season4Dao.FinishOneBattle(this, gpIndex);
            MapRenderer.instance.Refresh();
            MapCanvas.instance.Check();
            Season4Dao.SaveSelfToServer();
            Refresh();
        }
        else {
            MapCanvas.instance.scrollController.EnterBattle(gpIndex, count);
        }
    }

    /// <summary>
    /// Resets the player's progress at this point to 0 and redraws the panels.
    /// </summary>
    void ClearP() {
        Season4Data.Data.self.SetProgress(gpIndex, 0f);
        Refresh();
    }
}
}
