/*
 * S6LightSet holds a target intensity and color. S6UIGlobalLight fades the Light on its own object
 * toward a target set over unscaled time, optionally shaped by a curve. ShowFloorAt looks up a
 * per-floor set from S6ResConfig and is ignored while a lock object is held. ChangeLight applies
 * an explicit set, takes the lock and resets the remembered floor, so the first ShowFloorAt after
 * UnLock always runs. Each new fade stops the running one and starts from the light's current
 * values.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Season6
{
    [System.Serializable]
    public class S6LightSet
    {
        public float intensity = 1f;

        public Color color = Color.white;
    }

    public class S6UIGlobalLight : Season2.ASingleton<S6UIGlobalLight>
    {
        private Light _gLight;
        private UnityEngine.Transform _lockObj;
        /// <summary>
        /// -1 marks that no floor set is applied, so any floor index differs from it.
        /// </summary>
        private int _nowFloor = -1;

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

        public void ShowFloorAt(int index, bool force = false, AnimationCurve cure= null)
        {
            // While ChangeLight's lock is held, floor changes are ignored entirely; force does not
            // override it.
            if(_lockObj !=null)
            {
                return;
            }

            if (_nowFloor == index && !force)
            {
                return;
            }

            _nowFloor = index;

            // Stopping first keeps two fades from writing the light in the same frame. The new
            // fade starts from wherever the old one left off.
            StopAllCoroutines();

            S6LightSet lSet = SingletonConfig<S6ResConfig>.instance.GetLightSet(_nowFloor);

            StartCoroutine(DoChange(lSet, cure));


        }

        public void UnLock()
        {
            _lockObj = null;
        }

        public void ChangeLight(S6LightSet lSet,Transform lockObj, AnimationCurve cure = null, float time = 0.2f)
        {
            _lockObj = lockObj;
            // Clearing the remembered floor makes the next ShowFloorAt apply even for the same
            // index.
            _nowFloor = -1;
            StopAllCoroutines();
            StartCoroutine(DoChange(lSet, cure,time));
        }


        private IEnumerator DoChange(S6LightSet lSet, AnimationCurve cure, float time = 0.2f)
        {
            Color fromColor = gLight.color;
            float fromIntensity = gLight.intensity;
            float t = 0;
            while(t<time)
            {
                // Unscaled time keeps the fade moving while the game time scale is near zero.
                t += Time.unscaledDeltaTime;
                if (t >= time)
                {
                    // The last partial step is skipped so the code after the loop sets the exact
                    // end state. Example: time 0.2 with 0.05 s frames lerps at 0.25, 0.5 and 0.75,
                    // then breaks and applies t = 1.
                    break;
                }
                float tNoneCure = t / time;
                float tWithCure = tNoneCure;
                if(cure != null)
                {
                    tWithCure = cure.Evaluate(tNoneCure);
                }
                gLight.intensity = Mathf.Lerp(fromIntensity, lSet.intensity, tWithCure);
                gLight.color = Color.Lerp(fromColor, lSet.color, tWithCure);
                yield return null;
            }
            // The curve is evaluated at 1 for the end state, and Lerp clamps its t to 0–1. A curve
            // ending at 0.8 therefore leaves the light 80% of the way to the target.
            float tFinal = 1;
            if (cure != null)
            {
                tFinal = cure.Evaluate(tFinal);
            }
            gLight.intensity = Mathf.Lerp(fromIntensity, lSet.intensity, tFinal);
            gLight.color = Color.Lerp(fromColor, lSet.color, tFinal);
            yield return null;

        }
    }
}
