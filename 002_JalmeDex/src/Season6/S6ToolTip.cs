/*
 * Picks a random sprite from _icon for the renderer each time the object is enabled. An empty
 * array makes the lookup throw.
 */
using UnityEngine;

namespace Season6
{
    public class S6ToolTip : MonoBehaviour
    {
        [SerializeField]
        private Sprite[] _icon;

        [SerializeField]
        private SpriteRenderer _renderer;

        private void OnEnable()
        {
            _renderer.sprite = _icon[Random.Range(0, _icon.Length)];
        }
    }
}
