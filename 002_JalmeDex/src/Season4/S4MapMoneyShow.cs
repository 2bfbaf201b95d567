/*
 * Shows the player's money as a K/M/B string in a text label, rewritten every frame by Update.
 * Minus spawns a floating effect at the label and restarts DoTrigger. DoTrigger paints the amount
 * in minusColor, waits fadeDelay, then blends to noramlColor over colorChangeTime. While DoTrigger
 * runs, _fade keeps Update from overwriting the colored text.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Season4
{
    public class S4MapMoneyShow : MonoBehaviour
    {
        public Text countTxt;
        public float fadeDelay = 0.3f;
        public float colorChangeTime = 0.3f;
        public Color minusColor;
        public Color noramlColor;

        void Start()
        {
        }

        public int testValue = 2;
        void Test()
        {
            Minus(testValue);
        }
        
        public MinusMoneyEffect effectPre;

        public void Minus(int count)
        {
            var eff = GameObject.Instantiate(effectPre);
            eff.Show(countTxt.transform.position, count);
            // Stopping first means a second Minus during a flash restarts it from minusColor, so
            // two blends never fight over the label.
            StopAllCoroutines();
            StartCoroutine(DoTrigger());
        }

        /// <summary>
        /// True while DoTrigger owns the label. OnEnable resets it, because disabling the object
        /// stops the coroutine before it can clear the flag.
        /// </summary>
        bool _fade = false;
        IEnumerator DoTrigger()
        {
            _fade = true;
            var count = minusColor;
            ShowTrigger(count);
            yield return new WaitForSeconds(fadeDelay);
            var beginTime = Time.time;
            while (beginTime + colorChangeTime > Time.time)
            {
                // rat grows from 0 toward 1. For example, 0.15 s into a 0.3 s change gives 0.5,
                // the midpoint color.
                var rat = (Time.time - beginTime)/colorChangeTime;
                count = Color.Lerp(minusColor, noramlColor, rat);
                ShowTrigger(count);
                yield return null;
            }
            
            // The loop exits before rat reaches 1, so the exact normal color is set here. After
            // one more frame, Update takes over again with plain text.
            ShowTrigger(noramlColor);
            yield return null;
            _fade = false;
        }

        void ShowTrigger(Color color)
        {
            var color_16 = ColorUtility.ToHtmlStringRGBA(color);
            var moneyStr = CommonCode.Ex.toKMBStr((int)(Season4Data.Data.self.money));

            countTxt.text = $"<color=#{color_16}>{moneyStr}</color>/";
        }

        void OnEnable()
        {
            _fade = false;
        }

        public void Show(string str)
        {
            countTxt.text = str;
        }

        void Update()
        {
            if (_fade)
            {
                return;
            }
            countTxt.text = CommonCode.Ex.toKMBStr((int)(Season4Data.Data.self.money));
        }
    }
}
