/*
 * Each frame, including in the editor, moves the ground pieces sideways in whole widths so they
 * follow gridRoot's scrolled and scaled x position.
 */
using UnityEngine;

namespace Season6
{
    [ExecuteAlways]
    public class S6GridGroundUI : UnityEngine.MonoBehaviour
    {
        public float groundWidth = 1000;
        public Transform[] grounds;
        public Transform gridRoot;

        void Refresh()
        {
            if (gridRoot == null)
            {
                return;
            }
            float scale = gridRoot.localScale.x;
            Vector3 rootPos = gridRoot.localPosition;
            float width = groundWidth;
            // Example: root x 1800, scale 1, width 1000 gives Floor(1.3) = 1, so ground i is
            // placed at x -(1 + i) * 1000.
            int from = Mathf.FloorToInt((rootPos.x / scale - width * 0.5f) / width);
            for (int i = 0; i < grounds.Length; i++)
            {
                float left = -(from + i) * width;
                if (grounds[i] != null)
                {
                    grounds[i].localPosition = new Vector3(left, 0, 0);
                }
            }
        }

        void Update()
        {
            Refresh();
        }
    }
}
