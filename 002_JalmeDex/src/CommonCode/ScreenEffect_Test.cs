/*
 * Camera post effect that sends _h, _s, _b and the _overlay color to its shader every frame. It
 * has no Awake fallback, so _shader must be assigned in the inspector, or the image passes through
 * unchanged.
 */
using UnityEngine;

namespace CommonCode {
    public class ScreenEffect_Test : ScreenEffect {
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

        [SerializeField]
        private Color _overlay = new Color(1, 1, 1, 1);

        #endregion
        #region 效果
        // 在效果完成渲染之后被调用。允许在渲染图像后进行屏幕后期处理。
        private void OnRenderImage(RenderTexture src, RenderTexture dest) {
            if (rRtMat != null) {
                rRtMat.SetFloat("_h", _h);
                rRtMat.SetFloat("_s", _s);
                rRtMat.SetFloat("_b", _b);
                rRtMat.SetColor("_overlay", _overlay);
                Graphics.Blit(src, dest, rRtMat);
            }
            else {
                Graphics.Blit(src, dest);
            }
        }
        #endregion
    }
}
