/*
 * Each late update, resizes a RectTransform on each chosen axis to the preferred size reported by
 * a layout element on the target, plus an extra margin, clamped to a minimum. It also runs in the
 * editor.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    //让本rect(宽高)参照目标rect
    [ExecuteInEditMode]
    public class Ex_RectFitTarget : MonoBehaviour
    {
        [SerializeField]
        RectTransform _recttrans;
        [SerializeField]
        Component _target;
        [SerializeField]
        bool _fitWidth;
        [SerializeField]
        bool _fitHeight;
        [SerializeField]
        float _exWidth;
        [SerializeField]
        float _exHeight;
        [SerializeField]
        float _minWidth;
        [SerializeField]
        float _minHeight;

        void Awake()
        {
            if (_recttrans == null)
            {
                _recttrans = transform as RectTransform;
            }
            // With no target it falls back to this object's own RectTransform, and LateUpdate then
            // reads the layout element on this same object.
            if (_target == null)
            {
                _target = GetComponent<RectTransform>();
            }
        }

        void LateUpdate()
        {
            if (_recttrans == null || _target == null)
            {
                return;
            }
            var ele = _target.GetComponent<ILayoutElement>();
            if (ele == null)
            {
                return;
            }
            Vector2 nowSize = _recttrans.sizeDelta;
            // For example, a preferred width of 120 with _exWidth 20 gives 140, and with _minWidth
            // 200 the width becomes 200. An axis whose fit flag is off keeps its current size.
            var newSize = new Vector2((_fitWidth ? ele.preferredWidth + _exWidth : nowSize.x)
                , (_fitHeight ? ele.preferredHeight + _exHeight : nowSize.y));
            // A minimum of 0.1 or less is ignored.
            if (_minWidth > 0.1f)
            {
                newSize.x = Mathf.Max(newSize.x, _minWidth);
            }
            if (_minHeight > 0.1f)
            {
                newSize.y = Mathf.Max(newSize.y, _minHeight);
            }
            // sizeDelta equals width and height only on an axis where the anchors coincide.
            _recttrans.sizeDelta = newSize;
        }
    }
}
