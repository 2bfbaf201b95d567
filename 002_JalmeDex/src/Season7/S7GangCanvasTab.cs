/*
 * Tab header that switches between its normal and selected visuals and passes clicks to
 * onSelectEvent, ignoring them while selected.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Season7
{
    public class S7GangCanvasTab : MonoBehaviour, IPointerClickHandler
    {
        public Action<S7GangCanvasTab> onSelectEvent;
        public int index = 0;
        public GameObject normalRoot;
        public GameObject selectRoot;

        /// <summary>
        /// Changed only through Select, so the owner's Select calls decide which tab ignores
        /// clicks.
        /// </summary>
        private bool _isSelect = false;

        public void Select(bool value)
        {
            this._isSelect = value;
            this.normalRoot.SetActive(!value);
            this.selectRoot.SetActive(value);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (this._isSelect)
            {
                return;
            }

            this.onSelectEvent?.Invoke(this);
        }
    }
}
