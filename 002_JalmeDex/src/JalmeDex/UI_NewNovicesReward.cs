/*
 * Drives a two-column reward screen, a free column and a paid column, where each column browses a
 * list of reward sets from Vals_NovicesReward with left and right arrows. Init reads both config
 * arrays, restores each column's saved selection, starts a muted preview video and fills item rows
 * through RefreshView, which reuses clones of a template row. The arrow handlers, btnBuy and the
 * description pop-ups all work on the shared _curFreeSelIndex and _curPaySelIndex. Game time is
 * nearly stopped from onInit until ui_destroy, which also removes the gift entry once the shown
 * free set is fully claimed, and the shown paid set too if it was bought.
 */
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using CommonCode;
using DataNet;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace JalmeDex
{
    public class UI_NewNovicesReward : Ui_Generic_ex
    {
        /// <summary>
        /// Clips matched by name in PlayVideo against each config's _videoName.
        /// </summary>
        public VideoPack[] _videoClip;

        [SerializeField]
        private VideoPlayer _freeVideo;

        [SerializeField]
        private VideoPlayer _payVideo;

        [SerializeField]
        private Text _freeTitle;

        [SerializeField]
        private Text _payTitle;

        /// <summary>
        /// Template row that stays hidden; RefreshView clones it into _freeItemList as needed.
        /// </summary>
        [SerializeField]
        private UI_NovicesRewardItem _freeItem;

        /// <summary>
        /// Template row for the paid column, cloned into _payItemList the same way.
        /// </summary>
        [SerializeField]
        private UI_NovicesRewardItem _payItem;

        [SerializeField]
        private GameObject _btnBuy;

        [SerializeField]
        private Image _freeLeftBtn;

        [SerializeField]
        private Image _freeRightBtn;

        [SerializeField]
        private Image _payLeftBtn;

        [SerializeField]
        private Image _payRightBtn;

        /// <summary>
        /// Arrow tints: index 1 marks an arrow that can go no further, and index 0 restores the
        /// normal look.
        /// </summary>
        [SerializeField]
        private Color[] _lrBtnColor;

        [SerializeField]
        private GameObject _descView;

        [SerializeField]
        private VideoPlayer _descVideo;

        [SerializeField]
        private Text _descText;

        [SerializeField]
        private Text _buyText;

        [SerializeField]
        private GameObject _buyDescView;

        [SerializeField]
        private Text _buyText2;

        [SerializeField]
        private ui_accumulatedPayCost _accumulatedPayCost;

        /// <summary>
        /// These lists grow to the largest set shown and never shrink; rows beyond the current set
        /// are only hidden.
        /// </summary>
        private List<UI_NovicesRewardItem> _freeItemList = new List<UI_NovicesRewardItem>();

        private List<UI_NovicesRewardItem> _payItemList = new List<UI_NovicesRewardItem>();

        private Vals_NovicesReward.NovicesRewardDataCfg[] _freeCfg;

        private Vals_NovicesReward.NovicesRewardDataCfg[] _payCfg;

        /// <summary>
        /// Index into _freeCfg of the set shown in the free column; the arrow handlers keep it
        /// between 0 and Length - 1.
        /// </summary>
        private int _curFreeSelIndex;

        private int _curPaySelIndex;

        /// <summary>
        /// Invoked from ui_destroy after the gift check and before the time scale is restored.
        /// </summary>
        public Action onClose;

        protected override void onInit()
        {
            base.onInit();
            Glb<UI_NewNovicesReward>.Inst = this;
            Init();
            // Nearly freezes game time while the panel is open; ui_destroy sets it back to 1.
            Game_ExFunc.timeScaleSet(1E-05f);
        }

        public override void ui_destroy()
        {
            base.ui_destroy();
            Glb<UI_NewNovicesReward>.Inst = null;
            // Claimed IDs are read once here and matched by item _id against the set currently
            // selected in each column, not against every set.
            int[] novicesReceivedID = Game_SaveLoad.GetNovicesReceivedID();
            int[] payNovicesReceivedID = Game_SaveLoad.GetPayNovicesReceivedID();
            bool allReceived = true;
            // An empty free set leaves allReceived true.
            for (int i = 0; i < _freeCfg[_curFreeSelIndex]._items.Length; i++)
            {
                if (Ex.findIndex(novicesReceivedID, (int val) => val == _freeCfg[_curFreeSelIndex]._items[i]._id) == -1)
                {
                    allReceived = false;
                    break;
                }
            }
            // The paid set is checked only after purchase, so before buying, a fully claimed free
            // set is enough to remove the gift.
            if (allReceived && Game_SaveLoad.rwIsPayNovicesReward)
            {
                for (int j = 0; j < _payCfg[_curPaySelIndex]._items.Length; j++)
                {
                    if (Ex.findIndex(payNovicesReceivedID, (int val) => val == _payCfg[_curPaySelIndex]._items[j]._id) == -1)
                    {
                        allReceived = false;
                        break;
                    }
                }
            }
            if (allReceived)
            {
                BattleUiEventManager.Inst.RemoveGift("novicesReward");
            }
            onClose?.Invoke();
            Game_ExFunc.timeScaleSet(1f);
            // The battle UI is shown again and asked for its next guide step only if an instance
            // exists.
            if (Glb<Ui_Battle>.hasInst)
            {
                Glb<Ui_Battle>.Inst.gameObject.SetActive(true);
                Glb<Ui_Battle>.Inst.GuideBDRecommendation();
            }
        }

        public void Init()
        {
            // Templates and both pop-ups start hidden.
            _freeItem.gameObject.SetActive(value: false);
            _payItem.gameObject.SetActive(value: false);
            _descView.gameObject.SetActive(value: false);
            _buyDescView.gameObject.SetActive(value: false);
            _freeCfg = Vals_NovicesReward.Inst.Cfg._freeData;
            _payCfg = Vals_NovicesReward.Inst.Cfg._payData;
            // Both price labels fill in now or retry on their own until the store reports a price.
            checkPrice(_buyText);
            checkPrice(_buyText2);
            // The buy button shows only while the paid tier has not been bought.
            _btnBuy.gameObject.SetActive(!Game_SaveLoad.rwIsPayNovicesReward);
            // A saved selection past the end of the config, for example 3 when only 2 sets exist,
            // falls back to set 0.
            int freeIndex = ((Game_SaveLoad.rwNovicesRewardSelect < _freeCfg.Length) ? Game_SaveLoad.rwNovicesRewardSelect : 0);
            _curFreeSelIndex = freeIndex;
            Vals_NovicesReward.NovicesRewardDataCfg freeDataCfg = _freeCfg[freeIndex];
            PlayVideo(_freeVideo, freeDataCfg, 0f);
            RefreshView(freeDataCfg, freeIndex, isLeft: true, _freeTitle, _freeItem, _freeItemList);
            // With one set or fewer, both arrows hide; otherwise only an arrow at an end is
            // dimmed, and a middle index keeps both at their inspector colors.
            if (_freeCfg.Length <= 1)
            {
                _freeLeftBtn.gameObject.SetActive(value: false);
                _freeRightBtn.gameObject.SetActive(value: false);
            }
            else if (freeIndex - 1 < 0)
            {
                _freeLeftBtn.color = _lrBtnColor[1];
            }
            else if (freeIndex + 1 >= _freeCfg.Length)
            {
                _freeRightBtn.color = _lrBtnColor[1];
            }
            int payIndex = ((Game_SaveLoad.rwNovicesRewardPaySelect < _payCfg.Length) ? Game_SaveLoad.rwNovicesRewardPaySelect : 0);
            _curPaySelIndex = payIndex;
            Vals_NovicesReward.NovicesRewardDataCfg payDataCfg = _payCfg[payIndex];
            PlayVideo(_payVideo, payDataCfg, 0f);
            RefreshView(payDataCfg, payIndex, isLeft: false, _payTitle, _payItem, _payItemList, isPay: true);
            if (_payCfg.Length <= 1)
            {
                _payLeftBtn.gameObject.SetActive(value: false);
                _payRightBtn.gameObject.SetActive(value: false);
            }
            else if (payIndex - 1 < 0)
            {
                _payLeftBtn.color = _lrBtnColor[1];
            }
            else if (payIndex + 1 >= _payCfg.Length)
            {
                _payRightBtn.color = _lrBtnColor[1];
            }
            // Unity's bool conversion skips this when the field is unassigned or destroyed.
            if ((bool)_accumulatedPayCost)
            {
                _accumulatedPayCost._iapId = Vals.Inst._IAPCfgs._novicesRewardCfg._iapProps._id;
                _accumulatedPayCost.Refresh();
            }
        }

        /// <summary>
        /// Shows the store price of the novice-reward IAP; while the store returns no price it
        /// shows a localized placeholder and calls itself again after one second, until a price
        /// arrives.
        /// </summary>
        private void checkPrice(Text text)
        {
            // Unity's overloaded null check ends the retry chain once this panel has been
            // destroyed.
            if (this == null)
            {
                return;
            }
            string price = Purchaser.Instance.getPrice(Vals.Inst._IAPCfgs._novicesRewardCfg._iapProps._id);
            if (Ex.isNull(price))
            {
                Ex.textSetLocal(text, "ui_btn_iap_getPrice");
                Ex.delayCallAbsLite(1f, delegate
                {
                    checkPrice(text);
                });
            }
            else
            {
                Ex.textSet(text, price);
            }
            text.MyBestFit();
        }

        /// <summary>
        /// Finds the clip whose VideoPack name equals cfg._videoName, plays it and sets audio track
        /// 0 to volume; the column previews pass 0 to stay silent.
        /// </summary>
        public void PlayVideo(VideoPlayer videoPlayer, Vals_NovicesReward.NovicesRewardDataCfg cfg, float volume = 1f)
        {
            VideoClip video = Ex.find(_videoClip, (VideoPack val) => val.name == cfg._videoName).video;
            videoPlayer.clip = video;
            videoPlayer.Play();
            videoPlayer.SetDirectAudioVolume(0, volume);
        }

        /// <summary>
        /// Reuses pooled item views and clones the template only when the set has more items than
        /// the pool. Views beyond the current set's count are hidden.
        /// </summary>
        public void RefreshView(Vals_NovicesReward.NovicesRewardDataCfg cfg, int selIndex, bool isLeft, Text title, UI_NovicesRewardItem item, List<UI_NovicesRewardItem> itemList, bool isPay = false)
        {
            Ex.textSetLocal(title, cfg._nameLangID);
            title.MyBestFit();
            for (int i = 0; i < cfg._items.Length; i++)
            {
                if (itemList.Count <= i)
                {
                    UI_NovicesRewardItem newItem = UnityEngine.Object.Instantiate(item, item.transform.parent);
                    itemList.Add(newItem);
                }
                UI_NovicesRewardItem rewardItem = itemList[i];
                rewardItem.gameObject.SetActive(value: true);
                // The row receives the set index and column so that claiming can save the
                // selection and place its tooltip on the right side.
                rewardItem.Refresh(cfg._items[i], selIndex, isPay, isLeft);
            }
            for (int j = cfg._items.Length; j < itemList.Count; j++)
            {
                itemList[j].gameObject.SetActive(value: false);
            }
        }

        /// <summary>
        /// Arrow handler for the free column, with isLeft picking the direction. At an end it only
        /// dims that arrow and returns; otherwise it moves, reloads video and rows, then updates
        /// the tints. Example with 3 sets at index 1: pressing right moves to 2 and dims the right
        /// arrow.
        /// </summary>
        public void ui_btnFreeLeft(bool isLeft)
        {
            if (isLeft)
            {
                if (_curFreeSelIndex - 1 < 0)
                {
                    _freeLeftBtn.color = _lrBtnColor[1];
                    return;
                }
                _curFreeSelIndex--;
            }
            else
            {
                if (_curFreeSelIndex + 1 >= _freeCfg.Length)
                {
                    _freeRightBtn.color = _lrBtnColor[1];
                    return;
                }
                _curFreeSelIndex++;
            }
            Vals_NovicesReward.NovicesRewardDataCfg novicesRewardDataCfg = _freeCfg[_curFreeSelIndex];
            PlayVideo(_freeVideo, novicesRewardDataCfg, 0f);
            RefreshView(novicesRewardDataCfg, _curFreeSelIndex, isLeft: true, _freeTitle, _freeItem, _freeItemList);
            // After a move left, the left arrow dims if index 0 was reached, otherwise the right
            // arrow gets its normal tint; a move right mirrors this on the other arrow.
            if (isLeft)
            {
                if (_curFreeSelIndex - 1 < 0)
                {
                    _freeLeftBtn.color = _lrBtnColor[1];
                }
                else
                {
                    _freeRightBtn.color = _lrBtnColor[0];
                }
            }
            else if (_curFreeSelIndex + 1 >= _freeCfg.Length)
            {
                _freeRightBtn.color = _lrBtnColor[1];
            }
            else
            {
                _freeLeftBtn.color = _lrBtnColor[0];
            }
        }

        /// <summary>
        /// Same stepping and tint logic as ui_btnFreeLeft, applied to the paid column and its rows
        /// with isPay set.
        /// </summary>
        public void ui_btnPayLeft(bool isLeft)
        {
            if (isLeft)
            {
                if (_curPaySelIndex - 1 < 0)
                {
                    _payLeftBtn.color = _lrBtnColor[1];
                    return;
                }
                _curPaySelIndex--;
            }
            else
            {
                if (_curPaySelIndex + 1 >= _payCfg.Length)
                {
                    _payRightBtn.color = _lrBtnColor[1];
                    return;
                }
                _curPaySelIndex++;
            }
            Vals_NovicesReward.NovicesRewardDataCfg novicesRewardDataCfg = _payCfg[_curPaySelIndex];
            PlayVideo(_payVideo, novicesRewardDataCfg, 0f);
            RefreshView(novicesRewardDataCfg, _curPaySelIndex, isLeft: false, _payTitle, _payItem, _payItemList, isPay: true);
            if (isLeft)
            {
                if (_curPaySelIndex - 1 < 0)
                {
                    _payLeftBtn.color = _lrBtnColor[1];
                }
                else
                {
                    _payRightBtn.color = _lrBtnColor[0];
                }
            }
            else if (_curPaySelIndex + 1 >= _payCfg.Length)
            {
                _payRightBtn.color = _lrBtnColor[1];
            }
            else
            {
                _payLeftBtn.color = _lrBtnColor[0];
            }
        }

        /// <summary>
        /// Opens the description for the current set of whichever column's video was tapped.
        /// </summary>
        public void ui_btnClickVideo(bool isPay)
        {
            ShowDescView(isPay ? _payCfg[_curPaySelIndex] : _freeCfg[_curFreeSelIndex]);
        }

        /// <summary>
        /// Pauses both previews while the description video plays at full volume; CloseDescView
        /// resumes them.
        /// </summary>
        public void ShowDescView(Vals_NovicesReward.NovicesRewardDataCfg cfg)
        {
            _descView.gameObject.SetActive(value: true);
            _freeVideo.Pause();
            _payVideo.Pause();
            PlayVideo(_descVideo, cfg);
            // The set name is enlarged with a size rich-text tag and followed by its description
            // in the same text.
            Ex.textSet(_descText, "<size=60>" + cfg._nameLangID.local() + "</size>   " + cfg._descLangID.local(), LangPack.rFontS);
            _descText.MyBestFit();
        }

        public void CloseDescView()
        {
            _descView.gameObject.SetActive(value: false);
            _freeVideo.Play();
            _payVideo.Play();
        }

        public void ShowBuyDescView()
        {
            _buyDescView.gameObject.SetActive(value: true);
            _freeVideo.Pause();
            _payVideo.Pause();
        }

        public void CloseBuyDescView()
        {
            _buyDescView.gameObject.SetActive(value: false);
            _freeVideo.Play();
            _payVideo.Play();
        }

        /// <summary>
        /// Starts a purchase only if the paid tier is not yet bought; the success callback marks it
        /// bought, saves, redraws the paid rows, hides the buy button and closes the purchase
        /// pop-up.
        /// </summary>
        public void btnBuy()
        {
            if (!Game_SaveLoad.rwIsPayNovicesReward)
            {
                Purchaser.Instance.BuyProduct(Vals.Inst._IAPCfgs._novicesRewardCfg._iapProps._id, delegate
                {
                    // The flag is set before RefreshView because the rows read it to pick their
                    // button colors.
                    Game_SaveLoad.rwIsPayNovicesReward = true;
                    Game_SaveLoad.save();
                    Vals_NovicesReward.NovicesRewardDataCfg novicesRewardDataCfg = _payCfg[_curPaySelIndex];
                    PlayVideo(_payVideo, novicesRewardDataCfg, 0f);
                    RefreshView(novicesRewardDataCfg, _curPaySelIndex, isLeft: false, _payTitle, _payItem, _payItemList, isPay: true);
                    _btnBuy.gameObject.SetActive(!Game_SaveLoad.rwIsPayNovicesReward);
                    CloseBuyDescView();
                });
            }
        }
    }
}
