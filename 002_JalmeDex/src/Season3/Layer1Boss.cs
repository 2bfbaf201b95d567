/*
 * Uses the lock/unlock switcher and plays the pooled unlock effect with index 0 on this transform
 * when an unlock finishes.
 */
using Season2;
using Spine.Unity;
using UnityEngine;

namespace Season3
{
    public class Layer1Boss : ComLayerSpineBoss
    {
        protected override void PlayUnLockEffect()
        {
            AMonoPool<BossUnLockEffectPool, BossUnLockEffect>.instance.PlayEffect(0, transform);
        }
    }
}
