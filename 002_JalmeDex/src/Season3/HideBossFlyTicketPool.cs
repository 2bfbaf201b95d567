/*
 * Pool for the prefab at Effects_S3/hideBossFlyTicket. CreateEffectAtPos reparents a pooled
 * BossFlyTicket, resets its local scale to one, sets its world position, activates it and clears
 * its release callback before returning it.
 */
using Season2;
using UnityEngine;
using DG.Tweening;


namespace Season3
{
    public class HideBossFlyTicketPool : AMonoPool<HideBossFlyTicketPool, BossFlyTicket>
    {
        private const string PATH = "Effects_S3/hideBossFlyTicket";
        protected override string PrefabPath
        {
            get
            {
                return PATH;
            }
        }
        public BossFlyTicket CreateEffectAtPos(Vector3 pos, Transform parent)
        {
            BossFlyTicket effect = GetFromPool();
            effect.transform.SetParent(parent);
            effect.transform.localScale = Vector3.one;
            effect.transform.position = pos;
            effect.gameObject.SetActive(true);
            effect.SetReleaseFun(null);
            return effect;
        }
    }
}
