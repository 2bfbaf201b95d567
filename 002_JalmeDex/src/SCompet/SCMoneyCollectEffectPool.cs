/*
 * Plays the configured collect effect at a position. It takes an instance from the shared effect
 * pool, or from the default-object getter when that returns null. It then parents the instance,
 * sets its scale to one and shows it.
 */
using CommonCode;
using UnityEngine;
using JalmeDex;

namespace SCompet {
    public class SCMoneyCollectEffectPool {

        public static void PlayEffectAtPos(Vector3 pos, Transform parent) {
            GameObject effGo = fx_tool_pool.Instance.getFx(SingletonConfig<SCConfig>.instance.collectEffect, pos);
            if(effGo == null) {
                effGo = fx_tool_pool.Instance.getFxWithDefaultGo(SingletonConfig<SCConfig>.instance.collectEffect, pos);
            }
            var fx = effGo.GetComponent<SCMoneyCollectEffect>();
            fx.transform.SetParent(parent);
            fx.transform.localScale = Vector3.one;
            fx.transform.position = pos;
            fx.gameObject.SetActive(true);
            fx.Show();
        }

    }
}
