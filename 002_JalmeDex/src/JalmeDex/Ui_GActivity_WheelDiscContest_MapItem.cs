/*
 * One cell of the wheel-disc board: a Refresh overload sets its background color, icon and press
 * callbacks; TweenRefresh flips the cell edge-on so its content can change mid-turn; pointer down
 * and up call back with the cell's index and position so a caller can show and hide a pop box.
 * Pointer events use the callbacks stored by the latest Refresh.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Action = System.Action;

namespace JalmeDex
{
    //帝王豪赌转盘活动赌盘单个格子
    public class Ui_GActivity_WheelDiscContest_MapItem : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        /// <summary>
        /// Identifies this cell to the pop-box callback. It is set in the inspector, not by
        /// Refresh.
        /// </summary>
        [SerializeField] public int _index;
        [SerializeField] private Image _bg;
        [SerializeField] private Image _icon;
        [SerializeField] private ParticleSystem _atkFx;
        private Action<int, Vector3> _onPopBox = null;
        private Action _onHidePopBox = null;

        private void OnEnable()
        {
            // Clears any rotation left from an interrupted flip, so the cell shows face-on again.
            transform.localEulerAngles = Vector3.zero;
        }

        public void Refresh(CompositeItemData awardData, Color bgColor, Action<int, Vector3> onPopBox, Action onHidePopBox)
        {
            awardData.SetIcon(_icon,128);
            _bg.color = bgColor;
            _onPopBox = onPopBox;
            _onHidePopBox = onHidePopBox;
            _icon.gameObject.SetActive(true);
            _atkFx.gameObject.SetActive(false);
        }

        public void Refresh(Sprite icon, Color bgColor, Action<int, Vector3> onPopBox, Action onHidePopBox, bool isShowAtkFx = false)
        {
            _icon.sprite = icon;
            _icon.SetNativeSize();
            _bg.color = bgColor;
            _onPopBox = onPopBox;
            _onHidePopBox = onHidePopBox;
            _icon.gameObject.SetActive(true);
            _atkFx.gameObject.SetActive(isShowAtkFx);
        }

        /// <summary>
        /// Empty-cell variant: hides the icon and the attack effect and keeps only the background
        /// color.
        /// </summary>
        public void Refresh(Color bgColor, Action<int, Vector3> onPopBox, Action onHidePopBox)
        {
            _icon.gameObject.SetActive(false);
            _bg.color = bgColor;
            _onPopBox = onPopBox;
            _onHidePopBox = onHidePopBox;
            _atkFx.gameObject.SetActive(false);
        }

        public void TweenRefresh(Action onRefresh)
        {
            // Stopping the running flip and zeroing the angle keeps a repeated call from starting
            // halfway. Each half takes 0.15 s, 0.3 s in all, and SetUpdate(true) makes the tween
            // ignore the time scale.
            transform.DOKill();
            transform.localEulerAngles = Vector3.zero;
            transform.DOLocalRotate(new Vector3(0,90,0), 0.15f)
                .SetUpdate(true)
                .SetEase(Ease.Linear)
                .OnComplete(()=>{
                    // onRefresh runs at 90 degrees, while the cell is edge-on, so the content swap
                    // is hidden.
                    onRefresh();
                    transform.DOLocalRotate(new Vector3(0,0,0), 0.15f)
                        .SetUpdate(true)
                        .SetEase(Ease.Linear);
                });
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            _onPopBox?.Invoke(_index, transform.position);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            _onHidePopBox?.Invoke();
        }
    }
}
