/*
 * Confirmation canvas for opening a trial tower floor. Show stores the caller's callback and shows
 * only the panels whose taskType matches the tower's, hiding the others, then starts the guide. A
 * panel's OK or close button, or the canvas close button, ends in OnPanelHide. That method runs
 * OnUIClose, passes the result to the stored callback, clears the callback and destroys the
 * canvas.
 */
using System;
using Season2;
using UnityEngine;

namespace SCTrial
{
    [Path("Canvas_SCTrial/SCTTowerOpenSureCanvas",true)]
    public class SCTTowerOpenSureCanvas : AOutComCanvas<SCTTowerOpenSureCanvas>
    {
        public SCTTowerOpenSurePanel[] panels = new SCTTowerOpenSurePanel[4];
        public SCTrialTriggerGuide guide;
        private Action<bool> _onHide;

        public void Show(int floor,SCTrialTower tower,Action<bool> onHide)
        {
            gameObject.SetActive(true);
            _onHide = onHide;
            OnUIOpen();
            foreach (var panel in panels)
            {
                if (panel.taskType == tower.taskType)
                {
                    panel.Show(floor,tower,OnPanelHide);
                }
                else
                {
                    panel.gameObject.SetActive(false);
                }
            }
            guide.GuidEnter();
        }

        public void UI_OnCloseBttClick()
        {
            OnPanelHide(false);
        }

        void OnPanelHide(bool result)
        {
            OnUIClose();
            _onHide?.Invoke(result);
            _onHide = null;
            Destroy(gameObject);
        }
    }
}
