/*
 * Pool for the prefab at Effects_S3/Layer1BossDieEffect. PlayEffectAtPos parents a pooled
 * CommonObjEffect, resets its local scale, places it at a world position, activates it and calls
 * Show.
 */
using Season2;
using UnityEngine;


namespace Season3
{
    public class Layer1BossDieEffectPool : AMonoPool<Layer1BossDieEffectPool, CommonObjEffect>
    {
        private const string PATH = "Effects_S3/Layer1BossDieEffect";
        protected override string PrefabPath
        {
            get
            {
                return PATH;
            }
        }
        public void PlayEffectAtPos(Vector3 pos, Transform parent)
        {
            CommonObjEffect obj = GetFromPool();
            obj.transform.SetParent(parent);
            obj.transform.localScale = Vector3.one;
            obj.transform.position = pos;
            obj.gameObject.SetActive(true);
            obj.Show();
        }
    }
}
