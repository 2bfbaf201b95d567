/*
 * Each frame sets the Shadow's effect distance to _offset passed through Ex.rotate with the
 * negated local z angle, so the offset is counter-rotated against the element's own turn. It also
 * runs in the editor.
 */
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    [RequireComponent(typeof(Shadow))]
    [ExecuteInEditMode]
    public class Ex_UiShadowFix : MonoBehaviour
    {
        [SerializeField]
        Shadow _shadow;
        [SerializeField]
        Vector2 _offset;
        Transform _trans;

        void Awake()
        {
            if (_shadow == null)
            {
                _shadow = GetComponent<Shadow>();
            }
            _trans = transform;
        }

        void Update()
        {
            //fix 阴影影响
            var rot = _trans.localEulerAngles.z;
            _shadow.effectDistance = Ex.rotate(_offset, -rot);
        }
    }
}
