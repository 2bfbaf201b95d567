/*
 * Shows a modal panel where the player picks click or joystick control, only while
 * Game_SaveLoad.hasSelectOperationMode is false. OnEnable slows game time and resets both cards,
 * then wires their click callbacks. A choice writes Game_SaveLoad.isJoystick, reveals the OK
 * button and masks the other card. Hide restores time and marks the choice as made, so Check won't
 * open the panel again.
 */
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    public class UI_OperationSelectPanel : MonoBehaviour
    {
        private static UI_OperationSelectPanel _instance;
        public static UI_OperationSelectPanel instance
        {
            get
            {
                // Unity's null check is also true for a destroyed object, so the prefab is
                // instantiated again if the earlier panel was destroyed.
                if (_instance == null)
                {
                    _instance =
                        GameObject.Instantiate<UI_OperationSelectPanel>(ResLoader.Load<UI_OperationSelectPanel>("OperationSelectPanel"));
                }

                return _instance;
            }
        }
        
        public UI_OperationSelectMode clickMode;
        public UI_OperationSelectMode joystickMode;
        public GameObject okBtt;
        
        public static void Check()
        {
            if (!Game_SaveLoad.hasSelectOperationMode)
            {
                instance.Show();
            }
        }

        public void Show()
        {
            gameObject.SetActive(true);
        }

        private void OnEnable()
        {
            // Slows the game to 1% speed while the panel is open; Hide sets it back to 1.
            Time.timeScale = 0.01f;
            clickMode.UnSelect();
            joystickMode.UnSelect();
            // UnSelect turns each mask on, so both masks are switched off again here and neither
            // card looks masked until one is clicked.
            clickMode.ShowMask(false);
            joystickMode.ShowMask(false);
            okBtt.SetActive(false);
            clickMode.onClickEvent = SelectClick;
            joystickMode.onClickEvent = SelectJoystick;
        }

        private void SelectJoystick(UI_OperationSelectMode mode)
        {
            Game_SaveLoad.isJoystick = true;
            okBtt.SetActive(true);
            clickMode.ShowMask(true);
        }

        private void SelectClick(UI_OperationSelectMode mode)
        {
            Game_SaveLoad.isJoystick = false;
            okBtt.SetActive(true);
            joystickMode.ShowMask(true);
        }

        public void Hide()
        {
            Time.timeScale = 1;
            Game_SaveLoad.hasSelectOperationMode = true;
            gameObject.SetActive(false);
        }
    }
}
