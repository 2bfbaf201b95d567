/*
 * Drives the in-battle HUD for the boss fight. It shows a countdown clock that starts a flash
 * animation once at ten seconds left, a damage score that counts up smoothly to each new total,
 * and a tier label that pops and spawns effects when a higher damage tier is reached. onInit
 * attaches the canvas under the battle UI and stretches it over it. Init resets score and tier
 * before a run, while ShowTime and ShowDamage are fed repeatedly during the fight. HideIfNotNull
 * removes the shared instance.
 */
using CommonCode;
using DG.Tweening;
using Season2;
using JalmeDex;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


namespace JalmeDex
{
    [Path("ui/Ui_NewYearBattleUI")]
    public class NewYearBattleUI : AComCanvas<NewYearBattleUI>
    {
        public Text damageValueTxt;
        public Text damageLvTxt;
        public Text timeTxt;

        public Animator timeAni;

        /// <summary>
        /// Highest tier index shown so far; -1 means none, and the value only rises until Init
        /// resets it.
        /// </summary>
        int _nowLvIndex;
        long _nowScore;

        /// <summary>
        /// Value currently displayed, which trails _nowScore while the count-up runs.
        /// </summary>
        long _nowShowScore;
        Coroutine _showCor;
        /// <summary>
        /// Makes the flash animation start only once per Init or enable.
        /// </summary>
        bool _timeHasFlash;
        protected override void onInit()
        {
            transform.SetParent(Glb<Ui_Battle>.Inst.transform);
            transform.localScale = Vector3.one;
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;

            // Stretches the rect over the parent's full area: anchors at 0 and 1 with zero insets.
            var self = this.transform as RectTransform;
            self.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, 0, 0);
            self.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 0, 0);

            self.anchorMin = Vector2.zero;
            self.anchorMax = Vector2.one;
        }
        private void OnEnable()
        {
            _timeHasFlash = false;
        }
        public void Init()
        {
            _timeHasFlash = false;
            timeAni.Play("idle");
            damageValueTxt.text = "0";
            damageLvTxt.text = "";
            _nowShowScore = 0;
            _nowScore = 0;
            _nowLvIndex = -1;
        }
        public void ShowTime(float leftTime)
        {
            // Fractions of a second are dropped, so 75.8 s shows as 01:15.
            int totalSec = (int)leftTime;
            int min = totalSec / 60;
            int sec = totalSec % 60;
            var format = "{0:00}:{1:00}";
            timeTxt.text = string.Format(format, min, sec);

            if (!_timeHasFlash && leftTime <= 10)
            {
                _timeHasFlash = true;
                timeAni.Play("flash");
            }
        }
        /// <summary>
        /// Interpolates linearly from the shown value to the target over 0.5 s of scaled game time,
        /// then snaps to the exact target. Going from 1000 to 3000, at t = 0.25 the text shows
        /// 2000.
        /// </summary>
        IEnumerator DoShowDamage()
        {
            float t = 0;
            var offValue = _nowScore - _nowShowScore;
            var fromValue = _nowShowScore;
            while (true)
            {
                t += Time.deltaTime;
                if (t > .5f)
                {
                    break;
                }
                var value = (offValue * t / .5f);
                _nowShowScore = (long)(fromValue + value);
                var str = Vals_GameActivity.Inst.rDamageActivitiesCfg.GetScoreStr(_nowShowScore);
                damageValueTxt.text = str;
                yield return null;
            }
            _nowShowScore = _nowScore;
            var lastStr = Vals_GameActivity.Inst.rDamageActivitiesCfg.GetScoreStr(_nowShowScore);
            damageValueTxt.text = lastStr;
        }
        public void ShowDamage(long damage)
        {
            // Finds the last tier whose threshold the damage meets, or -1 if none.
            int lvIndex = -1;
            for (int i = 0; i < Vals_GameActivity.Inst.newYearCfg._damageCfg.Length; i++)
            {
                var cfg = Vals_GameActivity.Inst.newYearCfg._damageCfg[i];
                if (damage >= cfg._damageCondition)
                {
                    lvIndex = i;
                }
            }
            // Tier text and effects change only when the tier index rises, so a later lower value
            // never downgrades the label.
            if (_nowLvIndex < lvIndex)
            {
                _nowLvIndex = lvIndex;
                if (lvIndex >= 0)
                {
                    var cfg = Vals_GameActivity.Inst.newYearCfg._damageCfg[lvIndex];
                    damageLvTxt.textSetLocal(cfg._languageID);
                    damageLvTxt.transform.DOKill();
                    // The label starts at 1.7× scale and bounces back to normal over 0.5 s; DOKill
                    // first stops any earlier pop still running.
                    damageLvTxt.transform.localScale = new Vector3(1.7f, 1.7f, 1);
                    damageLvTxt.transform.DOScale(Vector3.one, .5f).SetEase(Ease.OutBounce);
                    Ex.fmod_eventPlay("", "UI/event_snowman_judge");
                    CommonCode.Ex.delayCallAbsLite(.2f, () =>
                    {
                        GameObject.Instantiate(Vals_GameActivity.Inst.rDamageActivitiesCfg._fxChristmas_S.loaded, damageLvTxt.transform);
                    });

                    var fxWin = Vals_GameActivity.Inst.rDamageActivitiesCfg._fxChristmas_win.loaded;
                    // The win effect is placed at the boss only when the current level is the
                    // new-year level and has a boss.
                    var level = Game_Level.rwInst as Game_Level_ActivityNewYear;
                    if (level != null)
                    {
                        if (level.boss != null)
                        {
                            var fx = GameObject.Instantiate(fxWin);
                            fx.transform.position = level.boss.transform.position;
                        }
                    }
                }
                else
                {
                    damageLvTxt.text = "";
                }
            }
            _nowScore = damage;
            // A running count-up is stopped so the new one starts from the value currently shown.
            // While the object is inactive no coroutine starts, and the target is stored without
            // updating the text.
            if (_showCor != null)
            {
                StopCoroutine(_showCor);
            }
            if (gameObject.activeInHierarchy)
            {
                _showCor = StartCoroutine(DoShowDamage());
            }
        }
        public void Show()
        {
            gameObject.SetActive(true);
        }
        public void Hide()
        {
            gameObject.SetActive(false);
        }
        public static void HideIfNotNull()
        {
            // Destroys the shared instance and clears the static reference, so the canvas no
            // longer counts as existing.
            if (AComCanvas<NewYearBattleUI>._instance != null)
            {
                GameObject.Destroy(AComCanvas<NewYearBattleUI>._instance.gameObject);
                AComCanvas<NewYearBattleUI>._instance = null;
            }
        }
    }

}
