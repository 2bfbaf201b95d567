/*
 * Shows a boss as one of two Spine skeletons, a locked one and an unlocked one, keeping one
 * active, while _locked holds the logical state. ShowAs switches instantly. ChangeToLock and
 * ChangeToUnlock run a coroutine that sets _locked at once, waits in real time, plays "tc" on the
 * outgoing skeleton and swaps skeletons in its completion callback. Each public call starts with
 * StopAllCoroutines, so a new call cancels a pending delayed switch. Subclasses override
 * PlayUnLockEffect to add an effect when an unlock completes.
 */
using Season2;
using Spine;
using Spine.Unity;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Season3
{
    public class ComLayerSpineBoss : MonoBehaviour
    {
        public SkeletonAnimation lockAni;
        public SkeletonAnimation unLockAni;

        /// <summary>
        /// The skeleton left active after the latest switch.
        /// </summary>
        SkeletonAnimation _nowAni = null;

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

        IEnumerator DoChangeToLock(float delayTime = 0)
        {
            // _locked changes before the wait, so click calls made during the delay already act on
            // the new state.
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

        protected virtual void PlayUnLockEffect()
        {

        }

        public void ChangeToUnlock(float delayTime = 0)
        {
            StopAllCoroutines();
            StartCoroutine(DoChangeToUnlock(delayTime));
        }

        IEnumerator DoChangeToUnlock(float delayTime)
        {
            _locked = false;
            lockAni.gameObject.SetActive(true);
            lockAni.PlayAnimation("huxi", true);
            yield return new WaitForSecondsRealtime(delayTime);
            //播放解锁
            unLockAni.gameObject.SetActive(false);
            // The swap to the unlocked skeleton and the effect hook run only after "tc" finishes.
            lockAni.PlayAnimation("tc", false, () =>
            {
                //解锁完成后播放特效
                PlayUnLockEffect();
                lockAni.gameObject.SetActive(false);
                unLockAni.gameObject.SetActive(true);
                _nowAni = unLockAni;
                _nowAni.PlayAnimation("huxi", true);
            });
        }

        /// <summary>
        /// ShowAs first resyncs the active skeleton to _locked and cancels any pending switch, then
        /// loops "dianji_xh" on that skeleton.
        /// </summary>
        public void PlayClickAni()
        {
            ShowAs(_locked);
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
        /// Returns to "huxi" on the skeleton matching _locked without changing which skeleton is
        /// active.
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
