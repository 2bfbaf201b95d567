/*
 * Every frame shows the role's node row plus one, so row 0 reads as depth 1.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Season6
{
    public class S6UIDepthShow : MonoBehaviour
    {
        public Text depthTxt;
        private void Update()
        {
            var pos = S6Data.Data.floorData.roleNodePos;
            depthTxt.text = (pos.y + 1).ToString() ?? "";
        }
    }
}
