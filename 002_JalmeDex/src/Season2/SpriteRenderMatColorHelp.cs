using UnityEngine;

namespace Season2
{
    /// <summary>
    /// Tints the material of the sprite renderer beside it (the sprite's own vertex color is left
    /// to SpriteRenderer.color).
    /// </summary>
    [RequireComponent(typeof(SpriteRenderer))]
    public class SpriteRenderMatColorHelp : MonoBehaviour
    {
        [SerializeField] private string _colorName = "_Color";
        [SerializeField] private Color _color = Color.white;
        private SpriteRenderer _render;

        public Color color
        {
            get { return _color; }
            set
            {
                _color = value;
                Apply();
            }
        }

        private void Awake()
        {
            Apply();
        }

        private void Apply()
        {
            if (_render == null)
            {
                _render = GetComponent<SpriteRenderer>();
            }
            if (_render != null && _render.material != null)
            {
                _render.material.SetColor(_colorName, _color);
            }
        }
    }
}
