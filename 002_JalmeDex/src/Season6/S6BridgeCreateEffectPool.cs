/*
 * Takes a CommonObjEffect from the pool loaded from PATH, parents it, resets its scale and sets
 * its world position after parenting. It then activates and shows the effect and returns it to the
 * caller.
 */
using Season2;
using UnityEngine;

namespace Season6
{
    public class S6BridgeCreateEffectPool : AMonoPool<S6BridgeCreateEffectPool, CommonObjEffect>
    {
        private const string PATH = "Effects_S6/S6CreateBridgeEffect";
        protected override string PrefabPath => PATH;

        public CommonObjEffect PlayEffectAtPos(Vector3 pos, Transform parent)
        {

            var obj = GetFromPool();
            obj.transform.SetParent(parent);
            obj.transform.localScale = Vector3.one;
            obj.transform.position = pos;
            obj.gameObject.SetActive(true);
            obj.Show();
            return obj;
        }
    }
}
