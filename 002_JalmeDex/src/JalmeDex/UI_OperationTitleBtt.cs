/*
 * A tab-style button that switches between a selected and an unselected visual root. A single
 * static _nowBtt is shared by every instance, so selecting any button first unselects the one
 * selected before it. A pointer click runs onClickEvent with this button and then selects it.
 */
namespace JalmeDex
{
    using System;
    using UnityEngine;
    using UnityEngine.EventSystems;

    public class UI_OperationTitleBtt : MonoBehaviour, IPointerClickHandler
    {
        private static UI_OperationTitleBtt _nowBtt;

        public Action<UI_OperationTitleBtt> onClickEvent;

        public GameObject selectRoot;
        public GameObject unSelectRoot;

        /// <summary>
        /// Clears the shared reference when this button becomes inactive, so a later Select on
        /// another button does not unselect it.
        /// </summary>
        private void OnDisable()
        {
            if (_nowBtt == this)
            {
                _nowBtt = null;
            }
        }

        public void Select()
        {
            if(_nowBtt != null)
            {
                _nowBtt.UnSelect();
            }
            this.selectRoot.SetActive(true);
            this.unSelectRoot.SetActive(false);
            _nowBtt = this;
        }

        public void UnSelect()
        {
            this.selectRoot.SetActive(false);
            this.unSelectRoot.SetActive(true);
        }

        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            onClickEvent?.Invoke(this);
            Select();
        }
    }
}
