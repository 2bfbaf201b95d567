/*
 * Shows the result of a dice roll: one Spine die per rolled value animates in turn, and then a
 * coloured total message fades in. After that the view closes by tap or on a timer. Show resets
 * the view and starts the coShow coroutine. That coroutine prepares and plays the dice, then hands
 * over to coEnd for the total text and the hide wait. While the dice are still animating, a tap on
 * the hide button calls SkipAni, which jumps every die ahead and goes straight to coEnd. Normal
 * and high dice each keep their own pool of cloned skeletons, which grows on demand and is reused
 * across calls. Hide runs the callback given to Show and deactivates the view.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using CommonCode;

namespace JalmeDex
{
    public class Ui_GActivity_WheelDiscContest_DiceResultView : MonoBehaviour
    {
        [SerializeField]
        private Text _pointText;
        [SerializeField]
        private SkeletonGraphic _dice;
        [SerializeField]
        private SkeletonGraphic _highDice;
        [SerializeField]
        private Color _diceColor;
        [SerializeField]
        private Color _highDiceColor;
        [SerializeField]
        private Button _hideBtn;
        [SerializeField]
        private ParticleSystem _textFx;
        [SerializeField]
        private ParticleSystem _textHighFx;
        [SerializeField]
        private Ease _bgPopEase;
        /// <summary>
        /// Real-time gap between starting one die and the next; for example, 3 dice with 0.2
        /// seconds start at 0, 0.2 and 0.4 seconds.
        /// </summary>
        [SerializeField]
        private float _diceAniInvTime = .2f;
        /// <summary>
        /// Wait after the last die starts before the total text appears; with the defaults and 3
        /// dice, the text begins at about 1.4 seconds.
        /// </summary>
        [SerializeField]
        private float _diceAniEndInvTime = 1f;
        [SerializeField]
        private float _msgTextAniTime = .3f;
        [SerializeField]
        private float _bgPopTime = .4f;
        [SerializeField]
        private float _autoHideTime = 3;

        /// <summary>
        /// Pooled clones of _dice, reused across rolls and never destroyed here.
        /// </summary>
        List<SkeletonGraphic> _diceList = new List<SkeletonGraphic>();
        List<SkeletonGraphic> _highDiceList = new List<SkeletonGraphic>();

        private Action _onClose;

        /// <summary>
        /// The templates are only used for cloning and stay hidden themselves.
        /// </summary>
        private void Start()
        {
            _dice.gameObject.SetActive(false);
            _highDice.gameObject.SetActive(false);
        }

        public void Show(int allPoint, int power, int[] point, bool isHighDice, Action onHide)
        {
            _textFx.gameObject.SetActive(false);
            _textHighFx.gameObject.SetActive(false);
            gameObject.SetActive(true);
            // Clears any skip or hide listener left from an earlier roll, so that one tap cannot
            // trigger actions belonging to a previous show.
            _hideBtn.onClick.RemoveAllListeners();
            _onClose = onHide;
            // Every pooled die is hidden; coShow then reactivates only as many as this roll needs,
            // so extra dice from a larger earlier roll stay hidden.
            foreach (SkeletonGraphic spine in _diceList)
            {
                spine.gameObject.SetActive(false);
            }
            foreach (SkeletonGraphic spine in _highDiceList)
            {
                spine.gameObject.SetActive(false);
            }
            StartCoroutine(coShow(allPoint, power, point, isHighDice));
        }

        private IEnumerator coShow(int allPoint, int power, int[] point, bool isHighDice)
        {
            string pointMsg = @"ui_wheelDiscContest_diceResultView_pointMsg".local();
            string point2Str = allPoint.ToString();
            Color pointColor = isHighDice ? _highDiceColor : _diceColor;
            // Only the number is wrapped in a colour tag, so the high-dice colour tints the total
            // inside the localized sentence.
            point2Str = point2Str.rich(pointColor);
            pointMsg = string.Format(pointMsg, point2Str);
            _pointText.textSet(pointMsg);
            _pointText.MyBestFit();
            _pointText.gameObject.SetActive(false);
            SkeletonGraphic templeteSpine = isHighDice ? _highDice : _dice;
            List<SkeletonGraphic> spineList = isHighDice ? _highDiceList : _diceList;
            for (int i = 0; i < point.Length; i++)
            {
                // Clones the template under the same parent only when the pool is shorter than the
                // number of dice in this roll.
                if (spineList.Count <= i)
                {
                    SkeletonGraphic spine = Instantiate<SkeletonGraphic>(templeteSpine, templeteSpine.transform.parent);
                    spineList.Add(spine);
                }
                SkeletonGraphic spine2 = spineList[i];
                spine2.gameObject.SetActive(true);
                // Each die is shown with its SkeletonGraphic component disabled and its "bg" child
                // hidden, so nothing animates until the loop below reaches it.
                spine2.enabled = false;
                Transform msgBg1 = spine2.transform.Find("bg");
                msgBg1.gameObject.SetActive(false);
            }

            // The skip handler is active only during the dice phase; it stops this coroutine and
            // calls SkipAni.
            _hideBtn.onClick.AddListener(() =>
            {
                StopAllCoroutines();
                SkipAni(point, spineList, power, isHighDice);
            });
            for (int i = 0; i < point.Length; i++)
            {
                SkeletonGraphic spine = spineList[i];
                Transform msgBg = spine.transform.Find("bg");
                if (power > 1)
                {
                    msgBg.uiText("powerText").textSet("x" + power.ToString());
                }
                // Each die's sound uses its own "diceBegin_i" key, which SkipAni later uses to
                // stop those sounds.
                string.Format("diceBegin_{0}", i).fmod_eventPlay("UI/ui_monopoly_dice");
                spine.enabled = true;
                // The animation is chosen by the rolled value's text, so the skeleton must contain
                // one animation per face value.
                spine.PlayAnimation(point[i].ToString(), false, () =>
                {
                    if (power > 1)
                    {
                        msgBg.DOKill();
                        msgBg.localScale = Vector3.zero;
                        msgBg.gameObject.SetActive(true);
                        // With a power above 1, the multiplier badge scales up from zero once the
                        // die finishes; SetUpdate(true) runs the tween on unscaled time, the same
                        // as the real-time waits.
                        msgBg.DOScale(Vector3.one, _bgPopTime).SetUpdate(true).SetEase(_bgPopEase);
                    }
                });
                // No gap after the last die, so the end wait starts straight away.
                if (i != point.Length - 1)
                {
                    yield return new WaitForSecondsRealtime(_diceAniInvTime);
                }
            }

            yield return new WaitForSecondsRealtime(_diceAniEndInvTime);
            // Removing the listeners ends the skip window before coEnd adds the hide listener.
            _hideBtn.onClick.RemoveAllListeners();
            yield return coEnd(isHighDice);
        }

        private IEnumerator coEnd(bool isHighDice)
        {
            ParticleSystem fx = isHighDice ? _textHighFx : _textFx;
            fx.gameObject.SetActive(true);
            fx.Play();
            Color srcColor = _pointText.color;
            // The text is made fully transparent before it is activated, then tweened back to full
            // alpha, so it fades in instead of appearing at once.
            srcColor.a = 0;
            _pointText.color = srcColor;
            _pointText.gameObject.SetActive(true);
            srcColor.a = 1f;
            _pointText.DOColor(srcColor, _msgTextAniTime).SetUpdate(true);
            "".fmod_eventPlay("UI/ui_monopoly_dice_01");
            yield return new WaitForSecondsRealtime(_msgTextAniTime);
            // Tapping can close the view only after the fade finishes.
            _hideBtn.onClick.AddListener(Hide);
            yield return new WaitForSecondsRealtime(_autoHideTime);
            // Auto-hide timer; deactivating the GameObject in Hide also stops this coroutine, so a
            // tap-close does not lead to a second Hide.
            Hide();
        }

        private void SkipAni(int[] point, List<SkeletonGraphic> spineList, int power, bool isHighDice)
        {
            // Stops the sounds for every pooled index, which covers any die that has already
            // started.
            for (int i = 0; i < spineList.Count; ++i)
            {
                string.Format("diceBegin_{0}", i).fmod_stop();
            }
            _hideBtn.onClick.RemoveAllListeners();
            for (int i = 0; i < point.Length; i++)
            {
                SkeletonGraphic spine = spineList[i];
                Transform msgBg = spine.transform.Find("bg");
                if (power > 1)
                    msgBg.uiText("powerText").textSet("x" + power.ToString());
                spine.enabled = true;
                spine.PlayAnimation(point[i].ToString(), false, () =>
                {
                    if (power > 1)
                    {
                        msgBg.DOKill();
                        msgBg.localScale = Vector3.zero;
                        msgBg.gameObject.SetActive(true);
                        msgBg.DOScale(Vector3.one, _bgPopTime).SetUpdate(true).SetEase(_bgPopEase);
                    }
                }).TrackTime = 1f;
            }
            StartCoroutine(coEnd(isHighDice));
        }

        /// <summary>
        /// Calls the callback passed to Show before deactivating the view.
        /// </summary>
        public void Hide()
        {
            _onClose();
            gameObject.SetActive(false);
        }
    }
}
