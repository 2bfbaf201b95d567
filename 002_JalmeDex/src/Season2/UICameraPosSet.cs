/*
 * While enabled, moves the main camera to a separate viewing spot, and puts it back when disabled.
 * OnEnable halts the camera manager and its tweens, saves the camera pose, far clip and global
 * look point, then offsets the camera and sets a new look point. OnDisable restores the saved
 * values and re-enables the manager. Enable and disable must pair up, because the saved fields are
 * only filled in OnEnable.
 */
using UnityEngine;
using DG.Tweening;

namespace Season2
{
    /// <summary>
    /// 镜头管理脚本
    /// </summary>
    public class UICameraPosSet : MonoBehaviour
    {
        public Vector3 viewLookPoint = Vector3.zero;

        private Vector3 _oldCameraPos;

        private Vector3 _oldViewPos;

        private Quaternion _oldCameraR;

        private float _oldFarValue = 0;

        [ContextMenu("初始化位置")]
        public void InitPos()
        { 
            // The look point is the camera position plus viewLookPoint, so it follows wherever
            // OnEnable placed the camera.
            var viewP = Camera.main.transform.position + viewLookPoint;

            GLookPosSet.SetGlobalLookPos(viewP);
        }

        void OnEnable()
        {
            var c = CommonCode.Glb<JalmeDex.Game_CamMgr>.Inst;
            if (c != null)
            {
                //都有可能改相机
                Camera.main.DOKill();
                // The manager's culling, updates, coroutines, invokes and tweens are all stopped
                // before the camera is repositioned below.
                c.setCull(true);
                c.enabled = false;
                c.StopAllCoroutines();
                c.clearTween();
                c.CancelInvoke();
                c.DOKill();
                c.transform.DOKill();
            }

            var cam = Camera.main;

            // These values must be captured before the writes below, because OnDisable restores
            // exactly them.
            _oldCameraPos = cam.transform.position;

            _oldCameraR = cam.transform.rotation;

            _oldViewPos = GLookPosSet.GetGlobalLookPos();

            _oldFarValue = cam.farClipPlane; 

            cam.farClipPlane = 10000;

            cam.transform.position = _oldCameraPos + new Vector3(2000, 0, 0); 

            cam.transform.rotation = Quaternion.identity;

            this.InitPos();
        }

        void OnDisable()
        { 
            var cam = Camera.main;

            // If there is no main camera at disable time, nothing is restored, including the
            // manager's enabled state.
            if (cam == null)
            {
                return;
            }

            cam.transform.position = _oldCameraPos;

            cam.transform.rotation = _oldCameraR;

            cam.farClipPlane = _oldFarValue;

            GLookPosSet.SetGlobalLookPos(_oldViewPos);

            var c = CommonCode.Glb<JalmeDex.Game_CamMgr>.Inst;
            if (c != null)
            {
                //这个值开启的时候阻碍了符文的展示  
                c.setCull(false); 
                c.enabled = true;
            }
        }
    }
}
