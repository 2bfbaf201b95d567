/*
 * Holds the widget references for one prize entry and passes pointer clicks on it to the onClick
 * delegate. With no delegate set, a click does nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using CommonCode;
using DG.Tweening;

namespace JalmeDex
{
    public class Ui_CookingWorkshop_PrizeItem : MonoBehaviour, IPointerClickHandler
    {
        public Image _icon;
        public Text _textNum;
        public CustomUiState _uiState;
        public Animator _ani;
        public Action<PointerEventData> onClick;
        public float _beginPosY = -160f;
        public float _offPosY = -100f;

        public void OnPointerClick(PointerEventData eventData)
        {
            onClick?.Invoke(eventData);
        }
    }
}
