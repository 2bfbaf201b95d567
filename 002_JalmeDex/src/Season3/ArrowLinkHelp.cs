/*
 * Turns and stretches an arrow so it points from this object to a target transform. It runs in
 * edit mode too, once on Start and every frame while always is set. The y scale is sized so the
 * sprite's height covers the distance.
 */
using UnityEngine;

namespace Season3
{
    [ExecuteInEditMode]
    public class ArrowLinkHelp : MonoBehaviour
    {
        public Transform to;
        public float normalLength = 10.0f;
        public Sprite arrowSprite;
        public float lengthMul = 1;
        public bool always;
        [ContextMenu("找到Arrow的Sprite")]
        void FindSprite()
        {
            var renderer = GetComponentInChildren<SpriteRenderer>();
            if (renderer != null)
            {
                arrowSprite = renderer.sprite;
            }
        }
        [ContextMenu("连接")]
        void Link()
        {
            if(to != null)
            {
                if(arrowSprite != null)
                {
                    // The sprite height in world units, e.g. 200 px at 100 pixels per unit gives
                    // 2.
                    normalLength = arrowSprite.rect.size.y / arrowSprite.pixelsPerUnit;
                }
                var toPos = to.transform.position;
                var fromPos = transform.localPosition;
                // The target is brought into the parent's space to match localPosition, so a
                // parent is required.
                var localToPos = transform.parent.InverseTransformPoint(toPos);
                var localFromPos = fromPos;
                var localDir = localToPos - localFromPos;
                // Rotates the local up axis onto the direction to the target.
                var quat = Quaternion.FromToRotation(Vector3.up, localDir);
                transform.localRotation = quat;


                var localScale = transform.localScale;
                var length = localDir.magnitude * lengthMul;
                // For example, a distance of 6 with lengthMul 1 and normalLength 2 gives a y scale
                // of 3.
                localScale.y = length / normalLength;
                transform.localScale = localScale;
            }
        }

        private void Start()
        {
            Link();
        }

        void Update()
        {
            if (always)
            {
                Link();
            }
        }
    }
}
