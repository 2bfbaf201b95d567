/*
 * Each frame, including in the editor, follows gridRoot's vertical scroll and moves the wall
 * pieces in whole heights. With byScale, this transform copies the root's y plus offSet and its
 * scale, then tiles in its own scaled space. Otherwise it keeps its own scale, takes the root's y
 * divided by scale plus offSet, and tiles from that divided y.
 */
using UnityEngine;

namespace Season6
{
    [ExecuteAlways]
    public class S6GridWallUI : UnityEngine.MonoBehaviour
    {
        public float groundHeight = 1000;
        public Transform[] grounds;
        public Transform gridRoot;
        public float offSet;
        public bool byScale = true;

        void Refresh()
        {
            if (gridRoot == null)
            {
                return;
            }
            if (byScale)
            {
                float scale = gridRoot.localScale.x;
                Vector3 rootPos = gridRoot.localPosition;
                Vector3 pos = transform.localPosition;
                pos.y = rootPos.y + offSet;
                transform.localPosition = pos;
                transform.localScale = Vector3.one * scale;

                float height = groundHeight;
                // offSet is included here but not in the other branch. Example: y 2300, scale 1,
                // height 1000 gives Floor(1.8) = 1, so ground i is placed at -(1 + i) * 1000.
                int from = Mathf.FloorToInt((((pos.y) / scale) - height * 0.5f) / height);
                for (int i = 0; i < grounds.Length; i++)
                {
                    float bottom = -(from + i) * height;
                    if (grounds[i] != null)
                    {
                        grounds[i].localPosition = new Vector3(0, bottom, 0);
                    }
                }
            }
            else
            {
                float scale = gridRoot.localScale.x;
                // Example: root y 2300 at scale 2 gives groupY 1150, and Floor(0.65) = 0, so
                // ground i is placed at -i * 1000.
                float groupY = gridRoot.localPosition.y / scale;
                float height = groundHeight;
                int from = Mathf.FloorToInt((groupY - height * 0.5f) / height);
                Vector3 pos = transform.localPosition;
                pos.y = groupY + offSet;
                transform.localPosition = pos;
                for (int i = 0; i < grounds.Length; i++)
                {
                    float bottom = -(from + i) * height;
                    if (grounds[i] != null)
                    {
                        grounds[i].localPosition = new Vector3(0, bottom, 0);
                    }
                }
            }
        }

        void Update()
        {
            Refresh();
        }
    }
}
