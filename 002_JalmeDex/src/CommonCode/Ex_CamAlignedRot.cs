/*
 * Each LateUpdate, turns the object about its parent's left axis (-parent.right) so its forward
 * points as close to the camera as that hinge allows, like a cylindrical billboard. It also runs
 * in edit mode.
 */
using UnityEngine;

namespace CommonCode
{
    [ExecuteInEditMode]
    public class Ex_CamAlignedRot : MonoBehaviour
    {
        Transform _trans;
        Transform _camTrans;

        void Awake()
        {
            _trans = transform;
            _camTrans = Camera.main.transform;
        }

        void LateUpdate()
        {
            // In the editor a missing camera is looked up again every frame; in a player it stays
            // missing and the update is skipped.
            if (Application.isEditor)
            {
                if (_camTrans == null)
                {
                    _camTrans = Camera.main.transform;
                }
            }
            else if(_camTrans == null)
            {
                return;
            }
            Vector3 camAxis = -_trans.parent.right;
            Vector3 camDir = (_camTrans.position - _trans.position).normalized;
            float angleDot = Vector3.Dot(camAxis, camDir);

            // When the camera lies almost on the hinge axis, the part perpendicular to it is near
            // zero and gives no usable look direction, so the rotation is left as it was.
            if (Mathf.Abs(angleDot) > 0.999999f)
            {
                return;
            }

            // Subtracting the projection onto the hinge axis leaves only the perpendicular part of
            // the camera direction as the look direction.
            camAxis *= angleDot;
            camDir -= camAxis;

            // camAxis was scaled by angleDot, so its sign flips with it; swapping the cross order
            // keeps the up vector along Cross(-parent.right, camDir) in both branches.
            if (angleDot > 0)
            {
                _trans.rotation = Quaternion.LookRotation(camDir, Vector3.Cross(camAxis, camDir));
            }
            else
            {
                _trans.rotation = Quaternion.LookRotation(camDir, Vector3.Cross(camDir, camAxis));
            }
        }
    }
}
