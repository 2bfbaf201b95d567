/*
 * Rotates the object every frame, in edit mode too, to face the main camera like a billboard. It
 * keeps its own local Z roll and adds an extra Y turn from rwExYRot. _dirWithRot chooses between
 * aiming along the line from the camera's position and copying the camera's forward, and _dirWithY
 * chooses whether that direction keeps its vertical part. With _runOnce the facing is applied once
 * in Start and the component is then removed.
 */
using System;
using UnityEngine;

namespace CommonCode
{
    [ExecuteInEditMode]
    public class Ex_Dir2View : MonoBehaviour
    {
        [SerializeField]
        bool _reverse;

        [SerializeField]
        bool _dirWithY;

        [SerializeField]
        bool _dirWithRot; // rot

        [SerializeField]
        bool _runOnce;

        Transform _trans;
        Transform _camTrans;
        float _exYRot;
        /// <summary>
        /// _frameI and _camDirFlat are static, so the flattened camera direction is shared by every
        /// instance of this component.
        /// </summary>
        private static int _frameI = -1;
        Vector3 _angles;
        private static Vector3 _camDirFlat;
        private void Awake()
        {
            _trans = transform;
            Camera cam = Camera.main;
            if (cam != null)
            {
                _camTrans = cam.transform;
            }
        }

        private void Start()
        {
            if (_runOnce)
            {
                this.Update();
                // Destroy takes effect after this frame, so the single Update call above has
                // already applied its rotation.
                UnityEngine.Object.Destroy(this);
            }
        }
        
        public float rwExYRot
        {
            get { return _exYRot; }
            set
            {
                _exYRot = value;
            }
        }

        void Update()
        {
            // Keeps retrying Camera.main until one exists, so the component can start before a
            // camera is present.
            if (_camTrans == null)
            {
                var cam = Camera.main;
                if (cam != null)
                {
                    _camTrans = cam.transform;    
                }
                else
                {
                    return;    
                }
            }

            // The Z roll is read before forward is overwritten and written back below, because
            // setting forward rebuilds the whole rotation.
            float _zRot = _trans.localEulerAngles.z;
            if (this._dirWithRot)
            {
                if (this._dirWithY)
                {
                    Vector3 dir = _trans.position - _camTrans.position;
                    // dir points from the camera to the object, so the default (_reverse false)
                    // uses -dir and turns the forward toward the camera.
                    _trans.forward = _reverse ? dir : -dir;
                }
                else
                {
                    Vector3 dir = _trans.position - _camTrans.position;
                    dir.y = 0;
                    _trans.forward = _reverse ? dir : -dir;
                }
            }
            else
            {
                if (this._dirWithY)
                {
                    Vector3 dir = _camTrans.forward;
                    _trans.forward = _reverse ? dir : -dir;
                }
                else
                {
                    // Recomputed whenever _frameI differs from the current frame count, then
                    // stored in the shared static for use on the next line.
                    if (_frameI != Time.frameCount)
                    {
                        Vector3 dir = _camTrans.forward;
                        dir.y = 0;
                        Ex_Dir2View._camDirFlat = dir.normalized;
                    }

                    _trans.forward = _reverse ? Ex_Dir2View._camDirFlat : -Ex_Dir2View._camDirFlat;
                }
            }

            _angles = _trans.localEulerAngles;
            _angles.z = _zRot;
            // For example, with _exYRot at 90 the object ends a quarter turn around Y from the
            // pure facing, with its original Z roll restored.
            _angles.y += this._exYRot;
            _trans.localEulerAngles = _angles;
        }
        
        public void setReverse()
        {
            _reverse = !_reverse;
        }
    }
}
