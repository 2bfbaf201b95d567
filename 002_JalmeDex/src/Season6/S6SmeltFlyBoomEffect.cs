/*
 * Loads the burst prefab once and plays a new copy of it under a given parent at a world position.
 */
using UnityEngine;
using CommonCode;

namespace Season6
{
/// <summary>
/// 矿石从背包清空过程中，触发到炼铁炉的小爆炸
/// </summary>
    public class S6SmeltFlyBoomEffect : MonoBehaviour
    {
        static Season2.CommonObjEffect _prefab;
        static Season2.CommonObjEffect prefab
        {
            get
            {
                if (_prefab == null)
                {
                    // The loaded prefab is cached in a static field; Unity's null check loads it
                    // again if the cached asset has been destroyed.
                    _prefab = ResLoader.Load<Season2.CommonObjEffect>("Effects_S6/S6SmeltFlyBoomEffect");
                }
                return _prefab;
            }
        }

        public static void PlayEffectAtPos(Vector3 pos, Transform parent)
        {
            var effect = Instantiate(prefab, parent);
            effect.transform.SetParent(parent);
            effect.transform.localScale = Vector3.one;
            // Position is set after parenting, so pos is in world space.
            effect.transform.position = pos;
            effect.gameObject.SetActive(true);
            effect.Show();
        }
    }
}
