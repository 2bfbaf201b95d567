/*
 * Sumo battle HUD canvas that shows the wave number, the remaining time, a progress bar and a
 * shield-danger warning, with buttons for rule info and for leaving. Init attaches it under the
 * battle UI and resets every display. Other code then pushes values through SetWave, SetTime and
 * SetPValue and starts the ShowAddTime and coSpecialWaveHint coroutines. Its tweens run on
 * unscaled time, so they keep moving while BtnExit slows time during the confirm box.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using DG.Tweening;
using Season2;
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using static JalmeDex.Ex;

namespace SeasonActivity
{
    [Path("ui/SASumoBattleUI", true, true)]
    public class SASumoBattleUI : AComCanvas<SASumoBattleUI>
    {
        [SerializeField] Text _textWave;
        [SerializeField] Text _textTime;
        [SerializeField] Text _textAddTime;
        [SerializeField] Animator _aniAddTime;
        [SerializeField] Transform _addTime;
        [SerializeField] GameObject _tRoot;
        [SerializeField] Image _progressBar;
        [SerializeField] Image _shieldDangerTip;
        [SerializeField] RefGameObject _refEffTip;
        [SerializeField] GameObject _fxFull; // 填满进度条的时候的特效
        [SerializeField] GameObject _hintView;
        [SerializeField] Animator _hintAni;
        [SerializeField] CustomUiState _hintState;
        
        Tweener _tween;
        Game_Fx_Par _effTip;

        public override void ui_destroy()
        {
            // The color tween can loop forever through its OnComplete callbacks, so it is killed
            // before the canvas is released.
            if (_tweenColor != null) _tweenColor.Kill();
            AComCanvas<SASumoBattleUI>.Release();
        }
        public void Init()
        {
            _fxFull.gameObject.SetActive(false);
            if (Glb<Ui_Battle>.Inst.transform)
            {
                // Parents the canvas under the battle UI, then stretches it to the parent's full
                // rect with zero offset.
                this.transform.SetParent(Glb<Ui_Battle>.Inst.transform);
            }
            transform.localScale = Vector3.one;
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;

            RectTransform rectTransform = this.transform as RectTransform;
            rectTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, 0, 0);
            rectTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 0, 0);

            rectTransform.anchorMin = Vector2.zero;
            rectTransform.anchorMax = Vector2.one;



            SetWave(1);
            SetPValue(0);
            var tempColor= _shieldDangerTip.color;
            // Starts with the danger overlay fully transparent.
            tempColor.a = 0;
            _shieldDangerTip.color = tempColor;
            gameObject.SetActive(true);
            _addTime.gameObject.SetActive(false);
            _hintView.gameObject.SetActive(false);
        }

        public void SetWave(int wave)
        {
            _textWave.textSet(wave.ToString());
            _textWave.MyBestFit();
        }

        public void SetPValue(float value)
        {
            // Positive values animate from the current fill over 0.5 s of unscaled time, while
            // zero or negative values snap at once. Either way the fill is clamped to 0..1, and
            // any running tween is killed first so that two tweens never drive the bar together.
            if (value > 0)
            {
                if (_tween != null) _tween.Kill();
                float curValue = _progressBar.fillAmount;
                _tween = DOTween.To(() => curValue, val =>
                {
                    // Unity's null check stops a tween that outlives this destroyed canvas from
                    // touching its bar.
                    if (this==null)
                    {
                        return;
                    }
                    _progressBar.fillAmount = min(max(val, 0), 1);
                }, value, 0.5f).SetUpdate(true);
            }
            else
            {
                if (_tween != null) _tween.Kill();
                _progressBar.fillAmount = min(max(value, 0), 1);
            }
        }

        public void PlayFullEff()
        {
            // Each call spawns a fresh copy of the template, which itself stays inactive.
            var eff = Object.Instantiate(_fxFull, _fxFull.transform.parent);
            eff.gameObject.SetActive(true);
        }

        public void SetTime(float time)
        {
            // The cast binds before the division, so 75.9 becomes 75, giving 1 minute and 15
            // seconds, shown as 01:15.
            int tmin = (int) time / 60;
            int tseco = (int) time % 60;
            string min = tmin >= 10 ? tmin.ToString() : "0" + tmin.ToString();
            string seco = tseco >= 10 ? tseco.ToString() : "0" + tseco.ToString();
            // At ten seconds or less the text turns red and its alpha tween is enabled.
            if (time <= 10)
            {
                _textTime.GetComponent<TweenAlpha_uGui>().enabled = true;
                _textTime.color = Color.red;
            }
            else
            {
                _textTime.GetComponent<TweenAlpha_uGui>().enabled = false;
                _textTime.color = Color.white;
            }

            _textTime.textSet(min + ":" + seco);
            _textTime.MyBestFit();
        }

        public void showTRoot(bool isShow)
        {
            _tRoot.SetActive(isShow);
        }

        public IEnumerator ShowAddTime(float time, float addTime)
        {
            _addTime.gameObject.SetActive(true);
            _textAddTime.textSet(string.Format("{0}{1}", addTime, local("ui_second")));
            _aniAddTime.Play("Show");
            var info = _aniAddTime.GetCurrentAnimatorStateInfo(0);
            // Waits the animation length minus 0.3 s before showing the new total of time plus
            // addTime.
            yield return new WaitForSeconds(info.length - 0.3f);
            SetTime(time + addTime);
            _addTime.gameObject.SetActive(false);
        }

        public void SetShieldDangerTip(bool isShow)
        {
            if (isShow)
            {
                // Showing starts a fade up to alpha 0.4 that hands off to a fade back to 0, and
                // then up again, each over _playerDeadTime seconds. Hiding runs a single fade to 0
                // with no hand-off, which ends the loop.
                SethieldDangerTipColor();
            }
            else
            {
                SethieldDangerTipColorEnd(false);
            }

            // The effect is spawned only when none is held, and end is called on it when the tip
            // is hidden.
            if (isShow && _effTip == null)
            {
                _effTip = GameObject.Instantiate(_refEffTip.loaded, _shieldDangerTip.transform.parent)
                    .GetComponent<Game_Fx_Par>();
            }
            else if (!isShow && _effTip != null)
            {
                _effTip.end();
            }
        }

        Tweener _tweenColor;

        private void SethieldDangerTipColor()
        {
            if (_tweenColor != null) _tweenColor.Kill();
            var targetCulor = _shieldDangerTip.color;
            targetCulor.a = 0.4f;
            _tweenColor = _shieldDangerTip.DOColor(targetCulor, SingletonConfig<SABattleConfig_Sumo>.instance._data._timeInfo._playerDeadTime)
                .SetEase(Ease.Linear)
                .SetUpdate(true)
                .OnComplete(() => { SethieldDangerTipColorEnd(); });
        }

        private void SethieldDangerTipColorEnd(bool isOnComplete = true)
        {
            if (_tweenColor != null) _tweenColor.Kill();
            var targetCulor = _shieldDangerTip.color;
            targetCulor.a = 0;
            _tweenColor = _shieldDangerTip.DOColor(targetCulor, SingletonConfig<SABattleConfig_Sumo>.instance._data._timeInfo._playerDeadTime)
                .SetEase(Ease.Linear)
                .SetUpdate(true);
            if (isOnComplete)
            {
                _tweenColor.OnComplete(() => { SethieldDangerTipColor(); });
            }
        }

        public IEnumerator coSpecialWaveHint(eSAWavesType_Sumo wavesType)
        {
            SetWavesType(wavesType);
            JalmeDex.Ex.fmod_play("Sumo_Marksman_Warning", "event:/s10/Sumo_Marksman_Warning");
            _hintView.gameObject.SetActive(true);
            _hintAni.Play("show");
            var info = _hintAni.GetCurrentAnimatorStateInfo(0);
            // The hint stays up for the animation length plus half a second; then the animator is
            // reset and the view is hidden.
            yield return new WaitForSeconds(info.length);
            yield return new WaitForSeconds(0.5f);
            _hintAni.Play("New State");
            _hintView.gameObject.SetActive(false);
        }

        public void SetWavesType(eSAWavesType_Sumo wavesType)
        {
            _hintState.Change(wavesType.ToString());
        }

        public void BtnExInfo()
        {
            // Rule info opens only inside the sumo level.
            if (Game_Level.rwInst as Game_Level_SASumo==null) return; //明确只能在路数关卡里面有这种问号的规则说明
            AComCanvas<SALvInfoCanvas>.instance.Show(SingletonUnity<SABattleManager>.Instance.rwMonData, "saSumo_challengeRuleMsg");
        }

        public void BtnExit()
        {
            // Ignored while loading, or when the player is missing or dead.
            if (Game_Level.isInLoading())
            {
                return;
            }
            if (Game_Level.rwInst == null || Game_Level.rwInst.rPlayer == null || !Game_Level.rwInst.rPlayer.rIsAlive)
            {
                return;
            }
            ComBattleUtil.EnableBattle(false);
            // A near-zero time scale pauses the fight while the box is open. Both buttons restore
            // normal speed and re-enable the battle, and only OK calls Exit.
            Time.timeScale = 0.0001f;
            Game_ExFunc.popMsgBox("hint", local("saSumo_exitBattleSumo"), btnText: "ok", noCancelBtn: false, onOk: () =>
            {
                ComBattleUtil.EnableBattle(true);
                Time.timeScale = 1f;
                SingletonUnity<SABattleManager>.Instance.Exit();
            }, onCancel: () =>
            {
                ComBattleUtil.EnableBattle(true);
                Time.timeScale = 1f;
            }, btnOkTime: 0, alignment: TextAnchor.UpperLeft, mode: 1);
        }
    }
}
