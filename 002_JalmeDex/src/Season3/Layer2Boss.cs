/*
 * Standalone copy of the two-skeleton lock/unlock switcher: one Spine skeleton for locked, one for
 * unlocked, with _locked as the logical state and coroutines for delayed transitions. Each public
 * call stops running coroutines first, so a newer request cancels a pending delay. An unlock ends
 * with pooled effect 1 on this transform. The click animation plays on whichever skeleton matches
 * _locked, without resyncing which one is active.
 */
using Season2;
using Spine.Unity;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Season3
{
    public class Layer2Boss : MonoBehaviour
    {
        public SkeletonAnimation lockAni;
        public SkeletonAnimation unLockAni;

        SkeletonAnimation _nowAni = null;

        /// <summary>
        /// Logical state; set at the start of a transition, before any animation completes.
        /// </summary>
        bool _locked;

        public void ShowAs(bool locked)
        {
            StopAllCoroutines();
            _locked = locked;
            if (locked)
            {
                lockAni.gameObject.SetActive(true);
                unLockAni.gameObject.SetActive(false);
                _nowAni = lockAni;
                _nowAni.PlayAnimation("huxi", true);
            }
            else
            {
                lockAni.gameObject.SetActive(false);
                unLockAni.gameObject.SetActive(true);
                _nowAni = unLockAni;
                _nowAni.PlayAnimation("huxi", true);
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

        /// <summary>
        /// Shows the unlocked skeleton in its idle loop, waits in real time, then plays its "tc"
        /// once and swaps to the locked skeleton in the callback.
        /// </summary>
        IEnumerator DoChangeToLock(float delayTime)
        {
            _locked = true;
            lockAni.gameObject.SetActive(false);
            unLockAni.gameObject.SetActive(true);
            unLockAni.PlayAnimation("huxi", true);
            //播放锁住
            yield return new WaitForSecondsRealtime(delayTime);
            unLockAni.PlayAnimation("tc", false, () =>
            {
                _nowAni = lockAni;
                lockAni.gameObject.SetActive(true);
                unLockAni.gameObject.SetActive(false);
                lockAni.PlayAnimation("huxi", true);
            });
        }

        public void ChangeToUnlock(float delayTime = 0)
        {
            StopAllCoroutines();
            StartCoroutine(DoChangeToUnlock(delayTime));
        }

        /// <summary>
        /// Unlike the lock direction, both skeletons are set up before the wait, so only the locked
        /// one shows during the delay.
        /// </summary>
        IEnumerator DoChangeToUnlock(float delayTime = 0)
        {
            _locked = false;
            lockAni.gameObject.SetActive(true);
            unLockAni.gameObject.SetActive(false);
            lockAni.PlayAnimation("huxi", true);
            yield return new WaitForSecondsRealtime(delayTime);
            //播放解锁
            lockAni.PlayAnimation("tc", false, () =>
            {
                lockAni.gameObject.SetActive(false);
                unLockAni.gameObject.SetActive(true);
                _nowAni = unLockAni;
                // The effect plays after the skeletons swap, on this object's transform.
                AMonoPool<BossUnLockEffectPool, BossUnLockEffect>.instance.PlayEffect(1, transform);
                _nowAni.PlayAnimation("huxi", true);
            });
        }

        /// <summary>
        /// Loops "dianji_xh" on the skeleton chosen by _locked, even if a cancelled transition left
        /// the other one visible.
        /// </summary>
        public void PlayClickAni()
        {
            StopAllCoroutines();
            if (_locked)
            {
                lockAni.PlayAnimation("dianji_xh", true);
            }
            else
            {
                unLockAni.PlayAnimation("dianji_xh", true);
            }
        }

        /// <summary>
        /// Returns the skeleton chosen by _locked to its "huxi" loop.
        /// </summary>
        public void CancelClickAni()
        {
            StopAllCoroutines();
            if (_locked)
            {
                lockAni.PlayAnimation("huxi", true);
            }
            else
            {
                unLockAni.PlayAnimation("huxi", true);
            }
        }
    }
}
