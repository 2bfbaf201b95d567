/*
 * Each frame, including in edit mode, positions _lineRt at the midpoint between startP and endP in
 * the parent's space, rotates it along their direction and sets its width to their distance plus
 * lengthAdd. For example, start (0,0) and end (0,100) give position (0,50), a 90° rotation and
 * width 100 + lengthAdd.
 */
using UnityEngine;

namespace Season2
{
    [ExecuteInEditMode]
    public class UITreeLinkLine : AUITreeLinkLine
    {
        [SerializeField] private RectTransform _lineRt;
        public float lengthAdd;

        private void Update()
        {
            RefreshPos();
        }

        public override void RefreshPos()
        {
            if (startP != null && endP != null && _lineRt != null)
            {
                Vector3 startPParent = transform.parent.InverseTransformPoint(startP.position);
                Vector3 endPParent = transform.parent.InverseTransformPoint(endP.position);
                Vector3 pos = (startPParent + endPParent) * 0.5f;
                Vector3 dir = endPParent - startPParent;
                float length = dir.magnitude + lengthAdd;
                // FromToRotation from the x axis means the line's width runs along dir.
                Quaternion rotation = Quaternion.FromToRotation(Vector2.right, dir);
                _lineRt.localRotation = rotation;
                _lineRt.localPosition = pos;
                Vector2 size = _lineRt.sizeDelta;
                size.x = length;
                _lineRt.sizeDelta = size;
            }
        }
    }
}
