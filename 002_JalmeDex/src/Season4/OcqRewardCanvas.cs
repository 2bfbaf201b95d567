/*
 * Settles rewards for occupied map points and plays a coin fly animation. Check scans every area
 * for occupied, non-event points not yet in receiveOcqRewards and sorts them into own, proxy,
 * agreed-proxy and area-end or map-castle lists; it opens the canvas if any list has entries. Show
 * builds a row per entry, sums _totalReward, records each point as received, and adds the money
 * and saves at once, with the money display locked. OnOkBttClick then flies coin icons toward the
 * money display, raising the shown amount by each icon's share, and destroys the canvas after a
 * delay.
 */
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using DG.Tweening;
using Season2;
using UnityEngine;
using UnityEngine.UI;

namespace Season4 {
[Path("Canvas_S4/OcqRewardCanvas", true, true)]
public class OcqRewardCanvas : AComCanvas<OcqRewardCanvas> {
    public GameObject root;
    public GameObject boomEffect;
    public OcqRewardItem comItemPre;
    public OcqRewardItem proxyItemPre;
    public OcqRewardItem fromProxyItemPre;
    public GameObject comTip;
    public GameObject proxyTip;
    public GameObject fromProxyTip;
    public AreaOcqRewardItem areaItemPre;
    public MapOcqRewardItem mapItem;
    /// <summary>
    /// Waited once at the end of Fly and again in DoReceive before the canvas is destroyed.
    /// </summary>
    public float hideDelay = 4f;

    public Transform flyFrom;
    public Transform flyTo;
    /// <summary>
    /// Random range, in seconds, between launching consecutive coins.
    /// </summary>
    public Vector2  interval = new Vector2(0.1f, 0.15f);
    /// <summary>
    /// Number of coin icons. The total is split evenly among them, and the remainder goes to the
    /// last one.
    /// </summary>
    public int      flyCount = 4;
    public float    flyTime  = 2f;
    public AnimationCurve flyCure;
    /// <summary>
    /// Random offsets added to the midpoint of each coin's from-to line, bending its path into two
    /// segments.
    /// </summary>
    public Vector2  midY = new Vector2(-1, 1);
    public Vector2  midX = new Vector2(-1, 1);
    /// <summary>
    /// Per-axis bounds for the random rotation each coin reaches by the end of its flight.
    /// </summary>
    public Vector3  angle1;
    public Vector3  angle2;
    /// <summary>
    /// Sampled with progress 0 to 1 to set each coin's scale during flight.
    /// </summary>
    public AnimationCurve scaleCure;

    public GameObject flyIconPre;

    List<GameObject> _flyList = new List<GameObject>();

    /// <summary>
    /// Amount the money display shows during the animation. It starts at the player's money before
    /// this payout is added and grows by each coin's share as it lands.
    /// </summary>
    int _money;

    int _totalReward;

    /// <summary>
    /// Running scale and rotation tweens; each removes itself on completion, and OnDisable kills
    /// any that remain.
    /// </summary>
    List<DG.Tweening.Tweener> _tList    = new List<Tweener>();
    /// <summary>
    /// Rows cloned by Show, destroyed by Clear before the next Show.
    /// </summary>
    List<GameObject>          _nowItems = new List<GameObject>();

    /// <summary>
    /// The templates stay hidden; rows and coins are cloned from them under the same parent.
    /// </summary>
    void Start() {
        comItemPre.gameObject.SetActive(false);
        proxyItemPre.gameObject.SetActive(false);
        fromProxyItemPre.gameObject.SetActive(false);
        areaItemPre.gameObject.SetActive(false);
        boomEffect.SetActive(false);
    }

    void OnEnable() {
        boomEffect.SetActive(false);
    }

    /// <summary>
    /// Stops the path tweens on flying icons and the scale tweens, then unlocks the money display
    /// so it is not left locked if the canvas goes away mid-animation.
    /// </summary>
    void OnDisable() {
        foreach (var obj in _flyList) {
            if (obj != null) {
                ShortcutExtensions.DOKill(obj.transform, false);
            }
        }

        _flyList.Clear();

        foreach (var v in _tList) {
            if (v != null) {
                TweenExtensions.Kill(v, false);
            }
        }

        _tList.Clear();
        if (MapCanvas.IsNotNull()) {
            MapCanvas.instance.moneyShowController.LockShow(false);
        }
    }

    void Clear() {
        foreach (var item in _nowItems) {
            if (item != null) {
                Destroy(item.gameObject);
            }
        }

        _nowItems.Clear();
    }


    /// <summary>
    /// Configured occupation reward for the point, looked up by its local index within the area and
    /// its type.
    /// </summary>
    int GetReward(int gpIndex) {
        MapData.ChangeGlobalToLocal(gpIndex, out int areaIndex, out int pIndex);
        var point = Season4Data.Data.global.mapData.GetPos(gpIndex);
        var val  = SingletonConfig<Season4Config>.instance.data.GetOcqReward(pIndex, point.type);
        return val;
    }

    /// <summary>
    /// Each point is recorded as received as its row is built, so a later Check skips it. Money is
    /// credited and saved here, before the fly animation, which only moves the display.
    /// </summary>
    void Show(List<int> comList, List<int> proxyList, List<int> fromProxyList, List<int> areaOrMapPList) {
        gameObject.SetActive(true);
        JalmeDex.Ex.fmod_play("", "event:/s4/place_finished_reward", default(Vector3), null);
        Clear();
        root.SetActive(true);
        _totalReward = 0;
        if (comList.Count > 0) {
            comTip.SetActive(true);
            // Own points: the reward is scaled by progress capped at 100 percent, truncated and
            // kept at least 1. It is doubled under the S4SuTongAffix area affix and then raised by
            // the welfare percentage while that activity runs. Example: reward 50 at progress 60
            // gives 30, doubled to 60, and with a 20 percent welfare bonus 72.
            for (var i = 0; i < comList.Count; i++) {
                var gpIndex = comList[i];
                var reward  = GetReward(gpIndex);
                var p       = Season4Data.Data.self.GetProgress(gpIndex);
                p /= 100f;
                if (p > 1f) {
                    p = 1f;
                }

                reward = (int) (reward * p);
                reward = Mathf.Max(reward, 1);

                MapData.ChangeGlobalToLocal(gpIndex, out var pIndex, out var areaIndex);
                var areaData = Season4Data.Data.global.mapData.areas[areaIndex];
                var mAffix   = SingletonConfig<Season4Config>.instance.affixes.GetAffix(areaData.affix);
                if (mAffix != null && mAffix is S4SuTongAffix) {
                    reward *= 2;
                }

                var wData = Vals_GameActivity.Inst.rWelfareActivityCfg._data.find(val =>
                    val.rType == JalmeDex.eWelfareActivityType.s5MoneyGainAdd);
                if (Vals_GameActivity.Inst.rWelfareActivityCfg.rIsStartingActivity &&
                    wData != null) {
                    reward = (int) (reward * (100 + wData._count) / 100f);
                }

                _totalReward    += reward;
                var item = Instantiate(comItemPre, comItemPre.transform.parent);
                item.Show(gpIndex, reward);
                _nowItems.Add(item.gameObject);
                Season4Data.Data.self.AddReceiveOcqReweardPoint(gpIndex);
            }
        }
        else {
            comTip.SetActive(false);
        }

        if (proxyList.Count > 0) {
            proxyTip.SetActive(true);
            proxyTip.transform.SetAsLastSibling();
            // Proxy points get the progress-scaled reward, without the affix doubling or the
            // welfare bonus.
            for (var i = 0; i < proxyList.Count; i++) {
                var gpIndex = proxyList[i];
                var reward  = GetReward(gpIndex);
                var p       = Season4Data.Data.self.GetProgress(gpIndex);
                p /= 100f;
                if (p > 1f) {
                    p = 1f;
                }

                reward      =  (int) (reward * p);
                reward      =  Mathf.Max(reward, 1);
                _totalReward += reward;
                var item = Instantiate(proxyItemPre, proxyItemPre.transform.parent);
                item.Show(gpIndex, reward);
                _nowItems.Add(item.gameObject);
                Season4Data.Data.self.AddReceiveOcqReweardPoint(gpIndex);
            }
        }
        else {
            proxyTip.SetActive(false);
        }

        if (fromProxyList.Count > 0) {
            fromProxyTip.SetActive(true);
            fromProxyTip.transform.SetAsLastSibling();
            // Points from agreeProxiedPoints pay the flat configured proxyReward each, regardless
            // of progress. Such a point can also appear in one of the lists above and then gets
            // two rows.
            for (var i = 0; i < fromProxyList.Count; i++) {
                var gpIndex = fromProxyList[i];
                var reward  = SingletonConfig<Season4Config>.instance.data.proxyReward;
                _totalReward += reward;
                var item = Instantiate(fromProxyItemPre, fromProxyItemPre.transform.parent);
                item.Show(gpIndex, reward);
                _nowItems.Add(item.gameObject);
                Season4Data.Data.self.AddReceiveOcqReweardPoint(gpIndex);
            }
        }
        else {
            fromProxyTip.SetActive(false);
        }


        // The map reward belongs to the castle point of area 2 and uses the single mapItem row
        // instead of a clone.
        var mapIndex = MapData.GetGlobalPosIndex(Season4Data.Data.global.mapData.areas[2].castleP, 2);
        if (areaOrMapPList.Contains(mapIndex)) {
            var reward = SingletonConfig<Season4Config>.instance.data.mapOcqReward;
            mapItem.gameObject.SetActive(true);
            mapItem.Show(reward);
            mapItem.transform.SetAsLastSibling();
            _totalReward += reward;
            Season4Data.Data.self.AddReceiveOcqReweardPoint(mapIndex);
        }
        else {
            mapItem.gameObject.SetActive(false);
        }

        // Areas 0 to 2 each pay their configured area reward when their end point is in the list,
        // so areaOcqRewards needs at least three entries.
        for (int i = 0; i < 3; i++) {
            var mIndex = MapData.GetGlobalPosIndex(Season4Data.Data.global.mapData.areas[i].endP, i);
            if (areaOrMapPList.Contains(mIndex)) {
                var reward = SingletonConfig<Season4Config>.instance.data.areaOcqRewards[i];
                _totalReward += reward;
                var item = Instantiate(areaItemPre, areaItemPre.transform.parent);
                item.Show(i, reward);
                _nowItems.Add(item.gameObject);
                Season4Data.Data.self.AddReceiveOcqReweardPoint(mIndex);
            }
        }


        // Snapshot taken before AddMoney, so the animation counts up from the old balance to the
        // new one.
        _money = (int) Season4Data.Data.self.money;
        if (MapCanvas.IsNotNull()) {
            MapCanvas.instance.moneyShowController.LockShow(true);
        }

        Season4Dao.AddMoney(_totalReward);
        Season4Dao.SaveSelfToServer();
        Season4Dao.SaveAllInfoToServer();
    }

    static bool IsProxy(int gpIndex) {
        if (Season4Data.Data.self.proxyPosList.Contains(gpIndex)) {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Needs the Season 4 canvas to be active. An end point, or the castle point of area 2, goes
    /// into the area or map list in addition to any progress row. An occupied point with zero
    /// progress is written to receiveOcqRewards on the spot, without a progress row; entries added
    /// for it earlier in the same pass still stand.
    /// </summary>
    public static void Check() {
        if (!Season4Canvas.IsActive()) {
            return;
        }

        var comList    = new List<int>();
        var proxyList  = new List<int>();
        var proxyBList = new List<int>();
        var areaOrMap  = new List<int>();
        foreach (var areaData in Season4Data.Data.global.mapData.areas) {
            foreach (var point in areaData.points) {
                if (point.eventIndex >= 0) {
                    continue;
                }

                if (point.status != MapPointStatus.Occupied) {
                    continue;
                }

                var gpIndex = MapData.GetGlobalPosIndex(point.index, areaData.areaIndex);
                if (Season4Data.Data.self.receiveOcqRewards.Contains(gpIndex)) {
                    //已经结算过
                    continue;
                }
                
                if(Season4Data.Data.self.agreeProxiedPoints.Contains(gpIndex)){
                    proxyBList.Add(gpIndex);
                }

                if (point.index == areaData.endP ||
                    areaData.areaIndex == 2 && point.index == areaData.castleP) {
                    if (!areaOrMap.Contains(gpIndex)) {
                        areaOrMap.Add(gpIndex);
                    }
                }

                if (Season4Data.Data.self.GetProgress(gpIndex) > 0f) {

                    bool isProxy = IsProxy(gpIndex);
                    if (isProxy) {
                        proxyList.Add(gpIndex);
                        
                    }
                    else {
                        comList.Add(gpIndex);
                    }
                }
                else {
                    Season4Data.Data.self.receiveOcqRewards.Add(gpIndex);
                    continue;
                }
            }
        }

        if (comList.Count > 0 || proxyList.Count > 0 || proxyBList.Count > 0 || areaOrMap.Count > 0) {
            instance.Show(comList, proxyList, proxyBList, areaOrMap);
        }
    }

    public void OnOkBttClick() {
        StartCoroutine(DoReceive());
    }

    /// <summary>
    /// Locks the money display, runs the coin animation, saves again, waits hideDelay and destroys
    /// the canvas; the destroy triggers OnDisable, which unlocks the display.
    /// </summary>
    IEnumerator DoReceive() {
        if (MapCanvas.IsNotNull()) {
            MapCanvas.instance.moneyShowController.LockShow(true);
        }

        yield return Fly(_totalReward);
        Season4Dao.SaveSelfToServer();
        yield return new WaitForSeconds(hideDelay);
        Destroy(this.gameObject);
    }

    void TestFly() {
        root.SetActive(true);
        StartCoroutine(Fly(20));
    }

    /// <summary>
    /// Splits totalMoney over flyCount coins, e.g. 23 over 4 gives 5 each and 5 + 3 = 8 for the
    /// last. Coins launch at random intervals, and only the first plays the collect sound. Fly does
    /// not wait for the coins to land; it waits hideDelay after the last launch, then unlocks the
    /// display and hides the effect.
    /// </summary>
    IEnumerator Fly(int totalMoney) {
        var perCount = totalMoney / flyCount;
        var left     = totalMoney - perCount * flyCount;
        _flyList.Clear();
        boomEffect.SetActive(false);
        // Turning the effect off first restarts it even if it was already active.
        boomEffect.SetActive(true);
        root.SetActive(false);
        MapCanvas.instance.moneyShowController.LockShow(true);
        for (int i = 0; i < flyCount; i++) {
            if (i < flyCount - 1) {
                StartCoroutine(DoFly(perCount, i == 0));
            }
            else {
                StartCoroutine(DoFly(perCount + left, i == 0));
            }

            var t = UnityEngine.Random.Range(interval.x, interval.y);
            yield return new WaitForSeconds(t);
        }

        yield return new WaitForSeconds(hideDelay);
        if (MapCanvas.IsNotNull()) {
            MapCanvas.instance.moneyShowController.LockShow(false);
        }

        boomEffect.SetActive(false);
    }

    /// <summary>
    /// Each coin follows a linear two-segment path through a randomly offset midpoint, eased by
    /// flyCure. A separate tween of the same length drives scale from scaleCure and lerps rotation
    /// toward a random target. When the path completes, the icon is destroyed, the hit effect plays
    /// and the display shows _money plus this coin's share.
    /// </summary>
    IEnumerator DoFly(int value, bool hasSound) {
        var flyIcon = GameObject.Instantiate(flyIconPre, flyIconPre.transform.parent);
        _flyList.Add(flyIcon);
        flyIcon.SetActive(true);
        var pFrom = flyFrom.position;
        // World positions are converted into the template parent's space because the path tween
        // moves localPosition.
        var localP_from = flyIconPre.transform.parent.InverseTransformPoint(pFrom);
        var pTo   = flyTo.position;
        var localP_to  = flyIconPre.transform.parent.InverseTransformPoint(pTo);
        flyIcon.transform.localPosition = localP_from;
        var mid = (localP_from + localP_to) * 0.5f;
        mid.x += Random.Range(midX.x, midX.y);
        mid.y += Random.Range(midY.x, midY.y);
        var points = new Vector3[] {localP_from, mid, localP_to};
        var wait   = true;
        
        flyIcon.transform.DOLocalPath(points, flyTime, PathType.Linear).SetEase(flyCure)
            .OnComplete(delegate { wait = false; });
        var toAngle = new Vector3(Random.Range(angle1.x, angle2.x), Random.Range(angle1.y, angle2.y),
            Random.Range(angle1.z, angle2.z));
        var t    = 0f;
        var tween = DOTween.To(() => t, temp => {
            t = temp;
            var scale = scaleCure.Evaluate(t);
            if (flyIcon != null) {
                flyIcon.transform.localScale = Vector3.one * scale;
                var angle = Vector3.Lerp(Vector3.zero, toAngle, t);
                flyIcon.transform.localEulerAngles = angle;
            }
        }, 1f, flyTime);
        _tList.Add(tween);
        tween.OnComplete(delegate { _tList.Remove(tween); });

        // Polls each frame until the path tween's OnComplete clears wait.
        while (wait) {
            yield return null;
        }

        tween.Kill();
        GameObject.Destroy(flyIcon);
        PlayHit();
        if (hasSound) {
            JalmeDex.Ex.fmod_play("", "event:/s4/collcet_token", default(Vector3), null);
        }

        _money += value;
        if (MapCanvas.IsNotNull()) {
            MapCanvas.instance.moneyShowController.Show(_money);
        }
    }

    void PlayHit() {
        if (MapCanvas.IsNotNull()) {
            MapCanvas.instance.moneyShowController.playHitEffect();
        }
    }
}
}
