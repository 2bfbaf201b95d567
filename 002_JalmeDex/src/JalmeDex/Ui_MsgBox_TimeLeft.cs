/*
 * Shows a message box with a title, a message and a countdown that ticks once per second, with
 * optional OK and Cancel buttons. init fills the texts, sets which buttons are visible, stores the
 * three callbacks and starts the countdown coroutine. When the count runs out, the timeout
 * callback runs and the box closes through ui_destroy, which also runs the cancel callback.
 */
using System;
using System.Collections;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.UI;
using CommonCode;

namespace JalmeDex
{
    public class Ui_MsgBox_TimeLeft : Ui_Generic_ex
    {
        [SerializeField] private Text _title;
        [SerializeField] private Text _msg;
        [SerializeField] private Text _Text_timeLeft;
        [SerializeField] private Text _btnText;
        [SerializeField] private GameObject _btnOk;
        [SerializeField] private GameObject _btnCancel;
        private Action _onTimeOut;
        private Action _onOk;
        private Action _onCancel;
        private long _leftTime;


        /// <summary>
        /// leftTime is in seconds. The OK button shows only when btnText is given, and the Cancel
        /// button shows only when noCancelBtn is false.
        /// </summary>
        public void init(string title, string msg, long leftTime, string btnText = null, bool noCancelBtn = true,
            Action onTimeOut = null, Action onOk = null, Action onCancel = null)
        {
            Ex.textSetLocal(_title, title, LangPack.rFontL);
            Ex.textSet(_msg, msg, LangPack.rFontS);
            if (Ex.isNotNull(btnText))
            {
                Ex.textSetLocal(_btnText, btnText, LangPack.rFontL);
            }

            _btnOk.to(Ex.isNotNull(btnText));
            _btnCancel.to(!noCancelBtn);

            _onTimeOut = onTimeOut;
            _onOk = onOk;
            _onCancel = onCancel;
            _leftTime = leftTime;
            StartCoroutine(timeLeftGo());
        }

        /// <summary>
        /// The body runs before the condition is checked, so the box shows at least one value and
        /// waits at least one second even when leftTime is zero or negative. For leftTime 3 it
        /// shows 3, 2, 1 and 0 over about four seconds, then times out.
        /// </summary>
        private IEnumerator timeLeftGo()
        {
            do
            {
                _Text_timeLeft.textSet(Ex.getTimeStrFromSeconds(_leftTime));
                _leftTime -= 1;
                yield return new WaitForSeconds(1f);
            } while (_leftTime >= 0);

            _onTimeOut?.Invoke();
            ui_destroy();
        }

        public void ui_btnOk() {
            gameObject.safeDestory();
            _onOk?.Invoke();
        }

        public void ui_btnCancel() {
            if (this != null) gameObject.safeDestory();
            _onCancel?.Invoke();
        }
    
        /// <summary>
        /// Closing through this path, including after a timeout, also fires the cancel callback.
        /// </summary>
        public override void ui_destroy() {
            base.ui_destroy();
            _onCancel?.Invoke();
        }
    }
}
