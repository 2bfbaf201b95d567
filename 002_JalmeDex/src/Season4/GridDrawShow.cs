/*
 * Draws a red grid of width by height cells, each cellSize in size, on the XZ plane as scene
 * gizmos starting at this object's position. Start and Update are empty, so the component only
 * affects the editor drawing.
 */
using UnityEngine;

namespace Season4
{
    public class GridDrawShow : MonoBehaviour
    {
        public int width = 10;
        public int height = 10;
        /// <summary>
        /// cellSize.x spans world x and cellSize.y spans world z; only the transform's position is
        /// applied, not its rotation or scale.
        /// </summary>
        public Vector2 cellSize = new Vector2(4, 4);

        // Start is called before the first frame update
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }

        void OnDrawGizmos()
        {
            Gizmos.color = Color.red;

            Vector3 origin = transform.position;

            // Uses <= because width cells need width + 1 lines; width 10 with cellSize.x 4 gives
            // lines at x = 0, 4, ... 40.
            for (int x = 0; x <= width; x++)
            {
                Vector3 start = new Vector3(x * cellSize.x, 0, 0);
                Vector3 end = new Vector3(x * cellSize.x, 0, height * cellSize.y);

                Gizmos.DrawLine(origin + start, origin + end);
            }

            for (int z = 0; z <= height; z++)
            {
                Vector3 start = new Vector3(0, 0, z * cellSize.y);
                Vector3 end = new Vector3(width * cellSize.x, 0, z * cellSize.y);

                Gizmos.DrawLine(origin + start, origin + end);
            }
        }
    }
}
