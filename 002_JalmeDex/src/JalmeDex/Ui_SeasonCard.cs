/*
 * Hosts the season pass window. On init it nearly stops game time, hides every sub-view and shows
 * the main view, registers itself as the global instance, and clears the feature's new-unlock
 * flag. The other sub-views open and close through the Show methods. ui_destroy removes the global
 * registration and, when this is the last UI over an existing battle UI, restores time, music and
 * the battle UI.
 */
using System;
using System.Collections.Generic;
using CommonCode;
using DG.Tweening;
using JalmeDex;
using UnityEngine;

namespace JalmeDex
{
    public class Ui_SeasonCard : Ui_Generic_ex
    {
        public static Ui_SeasonCard Inst { get { return Glb<Ui_SeasonCard>.Inst; } }
        [SerializeField] private GameObject _mainView;
        [SerializeField] private GameObject _buyExpView;
        [SerializeField] private Ui_SeasonCard_OptionalView _optionalView;
        [SerializeField] private Ui_SeasonCard_AwardView _awardView;
        [SerializeField] private GameObject _ruleView;
        protected GameObject _curView;

        private void OnEnable()
        {
        }

        protected override void onInit()
        {
            base.onInit();
            Game_ExFunc.timeScaleSet(0.000001f);
            DOTween.timeScale = 1.0f;
            _mainView.gameObject.SetActive(false);
            _buyExpView.gameObject.SetActive(false);
            _optionalView.gameObject.SetActive(false);
            _awardView.gameObject.SetActive(false);
            _ruleView.gameObject.SetActive(false);
            ShowMainView();
            Glb<Ui_SeasonCard>.Inst = this;
            Game_SaveLoad.SetFunctionNewUnlockState(eMenuFunctionType.seasonCard.ToString(), false);
        }

        public override void ui_destroy()
        {
            Glb<Ui_SeasonCard>.Inst = null;
            base.ui_destroy();
            GC.Collect(); //立即回收内存
            Game_ExFunc.closeAllDesc();
            // Time scale, music volume, loot timing and the battle UI are restored only when this
            // window was the last UI open and a battle UI exists; otherwise they are left as they
            // are.
            if (Game_SaveLoad.IsLastUI(this.gameObject) && Glb<Ui_Battle>.hasInst)
            {
                Game_ExFunc.timeScaleSet(1.0f);
                Ex.fmod_volume(@"bgm", 1.0f);
                DOTween.timeScale = 1.0f;
                Game_GlbRtData._gStopLootTimeCost = false;
                Glb<Ui_Battle>.Inst.gameObject.to(true);
                Glb<Ui_Battle>.Inst.slowUpdate();
            }
        }

        public void ShowMainView()
        {
            ShowView(_mainView);
        }

        public void ShowBuyExpView(bool isShow)
        {
            //升级经验满级后，id不显示，进入之前已经打开的则关闭
            if (SeasonCardSave.Data._awardData._lv >= SingletonConfig<SeasonCardConfig>.instance.rData._awardData._maxLv) isShow = false;
            Game_ExFunc.closeAllDesc();
            _buyExpView.SetActive(isShow);
        }


        public void ShowOptionalView(CompositeItemData[] itemData, int num, Action<List<CompositeItemData>> onOk,
            Action onCancel, int index = -1, int indeTtotal = -1)
        {
            _optionalView.Init(itemData, num, onOk, onCancel, index, indeTtotal);
        }

        public void ShowAwardView(List<CompositeItemData> items, List<CompositeItemData> unlockItems,
            List<SeasonCardAwardItem> unlockGift)
        {
            _awardView.Show(items, unlockItems, unlockGift);
        }

        public void ShowRuleView(bool isShow)
        {
            Game_ExFunc.closeAllDesc();
            _ruleView.SetActive(isShow);
        }

        /// <summary>
        /// Only the main view goes through here, hiding the previously current view first; the
        /// other sub-views toggle on their own and do not replace _curView.
        /// </summary>
        protected void ShowView(GameObject view)
        {
            if (_curView)
                _curView.gameObject.SetActive(false);
            view.gameObject.SetActive(true);
            _curView = view;
        }

        /// <summary>
        /// Closes this window first, then calls the battle UI's ui_btnShop with 2.
        /// </summary>
        public void SkipOldSeasonCard()
        {
            ui_destroy();
            Glb<Ui_Battle>.Inst.ui_btnShop(2);
        }
    }
}
