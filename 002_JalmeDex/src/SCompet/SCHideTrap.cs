/*
 * Trap component whose renderer and extra effect are shown or hidden together, and which reports
 * its own destruction through a callback.
 */
using System;
using UnityEngine;

namespace SCompet
{
    public class SCHideTrap : MonoBehaviour
    {
        public Action<SCHideTrap> onDestroyEvent;

        public MeshRenderer mRedner;
        public GameObject otherEffect;

        [NonSerialized]
        public SCHideTrapAffix linkAffix;

        private void OnDestroy()
        {
            onDestroyEvent?.Invoke(this);
        }

        /// <summary>
        /// Each part is optional, and a null renderer or effect is skipped.
        /// </summary>
        public void ShowTrap(bool value)
        {
            if (mRedner!=null)
            {
                mRedner.enabled= value;
            }
            if (otherEffect!=null)
            {
                otherEffect.SetActive(value);
            }
        }
    }
}
