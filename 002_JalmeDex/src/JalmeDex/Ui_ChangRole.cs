/*
 * Lets the player pick one of the saved role slots and reports the chosen index through a
 * callback. Show clears any earlier selection, hides the OK and Cancel buttons and fetches the
 * save list. When the list arrives, slot widgets are cloned from a hidden template, and slots from
 * earlier calls are reused. Picking a slot goes through ui_btnSel, which highlights it and reveals
 * OK, and ui_btnOk then passes that index to the callback. On a network failure, a retry box calls
 * Show again with the same arguments. ShowCancelBtn has to be called after Show, because Show
 * hides the Cancel button.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    /// <summary>
    /// 切换角色界面
    /// </summary>
    public class Ui_ChangRole : Ui_Generic
    {
        [SerializeField]
        private Text _text_title;
        [SerializeField]
        private Text _text_msg;
        [SerializeField]
        private GameObject _btnOK;

        [SerializeField]
        private Ui_Settings_RoleSlot _slotItem;

        [SerializeField]
        private RectTransform _content;
        [SerializeField]
        private RectTransform _scrollRect;
        [SerializeField]
        private GameObject _btnCancel;

        private Action<int>     _onOk;
        private int             _lastSlot;
        private Action          _onCancel;
        private List<Ui_Settings_RoleSlot> _slots = new List<Ui_Settings_RoleSlot>();
        /// <summary>
        /// 显示
        /// </summary>
        public void Show( string msg, Action<int> onOK )
        {
            _onOk = onOK;
            // Index 0 is the baseline that the first ui_btnSel call un-highlights, so that call
            // works before any real pick.
            _lastSlot = 0;
            CommonCode.Ex.textSetLocal( _text_msg, msg,  CommonCode.LangPack.rFontS);
            _text_msg.MyBestFit();
            _btnOK.SetActive(false);
            CommonCode.Ex_GameObject.to(_btnCancel,false);
            _slotItem.gameObject.SetActive(false);
            Ex_DataNetOp.getSaveInfoList(false,(SaveInfo[] list)=>
            {
                for( int i = 0; i < list.Length; i++ )
                {
                    // New slots are cloned only when the list is longer than the pool. Slots past
                    // the end of a shorter list keep their earlier state.
                    if( _slots.Count <= i )
                    {
                        var slot    = GameObject.Instantiate( _slotItem, _slotItem.transform.parent );
                        slot.gameObject.SetActive( true );
                        _slots.Add( slot );
                    }
                    // An entry counts as empty when it is null or its level is below 1.
                    var isNonePlayer    = list[i] == null || list[ i ]._lv < 1;
                    var headId  = "";
                    if(list[i]!=null)
                    {
                        headId = list[i]._headid;
                    }
                    // Each slot gets its own index and ui_btnSel as its selection callback.
                    _slots[i].setActive(false, isNonePlayer, i, headId, ui_btnSel );
                    if(!isNonePlayer)
                    {
                        CommonCode.Ex.textSet( _slots[i]._textLv, "Lv" + (isNonePlayer?"-":list[i]._lv.ToString()));
                        CommonCode.Ex.textSet( _slots[i]._textName,list[i]._userName,CommonCode.LangPack.rFontL);
                        _slots[i]._textName.MyBestFit();
                    }
                }
            }, ()=> 
            {
                //网络错误
                for( int i = 0; i < 10 && i < _slots.Count; i++ )
                    _slots[i].setActive(false, true, i, "", ui_btnSel );
                // Retrying calls Show again, which resets the selection and hides OK again.
                Game_ExFunc.popMsgBox("error", "tip_net_failed", "retry", true, ()=>
                {
                    Show( msg, onOK );
                } );
            });
        }

        public void ShowCancelBtn(Action onCancel)
        {
            // Show hides this button, so a Show call made after this one would undo it.
            CommonCode.Ex_GameObject.to(_btnCancel, true);
            _onCancel = onCancel;
        }
    
        /// <summary>
        /// 取消
        /// </summary>
        public void ui_btnCancel()
        {
            // The panel is destroyed first, and the cancel callback runs after that.
            CommonCode.Ex_GameObject.safeDestory(gameObject);
            _onCancel?.Invoke();
        }

        /// <summary>
        /// 回报
        /// </summary>
        public void ui_btnOk()
        {
            // OK only shows after a slot has been picked, so this is the chosen index.
            _onOk?.Invoke( _lastSlot );
        }

        /// <summary>
        /// 选择按钮
        /// </summary>
        public void ui_btnSel(int slot)
        {
            // Clear the previous highlight before marking the new one. If the same slot is picked
            // again, it just ends up marked.
            _slots[_lastSlot]._sel.gameObject.SetActive(false);
            _slots[_lastSlot].transform.localScale = new Vector3(1, 1, 1);
            _slots[slot]._sel.gameObject.SetActive(true);
            _slots[slot].transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);

            _lastSlot = slot;
            _btnOK.SetActive(true);
        }
        public void ui_btnMove( bool isLeft )
        {
            // Passing true completes any running tween, so the position read below is its end
            // point.
            _content.DOKill( true );
            var item    = _slotItem. GetComponent<RectTransform>();
            // Snaps to a slot boundary, then moves three slots. For example, with width 200 and x
            // = -450, the int cast gives -2, so -400. Left adds 600, giving 200, which clamps to
            // 0. Right gives -1000, which clamps to at least -(content width - viewport width).
            var orgX    = ((int)(_content.anchoredPosition.x / item.sizeDelta.x)) * item.sizeDelta.x;
            orgX += item.sizeDelta.x * 3 * (isLeft?1:-1);
            // SetUpdate(true) runs the tween on unscaled time, so paging still animates when
            // Time.timeScale is 0.
            _content.DOAnchorPosX( CommonCode.Ex.max( CommonCode.Ex.min( orgX, 0 ), -( _content.sizeDelta.x - _scrollRect.sizeDelta.x ) ), 0.5f ).SetEase(Ease.InSine).SetUpdate(true);
        }
    }
}
