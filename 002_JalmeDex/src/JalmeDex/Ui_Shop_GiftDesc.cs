/*
 * Extends the base gift check with styling that follows whether the base left the remaining-time
 * object active. Paired images and texts switch between their active and inactive colours, the
 * state pair switches between entries 0 and 1, and the time label shrinks to fit.
 */
using UnityEngine;
using UnityEngine.UI;
using CommonCode;
using UnityEngine.EventSystems;
using Sirenix.OdinInspector;
using System;

namespace JalmeDex {
    public class Ui_Shop_GiftDesc : Ui_Shop_MonGift
    {
        #region inspector

        [Header("--- giftDesc ---")]
        [SerializeField] int _maxWidth = 300;
        [SerializeField] int _smallSize = 65;
        [SerializeField] int _largeSize = 100;
        [SerializeField] private imageColorPair[] _imagePairs;
        [SerializeField] private textColorPair[] _textPairs;
        [SerializeField] ui_popPosStatePairs _statePairs;

        #endregion

        public override void checkAndShow()
        {
            base.checkAndShow();

            var active = _go_leftTime.activeInHierarchy;
            foreach(var pair in _imagePairs)
            {
                pair.setActive(active);
            }

            foreach (var pair in _textPairs)
            {
                pair.setActive(active);
            }
            if (active)
            {
                // Tries the large font first and drops to the small one only when the text would
                // be wider than _maxWidth. With the defaults, a label wider than 300 at size 100
                // is shown at 65.
                _timeLeft.fontSize = _largeSize;
                if(_timeLeft.preferredWidth > _maxWidth)
                {
                    _timeLeft.fontSize = _smallSize;
                }
            }
            _statePairs.SetPair(active ? 0: 1);
        }

        public void onBtnClose()
        {
            gameObject.to(false);
        }
    }

    /// <summary>
    /// Colour pair for one image, driven by the same active flag as the time label.
    /// </summary>
    [Serializable]
    public class imageColorPair
    {
        public Image _img;
        public Color _colorActive;
        public Color _colorInactive;

        public void setActive(bool isActive)
        {
            _img.color = isActive ? _colorActive : _colorInactive;
        }
    }

    [Serializable]
    public class textColorPair
    {
        public Text _text;
        public Color _colorActive;
        public Color _colorInactive;

        public void setActive(bool isActive)
        {
            _text.color = isActive ? _colorActive : _colorInactive;
        }
    }
}
