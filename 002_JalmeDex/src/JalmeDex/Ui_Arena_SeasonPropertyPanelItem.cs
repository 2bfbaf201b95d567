/*
 * Shows one season property row: Show sets the title and description, then sizes the description
 * to its preferred height and the row to that height plus hAdd.
 */
using UnityEngine;
using UnityEngine.UI;
using CommonCode;

namespace JalmeDex
{
    public class Ui_Arena_SeasonPropertyPanelItem : MonoBehaviour
    {
        /// <summary>
        /// Vertical padding added to the description height to get the row height.
        /// </summary>
        public float hAdd = 30f;
        [SerializeField]
        Text _textName;
        [SerializeField]
        Text _textDesc;

        public void Show(string title, string msg)
        {
            _textName.textSet(title);
            _textName.MyBestFit();
            _textDesc.textSet(msg);
            CalHeight();
        }

        /// <summary>
        /// Must run after the description text is set so preferredHeight reflects it.
        /// </summary>
        void CalHeight()
        {
            var rt1 = _textDesc.rectTransform;
            var sizeDeta = rt1.sizeDelta;
            sizeDeta.y = _textDesc.preferredHeight;
            rt1.sizeDelta = sizeDeta;

            var rt = transform as RectTransform;
            var sizeDelta2 = rt.sizeDelta;
            sizeDelta2.y = sizeDeta.y + hAdd;
            rt.sizeDelta = sizeDelta2;
        }
    }
}
