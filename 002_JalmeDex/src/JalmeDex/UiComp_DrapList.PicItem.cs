/*
 * One item in a sliding list. initLevel assigns its index, lock flag, fixed horizontal slot and
 * localized title. refresh takes the possibly fractional index in focus (standId) and derives from
 * the item's distance to it the visibility, scale, background color (and text color when
 * tweenTextColor is set), sideways shift and Y rotation through AnimationCurves. Items farther
 * than _maxOffset are deactivated.
 */
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class UiComp_DrapList_Item : MonoBehaviour
    {
        public Text _typelName;

        public int _index;
        public RectTransform _rect;
        public RectTransform _rectBg;

        [SerializeField] private int _startPosX = 450;

        public float _maxOffset = 3.5f;
        public int _maxPosX = 300;
        public float _maxRotY = 90f;

        [SerializeField] private Color _color_stand;
        [SerializeField] private Color _color_wait;
        [SerializeField] private Color _color_lockStand;
        [SerializeField] private Color _color_lockWait;
        [SerializeField] private Color _textColor_stand;
        [SerializeField] private Color _textColor_wait;
        [SerializeField] private Color _textColor_lockStand;
        [SerializeField] private Color _textColor_lockWait;
        [SerializeField] private AnimationCurve _curve_scale;
        [SerializeField] private AnimationCurve _curve_color;
        [SerializeField] private AnimationCurve _curve_posx;
        [SerializeField] private AnimationCurve _curve_roty;
        [SerializeField] private bool tweenTextColor; //平行世界

        public bool _isLock;

        public void initLevel(int index, string name, bool isLock = false)
        {
            _index = index;
            _isLock = isLock;

            // The slot is _startPosX + index × _maxPosX, so with the defaults index 2 sits at 450
            // + 600 = 1050.
            _rect.anchoredPosition = Vector2.right * (_startPosX + _index * _maxPosX);

            // title
            _typelName.gameObject.to(true);
            _typelName.textSet(name.local());
        }

        public void refresh(float standId)
        {
            // offset is made absolute, and isRight keeps the sign: it is true when the item's
            // index is below standId. For example, index 3 with standId 4.5 gives offset 1.5 and
            // isRight true.
            var offset = _index - standId;
            var isRight = offset < 0;
            offset = isRight ? -offset : offset;
            if (offset > _maxOffset)
            {
                this.gameObject.to(false);
                return;
            }

            this.gameObject.to(true);


            // Only the slot nearest the focus is scaled by the curve. Items one or more slots away
            // stay at scale 1.
            var scale = 1f;
            if (offset < 1)
            {
                scale = _curve_scale.Evaluate(offset);
            }

            this.transform.localScale = Vector2.one * scale;

            // Below one slot, the color blends from the stand color to the wait color through the
            // curve. At exactly 1 it is the plain wait color. Beyond 1 it darkens linearly to half
            // at _maxOffset. With _maxOffset 3.5 and offset 2.25 the factor is 1 - 0.5 × 1.25 /
            // 2.5 = 0.75. Alpha is reset to 1 because the multiplication also scales alpha.
            var color = _isLock ? _color_lockWait : _color_wait;
            if (offset < 1)
            {
                color = Color.Lerp(_isLock ? _color_lockStand : _color_stand, _isLock ? _color_lockWait : _color_wait,
                    _curve_color.Evaluate(offset));
            }
            else if (offset > 1)
            {
                color = color * (1f - 0.5f * (offset - 1) / (_maxOffset - 1));
                color.a = 1;
            }

            _rectBg.GetComponent<Image>().color = color;
            
            // The text color follows the same rule with the text palette, but only when
            // tweenTextColor is set.
            if (tweenTextColor)
            {
                color = _isLock ? _textColor_lockWait : _textColor_wait;
                if (offset < 1)
                {
                    color = Color.Lerp(_isLock ? _textColor_lockStand : _textColor_stand,
                        _isLock ? _textColor_lockWait : _textColor_wait,
                        _curve_color.Evaluate(offset));
                }
                else if (offset > 1)
                {
                    color = color * (1f - 0.5f * (offset - 1) / (_maxOffset - 1));
                    color.a = 1;
                }


                _typelName.color = color;
            }


            float posx = 0;
            if (offset > 0)
            {
                // The shift uses the curve over offset / _maxOffset, scaled by _maxPosX. It is
                // applied in +x when isRight and in -x otherwise, and the focused item stays at 0.
                posx = _curve_posx.Evaluate(offset / _maxOffset) * _maxPosX;
            }

            _rectBg.anchoredPosition = Vector2.right * posx * (isRight ? 1 : -1);


            float roty = 0;
            if (offset > 1)
            {
                // Rotation begins only past one slot. The curve runs over (offset - 1) /
                // (_maxOffset - 1), its result is scaled by _maxRotY, and the angle is mirrored by
                // side.
                roty = _curve_roty.Evaluate((offset - 1) / (_maxOffset - 1)) * _maxRotY;
            }

            _rectBg.localRotation = Quaternion.Euler(0f, roty * (isRight ? 1 : -1), 0f);
        }
    }
}
