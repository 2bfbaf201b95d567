/*
 * While enabled, moves the shared fog shader values a tenth of the way toward this component's
 * settings every frame. When disabled, it asks Game_LightMgr to restore the fog over restoreTime.
 */
using UnityEngine;
using JalmeDex;

namespace Season2
{
    /**雾*/
    public class CageGlobalFog : MonoBehaviour
    {
        [SerializeField, Range(0, 1)]
        float _skyFogDensity;

        [SerializeField, Range(0, 3)]
        float _fogDensity = 1;

        [SerializeField, Tooltip("x = heightStart / y = heightLen / z = disStart / w = disLen")]
        Vector4 _fogRange = new Vector4(-2, 2, 30, 20);

        [SerializeField, Range(0, 1)]
        public float restoreTime = 1;
        
        void Update()
        {
            Game_ShaderVals vals = Game_ShaderVals.Inst;
            if (vals != null)
            {
                // Closes 10% of the remaining gap each frame. For example, density 0 heading to 1
                // goes 0.1, 0.19, 0.271, so the speed depends on frame rate.
                vals.rwFogDensity = Mathf.Lerp(vals.rwFogDensity, _fogDensity, 0.1f);
                vals.rwFogRange = Vector4.Lerp(vals.rwFogRange, _fogRange, 0.1f);
                vals.rwSkyFogDensity = Mathf.Lerp(vals.rwSkyFogDensity, _skyFogDensity, 0.1f);
            }
        }

        private void OnDisable()
        {
            var inst = Game_LightMgr.Inst;
            if (inst != null)
            {
                inst.RestoreFogState(restoreTime);
            }
        }
    }
}
