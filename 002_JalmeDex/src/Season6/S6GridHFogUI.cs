/*
 * Tiles vertical fog pieces and places them at one side of the role's view. In play mode this
 * transform's x is set to the grid column at the left or right edge of the view radius, pushed
 * outward by offSetX. Every frame, including in the editor, the ground pieces then move in whole
 * heights to follow gridRoot's y.
 */
using UnityEngine;

namespace Season6
{
    [ExecuteAlways]
    public class S6GridHFogUI : UnityEngine.MonoBehaviour
    {
        public float groundHeight = 1000;
        public float offSetX = 2;
        public Transform[] grounds;
        public Transform gridRoot;
        public float offSet;
        public bool left;

        void Refresh()
        {
            if (gridRoot == null)
            {
                return;
            }

            if (Application.isPlaying)
            {
                var config = SingletonConfig<S6Config>.instance;
                if (config == null)
                {
                    return;
                }

                Vector2Int rolePos = S6Data.Data.floorData.roleNodePos;
                int viewX = 0;

                Vector3 localPos;
                if (left)
                {
                    // Example: role x 4 with radius 3 gives column 1 on the left side and column 7
                    // on the right. Each side is then moved a further offSetX away from the role.
                    viewX = rolePos.x - config.viewRadius;
                    localPos = S6MapGridCanvas.instance.GetNodeLocalPos(viewX, 0);
                    localPos.x -= offSetX;
                }
                else
                {
                    viewX = rolePos.x + config.viewRadius;
                    localPos = S6MapGridCanvas.instance.GetNodeLocalPos(viewX, 0);
                    localPos.x += offSetX;
                }
                // Only x is taken from the node position; the fog keeps its own y and z.
                var mePos = transform.localPosition;
                mePos.x = localPos.x;
                transform.localPosition = mePos;
            }

            float scale = gridRoot.localScale.x;
            Vector3 rootPos = gridRoot.localPosition;
            float height = groundHeight;
            // Example: root y 2300, scale 1, height 1000 gives Floor(1.8) = 1, so ground i is
            // placed at y -(1 + i) * 1000.
            int from = Mathf.FloorToInt((rootPos.y / scale - height * 0.5f) / height);
            for (int i = 0; i < grounds.Length; i++)
            {
                float top = -(from + i) * height;
                if (grounds[i] != null)
                {
                    grounds[i].localPosition = new Vector3(0, top, 0);
                }
            }
        }

        void Update()
        {
            Refresh();
        }
    }
}
