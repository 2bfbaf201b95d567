/*
 * Draws a tree connector as a SpriteRenderer stretched between startP and endP, and can tint it
 * when money is zero or below. RefreshPos places the sprite at the midpoint, turns its x axis
 * toward the end point and sets its width to the distance plus lengthAdd. RefreshPos runs every
 * frame when alwaysCheck is set, in edit mode as well as in play mode. The ban tint is applied
 * only in play mode with checkBan on, and never to lines of an ATreeTimeBarDept.
 */
using UnityEngine;

namespace Season2
{
    [ExecuteInEditMode]
    public class UITreeSpriteLinkLine : AUITreeLinkLine
    {
        public Color normalColor = Color.white;

        public bool checkBan = false;

        [SerializeField]
        private SpriteRenderer _sr;

        public float lengthAdd = 0;

        public bool alwaysCheck = false;

        [System.NonSerialized]
        public AUITreeDept treeDept = null;

        private int _nowMoney = 0;

        void OnEnable()
        {
            if (Application.isPlaying)
            {
                // Money is sampled here so that Update can detect the next change.
                _nowMoney = (int)Season2Data.Data.money;
                Check();
            }
        }

        public void Check()
        {
            if (!checkBan)
            {
                return;
            }

            if (!Application.isPlaying)
            {
                return;
            }

            if (treeDept != null && treeDept is ATreeTimeBarDept)//时间田永远是激活状态
            { 
                Ban(false);
                return;
            }

            Ban((int)Season2Data.Data.money <= 0);
        }

        public void Ban(bool value)
        {
            if (value)
            {
                _sr.color = new Color32(213, 16, 53, 255);
            }
            else
            {
                _sr.color = normalColor;
            }
        }

        void Update()
        {
            if (alwaysCheck)
            {
                RefreshPos();
            }

            if (Application.isPlaying && _nowMoney != (int)Season2Data.Data.money)
            {
                _nowMoney = (int)Season2Data.Data.money;
                Check();
            }
        }

        public override void RefreshPos()
        {
            if (startP != null && endP != null && _sr != null)
            {
                // Both points are converted into the parent's space because the line's
                // localPosition and localRotation are set in that space.
                var startLocal = base.transform.parent.InverseTransformPoint(startP.position);

                var endLocal = base.transform.parent.InverseTransformPoint(endP.position);

                Vector3 center = (startLocal + endLocal) * 0.5f;

                Vector3 dir = endLocal - startLocal;

                // Example: start (0,0) and end (3,4) give center (1.5,2) and length 5 plus
                // lengthAdd, rotated about 53 degrees from the right axis.
                float length = dir.magnitude + lengthAdd; 

                Quaternion r = Quaternion.FromToRotation(Vector2.right, dir);

                base.transform.transform.localRotation = r;

                base.transform.localPosition = center;

                // Only the width changes. SpriteRenderer.size takes effect only in sliced or tiled
                // draw mode.
                var size = _sr.size;

                size.x = length;

                _sr.size = size;
            }
        }
    }
}
