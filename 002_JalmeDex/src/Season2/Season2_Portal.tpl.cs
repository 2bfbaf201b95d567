/*
 * Sizes a SpriteRenderer the way a UI image would be sized, by rewriting its transform's local
 * scale from the sprite's pixel size and pixels per unit. The chosen mode decides which inputs set
 * the scale: the size vector, a fixed width, a scale factor, the object's own and world scale, or
 * the rect of its RectTransform. ReCalculateScale runs when the component is enabled, reset or
 * validated in the editor, and whenever the size or sprite setters receive a different value.
 * sortOrder and color pass straight to the renderer without a recalculation.
 */
using CommonCode;
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;

namespace Season2 {
    public class UISpriteRendererHelp : MonoBehaviour {
        /// <summary>
        /// Mode None, like a missing sprite, makes ReCalculateScale leave the transform untouched.
        /// </summary>
        public enum UISpriteRendererHelpModeType {
            CustomPixel, // 自定义的像素
            OriginalPixel, // 原始图像大小
            AutoHeight, // 自动的高度
            AutoHeightByNormalWidth, //按指定宽自动高度
            ByScaleXY, // 按xy
            ByScale, // 按scale
            ByRectTransform, //跟RectTransform一样大

            None,
        }

        [SerializeField]
        UISpriteRendererHelpModeType _mode;
        [SerializeField]
        Vector2 _size = new Vector2(100, 100);
        [SerializeField]
        float _scale = 1;
        [SerializeField]
        float _normalWidth= 80;
        private void OnEnable() {
            ReCalculateScale();
        }
        public Vector2 size {
            get {
                return _size;
            }
            set {
                // Only a changed value triggers a recalculation, so assigning the same size does
                // not overwrite a scale set by hand.
                if (_size != value) {
                    _size = value;
                    ReCalculateScale();
                }
            }

        }

        /// <summary>
        /// Looks up the SpriteRenderer on this GameObject once and caches it in _render.
        /// </summary>
        public SpriteRenderer spriteRender {
            get {
                if (_render == null) {
                    _render = gameObject.GetComponent<SpriteRenderer>();
                }
                return _render;
            }
        }
        public Sprite sprite {
            get {
                return spriteRender.sprite;
            }
            set {
                if (spriteRender.sprite != value) {
                    spriteRender.sprite = value;
                    ReCalculateScale();
                }
            }
        }
        public int sortOrder {
            get {
                return spriteRender.sortingOrder;
            }
            set {
                spriteRender.sortingOrder = value;
            }
        }
        public Color color {
            get {
                return spriteRender.color;
            }
            set {
                spriteRender.color = value;
            }
        }
        SpriteRenderer _render;
        private void Reset() {
            ReCalculateScale();
        }

        private void OnValidate() {
            ReCalculateScale();
        }
        public void ReCalculateScale() {
            if (spriteRender.sprite != null && _mode != UISpriteRendererHelpModeType.None) {
                Vector2 s = size;
                Vector2 imageSize = spriteRender.sprite.rect.size;
                float perUnit = spriteRender.sprite.pixelsPerUnit;
                Vector2 newScale = Vector2.one;
                switch (_mode) {
                    case UISpriteRendererHelpModeType.AutoHeight:
                        // Uniform scale that makes the sprite's width s.x local units, the height
                        // following the aspect ratio. Example: a 200-pixel-wide sprite at 100
                        // pixels per unit is 2 units wide, so s.x of 1 gives a scale of 0.5.
                        newScale = Vector2.one * (perUnit / imageSize.x * s.x);
                        break;
                    case UISpriteRendererHelpModeType.AutoHeightByNormalWidth:
                        // Like AutoHeight, but divides by _normalWidth instead of the sprite's
                        // real width, so sprites of different widths get the same scale for the
                        // same s.x.
                        newScale = Vector2.one * (perUnit / _normalWidth * s.x);
                        break;
                    case UISpriteRendererHelpModeType.ByScaleXY: {
                            // Reads the current localScale, so the result depends on the scale
                            // left by the previous call; a zero world-scale axis falls back to 1
                            // to avoid dividing by zero.
                            Vector2 parentScale = transform.lossyScale;
                            Vector2 selfScale = transform.localScale;
                            if (parentScale.x != 0) {
                                newScale.x = size.x * selfScale.x / parentScale.x;
                            }
                            else {
                                newScale.x = 1;
                            }
                            if (parentScale.y != 0) {
                                newScale.y = size.y * selfScale.y / parentScale.y;
                            }
                            else {
                                newScale.y = 1;
                            }
                        }

                        break;
                    case UISpriteRendererHelpModeType.ByScale: {
                            Vector2 parentScale = transform.lossyScale;
                            Vector2 selfScale = transform.localScale;
                            if (parentScale.x != 0) {
                                newScale.x = size.x * selfScale.x / parentScale.x;
                            }
                            else {
                                newScale.x = 1;
                            }
                            if (parentScale.y != 0) {
                                // Both axes here are driven by size.x, unlike ByScaleXY.
                                newScale.y = size.x * selfScale.y / parentScale.y;
                            }
                            else {
                                newScale.y = 1;
                            }
                        }
                        break;
                    case UISpriteRendererHelpModeType.CustomPixel:
                        // Sets each axis separately, so the sprite is stretched to exactly s.x by
                        // s.y local units whatever its aspect ratio.
                        newScale = new Vector2(perUnit / imageSize.x * s.x, perUnit / imageSize.y * s.y);
                        break;
                    case UISpriteRendererHelpModeType.OriginalPixel:
                        // Example: 100 pixels per unit and a _scale of 0.01 give a scale of 1.
                        newScale = Vector2.one * perUnit * _scale;
                        break;
                    case UISpriteRendererHelpModeType.ByRectTransform:
                        // Uses the RectTransform's rect in place of size; the object needs a
                        // RectTransform for this cast to yield one.
                        s = (transform as RectTransform).rect.size;
                        newScale = new Vector2(perUnit / imageSize.x * s.x, perUnit / imageSize.y * s.y);
                        break;
                }
                transform.localScale = newScale;
            }
        }
    }
}
