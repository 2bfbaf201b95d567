/*
 * Mirrors this object horizontally to match a Spine skeleton's FlipX, with _reverse inverting the
 * result. LateUpdate is used so the transform follows the flip state set earlier in the frame.
 */
using UnityEngine;
using Spine.Unity;
using Spine;
namespace JalmeDex
{
    public class ExSpine_BoneFollowFlipX : MonoBehaviour
    {

        public SkeletonRenderer skeletonRenderer;

        [SerializeField]
        private bool _reverse = false; //翻转

        public SkeletonRenderer SkeletonRenderer
        {
            get { return this.skeletonRenderer; }
            set { this.skeletonRenderer = value; }
        }

        int _flipVal = 1;

        Vector3 _localScale;

        void LateUpdate()
        {
            if (skeletonRenderer != null && skeletonRenderer.skeleton != null)
            {
                this._flipVal = this._reverse ? -1 : 1;
                this._localScale = Vector3.one;
                // The local scale is rebuilt from Vector3.one each frame, so y and z are forced to
                // 1. FlipX true with _reverse false gives x = -1.
                this._localScale.x *= skeletonRenderer.skeleton.FlipX ? -this._flipVal : this._flipVal;
                this.transform.localScale = this._localScale;
            }

        }
    }
}
