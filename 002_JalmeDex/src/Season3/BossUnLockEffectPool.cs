/*
 * Plays a pooled boss unlock effect under a parent. The pool takes an instance, parents it and
 * activates it. ShowAtLayer then applies that layer's scale and local offset and releases the
 * effect after lifeTime seconds of real time.
 */
using CommonCode;
using Season2;
using System;
using System.Collections;
using UnityEngine;

namespace Season3
{
    public class BossUnLockEffectPool : AMonoPool<BossUnLockEffectPool, BossUnLockEffect>
    {
        private const string PATH = "Effects_S3/bossUnlockEffect";
        protected override string PrefabPath
        {
            get
            {
                return PATH;
            }
        }

        public void PlayEffect(int layerIndex, Transform parent)
        {
            var obj = GetFromPool();
            obj.SetReleaseFun(null);
            obj.transform.SetParent(parent);
            obj.gameObject.SetActive(true);
            obj.ShowAtLayer(layerIndex);
        }
    }

    public class BossUnLockEffect : AComponentPoolObj<BossUnLockEffect>
    {
        public float lifeTime = 4;
        public EffectState[] layerStates = new EffectState[3];

        [Serializable]
        public class EffectState
        {
            public Vector3 offSet;
            public float scale = 1;
        }

        private bool _waitToReleased;
        public void ShowAtLayer(int layerIndex)
        {
            // An index past the end clamps to the last state, so with three states layer 5 uses
            // index 2.
            if (layerIndex >= layerStates.Length)
            {
                layerIndex = layerStates.Length - 1;
            }

            var state = layerStates[layerIndex];
            transform.localScale = Vector3.one * state.scale;
            transform.localPosition = state.offSet;
            _waitToReleased = true;
            this.gameObject.SetActive(true);
            StartCoroutine(WaitToRelease());
        }

        private IEnumerator WaitToRelease()
        {
            yield return new WaitForSecondsRealtime(lifeTime);
            _waitToReleased = false;
            Release();
        }

        /// <summary>
        /// Deactivating the object stops its coroutine, so if it is disabled while the timer is
        /// still pending it is destroyed rather than left unreleased.
        /// </summary>
        void OnDisable()
        {
            if (_waitToReleased)
            {
                UnityEngine.Object.Destroy(gameObject);
            }
        }

        /// <summary>
        /// Activates without starting the release timer, so the effect stays until something else
        /// hides or releases it.
        /// </summary>
        public void ShowNoRelease()
        {
            this.gameObject.SetActive(true);
        }
    }
}
