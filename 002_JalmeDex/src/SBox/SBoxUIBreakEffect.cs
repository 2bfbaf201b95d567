/*
 * Spawns a one-shot effect from a cached prefab, shows only the child for the given box index, and
 * destroys itself after two real-time seconds or as soon as it is disabled. Unlike the collect
 * effect, Show starts the timer without checking that the object is active in the hierarchy.
 */
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using FMOD;
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;

namespace SBox
{
    /// <summary>
    /// 打开特效
    /// </summary>
    public class SBoxUIBreakEffect : MonoBehaviour
    {

        private static SBoxUIBreakEffect _pre;
        private static SBoxUIBreakEffect pre
        {
            get
            {
                if (_pre == null)
                {
                    _pre = ResLoader.Load<SBoxUIBreakEffect>("Effects_SBox/SBoxUIBreakEffect");
                }
                return _pre;
            }
        }

        public static SBoxUIBreakEffect CreateEffect()
        {
            var ret = GameObject.Instantiate<SBoxUIBreakEffect>(pre);
            ret.gameObject.SetActive(true);
            return ret;
        }

        public GameObject[] effects;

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
                // Only the child matching boxIndex stays on; any other index hides every child.
                effects[i].SetActive(i == boxIndex);
            }
            this.gameObject.SetActive(true);
            StartCoroutine(DoShow());
        }

        IEnumerator DoShow()
        {
            // Real-time wait, so the effect lasts two seconds whatever the time scale.
            yield return new WaitForSecondsRealtime(2f);
            GameObject.Destroy(this.gameObject);
        }
    }

}
