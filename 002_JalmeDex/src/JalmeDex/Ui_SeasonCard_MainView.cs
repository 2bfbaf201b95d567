/*
 * Drives the season card main screen: it slides between the award and task child views, plays a
 * spine animation that reflects whether the high track is unlocked, and opens the purchase panel
 * behind a transition tween. Start shows the award view first, which sets _curView; Refresh and
 * BtnGetAll then work on whichever child is current. Each child that becomes current gets
 * ShowGetAllBtn as its callback, so it can show or hide the shared get-all button.
 */
using UnityEngine;
using Sirenix.OdinInspector;
using DG.Tweening;
using Spine.Unity;
using Spine;
using UnityEngine.UI;
using System;
using CommonCode;

namespace JalmeDex
{
    public class Ui_SeasonCard_MainView : MonoBehaviour
    {
        [SerializeField]
        private CustomUiState _topButtonState;
        [SerializeField]
        private Ui_SeasonCard_MainView_Child _awardView;
        [SerializeField]
        private Ui_SeasonCard_MainView_Child _taskView;
        [SerializeField]
        private SkeletonGraphic _spine;
        [SerializeField]
        private GameObject _btnGetAll;
        [SerializeField]
        private CustomUiState _rightState;
        [SerializeField]
        private Image[] _bubbleItem;
        [SerializeField]
        private GameObject _buyView;
        [SerializeField]
        private CustomTween _changeTween;
        [SerializeField]
        private GameObject _spineFx;
        [SerializeField]
        private float _tweenDelayTime = 0.3f;

        /// <summary>
        /// The child view on screen; null until the first ShowMove.
        /// </summary>
        private Ui_SeasonCard_MainView_Child _curView;

        /// <summary>
        /// Set while a view slide runs; it blocks further switches until the slide completes.
        /// </summary>
        private bool _isTween;

        void Start()
        {
            _topButtonState.Change("award");
            _topButtonState.Change(SeasonCardSave.instance.CheckOldSeasonCard()? "showOldSeasonCard" : "hideOldSeasonCard");
            _awardView.gameObject.SetActive(false);
            _taskView.gameObject.SetActive(false);
            // Bubbles start hidden and are shown only by the spine event in PlaySpine.
            foreach (var bubble in _bubbleItem)
            {
                bubble.gameObject.SetActive(false);
            }
            ShowAwardView();
            _spine.gameObject.SetActive(false);
            RefreshRedState();
            //延迟播spine不然在iphone4s上第一次进入spine会反向播放
            0.02f.delayCallAbs(() => { PlaySpine(); });
        }

        public void Refresh()
        {
            PlaySpine();
            _curView.Refresh();
        }

        public void RefreshRedState()
        {
            _awardView.CheckRedState();
            _taskView.CheckRedState();
        }

        protected void PlaySpine()
        {
            var isUnlockHigh = SeasonCardSave.Data._awardData._isUnlockHigh;
            _rightState.Change(isUnlockHigh ? "unlock" : "lock");
            _spine.gameObject.SetActive(true);
            // When unlocked, the spine shows idle3 without the effect object; when locked, it
            // plays the drop sound, shows the effect and runs begin_1 before idle1.
            if (isUnlockHigh)
            {
                _spine.PlayAnimation("idle3");
                _spineFx.gameObject.SetActive(false);
            }
            else
            {
                Ex.fmod_eventPlay("", "UI/ui_seasoncard_drop");
                _spineFx.gameObject.SetActive(true);
                _spine.PlayAnimation("begin_1",false, () =>
                {
                    _spine.PlayAnimation("idle1");
                }
                ).Event += ((trackEntry, e) =>
                {
                    // Spine events whose name before the first '#' is "qipao" fill the bubble
                    // images from the configured item paths.
                    if (e.Data.Name.Split('#')[0] == "qipao")
                    {
                        // index counts only filled bubbles, so empty paths and missing prefabs
                        // leave no gaps: with paths [a, empty, b], a fills bubble 0 and b fills
                        // bubble 1. Since index never passes i, the break on i keeps it in range.
                        var index = 0;
                        for (int i = 0; i < SingletonConfig<SeasonCardConfig>.instance.rData._awardData._uiBubbleItem.Length; i++)
                        {
                            if(i >= _bubbleItem.Length)
                            {
                                break;
                            }
                            var itemPath = SingletonConfig<SeasonCardConfig>.instance.rData._awardData._uiBubbleItem[i];
                            if (!itemPath.isNull())
                            {
                                var item = Game_Item.getPfb(itemPath);
                                if(item == null)
                                {
                                    continue;
                                }
                                _bubbleItem[index].sprite = item.rIcon;
                                _bubbleItem[index].gameObject.SetActive(true);
                                index++;
                            }
                        }
                    }
                });
            }
        }

        public void ShowAwardView()
        {
            ShowMove(_awardView, "award");
        }

        public void ShowTaskView()
        {
            ShowMove(_taskView, "task");
        }

        public void ShowMove(Ui_SeasonCard_MainView_Child view, string stateId)
        {
            // Choosing the current view again, or switching mid-slide, is ignored.
            if(_curView == view || _isTween)
            {
                return;
            }
            _isTween = true;
            _topButtonState.Change(stateId);
            //初始化下位置
            var pos = view.rectTransform.anchoredPosition;
            pos.x = 0;
            view.rectTransform.anchoredPosition = pos;
            //过渡用
            if (_curView == null)
            {
                _curView = view;
                _curView.onShowGetAllBtn = ShowGetAllBtn;
                _curView.gameObject.SetActive(true);
                // The new view starts at x 0 and slides to its own width over 0.3 seconds;
                // SetUpdate(true) makes the tween ignore Time.timeScale.
                _curView.rectTransform.DOAnchorPosX(_curView.rectTransform.sizeDelta.x, 0.3f).SetUpdate(true).OnComplete(() =>
                {
                    _isTween = false;
                });
            }
            else
            {
                // Running tweens on the outgoing view are killed before it slides back to 0. Only
                // after that finishes is it deactivated and the new view slid in the same way.
                _curView.rectTransform.DOKill();
                _curView.rectTransform.DOAnchorPosX(0, 0.3f).SetUpdate(true).OnComplete(() => 
                {
                    _curView.gameObject.SetActive(false);
                    _curView = view;
                    _curView.onShowGetAllBtn = ShowGetAllBtn;
                    _curView.gameObject.SetActive(true);
                    _curView.rectTransform.DOAnchorPosX(_curView.rectTransform.sizeDelta.x, 0.3f).SetUpdate(true).OnComplete(() =>
                    {
                        _isTween = false;
                    });
                });
            }
        }

        public void ShowGetAllBtn(bool isShow)
        {
            _btnGetAll.gameObject.SetActive(isShow);
        }

        public void BtnGetAll()
        {
            // Does nothing before any child view is current.
            if(_curView == null)
            {
                return;
            }
            _curView.BtnGetAll();
        }

        public void ShowBuyView()
        {
            // Blocked while the "lockShowBuyView" lock is held, or after the high track is
            // unlocked.
            if("lockShowBuyView".isLocked())
            {
                return;
            }
            if (SeasonCardSave.Data._awardData._isUnlockHigh)
                return;

            Game_ExFunc.closeAllDesc();

            var isUnlockHigh = SeasonCardSave.Data._awardData._isUnlockHigh;
            _changeTween.gameObject.SetActive(true);
            Ex.fmod_eventPlay("", "UI/ui_seasoncard_whoosh");
            // The change animation and the _tweenDelayTime delay (field initializer 0.3) start
            // together, and the cover tween's "show" state plays when the delay ends.
            _spine.PlayAnimation("change", false, () =>
            {
                _spine.PlayAnimation(isUnlockHigh? "idle3" : "idle1");
            });
            _tweenDelayTime.delayCallAbs(() =>
            {
                // After "show" completes, the buy view is activated and this view deactivated;
                // then "hide" plays and the cover object is turned off.
                _changeTween.Play("show", () => 
                {
                    _buyView.gameObject.SetActive(true);
                    gameObject.SetActive(false);
                    _changeTween.Play("hide", () =>
                    {
                        _changeTween.gameObject.SetActive(false);
                    });
                });
            });
        }
    }
}
