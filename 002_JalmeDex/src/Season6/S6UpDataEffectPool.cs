/*
 * Each call instantiates a new copy of the CommonObjEffect prefab at "Effects_S6/S6UpDataEffect",
 * which is loaded once and cached, and shows it under parent at a world position.
 */
using System;
using UnityEngine;
using CommonCode;

namespace Season6
{
    public class S6UpDataEffectPool
    {
        const string PATH = "Effects_S6/S6UpDataEffect";

        private static Season2.CommonObjEffect _effectPre;
        protected static Season2.CommonObjEffect effectPre
        {
            get
            {
                if (_effectPre == null)
                {
                    _effectPre = ResLoader.Load<Season2.CommonObjEffect>(PATH);
                }
                return _effectPre;
            }
        }

        public static void PlayEffectAtPos(Vector3 pos, Transform parent)
        {
            var effect = UnityEngine.Object.Instantiate<Season2.CommonObjEffect>(effectPre);
            effect.transform.SetParent(parent);
            effect.transform.SetParent(parent);
            // Scale is reset to one locally, and pos is then applied as a world position after
            // parenting.
            effect.transform.localScale = Vector3.one;
            effect.transform.position = pos;
            effect.gameObject.SetActive(true);
            effect.SetReleaseFun(null);
            effect.Show();
        }
    }
}
