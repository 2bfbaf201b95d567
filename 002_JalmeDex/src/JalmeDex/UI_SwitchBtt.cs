/*
 * A two-state switch that shows _btnOn when its value is true and _btnOff when it is false. Init
 * sets the value without raising onValueChangeEvent. A click on any child Button flips the value,
 * redraws it and then reports the new value. Start hooks these buttons, including inactive ones.
 */
namespace JalmeDex
{
    using CommonCode;
    using System;
    using UnityEngine;
    using UnityEngine.UI;

    public class UI_SwitchBtt : MonoBehaviour
    {
        public Action<bool> onValueChangeEvent;
        [SerializeField]
        private RectTransform _btnOn;
        [SerializeField]
        private RectTransform _btnOff;

        private bool _value;

        private void Start()
        {
            foreach (Button button in base.GetComponentsInChildren<Button>(true))
            {
                Ex_GameObject.AddListener(button, UnityEngine.EventSystems.EventTriggerType.PointerClick, delegate () {
                    this.OnClick();
                });
            }
        }

        public void Init(bool value)
        {
            this._value = value;
            this.Refresh();
        }

        private void Refresh()
        {
            if (_value)
            {
                Ex_GameObject.to(_btnOn.gameObject, true);
                Ex_GameObject.to(_btnOff.gameObject, false);
            }
            else
            {
                Ex_GameObject.to(_btnOn.gameObject, false);
                Ex_GameObject.to(_btnOff.gameObject, true);
            }
        }

        public void OnClick()
        {
            // The flip and redraw happen before the callback, so handlers receive the new value
            // and can override it with Init.
            this._value = !this._value;
            this.Refresh();
            if (this.onValueChangeEvent != null)
            {
                this.onValueChangeEvent(this._value);
            }
        }
    }
}
