using CommonCode;
using JalmeDex;
using UnityEngine;

namespace Season4
{
    public class S4UICameraPosSet : MonoBehaviour
    {
        [ContextMenu("初始化位置")]
        void InitPos()
        {
            GLookPosSet.SetGlobalLookPos(Camera.main.transform.position);
        }

        private Vector3 _oldCameraPos;
        private Vector3 _oldViewPos;
        private Quaternion _oldCameraR;
        private float _oldFarValue;
        private bool _hasSet;

        /// <summary>
        /// Saves the camera state only on the first call since the last disable, so repeated
        /// enables cannot overwrite the saved state with the menu pose.
        /// </summary>
        public void SetCamPos()
        {
            var cc = Glb<Game_CamMgr>.Inst;
            if (cc != null)
            {
                cc.setCull(true);
                cc.enabled = false;
            }

            var cam = Camera.main;
            if (!_hasSet)
            {
                _oldCameraPos = cam.transform.position;
                _oldCameraR = cam.transform.rotation;
                _oldViewPos = GLookPosSet.GetGlobalLookPos();
                _oldFarValue = cam.farClipPlane;
            }
            
            // Moves the camera to a fixed spot at x=4000 with a far clip large enough for the menu
            // scene; this object is moved to the same spot.
            cam.farClipPlane = 10000;
            cam.transform.position = new Vector3(4000, 0, 0);
            cam.transform.rotation = Quaternion.identity;
            InitPos();
            transform.position = new Vector3(4000, 0, 0);
            _hasSet = true;
        }

        public void OnExitMenu()
        {
            // Only gives camera control back to Game_CamMgr; the transform itself is restored in
            // OnDisable.
            var cc = Glb<Game_CamMgr>.Inst;
            if (cc != null)
            {
                cc.setCull(true);
                cc.enabled = true;
            }
        }

        void OnEnable()
        {
            SetCamPos();
        }

        /// <summary>
        /// Puts back the camera pose, far clip and look position saved by SetCamPos.
        /// </summary>
        void OnDisable()
        {
            _hasSet = false;
            var cam = Camera.main;
            if (cam == null)
            {
                return;
            }
            cam.transform.position = _oldCameraPos;
            cam.transform.rotation = _oldCameraR;
            cam.farClipPlane = _oldFarValue;
            GLookPosSet.SetGlobalLookPos(_oldViewPos);
        }
    }
}
