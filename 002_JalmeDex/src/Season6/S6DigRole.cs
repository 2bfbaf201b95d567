/*
 * Drives a digging character's Animator, covering the idle, in, out and per-direction dig clips.
 * It mirrors the character horizontally through its x scale and spawns a pooled dig effect at a
 * grid node. Each timed action stops every coroutine on this component before starting its own
 * wait, so only the latest action's callback or return to idle runs. For example, a PlayIn
 * callback is lost if Dig or PlayOut is called before inTime has passed. Waits use real time and
 * so ignore Time.timeScale.
 */
using DG.Tweening;
using Season2;
using System.Collections;
using UnityEngine;
namespace Season6
{
    public class S6DigRole : MonoBehaviour
    {
        public Animator ani;
        public string topDigAni = "dig";
        public string bottomDigAni = "dig";
        public string leftDigAni = "dig";
        public string rightDigAni = "dig";
        public float inTime = 0.2f;
        public float outTime = 0.2f;
        /// <summary>
        /// This field is not serialized, so code must set it before PlayDigEffect, which reads its
        /// transform.
        /// </summary>
        [System.NonSerialized]
        public S6GridNodeUI digModeUI;


        void OnEnable()
        {
            Idle();
            transform.localScale = Vector3.one;
        }

        /// <summary>
        /// Facing left is a negative x scale. OnEnable resets the character to face right.
        /// </summary>
        public void Face(bool right)
        {
            if (right)
            {
                transform.localScale = Vector3.one;
            }
            else
            {
                transform.localScale = new Vector3(-1, 1, 1);
            }
        }

        public void PlayIn(System.Action onFinish)
        {
            ani.Play("in");
            StopAllCoroutines();
            StartCoroutine(DoWaitIn(onFinish));
        }
        IEnumerator DoWaitIn(System.Action onFinish)
        {
            yield return new WaitForSecondsRealtime(inTime);
            onFinish?.Invoke();
        }

        public void PlayOut(System.Action onFinish)
        {
            ani.Play("out");
            StopAllCoroutines();
            StartCoroutine(DoWaitOut(onFinish));
        }
        IEnumerator DoWaitOut(System.Action onFinish)
        {
            yield return new WaitForSecondsRealtime(outTime);
            onFinish?.Invoke();
        }

        public void Idle()
        {
            ani.Play("idle");
        }

        /// <summary>
        /// Top, and any direction not listed below, uses topDigAni. The Idle clip plays again once
        /// time real seconds have passed, unless another timed action starts first.
        /// </summary>
        public void Dig(float time, S6DigRoleDirection direction)
        {
            string clip = topDigAni;
            switch (direction)
            {
                case S6DigRoleDirection.Bottom:
                    clip = bottomDigAni;
                    break;
                case S6DigRoleDirection.Left:
                    clip = leftDigAni;
                    break;
                case S6DigRoleDirection.Right:
                    clip = rightDigAni;
                    break;
            }
            ani.Play(clip);
            StopAllCoroutines();
            StartCoroutine(WaitDig(time));
        }
        IEnumerator WaitDig(float time)
        {
            yield return new WaitForSecondsRealtime(time);
            Idle();
        }

        /// <summary>
        /// The effect is placed at the node's world position and parented under the node's parent.
        /// </summary>
        public void PlayDigEffect()
        {
            AMonoPool<S6DigEffectPool, CommonObjEffect>.instance.PlayEffectAtPos(digModeUI.transform.position, digModeUI.transform.parent);
        }
    }
}
