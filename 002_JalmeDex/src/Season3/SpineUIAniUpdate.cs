/*
 * Keeps a Spine skeleton animating while game time is nearly stopped, by passing it real elapsed
 * time.
 */
using Spine.Unity;
using UnityEngine;

namespace Season3
{
    public class SpineUIAniUpdate : MonoBehaviour
    {
        private SkeletonAnimation _skAni;

        void Start()
        {
            _skAni = GetComponent<SkeletonAnimation>();
        }

        void Update()
        {
            // Only below 0.1, such as the 0.0001 that Season3Canvas.Show sets.
            if (Time.timeScale < 0.1f)
            {
                _skAni.Update(Time.unscaledDeltaTime,true);
            }
        }
    }
}
