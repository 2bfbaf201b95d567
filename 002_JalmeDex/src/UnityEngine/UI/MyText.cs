/*
 * Text component that can replace Unity's own best fit with its own choice of font size. When the
 * inherited best-fit option and fitByRect are both on, GetBestFontSize picks the largest size
 * between the best-fit minimum and maximum whose preferred height still fits the rect. The text is
 * then generated with horizontal overflow. The resulting vertices are scaled to local units,
 * shifted by a pixel-snapping offset and added to the VertexHelper as quads.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class MyText : Text
    {
        /// <summary>
        /// When false, the inherited best-fit settings go to the generator unchanged.
        /// </summary>
        public bool fitByRect = true;
        readonly UIVertex[] m_TempVerts = new UIVertex[4];

        protected override void OnPopulateMesh(VertexHelper toFill)
        {
            if (font == null)
                return;

            // We don't care if we the font Texture changes while we are doing our Update.
            // The end result of cachedTextGenerator will be valid for this instance.
            // Otherwise we can get issues like Case 619238.
            m_DisableFontTextureRebuiltCallback = true;

            Vector2 extents = rectTransform.rect.size;

            var settings = GetGenerationSettings(extents);
            // Best fit is turned off for the generator and horizontal overflow is allowed, so the
            // computed size is used as is and lines are not wrapped to the width.
            if (settings.resizeTextForBestFit && fitByRect)
            {
                settings.resizeTextForBestFit = false;
                settings.horizontalOverflow = HorizontalWrapMode.Overflow;
                settings.fontSize = GetBestFontSize(this);
            }
            cachedTextGenerator.PopulateWithErrors(text, settings, gameObject);

            // Apply the offset to the vertices
            IList<UIVertex> verts = cachedTextGenerator.verts;
            float unitsPerPixel = 1 / pixelsPerUnit;
            //Last 4 verts are always a new line...
            int vertCount = verts.Count;

            // We have no verts to process just return (case 1037923)
            if (vertCount <= 0)
            {
                toFill.Clear();
                return;
            }

            Vector2 roundingOffset = new Vector2(verts[0].position.x, verts[0].position.y) * unitsPerPixel;
            // The offset is how far the first vertex moves when snapped to the pixel grid; adding
            // it to every vertex shifts the whole text by that one rounding step.
            roundingOffset = PixelAdjustPoint(roundingOffset) - roundingOffset;
            toFill.Clear();
            if (roundingOffset != Vector2.zero)
            {
                for (int i = 0; i < vertCount; ++i)
                {
                    // i & 3 cycles through 0 to 3, so each group of four vertices fills
                    // m_TempVerts and is emitted as one quad when index 3 is written; a trailing
                    // group shorter than four is never emitted.
                    int tempVertsIndex = i & 3;
                    m_TempVerts[tempVertsIndex] = verts[i];
                    m_TempVerts[tempVertsIndex].position *= unitsPerPixel;
                    m_TempVerts[tempVertsIndex].position.x += roundingOffset.x;
                    m_TempVerts[tempVertsIndex].position.y += roundingOffset.y;
                    if (tempVertsIndex == 3)
                        toFill.AddUIVertexQuad(m_TempVerts);
                }
            }
            else
            {
                for (int i = 0; i < vertCount; ++i)
                {
                    int tempVertsIndex = i & 3;
                    m_TempVerts[tempVertsIndex] = verts[i];
                    m_TempVerts[tempVertsIndex].position *= unitsPerPixel;
                    if (tempVertsIndex == 3)
                        toFill.AddUIVertexQuad(m_TempVerts);
                }
            }
            m_DisableFontTextureRebuiltCallback = false;
        }

        /// <summary>
        /// Measures at the rect width with unbounded height. If the text fits at resizeTextMaxSize,
        /// that size is kept; otherwise a binary search keeps low fitting and high too tall until
        /// they are adjacent. Example: min 10, max 40, largest fitting size 24: sizes 25 (high),
        /// 17, 21, 23 and 24 (low) are tried, then 24 is returned. resizeTextMinSize is returned
        /// without being measured when nothing larger fits.
        /// </summary>
        static int GetBestFontSize(Text text)
        {
            string str = text.text;
            Vector2 extents = text.GetPixelAdjustedRect().size;
            var settings = text.GetGenerationSettings(new Vector2(extents.x, 0.0f));
            // Search for the point where the values change.
            int best = settings.resizeTextMaxSize;

            settings.resizeTextForBestFit = false;
            settings.horizontalOverflow = HorizontalWrapMode.Overflow;
            TextGenerator cachedTextGeneratorForLayout = text.cachedTextGeneratorForLayout;
            float pixelsPerUnit = text.pixelsPerUnit;

            settings.fontSize = best;
            float preferredHeight2 = cachedTextGeneratorForLayout.GetPreferredHeight(str, settings) / pixelsPerUnit;
            if (extents.y < preferredHeight2)
            {
                int low = settings.resizeTextMinSize;
                int high = settings.resizeTextMaxSize;

                while (true)
                {
                    int mid = (high - low) / 2;
                    if (mid <= 0)
                    {
                        break;
                    }

                    int size = low + mid;
                    settings.fontSize = size;

                    preferredHeight2 = cachedTextGeneratorForLayout.GetPreferredHeight(str, settings) / pixelsPerUnit;

                    if (preferredHeight2 > extents.y)
                    {
                        high = size;
                    }
                    else
                    {
                        low = size;
                    }
                }

                best = low;
            }

            return best;
        }
    }
}
