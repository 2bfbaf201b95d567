/*
 * Shows a localized message box with two buttons, and reports which one was pressed. Close reports
 * false and OK reports true, then the box destroys itself.
 */
using CommonCode;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    /// <summary>
    /// 圣诞节摁钮
    /// </summary>
    public class Ui_ChristmasBox : Ui_Generic_ex
    {
        [SerializeField]
        private Text _msg;
        private Action<bool>    _onCallBack;
        public void Init(string msg, Action<bool> onCallBack )
        {
            Ex.textSetLocal(_msg, msg, LangPack.rFontL);
            _msg.MyBestFit();
            _onCallBack = onCallBack;
        }
        public void ui_btnClose()
        {
            // The callback may be null. It runs before the box is destroyed.
            _onCallBack?.Invoke( false );
            ui_destroy();
        }
        public void ui_btnOk()
        {
            _onCallBack?.Invoke( true );
            ui_destroy();
        }
    }
}
