/*
 * Shows a localized hint text followed by a run of a filler character that grows by one every _inv
 * seconds and wraps back to none after _exLen.
 */
using System.Collections;
using System.Text;
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ex_HintKillDrop : MonoBehaviour
    {
        [SerializeField] private Text _msg;

        [SerializeField]
        string _content;
        [SerializeField]
        char _exChar;
        [SerializeField]
        int _exLen = 6;
        [SerializeField]
        float _inv = 1;

        /// <summary>
        /// Each enable starts the loop over with no filler characters.
        /// </summary>
        void OnEnable()
        {
            StartCoroutine(coShow());
        }

        IEnumerator coShow()
        {
            // WaitForSeconds runs on scaled time. The interval is read once per start, so a change
            // to _inv takes effect only on the next enable.
            var wait = new WaitForSeconds(_inv);
            int exLen = 0;
            while (true)
            {
                var str = new StringBuilder();
                str.Append(Ex.local(_content));
                for (int i = 0; i < exLen; ++i)
                {
                    str.Append(_exChar);
                }
                Ex.textSet(_msg, str.ToString(), LangPack.rFontL);
                yield return wait;
                // With _exLen 6 the filler count goes 0, 1, ..., 6 and then back to 0, a cycle of
                // seven steps.
                ++exLen;
                if (exLen > _exLen)
                {
                    exLen = 0;
                }
            }
        }
    }
}
