/*
 * Plays the tower die effect using a pool of CommonObjEffect objects loaded from
 * "Effects_S6/S6TowerDieEffect".
 */
using UnityEngine;
using Season2;

namespace Season6
{
    public class S6TowerDieEffectPool : AMonoPool<S6TowerDieEffectPool, CommonObjEffect>
    {
        const string PATH = "Effects_S6/S6TowerDieEffect";

        protected override string PrefabPath { get { return PATH; } }

        public void PlayEffectAtPos(Vector3 pos, Transform parent = null)
        {
            var effect = GetFromPool();
            // With the default null parent, the effect is moved to the scene root.
            effect.transform.SetParent(parent);
            effect.transform.localScale = Vector3.one;
            effect.transform.position = pos;
            effect.gameObject.SetActive(true);
            effect.SetReleaseFun(null);
            effect.Show();
        }
    }
}
