/*
 * Sets a description text in the LangPack.rFontS font, then resizes the cell's height to fit that
 * text plus heightAdd.
 */
using UnityEngine;
using UnityEngine.UI;
using CommonCode;
namespace JalmeDex
{
    public class Ui_Arena_ComCell : MonoBehaviour
    {
        public Text desText;

        public float heightAdd = 20;
        public void SetText(string str)
        {
            
            CommonCode.Ex.textSet(desText, str, LangPack.rFontS);
            CalHeight();
        }
        [ContextMenu("CalHeight")]
        void CalHeight()
        {
            
            var thisRect = transform as RectTransform;
            var thisSz = thisRect.sizeDelta;
            // Example: a preferredHeight of 40 with heightAdd 20 gives a height of 60, and the
            // width is kept.
            thisSz.y = heightAdd + desText.preferredHeight;
            thisRect.sizeDelta = thisSz;
        }
    }
}
