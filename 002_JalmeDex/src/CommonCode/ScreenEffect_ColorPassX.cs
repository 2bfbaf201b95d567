/*
 * Camera post effect that sends the floats _r, _g and _b (each 0 to 16, default 1) to its shader
 * every frame and renders the camera image through that material; without a usable material the
 * image is copied unchanged.
 */
using UnityEngine;

namespace CommonCode {
    public class ScreenEffect_ColorPassX : ScreenEffect {
        #region 共通
        /// <summary>
        /// Adds the effect to the GameObject at index 0 of msg and returns null when that entry
        /// yields none.
        /// </summary>
        private static IProduct create(object[] msg) {
            GameObject holder = Ex.getVal<GameObject>( msg, 0, null );
            if ( holder == null ) {
                return null;
            }
            return holder.AddComponent<ScreenEffect_ColorPassX>();
        }

        /// <summary>
        /// A shader assigned in the inspector takes precedence; otherwise it is looked up by name.
        /// </summary>
        private void Awake() {
            if (_shader == null) {
                _shader = Shader.Find("Hidden/screenColorPassX");
            }
        }
        #endregion


        #region Fields
        [Range(0.0f, 16.0f)]
        [SerializeField]
        private float _r = 1f;

        [Range(0.0f, 16.0f)]
        [SerializeField]
        private float _g = 1f;
        
        [Range(0.0f, 16.0f)]
        [SerializeField]
        private float _b = 1f;

        #endregion

        #region 效果
        // 在效果完成渲染之后被调用。允许在渲染图像后进行屏幕后期处理。
        private void OnRenderImage(RenderTexture src, RenderTexture dest) {
            if (rRtMat != null) {
                rRtMat.SetFloat("_r", _r);
                rRtMat.SetFloat("_g", _g);
                rRtMat.SetFloat("_b", _b);
                Graphics.Blit(src, dest, rRtMat);
            }
            else {
                Graphics.Blit(src, dest);
            }
        }
        #endregion
    }
}
