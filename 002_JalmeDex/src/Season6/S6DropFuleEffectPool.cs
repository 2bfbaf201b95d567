/*
 * Each call instantiates a new S6FlyObjEffect under the battle UI's barPoint and flies it from a
 * world position to that point. The prefab is loaded only once and then cached in a static field.
 */
using Season2;
using System;
using UnityEngine;

namespace Season6
{
    public class S6DropFuleEffectPool
    {
        private const string PATH = "Effects_S6/S6DropFuleEffect";

        static S6FlyObjEffect _effectPre;
        protected static S6FlyObjEffect effectPre
        {
            get
            {
                if (_effectPre == null)
                {
                    _effectPre = CommonCode.ResLoader.Load<S6FlyObjEffect>(PATH);
                }
                return _effectPre;
            }
        }

        public static void PlayEffectAtPos(Vector3 fromPos, Action onFinish = null)
        {
            // Without a battle UI instance, or with an inactive one, the call returns silently and
            // onFinish is never invoked.
            if (AComCanvas<S6BattleUI>.IsNullInstance())
            {
                return;
            }
            else if(!AComCanvas<S6BattleUI>.instance.gameObject.activeInHierarchy)
            {
                return;
            }

            var obj = GameObject.Instantiate(effectPre);
            obj.transform.SetParent(AComCanvas<S6BattleUI>.instance.barPoint);
            obj.transform.localScale = Vector3.one;
            obj.transform.position = fromPos;
            // Toggling the object off and then on makes its enable callbacks run even if the
            // prefab was saved active.
            obj.gameObject.SetActive(false);
            obj.gameObject.SetActive(true);
            Vector3 toPos = AComCanvas<S6BattleUI>.instance.barPoint.position;
            obj.Fly(toPos, onFinish);
        }

    }
}
