/*
 * Takes a CommonObjEffect from the pool loaded from PATH, parents it, places it at the world
 * position with unit scale, passes null to SetReleaseFun and shows it. Nothing is returned.
 */
using Season2;
using UnityEngine;

namespace Season6
{
    public class S6DigGetEffectPool : AMonoPool<S6DigGetEffectPool, CommonObjEffect>
    {
        private const string PATH = "Effects_S6/s6DigGetEffect";
        protected override string PrefabPath => PATH;

        public void PlayEffectAtPos(Vector3 pos, Transform parent)
        {
            var obj = GetFromPool();
            obj.transform.SetParent(parent);
            obj.transform.localScale = Vector3.one;
            obj.transform.position = pos;
            obj.gameObject.SetActive(true);
            obj.SetReleaseFun(null);
            obj.Show();
        }
    }
}
