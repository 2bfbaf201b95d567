/*
 * Provides pooled S6OreFlyEffect objects from the "Effects_S6/S6OreFlyEffect" prefab, plus a
 * static call that plays the configured ore fly effect at a world position.
 */
using System;
using UnityEngine;

namespace Season6
{
    public class S6OreFlyEffectPool : Season2.AMonoPool<S6OreFlyEffectPool, S6OreFlyEffect>
    {
        private const string PATH = "Effects_S6/S6OreFlyEffect";

        protected override string PrefabPath
        {
            get
            {
                return PATH;
            }
        }

        void PlayEffect(Vector3 pos, S6OreType oreType, Action onFinish = null)
        {
        }

        public S6OreFlyEffect CreateEffect()
        {
            S6OreFlyEffect obj = GetFromPool();
            // The object is enabled here, so callers receive it active.
            obj.gameObject.SetActive(true);
            return obj;
        }

        public static void PlayEffectAtPos(Vector3 pos, S6OreType oreType, Action onFinish = null)
        {
            instance.PlayEffect(pos, oreType, onFinish);
            // If getFx returns null, getFxWithDefaultGo is tried with the same effect and
            // position.
            if (SingletonUnity<JalmeDex.fx_tool_pool>.Instance.getFx(SingletonConfig<S6ResConfig>.instance.oreFlyEffect, pos) == null)
            {
                SingletonUnity<JalmeDex.fx_tool_pool>.Instance.getFxWithDefaultGo(SingletonConfig<S6ResConfig>.instance.oreFlyEffect, pos);
            }
        }
    }
}
