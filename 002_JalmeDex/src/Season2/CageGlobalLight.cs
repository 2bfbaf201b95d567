/*
 * While enabled, pushes this component's ambient color, light color, range, intensity and offset
 * into Game_LightMgr's light every frame. When disabled, it asks the manager to restore its light
 * state over restoreTime.
 */
using UnityEngine;
using JalmeDex;

namespace Season2
{
    public class CageGlobalLight : MonoBehaviour
    {
        public Color ambColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
        public Color color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
        public float range = 50.0f;
        public float power = 1.6f;
        public float envBright = 1f;
        public Vector3 offset;
        public float restoreTime = 1f;

        void Update()
        {
            Game_LightMgr inst = Game_LightMgr.Inst;
            if (inst != null)
            {
                // Ambient light and light color ease in at 10% of the remaining gap per frame, and
                // only while Game_LightMgr exists. Range, intensity and offset are set directly.
                RenderSettings.ambientLight = Color.Lerp(RenderSettings.ambientLight, ambColor, 0.1f);
                inst.rLight.color = Color.Lerp(inst.rLight.color, color, 0.1f);
                inst.rLight.range = range;
                inst.rLight.intensity = power;
                inst.rwOffset = offset;

            }
        }

        private void OnDisable()
        {
            var inst = Game_LightMgr.Inst;
            if (inst != null)
            {
                inst.restoreLightState(restoreTime);
            }
        }


    }
}
