/*
 * Turns this object to face the same direction as the main camera every frame, in edit mode as
 * well as play mode, so it keeps facing the view.
 */
using UnityEngine;

namespace Season4
{
    [ExecuteInEditMode]
    public class CameraViewFollow : MonoBehaviour
    {
        private Camera _cam;

        /// <summary>
        /// Camera.main is looked up again whenever the cached camera is null, so a missing or
        /// destroyed camera is retried on later frames.
        /// </summary>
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


        // Update is called once per frame
        void Update()
        {
            if (cam != null)
            {
                transform.forward = cam.transform.forward;
            }
        }
    }
}
