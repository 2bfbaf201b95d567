/*
 * Each instance is a clickable option card. Clicking a card selects it: the previously selected
 * card is unselected through a shared static reference, the new one grows back to full scale,
 * moves to the front and shows its selected title, and then the listener in onClickEvent is called
 * with the card.
 */
using System;
using UnityEngine;
using DG.Tweening;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace JalmeDex
{
    public class UI_OperationSelectMode : MonoBehaviour,IPointerClickHandler
    {
        /// <summary>
        /// Holds the last card passed to Select and is shared by every instance, so the next Select
        /// can unselect it.
        /// </summary>
        private static UI_OperationSelectMode _nowMode;

        public Action<UI_OperationSelectMode> onClickEvent;
        public GameObject mask;
        public GameObject selectTitle;
        public GameObject unSelectTitle;

        public void ShowMask(bool value)
        {
            mask.SetActive(value);
        }
        
        public void Select()
        {
            if (_nowMode != null && _nowMode != this)
            {
                _nowMode.UnSelect();
            }

            _nowMode = this;
            mask.SetActive(false);
            // DOKill stops a running scale tween so two tweens don't fight. SetUpdate(true) runs
            // the 0.1 s tween on unscaled time, which is needed because the panel slows
            // Time.timeScale to 0.01.
            transform.DOKill();
            transform.DOScale(1,0.1f).SetUpdate(true);
            transform.SetAsLastSibling();
            selectTitle.SetActive(true);
            unSelectTitle.SetActive(false);
        }

        public void UnSelect()
        {
            mask.SetActive(true);
            transform.DOKill();
            transform.DOScale(0.9f,0.1f).SetUpdate(true);
            selectTitle.SetActive(false);
            unSelectTitle.SetActive(true);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            this.Select();
            onClickEvent?.Invoke(this);
        }
    }
}
