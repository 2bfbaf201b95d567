/*
 * A two-state chat toolbar button that swaps its selected and normal roots and records isSelect. A
 * click only raises onClickEvent, and the owner decides whether to toggle the button.
 */
using Season2;
using JalmeDex;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using CommonCode;
using System;
namespace Season7
{
    public class S7ComChatBtt : MonoBehaviour, IPointerClickHandler
    {
        public Action<S7ComChatBtt> onClickEvent;
        public bool isSelect { get; private set; }
        public GameObject selectRoot;
        public GameObject normalRoot;
        public void Select(bool value)
        {
            // isSelect is what the owner reads to decide whether a click opens or closes its
            // panel.
            this.isSelect = value;
            selectRoot.SetActive(value);
            normalRoot.SetActive(!value);
        }
        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            onClickEvent?.Invoke(this);
        }
    }
}
