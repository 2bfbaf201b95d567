// Stand-in for Xft's XWeaponTrail: a component that holds its colour and its two end points and draws no trail.
using UnityEngine;

namespace XftWeapon
{
    public class XWeaponTrail : MonoBehaviour
    {
        public Transform PointStart;
        public Transform PointEnd;
        public Color MyColor = Color.white;

        // A prefab made without art has no end points set; the trail then makes its own two children to hold them.
        void Awake()
        {
            if (PointStart == null) PointStart = MakePoint("PointStart");
            if (PointEnd == null) PointEnd = MakePoint("PointEnd");
        }

        Transform MakePoint(string name)
        {
            var point = new GameObject(name).transform;
            point.SetParent(transform, false);
            return point;
        }
    }
}
