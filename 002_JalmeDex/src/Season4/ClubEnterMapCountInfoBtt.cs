/*
 * Shows infoRoot only while a pointer is held down on this object: it is hidden on Start, shown on
 * press and hidden on release, and a plain click does nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Season4
{
    public class ClubEnterMapCountInfoBtt : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler
    {
        public GameObject infoRoot;

        private void Start()
        {
            infoRoot.SetActive(false);
        }

        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
        }

        void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
        {
            infoRoot.SetActive(true);
        }

        void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
        {
            infoRoot.SetActive(false);
        }
    }
}
