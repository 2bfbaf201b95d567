/*
 * Shows the player's attack and fatal-rate values and, when playFx is set, plays up or down
 * particles and sounds. The last shown values stay in fields, so each call compares the new number
 * with the previous one. OnEnable hides every effect instance.
 */
using CommonCode;
using Coffee.UIExtensions;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_GActivity_WheelDiscContest_PlayerInfo : MonoBehaviour
    {
        [SerializeField] private Text _atkText;
        [SerializeField] private Text _fatalRateText;
        /// <summary>
        /// Needs at least two entries: index 0 is the normal color and index 1 the max color.
        /// </summary>
        [SerializeField] private Color[] _fatalRateTextColor;
        [SerializeField] private UIParticle[] _atkUpFx;
        [SerializeField] private UIParticle[] _atkDownFx;
        [SerializeField] private UIParticle[] _fatalRateUpFx;
        [SerializeField] private UIParticle[] _fatalRateDownFx;
        /// <summary>
        /// Last shown values, the baseline for choosing between the up and down effects.
        /// </summary>
        private int _atkVal;
        private int _fatalRateVal;
        private bool _isFatalRateMax;

        private void OnEnable()
        {
            foreach (var fx in _atkUpFx)
            {
                fx.gameObject.SetActive(false);
            }

            foreach (var fx in _atkDownFx)
            {
                fx.gameObject.SetActive(false);
            }

            foreach (var fx in _fatalRateUpFx)
            {
                fx.gameObject.SetActive(false);
            }

            foreach (var fx in _fatalRateDownFx)
            {
                fx.gameObject.SetActive(false);
            }
        }

        //更新攻击力
        public void SetAtk(int atk,bool playFx = false)
        {
            // max(0) is applied before the comparison, so the effects and the label both use the
            // adjusted value. An equal value plays nothing but still rewrites the label. For
            // example, 50 followed by 80 with playFx plays the up effects.
            atk = atk.max(0);
           if (playFx)
           {
               if (atk > _atkVal)
               {
                   foreach (var fx in _atkUpFx)
                   {
                       fx.gameObject.SetActive(true);
                       fx.Play();
                   }
                   Ex.fmod_eventPlay("", "UI/ui_monopoly_up");
               }
               else if (atk < _atkVal)
               {
                   foreach (var fx in _atkDownFx)
                   {
                       fx.gameObject.SetActive(true);
                       fx.Play();
                   }
                   Ex.fmod_eventPlay("", "UI/ui_monopoly_down");
               }
           }
            _atkVal = atk;
            _atkText.textSet(atk.ToString());
            
        }

        public void SetFatalRate(int fatalRate, bool isMax = false, bool playFx = false)
        {
            // Once the max state is shown, further max calls change nothing and play no effect.
            if (isMax && _isFatalRateMax)
                return;
            fatalRate = fatalRate.max(0);
           if (playFx)
           {
               // Entering the max state counts as an increase even when the passed number is
               // lower.
               if (fatalRate > _fatalRateVal || (isMax && !_isFatalRateMax))
               {
                   foreach (var fx in _fatalRateUpFx)
                   {
                       fx.gameObject.SetActive(true);
                       fx.Play();
                   }
                   Ex.fmod_eventPlay("", "UI/ui_monopoly_up");
               }
               else if (fatalRate < _fatalRateVal)
               {
                   foreach (var fx in _fatalRateDownFx)
                   {
                       fx.gameObject.SetActive(true);
                       fx.Play();
                   }
                   Ex.fmod_eventPlay("", "UI/ui_monopoly_down");
               }
           }
            if (isMax)
            {
                // While at max, the label is fixed at 100% and _fatalRateVal keeps its old value.
                // A later non-max call therefore compares against the last non-max value: 30, then
                // max, then 20 with playFx plays the down effects.
                _isFatalRateMax = true;
                _fatalRateText.color = _fatalRateTextColor[1];
                _fatalRateText.textSet($"{100}%");
            }
            else
            {
                _isFatalRateMax = false;
                _fatalRateVal = fatalRate;
                _fatalRateText.textSet($"{fatalRate}%");
                _fatalRateText.color = _fatalRateTextColor[0];
            }
        }
    }
}
