using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    /// <summary>
    /// 对 graphic的色彩进行追击
    /// </summary>
    [ExecuteInEditMode]
    public class Ex_ColorChase : MonoBehaviour
    {

        [SerializeField]
        private Graphic _target;

        private Graphic _self;

        // Use this for initialization
        void Awake()
        {
            _self = GetComponent<Graphic>();
        }

        // Update is called once per frame
        void Update()
        {
            if (_target == null)
            {
                return;
            }

            // Assigning only when the colours differ avoids marking the Graphic dirty every frame.
            if (_self.color != _target.color)
            {
                _self.color = _target.color;
            }
        }
    }
}
