/*
 * Fetches an ore collect effect from fx_tool_pool at the position, falling back to
 * getFxWithDefaultGo when getFx returns null. It then parents the effect, resets its scale, sets
 * its world position and shows the ore type through its S6OreCollectEffect.
 */
using Season2;
using UnityEngine;

namespace Season6
{
    public class S6OreCollectEffectPool
    {
        public static void PlayEffectAtPos(Vector3 pos, S6OreType oreType, Transform parent)
        {
            GameObject fxObj = SingletonUnity<JalmeDex.fx_tool_pool>.Instance.getFx(SingletonConfig<S6ResConfig>.instance.oreCollectEffect, pos);
            if(fxObj == null)
            {
                fxObj = SingletonUnity<JalmeDex.fx_tool_pool>.Instance.getFxWithDefaultGo(SingletonConfig<S6ResConfig>.instance.oreCollectEffect, pos);
            }
            S6OreCollectEffect obj = fxObj.GetComponent< S6OreCollectEffect>();
            obj.transform.SetParent(parent);
            obj.transform.localScale = Vector3.one;
            obj.transform.position = pos;
            obj.gameObject.SetActive(true);
            obj.Show(oreType);
        }
    }
}
