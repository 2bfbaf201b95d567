/*
 * A click toggle that swaps an Image between on and off sprites. beforeClickChangeValueEvent can
 * veto a click by returning false, and every assignment to isOn refreshes the sprite and raises
 * onValueChanged.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Season4
{
    public class MyToggle : MonoBehaviour, IPointerClickHandler
    {
        public Func<bool> beforeClickChangeValueEvent;
        public Action<bool> onValueChanged;
        #region 私有
        [SerializeField]
        private Image _iconImg;
        [SerializeField]
        private Sprite _onIcon;
        [SerializeField]
        private Sprite _offIcon;
        [SerializeField]
        private bool _on;
        public bool isOn
        {
            get
            {
                return _on;
            }
            set
            {
                // Refreshes and raises onValueChanged on every assignment, even when the new value
                // equals the old one.
                _on = value;
                Refresh();
                onValueChanged?.Invoke(_on);
            }
        }

        [ContextMenu("Refresh")]
        private void Refresh()
        {
            if (_on)
            {
                _iconImg.sprite = _onIcon;
            }
            else
            {
                _iconImg.sprite = _offIcon;
            }
        }

        #endregion
        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            //点击是先查看是否有前置事件
            if(beforeClickChangeValueEvent != null)
            {
                // Only a false from the hook cancels the click; with no hook set, every click
                // flips the value.
                if (!beforeClickChangeValueEvent())
                {
                    return;
                }
            }
            isOn = !_on;
        }
    }
}
