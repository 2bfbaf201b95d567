/*
 * Abstract base for one layer of the boss tree. Subclasses supply the layer index, box lookup by
 * boss name, init and select-light hiding, and may react to finished fights. Any DOTween tweens on
 * the layer's RectTransform are killed when it is destroyed.
 */
using DG.Tweening;
using UnityEngine;

namespace Season3
{
    public abstract class ABossLayer : MonoBehaviour
    {
        public RectTransform rectTransform
        {
            get
            {
                return (RectTransform)transform;
            }
        }

        public abstract int LayerIndex { get; }

        public abstract void HideSelectLight();
        public abstract void Init();
        public abstract ABossLayerBox GetBoxByBossName(string bossName);
        public virtual void OnFinishChallengeBoss(string bossName) { }
        public virtual void OnFinishChallengeSubBoss(string parentBossName) { }
        public virtual void ShowFirstAt(int index) { }

        protected virtual void OnDestroy()
        {
            rectTransform.DOKill();
        }
    }
}
