/*
 * Shows one cooking-workshop goal entry. Init fills the icon, the localized name and a count text
 * from the activity's goal table, and clears the finished mark. Finish shows the mark and plays
 * the finish effect at most once per Init. PlayerResetFx plays the reset effect. Both effect
 * objects are hidden again each time the entry is enabled.
 */
using CommonCode;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_CookingWorkshop_GoalItem : MonoBehaviour
    {
        [SerializeField]
        private Image _icon;
        [SerializeField]
        private Text _textName;
        [SerializeField]
        private Text _textNum;
        [SerializeField]
        private Image _finish;
        [SerializeField]
        private ParticleSystem _fxReset;
        [SerializeField]
        private ParticleSystem _fxFinish;

        [HideInInspector]
        public int _goalId;
        [HideInInspector]
        public int _num;
        /// <summary>
        /// Records whether Finish has run since the last Init, so a second Finish call does not
        /// replay the finish effect.
        /// </summary>
        private bool _isFinish;

        private void OnEnable()
        {
            _fxReset.gameObject.SetActive(false);
            _fxFinish.gameObject.SetActive(false);
        }

        public void Init(int goalId, int num = 1)
        {
            _goalId = goalId;
            _num = num;
            var info = GActivity_CookingWorkshop.instance._goalIcons[goalId];
            _icon.sprite = info._icon;
            _icon.SetNativeSize();
            CommonCode.Ex.textSetLocal(_textName, info._name, null);
            _textName.MyBestFit();
            // The count text stays empty for a single item, so num 3 shows "x3" and num 1 shows
            // nothing.
            CommonCode.Ex.textSet(_textNum, num == 1 ? "" : "x" + num, null);
            _textNum.MyBestFit();
            _finish.gameObject.SetActive(false);
            _isFinish = false;
        }

        public void Finish(bool isPlayFx = false)
        {
            _finish.gameObject.SetActive(true);
            // The mark is always shown, but the effect plays only when requested and the entry was
            // not already finished.
            if (isPlayFx && !_isFinish)
            {
                _fxFinish.gameObject.SetActive(true);
                _fxFinish.Play();
            }

            _isFinish = true;
        }

        public void PlayerResetFx()
        {
            _fxReset.gameObject.SetActive(true);
            _fxReset.Play();
        }
    }
}
