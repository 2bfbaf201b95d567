/*
 * Drives a boss's locked and unlocked looks with one Spine skeleton, using animation-name prefixes
 * instead of separate objects. The hide flag forces the unlocked idle in ShowAs and selects a
 * different unlocked click animation. Transitions loop the old state's idle, wait in real time,
 * play the old state's "_tc" once, and then loop the new idle. A completed unlock also plays
 * pooled effect 2. Every public call stops running coroutines first.
 */
using Season2;
using Spine.Unity;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Season3
{
    public class Layer3Boss : MonoBehaviour
    {
        public SkeletonAnimation skAni;
        /// <summary>
        /// When true, ShowAs ignores the argument for the animation but still records it in
        /// _locked.
        /// </summary>
        public bool hide;

        /// <summary>
        /// Chooses the click and cancel animations; set at once when a transition starts.
        /// </summary>
        bool _locked;

        public void ShowAs(bool locked)
        {
            StopAllCoroutines();
            _locked = locked;
            if (hide)
            {
                skAni.PlayAnimation("jiesuo_huxi", true);
            }
            else
            {
                if (locked)
                {
                    skAni.PlayAnimation("weijiesuo_huxi", true);
                }
                else
                {
                    skAni.PlayAnimation("jiesuo_huxi", true);
                }

            }
        }

        /// <summary>
        /// 开锁状态改为锁住状态，开锁播放tc，锁住播放huxi
        /// </summary>
        /// <param name="delayTime"></param>
        public void ChangeToLock(float delayTime = 0)
        {
            StopAllCoroutines();
            StartCoroutine(DoChangeToLock(delayTime));
        }

        IEnumerator DoChangeToLock(float delayTime)
        {
            _locked = true;
            // Begins from the unlocked idle, whatever was playing before.
            skAni.PlayAnimation("jiesuo_huxi", true);
            //播放锁住
            yield return new WaitForSecondsRealtime(delayTime);
            skAni.PlayAnimation("jiesuo_tc", false, () =>
            {
                skAni.PlayAnimation("weijiesuo_huxi", true);
            });
        }

        public void ChangeToUnlock(float delayTime = 0)
        {
            StopAllCoroutines();
            StartCoroutine(DoChangeToUnlock(delayTime));
        }

        IEnumerator DoChangeToUnlock(float delayTime)
        {
            _locked = false;
            skAni.PlayAnimation("weijiesuo_huxi", true);
            yield return new WaitForSecondsRealtime(delayTime);
            //播放解锁
            skAni.PlayAnimation("weijiesuo_tc", false, () =>
            {
                skAni.PlayAnimation("jiesuo_huxi", true);
                AMonoPool<BossUnLockEffectPool, BossUnLockEffect>.instance.PlayEffect(2, transform);
            });
        }

        public void PlayClickAni()
        {
            StopAllCoroutines();
            if (_locked)
            {
                skAni.PlayAnimation("weijiesuo_dianji_xh", true);
            }
            else
            {
                // The unlocked click looks differ by hide; both are requested with looping on.
                if (hide)
                {
                    skAni.PlayAnimation("jiesuo_dianji_xh", true);
                }
                else
                {
                    skAni.PlayAnimation("jiesuo_dianji", true);
                }
            }
        }

        /// <summary>
        /// Returns to the idle of the state in _locked, ignoring hide.
        /// </summary>
        public void CancelClickAni()
        {
            StopAllCoroutines();
            if (_locked)
            {
                skAni.PlayAnimation("weijiesuo_huxi", true);
            }
            else
            {
                skAni.PlayAnimation("jiesuo_huxi", true);
            }
        }
    }
}
