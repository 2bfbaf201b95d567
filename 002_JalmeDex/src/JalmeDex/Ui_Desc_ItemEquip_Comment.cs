/*
 * Sizes a comment entry's frame to fit its message. fitFrameSize first calls Ex.uiUpdateGeometry
 * on the message, then sets the frame height to the message's preferred height plus _exHeight,
 * keeps the width, and returns the new height.
 */
using UnityEngine;
using UnityEngine.UI;
using CommonCode;
using TMPro;
using Spine.Unity;

namespace JalmeDex
{
    [ExecuteInEditMode]
    public class Ui_Desc_ItemEquip_Comment : MonoBehaviour
    {
        public RectTransform rRect { get { return transform as RectTransform; } }

        public Image _frame;
        public Text _userName;
        public Text _msg;
        public Text _thumbCount;

        [SerializeField]
        private int _exHeight;

        /// <summary>
        /// 数据库唯一索引
        /// </summary>
        [HideInInspector]
        public int _commentId = -1;

        public float fitFrameSize()
        {
            Ex.uiUpdateGeometry(_msg);
            var rectSize = _frame.rectTransform.sizeDelta;
            // For example, a preferred height of 48 with _exHeight 30 gives a frame height of 78.
            rectSize.y = _msg.preferredHeight + _exHeight;
            _frame.rectTransform.sizeDelta = rectSize;
            return rectSize.y;
        }
    }
}
