/*
 * Plays a new copy of the smelt start prefab, which is loaded once and cached in a static field,
 * under a parent at a world position.
 */
using UnityEngine;
using CommonCode;

namespace Season6
{
    public class S6SmeltStartEffect : MonoBehaviour
    {
        static Season2.CommonObjEffect _prefab;
        static Season2.CommonObjEffect prefab
        {
            get
            {
                if (_prefab == null)
                {
                    _prefab = ResLoader.Load<Season2.CommonObjEffect>("Effects_S6/S6SmeltStartEffect");
                }
                return _prefab;
            }
        }

        public static void PlayEffectAtPos(Vector3 pos, Transform parent)
        {
            var effect = Instantiate(prefab, parent);
            effect.transform.SetParent(parent);
            // Scale is reset to one in local space; position is then set in world space.
            effect.transform.localScale = Vector3.one;
            effect.transform.position = pos;
            effect.gameObject.SetActive(true);
            effect.Show();
        }
    }
}
