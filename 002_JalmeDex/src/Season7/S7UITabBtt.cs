/*
 * A generic tab button. Select swaps between its normal and selected visuals, and a click forwards
 * the tab to onClickEvent.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Season7 {
    public class S7UITabBtt : MonoBehaviour, IPointerClickHandler {
        public Action<S7UITabBtt> onClickEvent;
        public GameObject normalRoot;
        public GameObject selectRoot;

        /// <summary>
        /// Set at runtime by the owner to identify the tab; it is not saved with the object.
        /// </summary>
        [NonSerialized]
        public int index;
        
        public void Select(bool value)
        {
            normalRoot.SetActive(!value);
            selectRoot.SetActive(value);
        }

        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            onClickEvent?.Invoke(this);
        }
    }
}
