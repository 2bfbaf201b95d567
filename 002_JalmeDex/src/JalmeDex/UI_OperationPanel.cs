/*
 * Lets the player choose click or joystick movement and toggle automatic pathfinding, with the
 * choices kept in Game_SaveLoad.isJoystick and autoFindPath. OnEnable reflects the stored mode on
 * the two title buttons, hides the joystick button when the version type is Mac_Editor, wires the
 * callbacks and raises the Ui_Menu mask. OnDisable lowers the mask.
 */
namespace JalmeDex
{
    using CommonCode;
    using System;
    using UnityEngine;

    public class UI_OperationPanel : MonoBehaviour
    {
        public UI_OperationTitleBtt clickBtt;
        public UI_OperationTitleBtt joystickBtt;
        public UI_SwitchBtt autoPathBtt;

        public void Show()
        {
            base.gameObject.SetActive(true);
        }

        private void OnEnable()
        {
            if (Game_SaveLoad.isJoystick)
            {
                this.joystickBtt.Select();
                this.clickBtt.UnSelect();
            }
            else
            {
                this.joystickBtt.UnSelect();
                this.clickBtt.Select();
            }
            if (Vals.Inst._versionType._curVersion == versionType.Mac_Editor)
            {
                // This class never reactivates the joystick button.
                joystickBtt.gameObject.SetActive(false);
            }
            // Assigned rather than added, so repeated enables keep one handler per button.
            this.clickBtt.onClickEvent = new Action<UI_OperationTitleBtt>(this.OnClickModeClick);
            this.joystickBtt.onClickEvent = new Action<UI_OperationTitleBtt>(this.OnJoystickModeClick);
            this.autoPathBtt.Init(Game_SaveLoad.autoFindPath);
            this.autoPathBtt.onValueChangeEvent = new Action<bool>(this.OnAutoPathChange);
            Glb<Ui_Menu>.Inst.ShowMask(true);
        }

        /// <summary>
        /// Only the stored flag changes here; the switch has already redrawn itself on click.
        /// </summary>
        private void OnAutoPathChange(bool value)
        {
            Game_SaveLoad.autoFindPath = value;
        }

        public void ResetAll()
        {
            Game_SaveLoad.autoFindPath = false;
            Game_SaveLoad.isJoystick = false;
            this.autoPathBtt.Init(true);
            this.joystickBtt.UnSelect();
            this.clickBtt.Select();
        }

        /// <summary>
        /// The title button selects itself after this callback, so only the stored mode is changed
        /// here.
        /// </summary>
        private void OnClickModeClick(UI_OperationTitleBtt btt)
        {
            Game_SaveLoad.isJoystick = false;
        }

        private void OnJoystickModeClick(UI_OperationTitleBtt btt)
        {
            Game_SaveLoad.isJoystick = true;
        }

        public void Hide()
        {
            base.gameObject.SetActive(false);
        }

        private void OnDisable()
        {
            base.gameObject.SetActive(false);
            Glb<Ui_Menu>.Inst.ShowMask(false);
        }
    }
}
