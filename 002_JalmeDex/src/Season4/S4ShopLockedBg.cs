/*
 * Lays out the banner over a locked group of shop items. It sets the localized unlock text for an
 * area, then sizes and places itself. The width the text leaves free is split between two lines,
 * one on each side.
 */
using UnityEngine;
using UnityEngine.UI;
using CommonCode;

namespace Season4
{
    public class S4ShopLockedBg : MonoBehaviour
    {
        public RectTransform leftLine;
        public RectTransform rightLine;
        public Text unlockDesTxt;

        public void Show(int areaIndex, float width,float posX)
        {
            gameObject.SetActive(true);

            var key = "s4_shop_unlockDes" + areaIndex;
            unlockDesTxt.text = key.local();

            var textWidth = unlockDesTxt.preferredWidth;

            var thisRt = transform as RectTransform;

            var size = thisRt.sizeDelta;
            size.x = width;
            thisRt.sizeDelta = size;

            var pos = thisRt.anchoredPosition;
            pos.x = posX;
            thisRt.anchoredPosition = pos;

            // Each line gets half of the width the text leaves, never below zero. A width of 450
            // with text 250 wide gives 100 per line; text 500 wide gives 0.
            var lineWidth = width - textWidth;
            lineWidth = lineWidth * 0.5f;
            lineWidth = Mathf.Max(0,lineWidth);

            size = leftLine.sizeDelta;
            size.x = lineWidth;
            leftLine.sizeDelta = size;
            rightLine.sizeDelta = size;
        }
    }
}
