/*
 * Moves this transform along x or y every frame, in the editor as well, to follow the filled end
 * of bar: fillAmount clamped to [minP, maxP], times maxWdith, plus offSet, and negated when
 * reverse is set.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Season4
{
    [ExecuteInEditMode]
    public class FollowBar : MonoBehaviour
    {

        public Vector3 offSet;
        public Image bar;
        public float maxWdith = 200;

        public bool reverse;

        public GameObject _zeroHideFx;

        public bool isHorizontal = true;
        [UnityEngine.Range(0, 1)]
        public float minP;
        [UnityEngine.Range(0, 1)]
        public float maxP = 1;

        void Update()
        {
            if (bar != null)
            {
                var p = bar.fillAmount;
                if (_zeroHideFx != null)
                {
                    // This runs before the clamp, so the effect hides only at an exact zero fill
                    // even when minP is above zero.
                    _zeroHideFx.SetActive(p != 0);
                }

                p = Mathf.Clamp(p, minP, maxP);
                // A fill of 0.5 with maxWdith 200 puts the transform 100 units along the axis.
                var width = maxWdith * p;
                if (reverse)
                {
                    transform.localPosition = (isHorizontal ? Vector3.right : Vector3.up) * -width + offSet;
                }
                else
                {
                    transform.localPosition = (isHorizontal ? Vector3.right : Vector3.up) * width + offSet;
                }
            }
        }
    }
}
