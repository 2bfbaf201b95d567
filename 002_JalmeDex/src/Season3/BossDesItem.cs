/*
 * Fills a title and a description text, then resizes itself to fit. The content rect takes the
 * description's preferred height plus contentHeightAdd, and the item's own height adds heightAdd
 * on top of that. The result is exposed through height so callers can lay items out.
 */
using UnityEngine;

namespace Season3
{
    public class BossDesItem : MonoBehaviour
    {
        public UnityEngine.UI.Text titleTxt;
        public UnityEngine.UI.Text descTxt;
        public float heightAdd;
        public float contentHeightAdd;
        public RectTransform contentRt;

        private float _height;
        public float height
        {
            get
            {
                return _height;
            }
        }

        public void Show(string title, string des)
        {
            titleTxt.text = title;
            descTxt.text = des;
            ReCalSize();
        }

        /// <summary>
        /// Example: a preferredHeight of 120 with contentHeightAdd 20 and heightAdd 30 gives a
        /// content height of 140 and an item height of 170.
        /// </summary>
        [ContextMenu("计算高度")]
        void ReCalSize()
        {
            Vector2 contentSiz = contentRt.sizeDelta;
            contentSiz.y = descTxt.preferredHeight + contentHeightAdd;
            contentRt.sizeDelta = contentSiz;

            _height = contentSiz.y + heightAdd;

            var selfRt = transform as RectTransform;
            Vector2 selfSize = selfRt.sizeDelta;
            selfSize.y = _height;

            selfRt.sizeDelta = selfSize;
        }
    }
}
