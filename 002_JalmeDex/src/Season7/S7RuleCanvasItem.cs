/*
 * One rule line: Show sets the text, then CalHeight sets the row's RectTransform height to the
 * text's preferredHeight, so a long rule makes a taller row.
 */
using UnityEngine;
using UnityEngine.UI;
namespace Season7
{
    public class S7RuleCanvasItem : MonoBehaviour
    {
        public Text msgTxt;
        public void Show(string msg)
        {
            this.msgTxt.text = msg;
            CalHeight();
        }

        private void CalHeight()
        {
            var r = msgTxt.rectTransform.sizeDelta;
            r.y = msgTxt.preferredHeight;
            var selfR = this.transform as RectTransform;
            var selfS = selfR.sizeDelta;
            selfS.y = r.y;
            selfR.sizeDelta = selfS;

        }
    }
}
