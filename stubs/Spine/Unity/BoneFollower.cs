// Stand-in for Spine's Unity runtime: BoneFollower keeps its transform on a bone of a SkeletonRenderer, through that renderer's transform.
using UnityEngine;

namespace Spine.Unity
{
    public class BoneFollower : MonoBehaviour
    {
        public SkeletonRenderer skeletonRenderer;
        public string boneName;
        public bool followZPosition = true;
        public bool followBoneRotation = true;
        public bool followSkeletonFlip = true;
        public bool followLocalScale = false;
        public bool initializeOnAwake = true;
        [System.NonSerialized] public bool valid;
        [System.NonSerialized] public Bone bone;

        Transform skeletonTransform;
        bool skeletonTransformIsParent;

        public SkeletonRenderer SkeletonRenderer
        {
            get => skeletonRenderer;
            set
            {
                skeletonRenderer = value;
                Initialize();
            }
        }

        public bool SetBone(string name)
        {
            bone = skeletonRenderer.skeleton.FindBone(name);
            if (bone == null)
            {
                Debug.LogError("Bone not found: " + name, this);
                return false;
            }
            boneName = name;
            return true;
        }

        public void Awake()
        {
            if (initializeOnAwake) Initialize();
        }

        public void HandleRebuildRenderer(SkeletonRenderer skeletonRenderer) => Initialize();

        public void Initialize()
        {
            bone = null;
            valid = skeletonRenderer != null && skeletonRenderer.valid;
            if (!valid) return;
            skeletonTransform = skeletonRenderer.transform;
            skeletonRenderer.OnRebuild -= HandleRebuildRenderer;
            skeletonRenderer.OnRebuild += HandleRebuildRenderer;
            skeletonTransformIsParent = ReferenceEquals(skeletonTransform, transform.parent);
            if (!string.IsNullOrEmpty(boneName)) bone = skeletonRenderer.skeleton.FindBone(boneName);
        }

        void OnDestroy()
        {
            if (skeletonRenderer != null) skeletonRenderer.OnRebuild -= HandleRebuildRenderer;
        }

        public void LateUpdate()
        {
            if (!valid)
            {
                Initialize();
                return;
            }
            if (bone == null)
            {
                if (string.IsNullOrEmpty(boneName) || !SetBone(boneName)) return;
            }
            var t = transform;
            if (skeletonTransformIsParent)
            {
                t.localPosition = new Vector3(bone.WorldX, bone.WorldY, followZPosition ? 0f : t.localPosition.z);
                if (followBoneRotation)
                {
                    float rotation = bone.WorldRotationX;
                    if (followLocalScale && bone.ScaleX < 0) rotation += 180f;
                    t.localRotation = Quaternion.Euler(0, 0, rotation);
                }
            }
            else
            {
                var target = skeletonTransform.TransformPoint(new Vector3(bone.WorldX, bone.WorldY, 0f));
                if (!followZPosition) target.z = t.position.z;
                t.position = target;
                if (followBoneRotation)
                {
                    // Spine's runtime negates the bone's world rotation when this object's parent
                    // is mirrored (a negative determinant in its world matrix). This stub adds the
                    // bone's world rotation unchanged, so under a flipped parent the follower
                    // turns the other way.
                    float rotation = bone.WorldRotationX;
                    if (followLocalScale && bone.ScaleX < 0) rotation += 180f;
                    var e = skeletonTransform.rotation.eulerAngles;
                    t.rotation = Quaternion.Euler(e.x, e.y, e.z + rotation);
                }
            }
            var scale = followLocalScale ? new Vector3(bone.ScaleX, bone.ScaleY, 1f) : new Vector3(1f, 1f, 1f);
            if (followSkeletonFlip) scale.y *= Mathf.Sign(bone.Skeleton.ScaleX * bone.Skeleton.ScaleY);
            t.localScale = scale;
        }
    }
}
