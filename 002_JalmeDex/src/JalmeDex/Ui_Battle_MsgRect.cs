/*
 * Runs the battle message panel that holds the task, gift and chat buttons. `Awake` registers the
 * instance globally and subscribes to the new-task, new-gift and new-chat events, and `OnDestroy`
 * undoes both. `isShowingMsgRect` tracks whether the panel counts as shown. A button asked to
 * appear while the panel is hidden is deactivated and queued in `onWaitShowEndCallBack`, and the
 * queue runs once `ShowMsgRect` completes. Show and hide play tweens on both the panel and the
 * task view. Opening chat first hides the panel, then shows a floating chat canvas, and shows the
 * panel again when that canvas closes.
 */
using CommonCode;
using DG.Tweening;
using Season2;
using Season7;
using System;
using UnityEngine;

namespace JalmeDex
{
    public class Ui_Battle_MsgRect : MonoBehaviour
    {
        [Header("任务提示")]
        [SerializeField]
        private GameObject _btnTask;
        [SerializeField]
        private GameObject _taskHint;
        [SerializeField]
        private CustomTween _taskView;

        [Header("消息盒子")]
        [SerializeField]
        private GameObject _btnGiftInfo;
        [SerializeField]
        private GameObject _giftInfoHint;

        [Header("s7聊天框")]
        [SerializeField]
        private GameObject _btnS7Chat;
        [SerializeField]
        private GameObject _s7ChatHint;

        /// <summary>
        /// Starts true and is set true on enable and when a show completes. It turns false as soon
        /// as a hide starts, before its tween ends.
        /// </summary>
        private bool isShowingMsgRect = true;

        /// <summary>
        /// 是否正在显示
        /// </summary>
        public bool rIsShowingMsgRect { get { return isShowingMsgRect; } }

        /// <summary>
        /// 顶部切换
        /// </summary>
        private CustomTween _msgRectTween;
        private CustomUiState _msgRectUiState;
        /// <summary>
        /// Collects activation actions while the panel is hidden. After a show completes they run
        /// once and the field is cleared.
        /// </summary>
        private Action onWaitShowEndCallBack;
  

        private bool _isNewGiftEvent;
        /// <summary>
        /// Set when a chat message arrives and cleared when the floating chat closes. The hint is
        /// shown only if this is true and the unread count is above zero.
        /// </summary>
        private bool _isNewS7Chat;

        private void Awake()
        {
            // Other code reaches the panel through this global slot, including `ShowS7Chat` below.
            Glb<Ui_Battle_MsgRect>.Inst = this;

            // 任务
            BattleUiEventManager.Inst.onNewTaskEvent += NewTaskInfo;
            // 礼包
            BattleUiEventManager.Inst.onNewGiftEvent += NewGiftInfo;

            // s7
            S7Data.Data.onNewChatMsg += NewS7Chat;

            // Both components must be on this GameObject. `OnEnable` uses `_msgRectUiState` right
            // after `Awake`.
            _msgRectTween = gameObject.GetComponent<CustomTween>();
            _msgRectUiState = gameObject.GetComponent<CustomUiState>();
        }

        private void OnDestroy()
        {
            // Clearing the slot and unsubscribing keep the events and other callers from reaching
            // a destroyed component.
            Glb<Ui_Battle_MsgRect>.Inst = null;

            // 任务
            BattleUiEventManager.Inst.onNewTaskEvent -= NewTaskInfo;
            // 礼包
            BattleUiEventManager.Inst.onNewGiftEvent -= NewGiftInfo;

            // s7
            S7Data.Data.onNewChatMsg -= NewS7Chat;
        }

        /// <summary>
        /// On enable the panel snaps straight to its "show" state without a tween, and each button
        /// is re-evaluated first.
        /// </summary>
        private void OnEnable()
        {
            CheckBtn();
            _msgRectUiState.Change("show");
            isShowingMsgRect = true;
        }

        public void CheckBtn()
        {
            CheckTaskBtn();
            CheckGiftInfoBtn();
            CheckS7ChatBtn();
        }

        public void CheckTaskBtn()
        {
            _btnTask.gameObject.SetActive(BattleUiEventManager.Inst.hasTask);
        }

        public void CheckGiftInfoBtn()
        {
            _btnGiftInfo.gameObject.SetActive(BattleUiEventManager.Inst.hasGift);
        }

        public void CheckS7ChatBtn()
        {
            // All three conditions must hold for the chat button to appear.
            if (!S7Data.Data.HasGang() || !S7Data.Data.self.showChatWindow || !Check.isCanEnterOtherGameplay())
            {
                _btnS7Chat.SetActive(false);
                return;
            }
            _btnS7Chat.SetActive(true);
            _s7ChatHint.SetActive(_isNewS7Chat && S7Data.Data.newChatMsgCount > 0);
        }

        public void ShowMsgRect(Action onEnd = null)
        {
            // Tween time scale is put back to 1 before animating.
            DOTween.timeScale = 1.0F;

            // The added delegate runs after any caller-supplied callback. It marks the panel as
            // shown, drains the queued item activations once and re-checks every button.
            onEnd += delegate ()
            {
                isShowingMsgRect = true;
                if (onWaitShowEndCallBack != null)
                {
                    onWaitShowEndCallBack();
                    onWaitShowEndCallBack = null;
                }
                CheckBtn();
            };

            bool frame = false;

            // If any child of the tweened panel is active, the "show" tween plays and `onEnd` is
            // passed to it. Otherwise the state changes instantly and `onEnd` is called directly.
            var count = _msgRectTween.transform.childCount;
            for (int i = 0; i < count; i++)
            {
                GameObject go = _msgRectTween.transform.GetChild(i).gameObject;
                if (go.activeInHierarchy)
                {
                    frame = true;
                    break;
                }
            }

            if (frame)
            {
                _msgRectTween.Play("show", onEnd);
                _taskView.Play("open"); 
            }
            else
            {
                _msgRectUiState.Change("show");
                if (onEnd!=null)
                {
                    onEnd();
                }
                _taskView.Play("open");
            }
        }

        public void HideMsgRect(Action onEnd = null)
        {
            DOTween.timeScale = 1.0F;
            // The flag drops before the tween starts, so any item requested while the hide is
            // animating gets queued instead of shown.
            isShowingMsgRect = false;
            _msgRectTween.Play("hide", onEnd);
            _taskView.Play("close");
        }

        public void ShowMsgRectItem(GameObject item)
        {
            Action call = () => { item.gameObject.SetActive(true); };
            // When the panel is shown, the item is activated now. Otherwise it is deactivated and
            // its activation waits for the next completed show. Queuing the same item twice just
            // activates it twice.
            if (isShowingMsgRect)
            {
                call();
            }
            else
            {
                item.gameObject.SetActive(false);
                onWaitShowEndCallBack += call;
            }
        }

        public void HideMsgRectItem(GameObject item)
        {
            // An item that is already inactive is left alone. While the panel is hidden, an active
            // item is also left as it is, because no hide is queued.
            if (!item.activeSelf)
                return;

            if (isShowingMsgRect)
            {
                item.SetActive(false);
            }
        }

        #region ==============消息盒子==============

        public void NewTaskInfo()
        {
            // This acts only if the task button is not yet visible and the panel is shown. In
            // other cases the `CheckBtn` call at the end of a show sets the button from `hasTask`.
            if (!_btnTask.activeSelf && isShowingMsgRect)
            {
                ShowMsgRectItem(_btnTask);
                ShowTaskTop();
            }
        }

        public void ShowTaskTop()
        {
            if (Ex.isLocked("btn_msgRect_task", 0.3F))        
                return;
            if (!rIsShowingMsgRect)
                return;

            // Passes this panel to the task UI.
            Glb<Ui_Battle_Task>.Inst.ShowTaskTop(this);
        }

        public void NewGiftInfo()
        {
            // The gift hint turns on even while the panel is hidden. The button itself is only
            // shown through `ShowMsgRectItem` when the panel is shown.
            _isNewGiftEvent = true;
            _giftInfoHint.SetActive(true);
            if (!_btnGiftInfo.activeSelf && isShowingMsgRect)
            {
                ShowMsgRectItem(_btnGiftInfo);
            }
        }

        public void ShowGiftInfo()
        {
            if (Ex.isLocked("btn_msgRect_giftInfo", 0.3f))
                return;
            if (!rIsShowingMsgRect)
                return;

            // The hint is cleared before the gift view opens. The button is removed in the view's
            // callback only if no gifts remain.
            _giftInfoHint.SetActive(false);
            Glb<Ui_Battle_GiftInfo>.Inst.ShowView(() =>
            {
                _isNewGiftEvent = false;

                if (!BattleUiEventManager.Inst.hasGift)
                {
                    _btnGiftInfo.SetActive(false);
                }
            });
        }
        #endregion

        #region ====================s7聊天============================
        public void NewS7Chat()
        {
            _s7ChatHint.gameObject.SetActive(true);
            _isNewS7Chat = true;
        }

        public void ShowS7Chat()
        {
            if (Ex.isLocked("btn_msgRect_s7Chat", 0.3f))
                return;
            if (!rIsShowingMsgRect)
                return;

            // Chat does not open if there is no level, no player, or the player is dead.
            if (Game_Level.rwInst == null || Game_Level.rwInst.rPlayer == null || !Game_Level.rwInst.rPlayer.rIsAlive)
                return;

            // These are the same conditions as `CheckS7ChatBtn`. The panel is known to be shown
            // here, so `HideMsgRectItem` deactivates the button.
            if (!S7Data.Data.HasGang() || !S7Data.Data.self.showChatWindow || !Check.isCanEnterOtherGameplay())
            {
                HideMsgRectItem(_btnS7Chat);
                return;
            }

            _s7ChatHint.gameObject.SetActive(false);
            // The panel hides first, and the floating chat canvas is shown from the hide callback
            // with `OnOutFloatHide` as its close handler.
            Glb<Ui_Battle_MsgRect>.Inst.HideMsgRect(() =>
            {
                AComCanvas<S7OutFloatChatCanvas>.instance.Show(this.OnOutFloatHide);
            });
        }

        private void OnOutFloatHide()
        {
            // `this != null` relies on Unity's equality check for destroyed objects. A destroyed
            // or inactive panel is not reshown, but the unread flag is still cleared.
            if (this != null && gameObject.activeInHierarchy)
            {
                Glb<Ui_Battle_MsgRect>.Inst.ShowMsgRect();
            }
            _isNewS7Chat = false;
        }
        #endregion
    }
}
