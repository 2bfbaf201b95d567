/*
 * Camera post effect that sends _h (-0.5 to 0.5, default 0) and _s and _b (0 to 2, default 1) to
 * its shader every frame and renders the image through it, or copies it unchanged without a usable
 * material.
 */
using UnityEngine;

namespace CommonCode {
    public class ScreenEffect_Hsb : ScreenEffect {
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
            return holder.AddComponent<ScreenEffect_Hsb>();
        }

        /// <summary>
        /// A shader assigned in the inspector takes precedence; otherwise it is looked up by name.
        /// </summary>
        private void Awake() {
            if (_shader == null) {
                _shader = Shader.Find("Hidden/screenHsb");
            }
        }
        #endregion


        #region Fields

        [Range(-0.5f, 0.5f)]
        [SerializeField]
        private float _h = 0.0f;
        
        [Range(0.0f, 2.0f)]
        [SerializeField]
        private float _s = 1.0f;
        
        [Range(0.0f, 2.0f)]
        [SerializeField]
        private float _b = 1.0f;

        #endregion

        #region 效果
        // 在效果完成渲染之后被调用。允许在渲染图像后进行屏幕后期处理。
        private void OnRenderImage(RenderTexture src, RenderTexture dest) {
            if (rRtMat != null) {
                rRtMat.SetFloat("_h", _h);
                rRtMat.SetFloat("_s", _s);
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
