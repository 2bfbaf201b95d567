/*
 * Blends the Light on this object toward a per-layer intensity and color from S3UISetting whenever
 * the shown layer index changes. ShowLayerAt ignores the current index and otherwise restarts the
 * blend coroutine. Each blend starts from the light's present values, so an interrupted blend
 * continues from where it stopped. The blend uses unscaled time shaped by the configured curve,
 * and a time of 0 or less snaps straight to the target.
 */
using Season2;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Season3
{
    [System.Serializable]
    public class S3LightSet
    {
        public float intensity = 1;
        public Color color = Color.white;
    }

    public class S3UIGlobalLight : ASingleton<S3UIGlobalLight>
    {
        Light _gLight;
        /// <summary>
        /// Caches the Light component on first use.
        /// </summary>
        Light gLight
        {
            get
            {
                if (_gLight == null)
                {
                    _gLight = GetComponent<Light>();
                }
                return _gLight;
            }
        }

        public void ShowLayerAt(int index)
        {
            if (_nowIndex != index)
            {
                _nowIndex = index;
                StopAllCoroutines();
                StartCoroutine(DoChange(index));
            }
        }

        /// <summary>
        /// Starts at -1, so the first ShowLayerAt call always runs.
        /// </summary>
        int _nowIndex = -1;

        IEnumerator DoChange(int index)
        {
            var lightSets = S3UISetting.instance.globalLightSet.lightSets;
            // The index must be within lightSets.
            var lSet = lightSets[index];
            var fromColor = gLight.color;
            var fromIntensity = gLight.intensity;
            var t = 0f;
            var time = S3UISetting.instance.globalLightSet.time;
            var cure = S3UISetting.instance.globalLightSet.cure;
            if (time > 0)
            {
                while (true)
                {
                    t += Time.unscaledDeltaTime;
                    if (t >= time)
                    {
                        break;
                    }
                    // Example: with time 0.5 and t 0.25, the curve is evaluated at 0.5.
                    var tTime = t / time;
                    var factor = cure.Evaluate(tTime);
                    gLight.intensity = Mathf.Lerp(fromIntensity, lSet.intensity, factor);
                    gLight.color = Color.Lerp(fromColor, lSet.color, factor);
                    yield return null;
                }
            }
            // Sets the exact target values after the loop, because the loop exits before reaching
            // factor 1.
            gLight.intensity = lSet.intensity;
            gLight.color = lSet.color;
        }
    }
}
