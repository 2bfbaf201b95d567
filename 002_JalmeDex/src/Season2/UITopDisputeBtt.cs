/*
 * Displays the current dispute value with its net hourly change, and switches to a pulsing warning
 * view once the value reaches the configured high threshold. Update polls the season data and the
 * listener's two speeds each frame. It calls Refresh only when one of them differs from the cached
 * copy. While the warning is shown, it drives the warning's alpha from a looping curve.
 */
using UnityEngine;
using UnityEngine.UI;
using JalmeDex;
using CommonCode;

namespace Season2
{
    public class UITopDisputeBtt : MonoBehaviour
    {
        public Text disputeTxt1;
        public Text disputeTxt2;

        public GameObject normal;
        public CanvasGroup warning;
        public AnimationCurve warningCure;
        public float warningTime = 1;
        public Color[] _moneyTextColor;

        int _nowDispute;
        float _nowAddSpeed;
        float _nowMinusSpeed;
        private void OnEnable()
        {
            Refresh();
        }
        public void Refresh()
        {
            // Without the listener nothing is drawn, and the cached values keep what they last
            // held.
            if (MoneyAndDisputeListener.instance == null)
            {
                return;
            }

            _nowDispute = (int)Season2Data.Data.dispute;
            _nowAddSpeed = MoneyAndDisputeListener.instance.addDisputeSpeed;
            _nowMinusSpeed = MoneyAndDisputeListener.instance.minusDisputeSpeed;
            // Both speeds are rounded so the shown net change is a whole number, e.g. 12.6 add and
            // 4.2 minus become 13 and 4, giving "(+9/H)".
            _nowMinusSpeed = Mathf.RoundToInt(_nowMinusSpeed);
            _nowAddSpeed = Mathf.RoundToInt(_nowAddSpeed);
            float sub = _nowAddSpeed - _nowMinusSpeed;
            string speedStr = "(" + (sub >= 0 ? "+" : "") + sub.ToString() + "/H)";
            speedStr = speedStr.rich(20);
            // A net change of zero takes the second color here, while the sign prefix still shows
            // "+".
            disputeTxt1.text = CommonCode.Ex.toKMBStr(_nowDispute) + speedStr.rich(sub > 0 ? _moneyTextColor[0] : _moneyTextColor[1]);
            disputeTxt2.text = CommonCode.Ex.toKMBStr(_nowDispute) + speedStr;

            if(_nowDispute >= (int)SingletonConfig<Season2Config>.instance.data.disputeSet.highThreshold)
            {
                normal.SetActive(false);
                warning.gameObject.SetActive(true);
            }
            else
            {
                normal.SetActive(true);
                warning.gameObject.SetActive(false);
            }
            
        }
        private void Update()
        {
            if (MoneyAndDisputeListener.instance == null)
            {
                return;
            }

            // The cached speeds hold rounded values, so they equal the listener's speeds only when
            // those are whole numbers.
            if(_nowDispute!= (int)Season2Data.Data.dispute|| _nowAddSpeed != MoneyAndDisputeListener.instance.addDisputeSpeed        || _nowMinusSpeed != MoneyAndDisputeListener.instance.minusDisputeSpeed)
            {
                Refresh();
            }

            if (warning.gameObject.activeSelf)
            {
                // Wraps real time into one cycle of warningTime seconds, e.g. with warningTime 1
                // and 3.25 s since startup the curve is sampled at 0.25. Real time keeps the pulse
                // running when the time scale is zero.
                float now = Time.realtimeSinceStartup % (warningTime);
                warning.alpha = warningCure.Evaluate(now / warningTime);
            }
        }
    }
}
