/*
 * Spawns a one-shot effect from a prefab that is loaded once and cached in a static field, shows
 * only the child for one box index, and destroys itself two real-time seconds later. CreateEffect
 * makes and activates a copy, and Show then picks the child and starts the timer. The copy is also
 * destroyed as soon as it is disabled.
 */
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using DG.Tweening;
using FMOD;
using JalmeDex;
using Spine;
using Spine.Unity;
using Spine.Unity.Modules.AttachmentTools;
using UnityEngine;
using UnityEngine.UI;
namespace SBox
{
    /// <summary>
    /// 采集特效
    /// </summary>
    public class SBoxCollectEffect : MonoBehaviour
    {

        private static SBoxCollectEffect _pre;
        private static SBoxCollectEffect pre
        {
            get
            {
                if (_pre == null)
                {
                    // Loaded on first use only; later calls reuse the cached prefab.
                    _pre = ResLoader.Load<SBoxCollectEffect>("Effects_SBox/SBoxCollectEffect");
                }
                return _pre;
            }
        }

        public static SBoxCollectEffect CreateEffect()
        {
            var ret = GameObject.Instantiate<SBoxCollectEffect>(pre);
            ret.gameObject.SetActive(true);
            return ret;
        }

        public GameObject[] effects;

        /// <summary>
        /// Disabling the copy, including through a deactivated parent, destroys it, so copies are
        /// not kept for reuse.
        /// </summary>
        void OnDisable()
        {
            if (this != null)
            {
                GameObject.Destroy(this.gameObject);
            }
        }

        public void Show(int boxIndex)
        {
            for (int i = 0; i < effects.Length; i++)
            {
                // One child stays on when boxIndex is in range, e.g. 1 shows only the second
                // child; an out-of-range index hides every child.
                effects[i].SetActive(i == boxIndex);
            }
            this.gameObject.SetActive(true);
            // A coroutine can't start on an inactive object, so under an inactive parent the copy
            // is destroyed at once instead of waiting.
            if (this.gameObject.activeInHierarchy)
            {
                StartCoroutine(DoShow());
            }
            else
            {
                GameObject.Destroy(this.gameObject);
            }
        }

        IEnumerator DoShow()
        {
            yield return new WaitForSecondsRealtime(2f);
            GameObject.Destroy(this.gameObject);
        }
    }
}
