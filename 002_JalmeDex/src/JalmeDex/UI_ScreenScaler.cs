/*
 * Rescales its transform every frame, in the editor too, by mapping the screen aspect ratio
 * between two reference sizes onto two scale factors; equal reference ratios leave the scale
 * untouched.
 */
using DG.Tweening;
using UnityEngine;

namespace JalmeDex
{
    [ExecuteInEditMode]
    public class UI_ScreenScaler : MonoBehaviour
    {
        public Vector2 fromSize = new Vector2(1920, 1080);
        public Vector2 toSize = new Vector2(2400, 1000);
        public float fromScale = 1.0f;
        public float toScale = 0.8f;

        private void Update()
        {
            CalSize();
        }

        private void CalSize()
        {
            // 起始长宽比
            var aspect = fromSize.x / fromSize.y;
            // 目标长宽比
            var toAspect = toSize.x / toSize.y;
            // 长宽比一样不做处理
            if (aspect == toAspect)
            {
                return;
            }

            // 映射到比例
            var screenAspect = Mathf.Clamp((Screen.width * 1.0f) / Screen.height, aspect, toAspect);
            // f is 0 at fromSize's ratio and 1 at toSize's. With the defaults, 1.778 and 2.4, a
            // 2.0 screen gives f ≈ 0.357 and a scale of about 0.929.
            var f = (screenAspect - aspect) / (toAspect - aspect);
            var scale = (toScale - fromScale) * f + fromScale;
            transform.localScale = scale * Vector3.one;
        }
    }
}
