using UnityEngine;

namespace Season6
{
    public class S6UIGridScrollController : MonoBehaviour
    {
        public RectTransform gridRoot;

        public float minScale = 0.5f;

        public float maxScale = 1;

        public bool debugMove;

        public bool banScale;

        public float _mouseScaleSpeed = 2;

        public float _mobileScaleSpeed = 0.002f;

        private void Update()
        {
            if (debugMove)
            {
                debugMove = false;
                if (gridRoot.anchoredPosition == Vector2.zero)
                {
                }
            }
            if (!banScale)
            {
                DoTouchScroll();
            }
        }

        /// <summary>
        /// Pinch zoom compares the finger distance this frame with the previous one. Spreading the
        /// fingers makes the difference negative and enlarges the grid.
        /// </summary>
        private void DoTouchScroll()
        {
            if (Input.touchCount == 2)
            {
                Touch touch = UnityEngine.Input.GetTouch(0);
                Touch touch2 = UnityEngine.Input.GetTouch(1);
                Vector2 position = touch.position;
                Vector2 position2 = touch2.position;
                Vector2 vector = position - touch.deltaPosition;
                Vector2 vector2 = position2 - touch2.deltaPosition;
                Vector2 vector3 = position - position2;
                Vector2 vector4 = vector - vector2;
                float magnitude = (vector4.magnitude - vector3.magnitude);
                if (magnitude != 0f)
                {
                    float x = gridRoot.localScale.x;
                    float num = x;
                    x -= _mobileScaleSpeed * magnitude;
                    // The scale is clamped to the range [minScale, maxScale].
                    x = Mathf.Clamp(x, minScale, maxScale);
                    gridRoot.localScale = new Vector3(x, x, x);
                    Vector3 localPosition = gridRoot.localPosition;
                    // Scaling the position by the same ratio keeps the view centred. Going from
                    // 0.5 to 1 doubles the offset.
                    localPosition = localPosition * x / num;
                    gridRoot.localPosition = localPosition;
                    // The view is clamped again after the zoom so it cannot pan past the grid
                    // edges.
                    S6MapGridCanvas.instance.LimitViewRect();
                }
            }
        }
    }
}
