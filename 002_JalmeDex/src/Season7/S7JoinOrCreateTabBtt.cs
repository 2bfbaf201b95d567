/*
 * A sprite-based tab button. Pressing darkens its sprites and releasing restores them to white. A
 * click forwards the button to onClick and plays a UI sound. Selection is only a flag that the
 * owner sets through Select; a click does not change it.
 */
using System;
using CommonCode;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Season7 {
    public class S7JoinOrCreateTabBtt : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler
    {
        public Action<S7JoinOrCreateTabBtt> onClick;
        public bool right;
        public GameObject desObj;
        public SpriteRenderer[] _sprites;


        private bool _isSelect=false;

        /// <summary>
        /// The owner reads this before calling Select, to detect a click on the tab that is already
        /// selected.
        /// </summary>
        public bool isSelect => _isSelect;
        
        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            onClick?.Invoke(this);
            JalmeDex.Ex.fmod_play("", "event:/UI/ui_Union_Set", default(Vector3));
        }

        public void ShowDes(bool value)
        {
            desObj.SetActive(value);
        }
        
        

        public void Select(bool value)
        {
            _isSelect = value;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            foreach (var sprite in _sprites)
            {
                // DOKill(true) first completes any running color tween, so a quick press and
                // release never leaves two tweens competing. SetUpdate(true) keeps the fade
                // running when the time scale is zero.
                sprite.DOKill(true);
                    sprite.DOColor(Ex.strColor("#787878ff"),0.3f).SetUpdate(true);
            }
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            foreach (var sprite in _sprites)
            {
                sprite.DOKill(true);
                    sprite.DOColor(Color.white,0.3f).SetUpdate(true);
            }
        }
    }
}
