/*
 * Shows a message with a title, text and OK button, optionally a cancel button and a gold gem
 * icon, and runs the caller's callback for the chosen button. init fills the texts and stores the
 * callbacks. When btnOkTime is positive, a coroutine counts _btnOkTimeLeft down and ui_btnOk
 * refuses clicks until it reaches zero. Every way out, whether OK, cancel or the back key,
 * destroys the dialog before its callback runs.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using CommonCode;

namespace JalmeDex
{
    /// <summary>
    /// Message dialog with an OK button and an optional cancel button. The OK button can be held
    /// locked for btnOkTime seconds; the back key runs onEscKey, else cancels when a cancel button
    /// is shown, else leaves the dialog open.
    /// </summary>
    public class Ui_MsgBox : Ui_Generic_ex
    {
        [SerializeField] private Text _title;
        [SerializeField] private Text _msg;
        [SerializeField] private Text _btnText;
        [SerializeField] private GameObject _btnOk;
        [SerializeField] private GameObject _btnCancel;
        [SerializeField] private GameObject _goldGem;
        private Action _onOk;
        private Action _onCancel;
        private Action _onEscKey;
        private bool _noCancelBtn;
        private int _btnOkTimeLeft;

        public override void onAwake_Ex()
        {
            Game_SaveLoad.addUIItem(gameObject, onBackKey);
        }

        public void init(string title, string msg, string btnText = null, bool noCancelBtn = true,
            Action onOk = null, Action onCancel = null, int btnOkTime = 0,
            TextAnchor alignment = TextAnchor.UpperLeft, Action onEscKey = null, bool isShowGoldGem = false)
        {
            Ex.textSetLocal(_title, title, LangPack.rFontL);
            Ex.textSetLocal(_msg, msg, LangPack.rFontS);
            _msg.alignment = alignment;
            _onOk = onOk;
            _onCancel = onCancel;
            _onEscKey = onEscKey;
            _noCancelBtn = noCancelBtn;
            _btnCancel.to(!noCancelBtn);
            _btnOk.to(true);
            if (_goldGem != null)
            {
                _goldGem.to(isShowGoldGem);
            }

            string okText = Ex.isNotNull(btnText) ? btnText : "ok";
            // Stops a countdown left from an earlier init on the same dialog, so only the new one
            // changes _btnOkTimeLeft and the label.
            StopAllCoroutines();
            // Set before the coroutine starts; with btnOkTime 0 or negative it stays at or below
            // zero, so ui_btnOk never blocks.
            _btnOkTimeLeft = btnOkTime;
            if (btnOkTime > 0)
            {
                StartCoroutine(coBtnOkTime(okText));
            }
            else
            {
                Ex.textSetLocal(_btnText, okText, LangPack.rFontL);
                setBtnOkLock(false);
            }
        }

        public void init(string title, string msg, Color titleColor, string btnText = null, bool noCancelBtn = true,
            Action onOk = null, Action onCancel = null, int btnOkTime = 0,
            TextAnchor alignment = TextAnchor.UpperLeft, Action onEscKey = null, bool isShowGoldGem = false)
        {
            init(title, msg, btnText, noCancelBtn, onOk, onCancel, btnOkTime, alignment, onEscKey, isShowGoldGem);
            _title.color = titleColor;
        }

        /// <summary>
        /// Counts the lock down once per real second, showing the seconds left after the label,
        /// e.g. "OK(3)".
        /// </summary>
        private IEnumerator coBtnOkTime(string okText)
        {
            setBtnOkLock(true);
            while (_btnOkTimeLeft > 0)
            {
                Ex.textSet(_btnText, Ex.local(okText) + "(" + _btnOkTimeLeft + ")", LangPack.rFontL);
                yield return new WaitForSecondsRealtime(1f);
                _btnOkTimeLeft -= 1;
            }
            Ex.textSetLocal(_btnText, okText, LangPack.rFontL);
            setBtnOkLock(false);
        }

        private void setBtnOkLock(bool isLock)
        {
            // Without a Button component nothing is locked visually, but ui_btnOk still ignores
            // clicks while time is left.
            Button btn = _btnOk.GetComponent<Button>();
            if (btn != null)
            {
                btn.interactable = !isLock;
            }
        }

        private void onBackKey()
        {
            if (_onEscKey != null)
            {
                ui_destroy();
                _onEscKey();
            }
            else if (!_noCancelBtn)
            {
                ui_btnCancel();
            }
        }

        public void ui_btnOk()
        {
            // Guards clicks that arrive while the countdown runs, even if the button is still
            // interactable.
            if (_btnOkTimeLeft > 0)
            {
                return;
            }
            ui_destroy();
            _onOk?.Invoke();
        }

        public void ui_btnCancel()
        {
            // Cancel has no countdown check, so it works while OK is still locked.
            ui_destroy();
            _onCancel?.Invoke();
        }
    }
}
