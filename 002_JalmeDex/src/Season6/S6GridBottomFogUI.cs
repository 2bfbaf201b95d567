/*
 * Each frame, including in the editor, moves the ground pieces sideways in whole widths to follow
 * gridRoot's x scroll. In play mode it also moves itself to the grid row at the bottom of the
 * role's view, and shifts tipRoot by the root's horizontal offset.
 */
using UnityEngine;


namespace Season6
{
    [ExecuteAlways]
    public class S6GridBottomFogUI : MonoBehaviour
    {
        public float groundWidth = 1000;
        public RectTransform tipRoot;
        public Transform[] grounds;
        public Transform gridRoot;
        public float groundOffY = -212;
        public float offSetY = -2;

        void Refresh()
        {
            if (gridRoot == null)
            {
                return;
            }
            float scale = gridRoot.localScale.x;
            Vector3 rootPos = gridRoot.localPosition;
            float width = groundWidth;
            // Example: root x 1800, scale 1, width 1000 gives Floor(1.3) = 1. Ground 0 goes to x
            // -1000 and ground 1 to x -2000.
            int from = Mathf.FloorToInt((rootPos.x / scale - width * 0.5f) / width);

            if (Application.isPlaying)
            {
                var config = SingletonConfig<S6Config>.instance;
                if (config == null)
                {
                    // Without the config this frame returns before tiling the grounds as well.
                    return;
                }

                Vector2Int rolePos = S6Data.Data.floorData.roleNodePos;
                // The row is the role's row plus viewRadius, capped at the deepest row. For
                // example, role y 5 with radius 3 gives row 8.
                int viewY = rolePos.y + config.viewRadius;
                int maxViewY = config.data.maxDepth - 1;
                if (viewY > maxViewY)
                {
                    viewY = maxViewY;
                }
                Vector2 localPos = S6MapGridCanvas.instance.GetNodeLocalPos(0, viewY);
                localPos.y += offSetY;
                transform.localPosition = localPos;

                // tipRoot moves opposite to the root's x, divided by the root's scale.
                var tipPos = new Vector3(-rootPos.x / scale, 0, 0);
                tipRoot.localPosition = tipPos;
            }
            for (int i = 0; i < grounds.Length; i++)
            {
                float left = -(from + i) * width;
                if (grounds[i] != null)
                {
                    grounds[i].localPosition = new Vector3(left, groundOffY, 0);
                }
            }
        }

        void Update()
        {
            Refresh();
        }
    }
}
