/*
 * Places and styles one handbook card. initLevel puts it at startPosX + index × distance and works
 * out the offset window in which it stays visible. refresh is called each frame with the screen's
 * fractional group index. It hides cards outside the window and otherwise sets scale, background
 * colour, and a sideways shift and Y-rotation from animation curves. The colour arrays are indexed
 * by the handbook type's integer value.
 */
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_HandBook_Levels : MonoBehaviour
    {
        [SerializeField] private Text _levelName;
        private int _index;

        [SerializeField] private RectTransform _rect;
        [SerializeField] private int _startPosX = 450;
        [SerializeField] private float _exOffset = 0.5f;
        [SerializeField] private RectTransform _rectBg;
        [SerializeField] private Image _img_bg;
        [SerializeField] private GameObject _go_lock;
        [SerializeField] private GameObject _go_new;
        private bool _isLock;

        private float _maxOffset = 3.5f;
        private float _minOffset = -3.5f;
        [SerializeField] private int _maxPosX = 300;
        [SerializeField] private float _maxRotY = 90;
        private float _distance = 170f;

        [SerializeField] private Color[] _color_stand;
        [SerializeField] private Color[] _color_wait;
        [SerializeField] private Color[] _color_lock;
        private HandbookType _type;

        [SerializeField] private AnimationCurve _curve_scale;
        [SerializeField] private AnimationCurve _curve_color;
        [SerializeField] private AnimationCurve _curve_posx;
        [SerializeField] private AnimationCurve _curve_roty;

        public GameObject GetNew => _go_new;
        
        public void initLevel(int index, bool isLocked, bool isNew, string name, HandbookType type, int startPosX, float distance = 170f)
        {
            _levelName.textSet(name);
            _type = type;
            _index = index;
            _startPosX = startPosX;
            _distance = distance;
            _rect.anchoredPosition = Vector2.right * (_startPosX + _index * _distance);
            // Visible window in card units. Example: startPosX 230, distance 170, exOffset 0.5
            // give max ≈ 630 / 170 + 0.5 ≈ 4.21 and min ≈ −230 / 170 − 0.5 ≈ −1.85.
            _maxOffset = (860 - startPosX) / _distance + _exOffset;
            _minOffset = -startPosX / _distance - _exOffset;
            _isLock = isLocked;
            _go_new.to(isNew);
            if (_isLock)
            {
                // Initial look only; the first refresh recomputes the scale and colour.
                transform.localScale = Vector2.one * 0.9f;
                _img_bg.color = _color_lock[(int) _type];
                _go_lock.gameObject.to(true);
            }
            else
            {
                transform.localScale = Vector2.one* 1.3f;
                _img_bg.color = _color_wait[(int) _type];
                _go_lock.gameObject.to(false);
            }
        }

        public void refresh(float standId)
        {
            // Positive offsets are cards after the standing one; 0 is the centred card.
            float offset = _index - standId;
            if (offset > _maxOffset || offset < _minOffset)
            {
                gameObject.to(false);
                return;
            }
            gameObject.to(true);
            float scale = 0.9f;
            // Only cards within one step of centre take their scale from the curve; all others use
            // 0.9.
            if (offset is >= 0f and < 1f)
            {
                scale = _curve_scale.Evaluate(offset);
            }
            else if (offset is < 0f and > -1f)
            {
                scale = _curve_scale.Evaluate(-offset);
            }

            transform.localScale = Vector2.one * scale;

            // Locked cards keep the lock colour; unlocked ones near the centre blend from the
            // stand colour towards the wait colour.
            Color col = _color_wait[(int) _type];
            if (_isLock)
            {
                col = _color_lock[(int) _type];
            }
            else if (offset > -1 && offset < 1)
            {
                col = Color.Lerp(_color_stand[(int) _type], _color_wait[(int) _type],
                    _curve_color.Evaluate(offset > 0 ? offset : -offset));
            }

            _img_bg.color = col;
            float posx = 0;
            float roty = 0;

            // The shift and tilt apply only for positive offsets. With a window under 1, the whole
            // range maps onto the curves; otherwise only the last unit before _maxOffset does.
            // Example: max 4.2 and offset 3.7 evaluate at 0.5.
            if (offset > 0)
            {
                if (_maxOffset < 1)
                {
                    posx = _curve_posx.Evaluate(offset / _maxOffset) * _maxPosX;
                    roty = _curve_roty.Evaluate(offset / _maxOffset) * _maxRotY;
                }
                else if (_maxOffset - offset < 1)
                {
                    posx = _curve_posx.Evaluate(1 - _maxOffset + offset) * _maxPosX;
                    roty = _curve_roty.Evaluate(1 - _maxOffset + offset) * _maxRotY;
                }
            }

            // posx and roty stay 0 unless offset > 0, so the shift is always leftward and the
            // rotation negative.
            _rectBg.anchoredPosition = Vector2.right * posx * (offset < 0 ? 1 : -1);
            _rectBg.localRotation = Quaternion.Euler(0, roty * (offset < 0 ? 1 : -1), 0);
        }
    }
}
