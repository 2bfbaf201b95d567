/*
 * Shows desRoot only while a pointer is held down on this object, and hides it again each time the
 * object is enabled.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Season4
{
    public class S4BattleBuffUI : MonoBehaviour,IPointerDownHandler,IPointerUpHandler
    {
        public GameObject desRoot;
        private void OnEnable()
        {
            desRoot.SetActive(false);
        }

        void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
        {
            desRoot.SetActive(true);
        }

        void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
        {
            desRoot.SetActive(false);
        }
    }
}
