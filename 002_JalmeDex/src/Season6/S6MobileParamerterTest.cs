/*
 * Test panel that reads a drag speed and a scroll-scale speed from two input fields and writes
 * them into the grid canvas and the scroll controller. The platform decides which pair of fields
 * is set: mobile fields on mobile, mouse fields elsewhere. The toggle decides whether the grid
 * follows the drag. The click handler does nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Season6
{
    public class S6MobileParamerterTest : MonoBehaviour, IPointerClickHandler
    {
        public S6MapGridCanvas gridCanvas;

        public S6UIGridScrollController scrollCon;

        public GameObject testRoot;

        public InputField scrollSpeedTxt;

        public InputField dragSpeedTxt;

        public Toggle dragMode2;

        private float _lastDownTime;

        private int _downCount;

        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {

        }

        private void OnEable()
        {
            testRoot.SetActive(false);
        }

        public void UITestOkBttClick()
        {
            // float.Parse throws on empty or non-numeric text; both parses run before any
            // assignment, so a bad entry leaves every field unchanged.
            float dragSpeed = float.Parse(dragSpeedTxt.text);

            float scrollSpeed = float.Parse(scrollSpeedTxt.text);

            // Only one platform's values change per click, and the other pair keeps its previous
            // values.
            if(Application.isMobilePlatform)
            {
                gridCanvas.mobileDragSpeed = dragSpeed;
                scrollCon._mobileScaleSpeed = scrollSpeed;             
            }
            else
            {
                gridCanvas.dragSpeed = dragSpeed;
                scrollCon._mouseScaleSpeed = scrollSpeed;
            }

            gridCanvas.followDrag = dragMode2.isOn;
        }

        public void Close()
        {
            testRoot.SetActive(false);
        }
    }
}
