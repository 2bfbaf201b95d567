/*
 * Extends uGUI Graphic with alpha-only cross-fades. The fade can cover one graphic, or the graphic
 * and every Graphic below it, with the target color built as black carrying the requested alpha.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CommonCode
{
    
    public static class ExUnityUGUI
    {
        /// <summary>
        /// Builds the target color from the alpha alone: the RGB part is black and the graphic
        /// argument is not read. The callers fade with useRGB false, so the black does not show.
        /// </summary>
        public static Color CreateColorFromAlpha(this Graphic graphic, float fAlpha)
        {
            var result = Color.black;
            result.a = fAlpha;
            return result;
        }

        public static void CrossFadeAlphaForChildren(this Graphic graphic, float fAlpha, float fDuration, bool bIgnoreTimeScale)
        {
            var targetColor = CreateColorFromAlpha(graphic, fAlpha);

            // 调整子物体的透明度
            foreach (var Child in graphic.transform.GetComponentsInChildren<Graphic>())
            {
                // useAlpha is true and useRGB is false, so only alpha moves.
                // GetComponentsInChildren also returns the starting graphic itself, so it fades
                // together with its children.
                Child.CrossFadeColor(targetColor, fDuration, bIgnoreTimeScale, true, false);
            }
        }

        public static void CrossFadeAlpha(this Graphic graphic, float fAlpha, float fDuration, bool bIgnoreTimeScale,bool bFadeChild)
        {
            if (bFadeChild)
            {
                graphic.CrossFadeAlphaForChildren(fAlpha, fDuration, bIgnoreTimeScale);
                return;
            }
            // This resolves to Graphic's own three-argument instance method, which C# prefers over
            // an extension, so it is not a recursive call.
            graphic.CrossFadeAlpha(fAlpha, fDuration, bIgnoreTimeScale);
        }
    }
}
