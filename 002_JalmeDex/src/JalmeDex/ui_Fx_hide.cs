/*
 * Deactivates its GameObject after _showTime seconds counted in unscaled time, so a paused or
 * slowed time scale does not stretch the delay. Disabling stops the countdown, so each enable
 * starts the full duration again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CommonCode;

namespace JalmeDex
{
    public class ui_Fx_hide : MonoBehaviour
    {
        [SerializeField]
        private float _showTime = 1.0f;

        private void OnEnable()
        {
            StartCoroutine(alive());
        }

        private IEnumerator alive()
        {
            for (float time = _showTime; time > 0; time -= Time.unscaledDeltaTime)
                yield return null;

            gameObject.to(false);
        }

        private void OnDisable()
        {
            StopAllCoroutines();
            gameObject.to(false);
        }
    }
}
