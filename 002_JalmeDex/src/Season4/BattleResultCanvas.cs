/*
 * Presents the post-battle result screen. Show computes the reward from the clear time, applies
 * buff, multiplier and battle-count scaling, credits and saves it, then starts Fly. Fly and
 * DoBarProgress run side by side: the progress bar drains while coin icons launch, and each DoFly
 * coroutine adds its share to the shown money when its icon lands. _progress, held at or above
 * minProgress, sets the bar width, the icon count and the animation durations. Tweens are tracked
 * in _tList or on known targets so OnDestroy can kill them, and Hide plays an animation before
 * destroying the canvas and calling onHide.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using Season2;
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;
using Spine;

namespace Season4
{
    [Path("Canvas_S4/BattleResultCanvas", true, true)]
    public class BattleResultCanvas : AComCanvas<BattleResultCanvas>
    {
        public Text perfectTimeTxt;
        public S4BResultTimeBar[] timeBars;
        public RectTransform useTimeFlag;
        /// <summary>
        /// Length in UI units over which the time thresholds and the used-time flag are spread.
        /// </summary>
        public float timeBarLength = 1500;

        public MapBattleResultGuide battleResultGuide;

        public Text nameTxt;
        public Text typeTxt;
        public Text timeTxt;
        public Text addMoneyTxt;

        public Transform bttRoot;

        public GameObject flyHitEffectPre;
        public GameObject barEffect;
        public ParticleSystem barMoveEffect;

        public Image bar;
        public RectTransform barRoot;
        public float barMaxWidth = 1500;
        public float barMinWidth = 60;
        public Text moneyTxt;
        public Image moneyIcon;

        public Color moneyNormalColor;
        public Color moneyHitColor;

        /// <summary>
        /// Icon count is maxFlyCount scaled by _progress but never below minFlyCount; 50 with
        /// progress 0.5 gives 25 icons.
        /// </summary>
        public int maxFlyCount = 50;
        public int minFlyCount = 4;

        /// <summary>
        /// Scales the window in which icons are launched, relative to the bar drain time.
        /// </summary>
        [UnityEngine.Range(0, 1)]
        public float flyTimeF = 1;

        public float flyTime = 2;
        public AnimationCurve flyCure;

        /// <summary>
        /// Maps the elapsed fraction of the launch window to the fraction of icons launched, so its
        /// shape sets the spawning rhythm.
        /// </summary>
        public AnimationCurve flyFire;

        /// <summary>
        /// Random (min, max) offset ranges added to the midpoint of each icon's curved path.
        /// </summary>
        public Vector2 midX = new Vector2(-1, 1);
        public Vector2 midY = new Vector2(-1, 1);

        public Vector3 angle1;
        public Vector3 angle2;
        public AnimationCurve scaleCure;

        public float barTime = 0.5f;

        public float colorChangeTime = 0.3f;

        public Animator ani;

        public GameObject flyIconPre;

        public AnimationCurve barCure;

        public int punchStr = 10;
        public float punchE = 1;
        public Vector3 puchV;

        /// <summary>
        /// Callback passed to Show, invoked after Hide destroys the canvas.
        /// </summary>
        private Action _onHide;
        void Start()
        {
            // The prefabs are templates cloned under their own parent; they stay hidden so only
            // the clones show.
            flyIconPre.SetActive(false);
            flyHitEffectPre.SetActive(false);
        }

        /// <summary>
        /// Live fly icons and tweens are kept so OnDestroy can kill them before their callbacks
        /// reach destroyed objects.
        /// </summary>
        private List<GameObject> _flyList = new List<GameObject>();
        private List<Tweener> _tList = new List<Tweener>();
        void OnDestroy()
        {
            barRoot.DOKill(false);
            foreach (var one in _flyList)
            {
                if (one != null)
                {
                    one.transform.DOKill();
                }
            }

            _flyList.Clear();

            foreach (var t in _tList)
            {
                if (t != null)
                {
                    t.Kill(false);
                }
            }
            _tList.Clear();

            moneyIcon.DOKill(false);
            moneyTxt.DOKill(false);
        }

        private void PlayHitEffect()
        {
            // Clones the hit effect template beside it and schedules the clone's destruction
            // through delayCall after 2.
            var tEff = Instantiate<GameObject>(flyHitEffectPre, flyHitEffectPre.transform.parent);
            tEff.gameObject.SetActive(true);

            this.delayCall(2, () =>
            {
                Destroy(tEff);
            });
        }

        private void SetBarP(float p)
        {
            // p is a 0..1 fraction of barMaxWidth with barMinWidth as a floor: 0.5 on 1500 gives
            // 750, while 0.01 gives 15, which is raised to 60.
            var width = barMaxWidth * p;
            width = Mathf.Max(width, barMinWidth);

            {
                var tPos = bar.rectTransform.sizeDelta;
                tPos.x = width;
                bar.rectTransform.sizeDelta = tPos;
            }

            {
                var tPos = bar.rectTransform.anchoredPosition;
                // barEffect is placed at the bar's anchored position shifted left by the current
                // width.
                tPos.x -= width;
                    (barEffect.transform as RectTransform).anchoredPosition = tPos;
            }
        }

        private void RefreshTimeBars(int areaIndex, MapPointType type, float p)
        {
            // list[0] holds the perfect time, and each later entry is a threshold shown on a time
            // bar.
            var tBattleRewardConfigSet = Season4Config.instance.data.GetBattleRewardSet(areaIndex, type);
            var length = tBattleRewardConfigSet.list.Length;
            perfectTimeTxt.text = tBattleRewardConfigSet.list[0].time.ToString() + "S";
            // Thresholds are spaced evenly: a length of 1500 with 3 entries gives a step of 500,
            // so timeBars[0] sits at 500 and timeBars[1] at 1000; bars past the list are hidden.
            var totalLink = timeBarLength / length;
            for (var i = 0; i < timeBars.Length; i++)
            {
                if (i + 1 < tBattleRewardConfigSet.list.Length)
                {
                    var time = tBattleRewardConfigSet.list[i + 1].time;
                    var item = timeBars[i];
                    item.SetTime((int)time);
                    var pos = new Vector2(totalLink * (i + 1), 0);
                    (item.transform as RectTransform).anchoredPosition = pos;
                }
                else
                {
                    timeBars[i].gameObject.SetActive(false);
                }
            }

            {
                // The flag moves left from the right end as p rises: p = 1 gives 0, and p = 0.2
                // gives 1200 on a length of 1500.
                var pos = new Vector2(timeBarLength * (1 - p), 0);
                useTimeFlag.anchoredPosition = pos;
            }
        }

        /// <summary>
        /// _money and _addMoney are the shown total and the gain so far, updated as each icon
        /// lands; _progress drives the bar and the icon animations.
        /// </summary>
        private int _money;
        private int _addMoney;
        private float _progress;
        private int _gpIndex;
        public void Show(int gpIndex, float time, float rewardMul, Action onHide)
        {
            _gpIndex = gpIndex;
            // Stays hidden until DoBarProgress finishes draining the bar.
            bttRoot.gameObject.SetActive(false);
            _onHide = onHide;
            gameObject.SetActive(true);
            ani.Play("show");
            // The shown money starts from the saved value read here and counts up as icons land.
            _money = (int)Season4Data.Data.self.money;
            moneyTxt.text = _money.toKMBStr();
            addMoneyTxt.text = "+0";
            _addMoney = 0;

            moneyIcon.color = moneyNormalColor;
            moneyTxt.color = moneyNormalColor;
            var tData = Season4Data.Data.@global.mapData.GetPos(gpIndex);
            var tPointTypeConfig = Season4Config.instance.nodeNames.GetName(gpIndex, tData.type);
            nameTxt.text = tPointTypeConfig.local();
            typeTxt.text = "(" + S4LanguageUtil.GetPointTypeLocal(tData.type) + ")";

            {
                // Formats as minutes:seconds with the seconds padded; 125.7 becomes 2:05.
                var tTime = (int)time;
                var minu = tTime / 60;
                var sec = tTime - minu * 60;
                string stime;
                if (sec > 9)
                {
                    stime = minu + ":" + sec;
                }
                else
                {
                    stime = minu + ":0" + sec;
                }

                timeTxt.text = stime;
            }

            // The global point index is turned into a local area index, which picks the reward
            // config and the area data.
            MapData.ChangeGlobalToLocal(gpIndex, out var tIndex, out var cind);
            var money = Season4Config.instance.data.GetBattleReward(cind, tData.type, (int)time, out var p);
            _progress = p;
            // The floor only affects the animation; RefreshTimeBars still gets the raw p.
            _progress = Mathf.Max(_progress, minProgress);
            RefreshTimeBars(cind, tData.type, p);

            // With the reward-double buff the base amount is added once more outside the
            // multiplier: base 100, rewardMul 1.5 and the buff give 100 + 150 = 250, and 3 battles
            // then make 750.
            var buffMoney = 0f;
            if (Season4Data.Data.IsActiveShopBuff<S4BattleRewardDoubleBuff>())
            {
                buffMoney += money;
            }

            money = (int)(buffMoney + money * rewardMul);

            if (ASingleton<S4BattleManager>.instance.battleCount > 1)
            {
                money *= ASingleton<S4BattleManager>.instance.battleCount;
            }

            // Errors while crediting or saving are logged and do not stop the result animation.
            try
            {
                var mapAreaData = Season4Data.Data.@global.mapData.areas[cind];
                var affix = mapAreaData.affix;
                var affixCon = Season4Config.instance.affixes.GetAffix(affix);
                // An S4SuTongAffix area sets money to 0 and credits nothing, yet both saves still
                // run and Fly still plays with zero.
                if (affixCon != null && affixCon is S4SuTongAffix)
                {
                    money = 0;
                }
                else
                {

                    Season4Dao.AddMoney(money);
                }

                Season4Dao.SaveSelfToServer();

                Season4Dao.SaveAllInfoToServer();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            StartCoroutine(Fly(money));

            battleResultGuide.GuidEnter();
        }


        public void Hide()
        {
            ani.Play("hide");
            // The delay lets the hide animation play; the callback runs only after the object is
            // destroyed.
            this.delayCall(0.15f, () =>
            {
                Destroy(gameObject);
                _onHide?.Invoke();
            });
        }

        /// <summary>
        /// Lower bound for _progress, so the bar, icon count and durations are never scaled down to
        /// nothing.
        /// </summary>
        public float minProgress = 0.2f;

        public float testUseTime = 20;
        /// <summary>
        /// Runs the reward and time-bar calculation for area 0 Village with testUseTime and credits
        /// nothing.
        /// </summary>
        private void TestTime()
        {
            var money = Season4Config.instance.data.GetBattleReward(0, MapPointType.Village, testUseTime, out var p);
            _progress = p;
            _progress = Mathf.Max(_progress, minProgress);
            RefreshTimeBars(0, MapPointType.Village, p);
            addMoneyTxt.text = "+" + money.toKMBStr();
        }

        public float testP = 0.2f;
        public int testFlyM = 20;
        /// <summary>
        /// Plays the fly animation with testP and testFlyM, skipping the reward calculation.
        /// </summary>
        private void TestFly()
        {
            _progress = testP;
            StartCoroutine(Fly(testFlyM));
        }

        private IEnumerator Fly(int totalMoney)
        {
            JalmeDex.Ex.fmod_play("", "event:/s4/place_fight_win", default);
            bttRoot.gameObject.SetActive(false);
            var flyCount = (int)(maxFlyCount * _progress);
            flyCount = Mathf.Max(minFlyCount, flyCount);
            // Icons launch within the bar drain time barTime * _progress, scaled by flyTimeF.
            var totalTime = barTime * _progress * flyTimeF;

            // Money splits evenly and the remainder goes to the last icon: 103 over 10 icons gives
            // 10 each and 13 for the last. If the share rounds to 0, each icon carries 1 until
            // totalMoney is reached and later ones carry 0, so 3 over 4 gives 1, 1, 1, 0.
            var perCount = Mathf.FloorToInt(totalMoney / flyCount);
            var left = totalMoney - perCount * flyCount;
            if (perCount == 0)
            {
                perCount = 1;
                left = 0;
            }
            StartCoroutine(DoBarProgress());
            _flyList.Clear();
            var beginTime = Time.time;
            var nowCount = 0;
            var timeF = 1f / flyCount;
            var nowAddM = 0;
            // Loops until the launch window has passed and flyCount icons have launched, with at
            // most one launch per frame.
            while (beginTime + totalTime > Time.time || nowCount < flyCount)
            {
                var nowTotalP = (Time.time - beginTime) / totalTime;
                // The flyFire value times flyCount is how many icons should have launched by now;
                // once the window has passed, one launches every frame.
                var thisP = (int)(flyFire.Evaluate(nowTotalP) / timeF);
                if (thisP >= nowCount || nowTotalP >= 1f)
                {
                    nowCount++;
                    // Icons before the last carry perCount, the flyCount-th also carries the
                    // remainder, and later increments launch nothing.
                    if (nowCount < flyCount)
                    {
                        var t = perCount;
                        if (nowAddM >= totalMoney)
                        {
                            t = 0;
                        }

                        nowAddM += t;
                        StartCoroutine(DoFly(t));
                    }
                    else if (nowCount == flyCount)
                    {
                        var t = perCount + left;
                        if (nowAddM >= totalMoney)
                        {
                            t = 0;
                        }

                        nowAddM += t;
                        StartCoroutine(DoFly(t));
                    }
                }
                yield return null;
            }

            // Once the last icon has had time to land, the shown money is reset to the saved value
            // so the display ends exact.
            yield return new WaitForSeconds(flyTime + 0.2f);
            _money = (int)Season4Data.Data.self.money;
            moneyTxt.text = _money.toKMBStr();
        }

        private IEnumerator DoBarProgress()
        {
            // The bar starts at _progress and is eased to 0 by barCure over barTime * _progress.
            SetBarP(_progress);
            // Switching it off and on restarts the move effect from its beginning.
            barMoveEffect.gameObject.SetActive(false);
            barMoveEffect.gameObject.SetActive(true);
            barMoveEffect.Play();
            var tAllTime = barTime * _progress;
            var f = 0f;
            var t = DOTween.To(() => f, (temp) =>
            {
                f = temp;

                var cp = barCure.Evaluate(f);

                var pp = Mathf.Lerp(_progress, 0, cp);
                // The setter checks this so a tween still running after destruction does not
                // resize a destroyed bar.
                if (this != null)
                {
                    SetBarP(pp);
                }

            }, 1, tAllTime);
            _tList.Add(t);
            t.OnComplete(() =>
            {
                _tList.Remove(t);
            });
            // Shakes the bar root for the same time the drain takes.
            barRoot.DOPunchPosition(puchV, tAllTime, punchStr, punchE);
            yield return new WaitForSeconds(tAllTime);

            bttRoot.gameObject.SetActive(true);
            barMoveEffect.Stop();
        }

        private IEnumerator DoFly(int value)
        {
            // Each icon is a clone under the template's parent, and both endpoints are converted
            // into that parent's local space so the path uses one coordinate system.
            var flyIcon = Instantiate<GameObject>(flyIconPre, flyIconPre.transform.parent);
            _flyList.Add(flyIcon);
            flyIcon.SetActive(true);
            var startPos = barEffect.transform.position;
            var p = flyIconPre.transform.parent.InverseTransformPoint(startPos);
            var startP = p;

            var endPos = moneyIcon.transform.position;
            var p1 = flyIconPre.transform.parent.InverseTransformPoint(endPos);
            var endP = p1;
            flyIcon.transform.localPosition = startP;

            // The jittered midpoint makes each icon take a different Catmull-Rom curve from
            // barEffect to moneyIcon.
            var midP = (startP + endP) * 0.5f;
            midP.x += UnityEngine.Random.Range(midX.x, midX.y);
            midP.y += UnityEngine.Random.Range(midY.x, midY.y);


            var path = new[] { startP, midP, endP };
            var end = false;
            flyIcon.transform.DOLocalPath(path, flyTime, PathType.CatmullRom, pathMode: PathMode.Full3D)
                .SetEase(flyCure).OnComplete(() =>
                {
                    end = true;
                });

            // Each axis takes a random target between angle1 and angle2; the tween below rotates
            // from zero toward it while scaleCure sets the size.
            var toAngle = new Vector3(UnityEngine.Random.Range(angle1.x, angle2.x)
                , UnityEngine.Random.Range(angle1.y, angle2.y)
                , UnityEngine.Random.Range(angle1.z, angle2.z));

            var f = 0f;
            var t = DOTween.To(() => f, (temp) =>
            {
                f = temp;

                var fp = scaleCure.Evaluate(f);
                if (flyIcon != null)
                {
                    flyIcon.transform.localScale = Vector3.one * fp;
                    var newAngle = Vector3.Lerp(Vector3.zero, toAngle, f);
                    flyIcon.transform.localEulerAngles = newAngle;
                }

            }, 1, flyTime);

            _tList.Add(t);
            t.OnComplete(() =>
            {
                _tList.Remove(t);
            });

            // Waits on the path tween, then kills the scale tween in case it is still running.
            while (end == false)
            {
                yield return null;
            }

            t.Kill(false);
            Destroy(flyIcon);
            PlayHit();
            _money += value;
            _addMoney += value;
            // The shown value is capped at the saved money, so landing icons cannot push it past
            // that amount.
            _money = Mathf.Min(_money, (int)Season4Data.Data.self.money);
            moneyTxt.text = _money.toKMBStr();
            addMoneyTxt.text = "+" + _addMoney.toKMBStr();
        }

        void PlayHit()
        {
            JalmeDex.Ex.fmod_play("", "event:/s4/collcet_token", default);
            moneyIcon.DOKill(false);
            moneyTxt.DOKill(false);


            moneyIcon.color = moneyHitColor;
            moneyTxt.color = moneyHitColor;

            moneyIcon.DOColor(moneyNormalColor, colorChangeTime);
            moneyTxt.DOColor(moneyNormalColor, colorChangeTime);

            PlayHitEffect();
        }
    }
}
