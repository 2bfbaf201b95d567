/*
 * While the game is paused, advances the Spine skeleton by real frame time so it keeps animating.
 * At normal time scale it leaves the skeleton alone.
 */
using UnityEngine;
using Spine.Unity;
namespace JalmeDex
{
    [RequireComponent(typeof(SkeletonAnimation))]
    public class Ex_SpinePlayAbs : MonoBehaviour
    {
        SkeletonAnimation _sk;

        void Awake()
        {
            _sk = GetComponent<SkeletonAnimation>();
        }

        void Update()
        {
            if (Time.timeScale < 0.001f)
            {
                _sk.Update(Time.unscaledDeltaTime, true);
            }
        }
    }
}
