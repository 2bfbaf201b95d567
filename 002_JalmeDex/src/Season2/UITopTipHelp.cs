/*
 * Shows the localized tip for key at this object's position while the pointer is held down on it,
 * and hides it on release.
 */
using UnityEngine;
using CommonCode;

namespace Season2
{
    public class UITopTipHelp : MonoBehaviour, UnityEngine.EventSystems.IPointerDownHandler, UnityEngine.EventSystems.IPointerUpHandler
    {
        public string key;
        void UnityEngine.EventSystems.IPointerDownHandler.OnPointerDown(UnityEngine.EventSystems.PointerEventData eventData)
        {
            //設置字串 然後顯示
            AComCanvas<TopTipInfoPanel>.instance.ShowInfo(transform.position,key.local());
        }
        void UnityEngine.EventSystems.IPointerUpHandler.OnPointerUp(UnityEngine.EventSystems.PointerEventData eventData)
        {
            //隱藏
            AComCanvas<TopTipInfoPanel>.instance.Hide();
        }
        /// <summary>
        /// Disabling during a press gets no pointer-up, so the panel is hidden here if it is still
        /// showing.
        /// </summary>
        private void OnDisable()
        {
            TopTipInfoPanel.HideIfShow();
        }
    }
}
