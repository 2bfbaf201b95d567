/*
 * Each time the object is enabled, controlObj is hidden and shown again after delay seconds. With
 * unscaleTime the wait uses real time, so a time scale of 0 does not hold it back. Stopping
 * earlier coroutines first makes a re-enable restart the wait rather than stack a second one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace JalmeDex
{
    public class DelayShow : MonoBehaviour
    {
        public GameObject controlObj;
        public float delay;
        public bool unscaleTime;

        private void OnEnable()
        {
            if(controlObj != null)
            {
                controlObj.SetActive(false);
                this.StopAllCoroutines();
                StartCoroutine(Delay());
            }
        }

        IEnumerator Delay()
        {
            if(unscaleTime)
            {
                yield return new WaitForSecondsRealtime(delay);

            }
            else
            {
                yield return new WaitForSeconds(delay);

            }
            if (controlObj != null)
            {
                controlObj.SetActive(true);
            }
        }
    }
}
