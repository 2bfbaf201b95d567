/*
 * On Awake, plays one animation chosen at random from _aniList on track 0, without looping.
 */
using UnityEngine;
using Spine.Unity;
using CommonCode;

namespace JalmeDex
{
    [RequireComponent(typeof(SkeletonAnimation))]
    public class ExSpine_RandPlayAni : MonoBehaviour
    {
        [SerializeField, SpineAnimation]
        private string[] _aniList;

        void Awake()
        {
            var skel = this.GetComponent<SkeletonAnimation>();
            skel.state.SetAnimation(0, _aniList.randGet(), false);
        }
    }
}
