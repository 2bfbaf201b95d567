/*
 * Shows a boss's lock state with one Spine skeleton: the unlocked animations have no prefix, and
 * the locked ones carry "weijiesuo_". Transitions loop the old idle, wait in real time, play the
 * old state's one-shot "tc" or "weijiesuo_tc", and then loop the new idle. Every public call stops
 * running coroutines first, so a newer request cancels a pending delay. Clicks and cancels pick
 * their loop from _locked.
 */
using Season2;
using Spine.Unity;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Season3
{
    public class Layer4Boss : MonoBehaviour
    {
        public SkeletonAnimation skAni;

        /// <summary>
        /// Set as soon as a transition starts, so clicks during the delay use the new state.
        /// </summary>
        bool _locked;

        public void ShowAs(bool locked)
        {
            StopAllCoroutines();
            _locked = locked;
            if (locked)
            {
                skAni.PlayAnimation("weijiesuo_huxi", true);
            }
            else
            {
                skAni.PlayAnimation("huxi", true);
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
            // Starts from the unlocked idle whatever was playing, so the "tc" that follows always
            // begins from that pose.
            skAni.PlayAnimation("huxi", true);
            //播放锁住
            yield return new WaitForSecondsRealtime(delayTime);
            skAni.PlayAnimation("tc", false, () =>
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
            // Likewise starts from the locked idle before the delay.
            skAni.PlayAnimation("weijiesuo_huxi", true);
            yield return new WaitForSecondsRealtime(delayTime);
            //播放解锁
            skAni.PlayAnimation("weijiesuo_tc", false, () =>
            {
                skAni.PlayAnimation("huxi", true);
            });
        }

        /// <summary>
        /// Loops the click animation for the state in _locked, replacing any transition in
        /// progress.
        /// </summary>
        public void PlayClickAni()
        {
            StopAllCoroutines();
            if (_locked)
            {
                skAni.PlayAnimation("weijiesuo_dianji_xh", true);
            }
            else
            {
                skAni.PlayAnimation("dianji_xh", true);
            }
        }

        public void CancelClickAni()
        {
            StopAllCoroutines();
            if (_locked)
            {
                skAni.PlayAnimation("weijiesuo_huxi", true);
            }
            else
            {
                skAni.PlayAnimation("huxi", true);
            }
        }
    }
}
