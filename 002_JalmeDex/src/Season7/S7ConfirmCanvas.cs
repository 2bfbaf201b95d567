/*
 * Yes/no dialog. It stores the callback and shows the message. Either button destroys the dialog
 * first, then reports true for OK or false for close.
 */
using UnityEngine;
using UnityEngine.UI;
using Season2;
namespace Season7
{
    [Path("Canvas_S7/S7ConfirmCanvas", true, true)]
    public class S7ConfirmCanvas : AComCanvas<S7ConfirmCanvas>
    {
        public Text msgTxt;
        /// <summary>
        /// Runs at most once per shown dialog, since either button destroys the object.
        /// </summary>
        private System.Action<bool> _onFinish;
        public void Show(string msg, System.Action<bool> onFinish)
        {
            _onFinish = onFinish;
            this.gameObject.SetActive(true);
            msgTxt.text = msg;
        }
        public void UI_OKBttClick()
        {
            GameObject.Destroy(this.gameObject);
            _onFinish?.Invoke(true);
        }
        public void UI_CloseBttClick()
        {
            GameObject.Destroy(this.gameObject);
            _onFinish?.Invoke(false);
        }

    }
}
