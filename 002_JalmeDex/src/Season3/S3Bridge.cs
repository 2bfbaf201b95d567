/*
 * Points a bridge's direction root along a grid direction and activates the bridge on demand. Init
 * rotates dirRoot about Y by 180° for up, 90° for right, 0° for down, and -90° for left or any
 * other value.
 */
using DG.Tweening;
using JalmeDex;
using UnityEngine;

namespace Season3
{
    /// <summary>
    /// 虚空桥
    /// </summary>
    public class S3Bridge : MonoBehaviour
    {
        public Transform dirRoot;
        public Transform playerGoPoint;

        public void Show()
        {
            gameObject.SetActive(true);
        }
        
        public void Init(eGridDir dir)
        {
            switch (dir)
            {
                case eGridDir.up:
                    dirRoot.localEulerAngles = new Vector3(0, 180, 0);
                    break;
                case eGridDir.right:
                    dirRoot.localEulerAngles = new Vector3(0, 90, 0);
                    break;
                case eGridDir.down:
                    dirRoot.localEulerAngles = new Vector3(0, 0, 0);
                    break;
                default:
                    dirRoot.localEulerAngles = new Vector3(0, -90, 0);
                    break;
            }
        }
    }
}
