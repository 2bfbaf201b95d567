/*
 * Floating skill number shown above a role. init must run first, because numUITo and the arrow
 * tracking read the bound role and the unit suffix. numUITo(true) shows plain text and pops the
 * arrow in at the role's screen position. After that, each new value given to UpdateText grows
 * from _minSize to _maxSize over _time. endNumFx hides the arrow and fades the text and outline
 * over one second while the size shakes along a curve, then hides the object. Each frame, Update
 * keeps the arrow over the role. Both tweeners are killed before they are replaced and again on
 * destroy.
 */
using UnityEngine;
using UnityEngine.UI;
using CommonCode;
using System;
using DG.Tweening;
using System.Text;

namespace JalmeDex
{
    public class Ui_Skill_ExNumber : Ui_Generic
    {
        #region inspector
        [SerializeField]
        private float _minSize = 40;
        [SerializeField]
        private float _maxSize = 60;
        [SerializeField]
        private float _time = 0.2f;

        [SerializeField]
        private RectTransform _arrowParent;

        [SerializeField]
        private Image _arrow;

        [SerializeField]
        private Text _numMsg;

        [SerializeField]
        private Outline2 _outline;

        [SerializeField]
        private Canvas _canvas;

        [SerializeField]
        private Color _startTextColor;

        [SerializeField]
        private Color _endTextColor;

        [SerializeField]
        private Vector3 _offset;

        [SerializeField]
        private AnimationCurve _sizeShakeCurve;
        #endregion

        private Game_Role _role;
        private Tweener _changeTweener;
        private Tweener _tween;
        /// <summary>
        /// changeText reuses this builder on every tween step instead of allocating a new one, and
        /// ToString returns a new string each time.
        /// </summary>
        private StringBuilder _textBuilder = new StringBuilder();
        /// <summary>
        /// Holds the last value passed to UpdateText, so a repeat of the same value does not
        /// restart the running grow animation.
        /// </summary>
        private string _lastStr;
        private string _units;

        public void init(Game_RoleSkill skill, string units)
        {
            _role = skill.rRole;
            _units = units;
        }

        public void setTextOffsetPos(Vector2 offsetPos)
        {
            _numMsg.rectTransform.anchoredPosition += offsetPos;
        }

        public void UpdateText(string str)
        {
            if (str.Equals(_lastStr))
            {
                return;
            }
            _lastStr = str;
            if (_changeTweener != null)
            {
                _changeTweener.Kill();
            }
            // Tweens a float from 0 to 1 over _time. With sizes 40 and 60, a val of 0.5 gives size
            // 50, and the text is written as <size=50>str</size> followed by the units.
            _changeTweener = DOTween.To(() => {
                return 0;
            }, (val) => {
                int size = (int)Mathf.Lerp(_minSize, _maxSize, val);
                _numMsg.textSet(changeText(str, size));
            }, 1, _time).OnComplete(() => {
                _changeTweener = null;
            });
        }

        public void numUITo(bool open, string str)
        {
            if (open)
            {
                // Kills a running fade-out so that its OnComplete does not hide the object again
                // right after it is reopened.
                if(_tween != null)
                {
                    _tween.Kill();
                }
                gameObject.SetActive(true);
                arrowTo(true);
                _numMsg.color = _startTextColor;
                _numMsg.textSet(str + _units);
                Color outColor = _outline.OutlineColor;
                // Restores full outline alpha, which endNumFx fades down to 0.
                outColor.a = 1;
                _outline.OutlineColor = outColor;

                // Converts the role's world position to a screen point, then to a point on the
                // arrow parent's rect plane through the canvas camera.
                Vector2 screenPos = Camera.main.WorldToScreenPoint(_role.rTrans.position);
                Vector3 uiPos;
                RectTransformUtility.ScreenPointToWorldPointInRectangle(_arrowParent, screenPos, _canvas.worldCamera, out uiPos);

                _arrowParent.anchoredPosition = uiPos;
                // Scaling from zero to one over 0.2 seconds gives the arrow its pop-in effect.
                _arrowParent.localScale = Vector3.zero;
                _arrowParent.DOScale(Vector3.one, 0.2f);
            }
            else
            {
                this.gameObject.SetActive(false);
            }
        }
        
        public void endNumFx(string finalStr)
        {
            // Stops the grow tween so it cannot overwrite the text while the fade is running.
            if(_changeTweener != null)
            {
                _changeTweener.Kill();
                _changeTweener = null;
            }
            arrowTo(false);
            // Color is a struct, so these are copies, and changing their alpha does not alter
            // _endTextColor itself.
            Color tempTextColor = _endTextColor;
            Color tempOutlineColor = _outline.OutlineColor;
            // val runs from 1 to 0 over one second, and the size is 60 plus 20 times the curve at
            // 1 - val. For example, a curve value of 0.5 gives size 70.
            _tween = DOTween.To(() => { return 1; }, (val) => {

                // Skips the step if the text reference is missing or its object has been
                // destroyed.
                if (_numMsg != null)
                {
                    tempTextColor.a = tempOutlineColor.a = val;
                    _numMsg.color = tempTextColor;
                    _outline.OutlineColor = tempOutlineColor;
                    var size = 60 + (int)(20 * _sizeShakeCurve.Evaluate(1 - val));
                    _numMsg.textSet(changeText(finalStr, size));
                }
            }, 0, 1).OnComplete(() => {
                // The string is ignored in the hide branch, so null is passed here.
                numUITo(false,null);
            });
        }

        private void arrowTo(bool open)
        {
            var c = _arrow.color;
            // The arrow is hidden through alpha rather than by deactivating it, so UpdateArrowPos
            // keeps tracking it while the object stays active.
            c.a = open ? 1f : 0f;
            _arrow.color = c;
        }

        private string changeText(string msg, int size)
        {
            _textBuilder.Clear();
            // For example, a size of 50, a message of 12 and units of % give <size=50>12</size>%.
            _textBuilder.AppendFormat("<size={0}>{1}</size>{2}", size, msg, _units);
            return _textBuilder.ToString();
        }

        private void UpdateArrowPos()
        {
            if (_role == null)
            {
                return;
            }
            // Also returns early while the whole object is inactive, because the arrow then counts
            // as not active.
            if (!_arrow.isActiveAndEnabled)
            {
                return;
            }
            Vector2 screenPos = Camera.main.WorldToScreenPoint(_role.rTrans.position);
            Vector3 uiPos;
            RectTransformUtility.ScreenPointToWorldPointInRectangle(_arrowParent, screenPos, _canvas.worldCamera, out uiPos);
            // Unlike numUITo, which sets the parent's anchored position, this sets the arrow's
            // world position.
            _arrow.transform.position = uiPos;
        }

        private void Update()
        {
            UpdateArrowPos();
        }

        /// <summary>
        /// Killing the tweens here stops their callbacks from running on components that have been
        /// destroyed.
        /// </summary>
        private void OnDestroy()
        {
            if(_tween != null)
            {
                _tween.Kill();
            }
            if(_changeTweener != null)
            {
                _changeTweener.Kill();
            }
        }

    }
}
