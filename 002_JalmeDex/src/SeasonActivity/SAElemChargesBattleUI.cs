/*
 * Drives the elemental-charges battle HUD: wave label, progress bar, countdown, special-skill
 * button with cooldown mask, special-wave hints, a pulsing shield-danger overlay and a monster
 * description panel. The owner calls Init with a callback that decides whether the skill fires,
 * then pushes values through the Set methods. The skill button is a small state machine on
 * _skillState. Presses are ignored in "cd", a true result from the callback moves it to "cd", and
 * RefreshSkill returns it to "normal". The exit prompt and the monster panel hold the game at a
 * near-zero time scale, so the tweens here run on unscaled time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;
using CommonCode;
using DG.Tweening;
using Rewired;

namespace SeasonActivity
{
    [Season2.Path("ui/SAElemChargesBattleUI", isOverlay: true, isFullScreen: true)]
    public class SAElemChargesBattleUI : Season2.AComCanvas<SAElemChargesBattleUI>
    {
        [SerializeField] private GameObject            _tRoot;
        [SerializeField] private Text                  _textWave;
        [SerializeField] private Image                 _progressBar;
        [SerializeField] private GameObject            _fxFull;
        [SerializeField] private Text                  _textTime;
        [SerializeField] private GameObject            _btnSkill;
        [SerializeField] private GameObject            _skillIcon;
        [SerializeField] private Image                 _skillMask;
        [SerializeField] private CustomUiState         _skillState;
        [SerializeField] private GameObject            _skillView;
        [SerializeField] private Animator              _aniSkillView;
        [SerializeField] private GameObject            _effSkillCd;
        [SerializeField] private Text                  _textCd;
        [SerializeField] private GameObject            _skillDescView;
        [SerializeField] private GameObject            _hintView;
        [SerializeField] private Animator              _hintAni;
        [SerializeField] private CustomUiState         _hintState;
        [SerializeField] private Image                 _shieldDangerTip;
        [SerializeField] private GameObject            _maxValFx;
        [SerializeField] private Text                  _txt_keyCode;
        [SerializeField] private GameObject            _monDescView;

        [SerializeField] private Text                  _energyValText;


        /// <summary>
        /// Supplied by Init; its return value alone decides whether a release of the skill button
        /// starts the cooldown.
        /// </summary>
        private Func<bool>                             _onSkill;
        private DG.Tweening.Tweener _tweenBar;
        private DG.Tweening.Tweener _tweenColor;
        public GameObject rMaxValFx => _maxValFx;

        public override void ui_destroy()
        {
            // Kills the bar tween and any scale tweens on the skill button before the canvas is
            // released, so no tween keeps writing to these objects afterwards.
            if (_tweenBar != null) {
                _tweenBar.Kill();
            }
            _btnSkill.transform.DOKill();

            Release();
        }

        private void OnEnable()
        {
            if (Glb<Ui_Battle>.hasInst) {
                // Special-skill input from the battle UI goes through the same release handler as
                // the on-screen button. Removing it in OnDisable keeps the subscription to one per
                // enable, and both sides run only when a battle UI instance exists.
                Glb<Ui_Battle>.Inst.onUseSpecialSkill += BtnUpSkill;
            }
        }

        private void OnDisable()
        {
            if (Glb<Ui_Battle>.hasInst) {
                Glb<Ui_Battle>.Inst.onUseSpecialSkill -= BtnUpSkill;
            }
        }

        public void Init(Func<bool> onSkill)
        {
            // Re-parents the canvas under the battle UI and stretches it to fill that parent,
            // using zero insets and then anchors from (0,0) to (1,1).
            if(Glb<Ui_Battle>.Inst.transform)
                    transform.SetParent(Glb<Ui_Battle>.Inst.transform);
            transform.localScale    = Vector3.one;
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
            var rt = (transform as RectTransform);
            rt.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, 0, 0);
            rt.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 0, 0);
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            _onSkill = onSkill;
            _fxFull.gameObject.SetActive(false);
            _skillIcon.gameObject.SetActive(false);
            _skillDescView.SetActive(false);
            // The label shows the name of the input element bound to the special-skill action in
            // the "Default" map.
            var keyCode = Shimmer.Singleton<PlayerInput>.I.Q(EInputAction.SpecialSkill)
                .GetActionElementMap("Default");
            _txt_keyCode.text = keyCode.elementIdentifierName;

            // First picks the "pc" or "mobile" id depending on whether the build is Steam, then
            // sets the "normal" skill id, in that order.
            _skillState.Change(Vals.Inst._versionType._curVersion == versionType.Steam?"pc":"mobile");
            _skillState.Change("normal");
            _textTime.textSet("");
            _skillMask.gameObject.SetActive(true);
            _hintView.gameObject.SetActive(false);
            _tRoot.gameObject.SetActive(true);
            _monDescView.gameObject.SetActive(false);

            // The tip starts fully transparent, and only SetShieldDangerTip(true) fades it in.
            var c = _shieldDangerTip.color;
            c.a = 0f;
            _shieldDangerTip.color = c;
        }
        
        public void SetWave(string msg)
        {
            _textWave.textSet(msg);
            _textWave.MyBestFit();
        }

        public void SetPValue(float value)
        {
            // Positive targets animate over 0.5 s of unscaled time, and each call kills the
            // previous tween so the latest target wins. For example, a fill of 0.2 followed by
            // SetPValue(0.6) slides to 0.6.
            if (value > 0)
            {
                if (_tweenBar != null)
                {
                    _tweenBar.Kill();
                }
                float curValue = _progressBar.fillAmount;
                // The getter returns the fill captured when this call was made, so that is where
                // the tween starts.
                _tweenBar = DOTween.To(() => curValue, (val) =>
                {
                    // The tween can outlive the canvas, and Unity's destroyed-object null
                    // comparison makes this check stop writes to a destroyed image.
                    if (this == null)
                        return;

                    // Values are clamped to the 0..1 fill range, so a target of 1.3 still shows a
                    // full bar.
                    _progressBar.fillAmount = CommonCode.Ex.min(CommonCode.Ex.max(val, 0f), 1f);
                }, value, 0.5f).SetUpdate(true);
            }
            else
            {
                // Zero or negative values snap at once, after stopping any tween so it cannot
                // overwrite the snap.
                if (_tweenBar != null)
                {
                    _tweenBar.Kill();
                }
                _progressBar.fillAmount = CommonCode.Ex.min(CommonCode.Ex.max(value, 0f), 1f);
            }
        }

        public void PlayFullEff()
        {
            // _fxFull is a hidden template, as Init hides it. Each call spawns a fresh active copy
            // beside it and keeps no reference to that copy.
            var fx = GameObject.Instantiate(_fxFull, _fxFull.transform.parent);
            fx.gameObject.SetActive(true);
        }

        public void SetTime(float time)
        {
            // 计算分钟
            int minute = (int)time / 60;
            // Seconds are truncated first. For example, 75.9 becomes 75, which is 1 minute 15
            // seconds and shows "01:15"; minutes above 99 print every digit.
            int second = (int)time % 60;

            var minuteStr = minute >= 10 ? minute.ToString() : $"0{minute.ToString()}";
            var secondStr = second >= 10 ? second.ToString() : $"0{second.ToString()}";

            // At ten seconds or less, the text turns red and its alpha tween is enabled; above
            // that, the tween is off and the text is white.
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

            _textTime.textSet($"{minuteStr}:{secondStr}");
            _textTime.MyBestFit();
        }

        public void SetSkillCD(float cdTime, float cdAmount)
        {
            // "#0.0" keeps one decimal and at least one integer digit, so 2.36 shows "2.4" and 0.4
            // shows "0.4".
            _textCd.textSet($"{cdTime:#0.0}");
            _skillMask.fillAmount = CommonCode.Ex.min(CommonCode.Ex.max(cdAmount, 0f), 1f);
        }

        public IEnumerator coShowSkillAni()
        {
            // Must be run as a coroutine. The sequence waits 1 s, plays show, holds for that
            // state's length plus 1.5 s, then plays hide and waits again. Only then does it reveal
            // the skill icon and play the shine sound. WaitForSeconds uses scaled time, so the
            // sequence stretches when time is slowed.
            yield return new WaitForSeconds(1f);
            _skillView.SetActive(true);
            _aniSkillView.Play("show", 0);
            var state = _aniSkillView.GetCurrentAnimatorStateInfo(0);
            yield return new WaitForSeconds(state.length);
            yield return new WaitForSeconds(1.5f);
            _aniSkillView.Play("hide", 0);
            state = _aniSkillView.GetCurrentAnimatorStateInfo(0);
            yield return new WaitForSeconds(state.length);
            _skillView.SetActive(false);
            _skillIcon.SetActive(true);
            JalmeDex.Ex.fmod_play("Marksman_Skill_Shine", "event:/s10/Marksman_Skill_Shine", new Vector3());
        }

        public void RefreshSkill()
        {
            // Returning to "normal" re-enables the presses that BtnDownSkill and BtnUpSkill ignore
            // while in "cd", and switches _effSkillCd on.
            _skillState.Change("normal");
            _effSkillCd.to(true);
        }

        public IEnumerator coSpecialWaveHint(string wavesType)
        {
            // wavesType is used as a _hintState id, so it must match one of that component's state
            // names.
            SetWavesType(wavesType);
            JalmeDex.Ex.fmod_play("Sumo_Marksman_Warning", "event:/s10/Sumo_Marksman_Warning", new Vector3());
            _hintView.gameObject.SetActive(true);
            _hintAni.Play("show", 0);
            var state = _hintAni.GetCurrentAnimatorStateInfo(0);
            yield return new WaitForSeconds(state.length);
            yield return new WaitForSeconds(0.5f);
            _hintAni.Play("New State", 0);
            _hintView.gameObject.SetActive(false);

        }

        public void SetWavesType(string wavesType)
        {
            _hintState.Change(wavesType);
        }

        public void showTRoot(bool isShow) {
            _tRoot.SetActive(isShow);
        }

        public void BtnDownSkill()
        {
            // No press-in feedback while the skill is cooling down.
            if (_skillState.rCurId == "cd")
            {
                return;
            }
            // Killing first stops a running scale tween, so the press-in and spring-back never run
            // together.
            _btnSkill.transform.DOKill();
            _btnSkill.transform.DOScale(Vector3.one * 0.8f, 0.2f).SetUpdate(true);
        }

        public void BtnUpSkill()
        {
            // The scale is restored before the cooldown check, so a pressed-in button always
            // springs back even when the release is ignored.
            _btnSkill.transform.DOKill();
            _btnSkill.transform.DOScale(Vector3.one, 0.2f).SetUpdate(true);

            if (_skillState.rCurId == "cd")
            {
                return;
            }

            // A null callback gives null, which is not true, so nothing happens. A false result
            // also leaves the state at "normal", and the player can try again.
            if (_onSkill?.Invoke() != true)
            {
                return;
            };
            _skillState.Change("cd");
            JalmeDex.Ex.fmod_play("skill_turnOn", "event:/skill/skill_turnOn", new Vector3());
        }

        public void BtnSkillDesc(bool isShow)
        {
            _skillDescView.SetActive(isShow);
        }

        public void BtnExInfo()
        {
            // Only opens inside the elemental-charges level; anywhere else the press is ignored.
            if ((Game_Level.rwInst as Game_Level_SAElemCharge) == null) return;
            Season2.AComCanvas<SALvInfoCanvas>.instance.Show(SABattleManager.Instance.rwMonData, "saMarksman_challengeRuleMsg");
        }
        
        public void BtnExit()
        {
            // No exit prompt while loading, or when the player is missing or dead.
            if (Game_Level.isInLoading()) {
                return;
            }

            if (Game_Level.rwInst == null || Game_Level.rwInst.rPlayer == null || Game_Level.rwInst.rPlayer.rIsAlive == false) {
                return;
            }
            
            // The battle is disabled and the time scale is set to 0.0001 rather than 0 while the
            // box is open. Both buttons restore the battle and a scale of 1, and confirm calls
            // Exit only after that restore.
            ComBattleUtil.EnableBattle(false);
            Time.timeScale = 0.0001f;
            Game_ExFunc.popMsgBox("hint", CommonCode.Ex.local("saMarksman_exitBattle"), "ok", false, () =>
            {
                ComBattleUtil.EnableBattle(true);
                Time.timeScale = 1;
                SABattleManager.Instance.Exit();
            }, () =>
            {
                ComBattleUtil.EnableBattle(true);
                Time.timeScale = 1;
            });
        }

        public void SetShieldDangerTip(bool isShow)
        {
            // Showing starts a fade loop that repeats, and hiding fades to transparent and ends
            // the loop.
            if (isShow)
            {
                SethieldDangerTipColor();
            }
            else
            {
                SethieldDangerTipColorEnd(false);
            }
        }
        /// <summary>
        /// Fades the alpha to 0.4 over one unscaled second, then hands off to the fade-out, which
        /// calls back here, so the two methods alternate until hidden.
        /// </summary>
        private void SethieldDangerTipColor()
        {
            if (this._tweenColor != null)
            {
                this._tweenColor.Kill();
            }
            Color c = this._shieldDangerTip.color;
            c.a = 0.4f;

            this._tweenColor = this._shieldDangerTip.DOColor(c, 1f).SetEase(Ease.Linear).SetUpdate(true).OnComplete(() => { this.SethieldDangerTipColorEnd(); });

        }

        /// <summary>
        /// Each step kills the previous colour tween, so only one fade runs. With isOnComplete
        /// false, the fade-out stops at alpha 0 without restarting, which is how
        /// SetShieldDangerTip(false) ends the pulse.
        /// </summary>
        private void SethieldDangerTipColorEnd(bool isOnComplete = true)
        {
            if (this._tweenColor != null)
            {
                this._tweenColor.Kill();
            }
            Color c = this._shieldDangerTip.color;
            c.a = 0f;
            this._tweenColor = this._shieldDangerTip.DOColor(c, 1f).SetEase(Ease.Linear).SetUpdate(true);
            if (isOnComplete)
            {
                this._tweenColor.OnComplete(() => { this.SethieldDangerTipColor(); });
            }
        }

        public void SetEnergyValText(string msg)
        {
            _energyValText.textSet(msg);
        }

        public void BtnShowMonDesc(bool isShow)
        {
            if (isShow)
            {
                // Registers the panel with Game_SaveLoad along with a callback that closes it
                // through this same method; closing removes the registration.
                Game_SaveLoad.addUIItem(_monDescView, () =>
                {
                    this.BtnShowMonDesc(false);
                });
            }
            else
            {
                Game_SaveLoad.removeUIItem(_monDescView);
            }
            _monDescView.SetActive(isShow);
            // The game is held near-frozen while the panel is open, and closing always sets the
            // time scale back to 1, whatever it was before.
            if (isShow)
            {
                Game_ExFunc.timeScaleSet(0.0001f);
            }
            else
            {
                Game_ExFunc.timeScaleSet(1f);
            }
        }
    }
}
