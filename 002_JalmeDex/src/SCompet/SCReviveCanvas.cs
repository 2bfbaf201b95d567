/*
 * Runs the revive prompt after a death in endless mode. Show resets the views, shows the revive
 * cost for the current difficulty and starts coShow. coShow waits in real time, nearly freezes the
 * game, plays the "rc2" entrance and then loops "xh2" with the buttons shown. Reviving pays with
 * bag money. If money is short, it offers to pay the shortfall in gems, and if gems are short too
 * it opens the shop and re-runs Show when the shop closes. Each exit plays "tc2" before the
 * callback runs. Update drives the skeleton with unscaled time.
 */
using CommonCode;
using Season2;
using JalmeDex;
using Spine;
using Spine.Unity;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Ex = CommonCode.Ex;

namespace SCompet
{
    [Path("Canvas_SCompet/SCReviveCanvas", true, true)]
    public class SCReviveCanvas : AComCanvas<SCReviveCanvas>
    {
        public Text moneyCostTxt;
        public Text desTxt;
        [SerializeField]
        private GameObject _view;
        [SerializeField]
        private GameObject _shadow;
        [SerializeField]
        private SkeletonAnimation _ani;
        /// <summary>
        /// Both callbacks are kept for the shop round trip, whose close handler calls Show again
        /// with them.
        /// </summary>
        System.Action _onRevive;
        System.Action _onGiveUp;

        void OnDestroy()
        {
        }

        public IEnumerator coShow(float waitTime)
        {
            yield return new WaitForSecondsRealtime(waitTime);
            // The time scale is lowered only after the wait, so the game keeps running for
            // waitTime first.
            Game_ExFunc.timeScaleSet(0.000001f);
            _ani.gameObject.SetActive(true);
            _shadow.SetActive(true);
            // The buttons appear only once the entrance animation completes.
            _ani.state.SetAnimation(0, "rc2", false).Complete += (e) =>
            {
                _view.SetActive(true);
                _ani.state.SetAnimation(0, "xh2", true);
            };
        }

        public void Show(System.Action onRevive, System.Action onGiveUp, float waitTime)
        {
            this.gameObject.SetActive(true);
            _shadow.SetActive(false);
            _view.SetActive(false);
            _onRevive = onRevive;
            _onGiveUp = onGiveUp;
            _ani.gameObject.SetActive(false);
            // Clearing the tracks makes a repeated Show, such as after the shop closes, start the
            // entrance from the beginning.
            _ani.state.ClearTracks();
            Ex.textSetLocal(desTxt, "sc_ui_revive_money_des", LangPack.rFontL);
            int reviveMoneyCost = SingletonConfig<SCEndlessConfig>.instance.data._normal._reviveMoneyCost;
            // Hard mode replaces the normal-mode cost; every other mode uses the normal cost.
            if (SCBattleManager.difficultyMode == SCDifficultyMode.Hard)
            {
                reviveMoneyCost = SingletonConfig<SCEndlessConfig>.instance.data._hard._reviveMoneyCost;
            }
            Ex.textSet(moneyCostTxt, reviveMoneyCost.ToString(), null);
            this.StartCoroutine(coShow(waitTime));
        }

        public void Show(System.Action onRevive,System.Action onGiveUp)
        {
            this.gameObject.SetActive(true);
            Show(onRevive, onGiveUp, 1.5f);
        }

        void Hide()
        {
            // Exits through here destroy the canvas; the shop path instead only deactivates it so
            // it can be shown again.
            GameObject.Destroy(this.gameObject);
        }

        public void ui_btnRevive()
        {
            var difData = SCData.Data.endlessData.GetDifModeData(SCBattleManager.difficultyMode);
            int reviveMoneyCost = SingletonConfig<SCEndlessConfig>.instance.data._normal._reviveMoneyCost;
            if (SCBattleManager.difficultyMode == SCDifficultyMode.Hard)
            {
                reviveMoneyCost = SingletonConfig<SCEndlessConfig>.instance.data._hard._reviveMoneyCost;
            }

            // Money is spent only when it covers the whole cost; otherwise the shortfall is priced
            // in gems.
            if (reviveMoneyCost > difData.money)
            {
                int needMoney = reviveMoneyCost - difData.money;
                var buyCount = SCData.Data.endlessData.GetTodayBuyMoneyCount();
                var unitCost = SingletonConfig<SCEndlessConfig>.instance.data.GetBuyMoneyCost(buyCount);
                var buyCountPerCost = (int)SingletonConfig<SCEndlessConfig>.instance.data._moneyNumPerBuy;

                // Gems per unit of money times the shortfall, rounded up. Example: 10 gems per
                // 50-money purchase and a shortfall of 23 gives 10/50*23 = 4.6, so 5 gems.
                int needGem = Mathf.CeilToInt(unitCost / (float)buyCountPerCost * needMoney);
                var content = Ex.local("sc_ui_revice_needGemDes");
                content = string.Format(content, needGem);

                Game_ExFunc.popMsgBox("hint", content, "ok", false, () =>
                {
                    // The dialog callback hands the computed gem price to OnSureUseGem, which
                    // checks the player's gems.
                    this.OnSureUseGem(needGem);
                }, null, 0, 0, 1, null, false);
            }
            else
            {

                SCEndlessDao.AddMoney(SCBattleManager.difficultyMode, -reviveMoneyCost);
                _view.SetActive(false);
                // Time is restored before the exit animation here, while the give-up path restores
                // it only when the animation ends.
                Game_ExFunc.timeScaleSet(1.0f);
                _ani.state.SetAnimation(0, "tc2", false).Complete += (e) =>
                {
                    _onRevive?.Invoke();
                    Hide();
                };
            }
        }

        void OnSureUseGem(int needGem)
        {
            if (needGem <= Game_SaveLoad.rwGem)
            {
                Game_SaveLoad.rwGem -= needGem;
                // The gems buy exactly the shortfall, so all money is consumed. Example: cost 30
                // with 7 money leaves 7 + 23 - 30 = 0.
                SCData.Data.endlessData.GetDifModeData(SCBattleManager.difficultyMode).money = 0;
                _view.SetActive(false);
                Game_ExFunc.timeScaleSet(1.0f);
                _ani.state.SetAnimation(0, "tc2", false).Complete += (e) =>
                {
                    _onRevive?.Invoke();
                    Hide();
                };
            }
            else
            {
                // The time scale is left low, and the canvas is only deactivated, so the shop
                // close handler can call Show on it again.
                _view.SetActive(false);
                _ani.state.SetAnimation(0, "tc2", false).Complete += (e) =>
                {
                    base.gameObject.SetActive(false);
                };
                //弹出商店

                var shop = Glb.glbInst(Vals.Inst._ui_refs._uiShop.loaded).GetComponent<Ui_Shop>();
                Glb<Ui_Shop>.Inst = shop;
                // Asks the shop to open tab 1. DontRequireReceiver avoids an error when no
                // component handles changeTab.
                shop.gameObject.SendMessage("changeTab", 1, SendMessageOptions.DontRequireReceiver);
                if (Glb<Ui_Battle>.hasInst)
                {
                    Glb<Ui_Battle>.Inst.gameObject.SetActive(false);
                }
                
                shop.onCloseEvent = () => {
                    // A wait of 0 shows the prompt again at once, and pressing revive then
                    // rechecks money against any gems bought.
                    this.Show(_onRevive, _onGiveUp,0);
                };
            }
        }

        public void ui_btnGiveUp()
        {
            _view.SetActive(false);
            _ani.state.SetAnimation(0, "tc2", false).Complete += (e) =>
            {
                Game_ExFunc.timeScaleSet(1f);
                _onGiveUp?.Invoke();
                Hide();
            };
        }

        public void Update()
        {
            // The skeleton advances with unscaled time because the time scale stays near zero
            // while the prompt is open.
            _ani.Update(Time.unscaledDeltaTime);
        }


    }
}
