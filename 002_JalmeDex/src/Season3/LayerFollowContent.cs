/*
 * Each frame, sets this object's local x to the drag controller root's local x times factor,
 * leaving y and z unchanged; with factor 0.5 it moves half as far.
 */
using Season2;
using UnityEngine;
namespace Season3 
{
    public class LayerFollowContent : MonoBehaviour
    {
        public float factor = 1;
        // Update is called once per frame
        void Update()
        {
            var root = ASingleton<BossTreeDragController>.instance.root;
            var localPos = root.localPosition;
            var pos = transform.localPosition;
            pos.x = localPos.x * factor;
            transform.localPosition = pos;
        }
    }

}
