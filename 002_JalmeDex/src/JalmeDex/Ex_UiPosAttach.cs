/*
 * Every late update, pins this UI element to the world position of a target RectTransform, in the
 * editor as well. With no target it stays where it is.
 */
using UnityEngine;

namespace JalmeDex
{
    [ExecuteInEditMode]
    public class Ex_UiPosAttach : MonoBehaviour
    {
        [SerializeField]
        RectTransform _targetTrans;
        RectTransform _trans;

        void Awake()
        {
            _trans = transform as RectTransform;
        }

        void LateUpdate()
        {
            if (_targetTrans == null)
            {
                return;
            }
            _trans.position = _targetTrans.position;
        }
    }
}
