/*
 * After an optional delay, animates localScale once over _changeTime seconds, from its starting
 * value to that value multiplied axis by axis by _offset, with the AnimationCurve shaping the
 * progress.
 */
using System.Collections;
using UnityEngine;

namespace CommonCode
{
    public class Ex_ScaleChange : MonoBehaviour
    {
        [SerializeField]
        Vector3 _offset;
        [SerializeField]
        float _changeTime;

        [SerializeField]
        float _delayTime;

        [SerializeField]
        AnimationCurve _curve;

        void Start()
        {
            base.StartCoroutine(coChangeScale());
        }

        IEnumerator coChangeScale()
        {
            if (_delayTime > 0.001f)
            {
                yield return new WaitForSeconds(_delayTime);    
            }
            
            Vector3 initScale = this.transform.localScale;
            // For example, a start scale of (2, 2, 2) with _offset (1.5, 1, 0.5) targets (3, 2,
            // 1), and a curve value of 0.5 gives (2.5, 2, 1.5).
            Vector3 finalScale = new Vector3(initScale.x * this._offset.x,
                initScale.y * this._offset.y, initScale.z * this._offset.z);
            float timeStamp = 0;
            float divVal = 1f / this._changeTime;
            // With _changeTime of zero or less the loop never runs, so the infinite divVal is
            // never used and the scale stays unchanged.
            while (timeStamp < this._changeTime)
            {
                if (gameObject == null)
                {
                    break;    
                }
                
                // rate runs from 0 toward 1 and is the input to the curve.
                float rate = timeStamp * divVal;
                Vector3 targetScale = initScale + (finalScale - initScale) * _curve.Evaluate(rate);
                this.transform.localScale = targetScale;
                timeStamp += Time.smoothDeltaTime;
                yield return null;
            }
        }
    }

}
