/*
 * Shows stamina as "current/max", with current clamped to maxPhy and the text refreshed every
 * frame by Update. Minus spawns a floating effect and runs the same two-step flash as the money
 * display. The current value is shown in minusColor for fadeDelay, then blended to noramlColor
 * over colorChangeTime. _fade stops Update from replacing the colored text during that time.
 */
using System.Collections;
using DInt = SDG.Int.DInt;
using UnityEngine;
using UnityEngine.UI;

namespace Season4
{
    public class S4MapPhysicalShow : MonoBehaviour
    {
        public Text countTxt;
        public float fadeDelay = 0.3f;
        public float colorChangeTime = 0.3f;
        public Color minusColor;
        public Color noramlColor;

        void Start()
        {
            // Fills the label before the first frame is drawn, so it never shows placeholder text.
            Update();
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
            // Unity cannot start a coroutine on an inactive object. When hidden, the effect still
            // spawns, but the label flash is skipped.
            if (gameObject.activeInHierarchy)
            {
                StopAllCoroutines();
                StartCoroutine(DoTrigger());
            }
        }

        /// <summary>
        /// Cleared in OnEnable, since deactivation kills DoTrigger before it can reset the flag
        /// itself.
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
                // Fraction of colorChangeTime elapsed. For example, 0.1 s of 0.3 s gives about
                // 0.33.
                var rat = (Time.time - beginTime)/colorChangeTime;
                count = Color.Lerp(minusColor, noramlColor, rat);
                ShowTrigger(count);
                yield return null;
            }
            
            // Sets the final color exactly, because the loop ends before rat reaches 1.
            ShowTrigger(noramlColor);
            yield return null;
            _fade = false;
        }

        void ShowTrigger(Color color)
        {
            var color_16 = ColorUtility.ToHtmlStringRGBA(color);
            
            var p = Season4Data.Data.self.physical;
            var max = Season4Data.Data.self.maxPhy;

            // Stamina above the cap is displayed as the cap. For example, physical 130 with maxPhy
            // 100 shows "100/100". Only the current value is colored.
            p = (DInt)Mathf.Min((int)p, max);
            countTxt.text = $"<color=#{color_16}>{p.ToString()}</color>/{max.ToString()}";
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

            var max = Season4Data.Data.self.maxPhy;
            var p = Season4Data.Data.self.physical;

            p = (DInt)Mathf.Min((int)p, max);
            countTxt.text = $"{p.ToString()}/{max.ToString()}";
        }
    }
}
