/*
 * A coroutine shows a correct or wrong result image and plays the success particles only for a
 * correct result. It hides itself after 1.5 seconds, so a caller that yields it waits for the full
 * display.
 */
using CommonCode;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_Skill_FinalTest : Ui_Generic
    {
        #region inspector fields
        [SerializeField]
        private Image _img;
        [SerializeField]
        private Sprite _correct;
        [SerializeField]
        private Sprite _wrong;
        [SerializeField]
        private ParticleSystem _parCorrect;
        [SerializeField]
        private float _scale = 2f;

        [SerializeField]
        private AnimationCurve _scaleStartCurve;
        [SerializeField]
        private AnimationCurve _scaleEndCurve;

        #endregion

        private RectTransform _trans;

        public IEnumerator coShow(bool result)
        {
            gameObject.SetActive(true);
            _img.sprite = result ? _correct : _wrong;
            // The image is reset to the chosen sprite's own pixel size before _scale is applied,
            // because the two sprites may differ in size.
            _img.SetNativeSize();
            _img.transform.localScale = Vector3.one * _scale;
            if (result)
            {
                _parCorrect.Play(true);
            }
            else
            {
                // Stopping here keeps particles from an earlier correct result from continuing
                // during a wrong one.
                _parCorrect.Stop();
            }
            yield return new WaitForSeconds(1.5f);
            gameObject.SetActive(false);
        }
    }
}
