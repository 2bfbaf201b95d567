/*
 * Modal prompt that shows the menu mask while enabled and hides it when disabled. InitUI stores
 * two callbacks: the switch button runs the switch callback, and closing runs the optional give-up
 * callback. Both paths only deactivate the object.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_Settings_AccountRepeat : Ui_Generic_ex
    {
        System.Action _OnSwitch;
        System.Action _OnGiveUp;

        private void OnEnable()
        {
            CommonCode.Glb<Ui_Menu>.Inst.ShowMask(true);
        }

        private void OnDisable()
        {
            CommonCode.Glb<Ui_Menu>.Inst.ShowMask(false);
        }

        public void InitUI(System.Action onSwitch, System.Action onGiveUp = null)
        {
            _OnSwitch = onSwitch;
            _OnGiveUp = onGiveUp;
        }

        public void OnBtn_Switch()
        {
            _OnSwitch?.Invoke();
            CommonCode.Ex_GameObject.to(gameObject, false);
        }

        public override void ui_destroy()
        {
            _OnGiveUp?.Invoke();
            CommonCode.Ex_GameObject.to(gameObject, false);
        }
    }
}
