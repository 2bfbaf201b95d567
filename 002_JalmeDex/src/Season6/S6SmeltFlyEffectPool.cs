/*
 * Each call instantiates a new copy of the S6FlyObjEffect prefab, which is loaded once and cached.
 * The copy is placed under parent at fromPos and flown to toPos, with onFinish passed on.
 */
using System;
using UnityEngine;
using CommonCode;

namespace Season6
{
    public class S6SmeltFlyEffectPool
    {
        const string PATH = "Effects_S6/S6SmeltFlyEffect";

        private static S6FlyObjEffect _effectPre;
        protected static S6FlyObjEffect effectPre
        {
            get
            {
                if (_effectPre == null)
                {
                    _effectPre = ResLoader.Load<S6FlyObjEffect>(PATH);
                }
                return _effectPre;
            }
        }

        public static void PlayEffectAtPos(Vector3 fromPos, Vector3 toPos, Transform parent, Action onFinish = null)
        {
            var effect = UnityEngine.Object.Instantiate<S6FlyObjEffect>(effectPre);
            // The copy is created without a parent and then moved under parent keeping its world
            // position, before its scale and position are set.
            effect.transform.SetParent(parent);
            effect.transform.localScale = Vector3.one;
            effect.transform.position = fromPos;
            effect.gameObject.SetActive(false);
            effect.gameObject.SetActive(true);
            effect.Fly(toPos, onFinish);
        }
    }
}
