/*
 * Pool of money fly effects built from the prefab at PATH. CreateEffect takes an instance from the
 * pool and activates it before returning it.
 */
using CommonCode;
using Season2;
using UnityEngine;

namespace SCompet {


    public class SCMoneyFlyEffectPool : AMonoPool<SCMoneyFlyEffectPool, SCMoneyFlyEffect> {

        private const string PATH = "Effects_SCompet/SCMoneyFlyEffect";
        
        protected override string PrefabPath => PATH;

        public SCMoneyFlyEffect CreateEffect() {
            var eff = GetFromPool();
            eff.gameObject.SetActive(true);
            return eff;
        }

    }

}
