// Stand-in for Spine's Unity runtime: extension methods between Spine's types and Unity's (colors, bone positions).
using UnityEngine;

namespace Spine.Unity
{
    public static class SkeletonExtensions
    {
        public static void SetColor(this Skeleton skeleton, Color color)
        {
            skeleton.R = color.r; skeleton.G = color.g; skeleton.B = color.b; skeleton.A = color.a;
        }

        public static Vector2 GetLocalPosition(this Bone bone) => new Vector2(bone.X, bone.Y);

        public static Vector3 GetWorldPosition(this Bone bone, Transform spineGameObjectTransform)
            => spineGameObjectTransform.TransformPoint(new Vector3(bone.WorldX, bone.WorldY));
    }
}
