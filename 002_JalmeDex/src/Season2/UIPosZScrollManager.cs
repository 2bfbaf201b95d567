/*
 * Bends a row of UI children into a curve by pushing each one back in local z according to its
 * horizontal distance from this transform. It can also turn each child toward the camera. Children
 * call SynScroll with their own transform every frame, and setting active false stops all
 * adjustment. The curve is quadratic up to maxCureWidth and continues as a straight line beyond
 * it.
 */
using UnityEngine;

namespace Season2
{
    /// <summary>
    /// 曲线展示（滚动管理器）
    /// </summary>
    public class UIPosZScrollManager : MonoBehaviour
    {
        public bool active = true;

        private float _disPlane;

        private Camera _cam;

        public float rotateMul = 1;

        [Header("曲线公式系数")]
        public float cureFactor = 0.001f; 

        public float maxCureWidth = 1000;

        public float lineSpeed = 1;

        public bool rotate = false;

        private Camera cam
        {
            get
            {
                if (_cam == null)
                {
                    _cam = Camera.main;
                }
                return _cam;
            }
        }
         
        void Start()
        { 
            var canvas = transform.root.GetComponent<Canvas>();
            if (canvas != null)
            {
                _disPlane = canvas.planeDistance;
            }
        }



        public void SynScroll(Transform trans)
        {
            if (!active)
            { 
                return;
            }

            var pos = trans.position;

            var local = base.transform.InverseTransformPoint(pos);

            #region 曲线滚动

            //取绝对值
            float fabsX = Mathf.Abs(local.x);

            float z;

            if (fabsX <= maxCureWidth)
            {
                // Example with cureFactor 0.001: x = 500 gives z = 250.
                z = fabsX * fabsX * cureFactor;
            }
            else
            { 
                // Beyond the width, z continues linearly from its value at maxCureWidth, so the
                // curve has no jump. With width 1000 and factor 0.001, x = 1200 gives 1000 + 200 *
                // lineSpeed.
                z = maxCureWidth * maxCureWidth * cureFactor;
                z += (fabsX - maxCureWidth) * lineSpeed;
            }
            
            local.z = z; 

            #endregion

            var newWorldPos = base.transform.TransformPoint(local);

            trans.position = newWorldPos;

            if (rotate)
            {
                var vl = cam.transform.InverseTransformPoint(newWorldPos);

                // Flattens the point to the camera's horizontal plane and scales depth by
                // rotateMul. Then it measures the angle between the camera's forward axis and the
                // item's direction; items right of center get a negative yaw.
                vl.y = 0;

                vl.z *= rotateMul;

                float f = Vector2.Angle(new Vector2(0, (vl.z)), new Vector2(vl.x, vl.z)); 

                if (vl.x > 0)
                {
                    f *= -1;
                }

                //设置选角
                trans.localEulerAngles = new Vector3(0, f, 0);
            }
        }
    }
}
