/*
 * Flies the object toward the main camera in two stages inside one coroutine. First it rises
 * straight up by _upHeight from its start height, then it heads for the camera, with speed
 * starting at _initSpeed and growing by _accleration each second. Once the next step would land
 * within 5 units of the camera, it switches to a final half second of travel along the camera's
 * forward direction. Throughout, the object's local right axis points along its travel.
 */
using System.Collections;
using UnityEngine;

namespace CommonCode
{
    public class Ex_FlyToScreen : MonoBehaviour
    {
        [SerializeField]
        float _flyTime;

        [SerializeField]
        float _upHeight;

        [SerializeField]
        float _initSpeed;

        [SerializeField]
        float _accleration;
        
        [SerializeField]
        AnimationCurve _curve;
        
        Transform _camTrans;

        private void Start()
        {
            _camTrans = Camera.main.transform;
            this.StartCoroutine(coFlyToScreen());
        }

        IEnumerator coFlyToScreen()
        {
            // The start height is read only after this first frame has passed.
            yield return null;
            float speed = _initSpeed;
            float originalHeight = this.transform.position.y;
            while (true)
            {
                if (_camTrans == null)
                {
                    yield break;    
                }
                if (this.transform.position.y < originalHeight + _upHeight)
                {
                    this.transform.right = Vector3.up;
                    this.transform.position = this.transform.position + Vector3.up * ( speed* Time.deltaTime );
                }
                else
                {
                    Vector3 moveDir = _camTrans.position - this.transform.position;
                    moveDir = moveDir.normalized;
                    Vector3 newPos = this.transform.position + moveDir * (speed * Time.deltaTime);
                    // Compares the squared distance with 25, so no square root is taken; the step
                    // that would cross into this radius is not applied.
                    if ((newPos - _camTrans.position).sqrMagnitude < 5f * 5f)
                    {
                        break;
                    }
                    this.transform.right = moveDir;
                    this.transform.position = newPos;
                }
                // For example, speed 10 with acceleration 20 reaches about 30 after one second of
                // frames.
                speed += Time.deltaTime * _accleration;

                yield return null;
            }

            // Continues for 0.5 seconds of accumulated deltaTime while still accelerating; in
            // either stage, a missing camera ends the coroutine.
            float timeStamp = 0;
            while (timeStamp < 0.5f)
            {
                if (_camTrans == null)
                {
                    yield break;    
                }
                this.transform.position = this.transform.position + _camTrans.forward * (speed * Time.deltaTime);
                speed += Time.deltaTime * _accleration;
                timeStamp += Time.deltaTime;
                yield return null;
            }
        }
    }
}
