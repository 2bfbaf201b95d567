/*
 * Fills in the name, content and time texts of one chat layout and resizes the layout to fit the
 * content.
 */
using UnityEngine;
using UnityEngine.UI;
namespace Season4
{
    public class ClubChatItemShow : MonoBehaviour
    {
        public float heightAdd = 50;
        public Text nameTxt;
        public Text desTxt;
        public Text timeTxt;
        public RectTransform rootRt;

        private float _height;
        public float height { get
            {
                return _height;
            }
        }

        public void Show(string nameStr, string desStr, string timeStr)
        {
            nameTxt.text = nameStr;
            desTxt.text = desStr;
            this.timeTxt.text = timeStr;
            this.CalHeight();
        }

        /// <summary>
        /// Sets the content text's height to its preferred height, and the root's height to that
        /// plus heightAdd; for example, a preferred height of 60 with heightAdd 50 gives 110.
        /// </summary>
        private void CalHeight()
        {
            var dHeight = desTxt.preferredHeight;
            var size = desTxt.rectTransform.sizeDelta;
            size.y = dHeight;
            desTxt.rectTransform.sizeDelta = size;
            _height = this.heightAdd + dHeight;
            var sSize = this.rootRt.sizeDelta;
            sSize.y = _height;
            this.rootRt.sizeDelta= sSize;
        }
    }
}
