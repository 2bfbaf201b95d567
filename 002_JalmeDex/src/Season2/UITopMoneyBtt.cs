/*
 * Displays money with its net hourly change and picks one of three states. A pulsing warning shows
 * when money is zero or below; otherwise the normal view shows, with a max tip added once money
 * reaches the configured maximum. Update compares money and the listener's two speeds with cached
 * copies each frame and calls Refresh only on a change. It also animates the warning alpha.
 */
using UnityEngine;
using UnityEngine.UI;
using JalmeDex;
using CommonCode;

namespace Season2
{
    public class UITopMoneyBtt : MonoBehaviour
    {
        public Text moneyTxt1;
        public Text moneyTxt2;

        public GameObject normal;

        public CanvasGroup warning;
        public AnimationCurve warningCure;
        public float warningTime = 1;
        public Color[] _moneyTextColor;

        public GameObject maxTip;

        int _nowMoney;
        float _nowAddSpeed;
        float _nowMinusSpeed;
        private void OnEnable()
        {
            Refresh();
        }

        public void Refresh()
        {
            if (MoneyAndDisputeListener.instance == null)
            {
                return;
            }

            _nowMoney = (int)Season2Data.Data.money;
            _nowAddSpeed = MoneyAndDisputeListener.instance.addMoneySpeed;
            _nowMinusSpeed = MoneyAndDisputeListener.instance.minusMoneySpeed;
            // The speeds are not rounded, so the shown change can carry a fraction, e.g. 5.5 minus
            // 2 gives "(+3.5/H)", and the cached values compare exactly in Update.
            float sub = _nowAddSpeed - _nowMinusSpeed;
            string speedStr = "(" + (sub >= 0 ? "+" : "") + sub.ToString() + "/H)";
            speedStr = speedStr.rich(20);
            // A net change of zero counts as positive and takes the first color.
            moneyTxt1.text = CommonCode.Ex.toKMBStr(_nowMoney) + speedStr.rich(sub >= 0 ? _moneyTextColor[0] : _moneyTextColor[1]);
            moneyTxt2.text = CommonCode.Ex.toKMBStr(_nowMoney) + speedStr;
                        
            // Money is cast to int first, so a value such as 0.7 truncates to 0 and brings up the
            // warning; maxTip is hidden in that state.
            if ((int)Season2Data.Data.money <= 0)
            {
                maxTip.SetActive(false);
                normal.SetActive(false);
                warning.gameObject.SetActive(true);
            }
            else
            {
                warning.gameObject.SetActive(false);
                normal.SetActive(true);

                // Reaching the maximum keeps the normal view and only adds the tip.
                if ((int)Season2Data.Data.money >= SingletonConfig<Season2Config>.instance.data.moneySet.maxMoney)
                {
                    maxTip.SetActive(true);
                }
                else
                {
                    maxTip.SetActive(false);
                }
            }
           
        }

        private void Update()
        {
            if (MoneyAndDisputeListener.instance == null)
            {
                return;
            }

            //钱变了
            if (_nowMoney != (int)Season2Data.Data.money ||  _nowAddSpeed != MoneyAndDisputeListener.instance.addMoneySpeed || _nowMinusSpeed != MoneyAndDisputeListener.instance.minusMoneySpeed)
            {
                Refresh();
            }

            if (warning.gameObject.activeSelf)
            {
                // The warning alpha loops over warningTime seconds of real time, e.g. at 2.5 s
                // with warningTime 2 the curve is read at 0.25.
                float now = Time.realtimeSinceStartup % (warningTime);
                warning.alpha = warningCure.Evaluate(now / warningTime);
            }
        }
    }
}
