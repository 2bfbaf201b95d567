/*
 * Pinch-to-zoom for the grid: while banScale is false and exactly two touches are down, the change
 * in finger distance shrinks or grows gridRoot's uniform scale within minScale and maxScale. The
 * position is rescaled by the same ratio, and S6MapGridCanvas then limits the view.
 */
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

        private void DoTouchScroll()
        {
            if (Input.touchCount == 2)
            {
                Touch firstTouch = UnityEngine.Input.GetTouch(0);
                Touch secondTouch = UnityEngine.Input.GetTouch(1);
                Vector2 firstPos = firstTouch.position;
                Vector2 secondPos = secondTouch.position;
                // deltaPosition is the movement since the last frame, so subtracting it gives each
                // finger's previous position.
                Vector2 firstPrevPos = firstPos - firstTouch.deltaPosition;
                Vector2 secondPrevPos = secondPos - secondTouch.deltaPosition;
                Vector2 curSpan = firstPos - secondPos;
                Vector2 prevSpan = firstPrevPos - secondPrevPos;
                // Positive when the fingers move together. Example: 320 apart before and 300 now
                // gives 20, and with speed 0.002 the scale drops by 0.04.
                float spanShrink = (prevSpan.magnitude - curSpan.magnitude);
                if (spanShrink != 0f)
                {
                    float scale = gridRoot.localScale.x;
                    float oldScale = scale;
                    scale -= _mobileScaleSpeed * spanShrink;
                    scale = Mathf.Clamp(scale, minScale, maxScale);
                    gridRoot.localScale = new Vector3(scale, scale, scale);
                    Vector3 localPosition = gridRoot.localPosition;
                    // Multiplying by the new/old scale ratio keeps the point at the parent's
                    // origin fixed on screen. Example: position (100, 0) at scale 1 going to 0.8
                    // becomes (80, 0).
                    localPosition = localPosition * scale / oldScale;
                    gridRoot.localPosition = localPosition;
                    // Called after both scale and position change, so the view limit sees the
                    // final values.
                    S6MapGridCanvas.instance.LimitViewRect();
                }
            }
        }
    }
}
