/*
 * Shows the revive prompt after a death. Show resets the panel, stores the revive and give-up
 * callbacks, and starts coShow. After 1.5 real seconds, coShow nearly freezes game time and shows
 * either a gem price or a free label depending on rwFreeRevive. It then plays the Spine intro
 * "rc2" and loops "xh2" once the buttons are visible. Each revive and give-up path hides the
 * buttons, restores the time scale and plays "tc2", and only when that clip completes does it
 * invoke the stored callback. Update advances the Spine animation with unscaled time so it keeps
 * moving while the game clock is nearly stopped.
 */
using System;
using System.Collections;
using CommonCode;
using Season4;
using JalmeDex.Ads;
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_Revive : Ui_Generic
    {
        [SerializeField] private GameObject _view;
        [SerializeField] private GameObject _shadow;
        [SerializeField] private Text _textCost;
        [SerializeField] private Text _textDesc;
        [SerializeField] private SkeletonAnimation _ani;
        [SerializeField] private Image _gem;
        [SerializeField] private GameObject _freeText;
        [SerializeField] private GameObject _normalReBtn;
        [SerializeField] private GameObject _forceReBtn;
        [SerializeField] private Ui_RewardedAdHandle _btnAdsHandle;
        
        /// <summary>
        /// Show supplies both callbacks, and they run only after the "tc2" exit clip completes.
        /// </summary>
        private Action _onRevive;
        private Action _onGiveUp;

        private void OnDestroy()
        {
        }

        public IEnumerator coShow()
        {
            // A realtime wait, so the delay does not depend on the game's time scale.
            yield return new WaitForSecondsRealtime(1.5f);

            Game_ExFunc.timeScaleSet(0.000001f);
            _ani.gameObject.SetActive(true);
            _shadow.SetActive(true);

            _normalReBtn.SetActive(true);
            _forceReBtn.SetActive(false);

            // A count of 0 or below shows the gem price; any positive count shows the free revive
            // text instead.
            if (Game_SaveLoad.rwFreeRevive <= 0)
            {
                _gem.gameObject.SetActive(true);   
                _freeText.SetActive(false);
                _textDesc.textSetLocal("ui_revive_desc", LangPack.rFontL);
                _textCost.textSet(Vals.Inst._exVals._reviveConsumeGem.ToString());
            }
            else
            {
                _gem.gameObject.SetActive(false);
                _textDesc.textSetLocal("ui_freeRevive_desc", LangPack.rFontL);
                _freeText.SetActive(true);
            }

            // The buttons stay hidden until the intro clip completes.
            _ani.state.SetAnimation(0, "rc2", false).Complete += (e) =>
            {
                _view.SetActive(true);
                _ani.state.SetAnimation(0, "xh2", true);
            };
        }

        public void Show(Action onRevive, Action onGiveUp)
        {
            // Builds whose version type is None hide the rewarded-ad button.
            if (Vals_Version.Inst._versionType._curVersion == versionType.None)
            {
                Shimmer.Helper.SetActive(_btnAdsHandle, false);
            }
            _shadow.SetActive(false);
            _view.SetActive(false);
            _onRevive = onRevive;
            _onGiveUp = onGiveUp;
            _ani.gameObject.SetActive(false);
            // Clearing the tracks makes a reused panel restart from its intro.
            _ani.state.ClearTracks();

            // A finished rewarded ad routes to ui_btnAdsRevive.
            _btnAdsHandle._onFinish = ui_btnAdsRevive;
            StartCoroutine(coShow());

            Shimmer.Singleton<Shimmer.UIManager>.I.Close<UITips>();
        }

        public void ui_btnRevive()
        {
            _view.SetActive(false);
            Game_ExFunc.timeScaleSet();
            _ani.state.SetAnimation(0, "tc2", false).Complete += (e) => { _onRevive?.Invoke(); };
        }
        
        public void ui_btnAdsRevive()
        {
            _view.SetActive(false);
            Game_ExFunc.timeScaleSet();
            _ani.state.SetAnimation(0, "tc2", false).Complete += (e) =>
            {
                // The counter rises after an ad revive, and coShow shows the free revive option
                // whenever it is positive.
                Game_SaveLoad.rwFreeRevive++;
                _onRevive?.Invoke(); 
            };
        }

        public void ui_btnfreeRevive()
        {
            _view.SetActive(false);
            Game_ExFunc.timeScaleSet();
            _ani.state.SetAnimation(0, "tc2", false).Complete += (e) => { _onRevive?.Invoke(); };
        }

        /// <summary>
        /// In a multi-battle, or in an endless level with rwEndlessMultipleNum above 0, a message
        /// box must be confirmed first. The give-up callback runs after the exit clip, and then the
        /// panel destroys itself.
        /// </summary>
        public void ui_btnGiveUp()
        {
            Action onGiveUp = () =>
            {
                _view.SetActive(false);
                _ani.state.SetAnimation(0, "tc2", false).Complete += (e) =>
                {
                    Game_ExFunc.timeScaleSet();
                    _onGiveUp?.Invoke();
                    CommonCode.Ex_GameObject.safeDestory(gameObject);
                }; 
            };
            
            if (S4BattleManager.IsInMulBattle())
            {
                Game_ExFunc.popMsgBox("hint", "ui_hint_s4ReviveMultipleEndlessLevel", "ok", false, () =>
                {
                    Game_ExFunc.timeScaleSet();
                    onGiveUp();
                });
                return;
            }
            
            if (Game_SaveLoad.rwEndlessMultipleNum > 0 && Check.isInEndlessLevel)
            {
                Game_ExFunc.popMsgBox("hint", "ui_hint_reviveMultipleEndlessLevel", "ok", false, () =>
                {
                    Game_ExFunc.timeScaleSet();
                    onGiveUp();
                });
                return;
            }
            
            onGiveUp();
        }

        /// <summary>
        /// Hides the prompt and polls each frame until no Ui_Shop instance exists, then freezes
        /// time again and replays the intro.
        /// </summary>
        public IEnumerator WaitShop()
        {
            _ani.state.ClearTracks();
            _shadow.SetActive(false);
            _ani.gameObject.SetActive(false);
            _view.SetActive(false);
            while (Glb<Ui_Shop>.hasInst)
            {
                yield return null;
            }

            Game_ExFunc.timeScaleSet(0.000001f);
            _shadow.SetActive(true);
            _ani.gameObject.SetActive(true);
            _ani.state.ClearTracks();
            _ani.state.SetAnimation(0, "rc2", false).Complete += (e) =>
            {
                _view.SetActive(true);
                _ani.state.SetAnimation(0, "xh2", true);
            };
        }

        public void Update()
        {
            // The Spine animation is advanced here with unscaled delta time rather than the game
            // clock.
            _ani.Update(Time.unscaledDeltaTime);
        }
    }
}
