/*
 * One depth entry in the carousel. Init sets its label and locked state against the recorded
 * maximum depth, and RefreshShow scales and tints unlocked entries by their distance from the
 * current scroll index.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Season6
{
    public class S6ChangeDepthItem : MonoBehaviour
    {
        [SerializeField] AnimationCurve _curve_scale;
        [SerializeField] AnimationCurve _curve_color;
        [SerializeField] private int _maxPosX = 300;
        [SerializeField] private float _maxRotY = 90;
        /// <summary>
        /// Distance at which the far dimming reaches half brightness; it has to be greater than 2.
        /// </summary>
        [SerializeField] private float _maxOffset = 3.5f;
        [SerializeField] Color _color_stand;
        [SerializeField] Color _color_wait;
        [SerializeField] Color _color_lock;
        public Image bg;
        public float selScale = 1;
        public float unSelScale = 0.7f;
        public Text depthTxt;
        public GameObject lockTip;
        public RectTransform root;
        public int index { get; private set; }
        public bool isLocked { get; private set; }

        public void Init( int index, int depth )
        {
            this.index = index;
            this.depthTxt.text = depth.ToString() ?? "";

            var maxDepth = S6Data.Data.GetMaxDepth() + 1;
            // Unlocked up to one past the recorded maximum depth; deeper entries show the lock tip
            // instead of the number.
            if( depth <= maxDepth )
            {
                this.bg.color = this._color_wait;
                this.lockTip.SetActive( false );
                this.depthTxt.gameObject.SetActive( true );
                isLocked = false;
            }
            else
            {
                this.bg.color = this._color_lock;
                this.lockTip.SetActive( true );
                this.depthTxt.gameObject.SetActive( false );
                isLocked = true;
            }

            // Every entry starts at the unselected scale. Locked entries keep this scale and the
            // lock colour, because RefreshShow skips them.
            root.localScale = Vector2.one * unSelScale;
        }

        public void RefreshShow( float nowPosIndex )
        {
            float offset = index - nowPosIndex;
            // Absolute distance, in items, between this entry and the viewport centre.
            offset = offset < 0 ? -offset : offset;

            if( !isLocked )
            {
                float scale = unSelScale;
                if( offset < 1 )
                {
                    // A curve output of 0 gives unSelScale and 1 gives selScale; entries one or
                    // more items away use unSelScale.
                    scale = _curve_scale.Evaluate( offset ) * ( selScale - unSelScale ) + unSelScale;
                }
                root.localScale = Vector2.one * scale;

                var color = _color_wait;
                if( offset < 1 )
                {
                    color = Color.Lerp( _color_stand, _color_wait, _curve_color.Evaluate( offset ) );
                }else if ( offset > 2)
                {
                    // Dims linearly after 2 items. At offset 2.75 with _maxOffset 3.5, RGB is
                    // scaled by 1 - 0.5 * 0.75 / 1.5 = 0.75, and alpha is reset to 1.
                    color *= 1 - (0.5f * ( offset - 2) / (_maxOffset -2));
                    color.a = 1;
                }
                bg.color = color;
            }

        }
    }
}
