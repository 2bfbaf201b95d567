/*
 * Positions and styles one entry in a horizontal carousel of type items against a fractional focus
 * index. initLevel places the entry by its index and sets its label, then refresh is called with
 * the current focus value to hide, scale, tint, slide and tilt the background by distance from
 * focus. While isLock is set, refresh leaves scale and colour alone.
 */
using UnityEngine;
using UnityEngine.UI;
using CCC = CommonCode.Ex;
using CCC_GO=CommonCode.Ex_GameObject;




namespace JalmeDex
{
    /// <summary>
    /// 类型菜单
    /// </summary>

    public class Ui_Settings_Type : MonoBehaviour
    {
        public Text _typelName;
        [SerializeField]
        private int _startPosX = 450;
        [SerializeField]
        private float _maxOffset = 3.5f;
        [SerializeField]
        private int _maxPosX = 300;
        [SerializeField]
        private float _maxRotY = 90;
        public int _index;
        [SerializeField]
        private RectTransform _rect;
        [SerializeField]
        private RectTransform _rectBg;
        private bool isLock;
        [SerializeField]
        private Color _color_stand;
        [SerializeField]
        private Color _color_wait;
        [SerializeField]
        private Color _color_lock;
        [SerializeField]
        private AnimationCurve _curve_scale;
        [SerializeField]
        private AnimationCurve _curve_color;
        [SerializeField]
        private AnimationCurve _curve_posx;
        [SerializeField]
        private AnimationCurve _curve_roty;

        /// <summary>
        /// 开始化
        /// </summary>
        public void initLevel(int index, int curLevel, string name)
        {
            _index = index;
            // Each index step is 200 units right of _startPosX; with the default 450, index 2
            // lands at x=850.
            Vector2 pos = Vector2.right * (_startPosX + _index * 200);
            _rect.anchoredPosition = pos;
            CCC_GO.to(_typelName.gameObject, true);
            CCC.textSet(_typelName, name, null);

        }

        /// <summary>
        ///刷新
        /// </summary>
        public void refresh(float standId)
        {

            // Only the distance from focus drives the styling; the sign is kept in isRight and
            // flips the slide and rotation direction.
            float offset = _index - standId;
            bool isRight = offset < 0;
            offset = isRight ? -offset : offset;
            // For example, standId 1.2 and index 5 give offset 3.8, which is past the default 3.5,
            // so the entry is deactivated.
            if(offset > _maxOffset)
            {
                CCC_GO.to(gameObject, false);
                return;
            }
            CCC_GO.to(gameObject, true);
            if (!isLock)
            {
                float scale = 1;

                // Within one step of focus the scale comes from the curve; farther entries stay at
                // 1.
                if(offset < 1)
                {
                    scale = _curve_scale.Evaluate(offset);
                }
                transform.localScale = Vector2.one  * scale;

                Color color = _color_wait;
                if(offset<1)
                {
                    color = Color.Lerp(_color_stand, _color_wait, _curve_color.Evaluate(offset));
                }
                else if(offset>2)
                {
                    // Darkens linearly from full at offset 2 to half at _maxOffset; offset 2.75
                    // with max 3.5 gives factor 0.75. Alpha is reset because the multiply also
                    // scales it.
                    color *= 1 - (0.5f * (offset - 2) / (_maxOffset - 2));
                    color.a = 1;
                }
                _rectBg.GetComponent<Image>().color = color;
            }

            float x = 0;
            if(offset>1)
            {
                // Sliding starts past offset 1, with the curve input normalised to 0..1 over
                // 1.._maxOffset; offset 2.25 maps to 0.5.
                x = _curve_posx.Evaluate((offset-1) / (_maxOffset-1)) * _maxPosX;
            }
            _rectBg.anchoredPosition = Vector2.right * x * (isRight ? 1 : -1);

            float roty = 0;
            if (offset > 2)
            {
                // Tilting starts past offset 2, normalised over 2.._maxOffset.
                roty = _curve_roty.Evaluate((offset - 2) / (_maxOffset - 2)) * _maxRotY;
            }
            _rectBg.localRotation = Quaternion.Euler(0, roty * (isRight ? 1 : -1), 0);

        }


    }


}
