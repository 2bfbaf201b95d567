/*
 * Swaps a box arrow's sprite between lock and unlock, either instantly or through a fade out and
 * back in.
 */
using DG.Tweening;
using Season2;
using UnityEngine;

namespace Season3
{
    public class BossLayerBoxArrow : MonoBehaviour
    {
        public SpriteRenderer sr;
        public Sprite lockSprite;
        public Sprite unLockSprite;

        public void ShowAs(bool locked)
        {
            if (locked)
            {
                sr.sprite = lockSprite;
            }
            else
            {
                sr.sprite = unLockSprite;
            }
        }

        /// <summary>
        /// Forces the unlock sprite, kills running tweens on the renderer without completing them,
        /// fades to 0 over 0.5 s, swaps to the lock sprite and fades back to 1, so the whole change
        /// takes 1 s. ChangeToUnLock is the mirror of this.
        /// </summary>
        public void ChangeToLock()
        {
            sr.sprite = unLockSprite;
            sr.DOKill(false);
            sr.DOFade(0, 0.5f).OnComplete(() =>
            {
                sr.sprite = lockSprite;
                sr.DOFade(1, 0.5f).UseCustomTimeScale();
            }).UseCustomTimeScale();
        }
        
        public void ChangeToUnLock()
        {
            sr.sprite = lockSprite;
            sr.DOKill(false);
            sr.DOFade(0, 0.5f).OnComplete(() =>
            {
                sr.sprite = unLockSprite;
                sr.DOFade(1, 0.5f).UseCustomTimeScale();
            }).UseCustomTimeScale();
        }
    }
}
