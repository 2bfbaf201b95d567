/*
 * Places one entry of a stacked list relative to a fractional focus position passed to refresh.
 * Entries more than _maxOffset steps away are hidden. Within one step the entry scales by
 * _curve_scale, beyond one step its background slides sideways, and beyond two steps it also turns
 * about Y. The slide and turn are mirrored: they are positive when _index is below standId and
 * negated otherwise.
 */
using DG.Tweening;
using UnityEngine;
using CommonCode;

namespace JalmeDex
{
    public class Ui_ArenaBuff_level : MonoBehaviour
    {
        public int _index;
        [SerializeField]
        int _startPosX = 450;

        [SerializeField]
        RectTransform _rectBg;
        [SerializeField]
        AnimationCurve _curve_scale;

        [SerializeField]
        float _maxOffset = 3.5f;
        [SerializeField]
        int _maxPosX = 300;

        [SerializeField]
        AnimationCurve _curve_posx;


        [SerializeField]
        float _maxRotY = 90f;


        [SerializeField]
        AnimationCurve _curve_roty;



        /// <summary>
        /// Example: _index 3, standId 0.5 gives offset 2.5 and top false, so posX is
        /// _curve_posx(1.5/2.5) * 300, negated, and rotY is _curve_roty(0.5/1.5) * 90, negated.
        /// </summary>
        public void refresh(float standId)
        {
            var offset = _index - standId;
            var top = offset < 0;
            // From here offset is a distance; top keeps the side for the sign flips below.
            offset = top ? -offset : offset;
            if (offset > _maxOffset)
            {
                Ex_GameObject.to(gameObject, false);
                return;
            }
            Ex_GameObject.to(gameObject, true);
            var scala = 1f;
            if(offset < 1f)
            {
                scala = _curve_scale.Evaluate(offset);
            }
            transform.localScale = Vector2.one * scala;
            var posX = 0f;
            if(offset > 1f)
            {
                posX = _curve_posx.Evaluate((offset-1f)/(_maxOffset-1)) * _maxPosX;
            }
            _rectBg.anchoredPosition = Vector2.right * posX * (top ? 1 : -1);
            var rotX = 0f;
            if(offset > 2f)
            {
                rotX = _curve_roty.Evaluate((offset - 2f) / (_maxOffset-2f)) * _maxRotY;
            }
            _rectBg.localRotation = Quaternion.Euler(0,rotX * (top ? 1 : -1),0);
        }
    }
}
