/*
 * Mesh effect for the Text on the same object that throws away the mesh built so far and
 * regenerates it. It can add startPadding fully transparent "h" characters before the text, and
 * when fitByRect is true it uses a font size from GetBestFontSize. The vertices are scaled,
 * pixel-snapped and emitted as quads, as Text does. The size search starts from the Text's
 * fontSize, or from resizeTextMaxSize when best fit is on, and only searches downward when that
 * size is too tall for the rect.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Text))]
    [RequireComponent(typeof(RectTransform))]
    public class TextModify : BaseMeshEffect
    {
        public bool fitByRect = true;
        public int startPadding = 0;
        readonly UIVertex[] m_TempVerts = new UIVertex[4];
        Text _text;
        Text text
        {
            get 
            { 
                // Looks the Text up with GetComponent on every access.
                _text = GetComponent<Text>();
                return _text; 
            }
        }
        RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }

        public override void ModifyMesh(VertexHelper toFill)
        {
            if (!IsActive())
                return;

            Vector2 extents = rectTransform.rect.size;
            var settings = text.GetGenerationSettings(extents);
            
            string strFinal = text.text;
            // The padding is made of characters so it takes up width, and the 00 alpha hides them.
            // Example: startPadding 3 gives <color=#FFFFFF00>hhh</color> followed by the text. The
            // tags only act as markup when rich text is on for the Text.
            if (startPadding > 0)
            {
                strFinal = "<color=#FFFFFF00>";
                for (int i = 0; i < startPadding; i++)
                {
                    strFinal += "h";
                }
                strFinal += "</color>" + text.text;
            }


            // Unlike MyText, this applies whenever fitByRect is true, whatever the Text's best-fit
            // setting is, and the size is measured on the padded string.
            if (fitByRect)
            {
                settings.resizeTextForBestFit = false;
                settings.horizontalOverflow = HorizontalWrapMode.Overflow;
                settings.fontSize = GetBestFontSize(text, strFinal);
            }
            text.cachedTextGenerator.PopulateWithErrors(strFinal, settings, gameObject);

            // Apply the offset to the vertices
            IList<UIVertex> verts = text.cachedTextGenerator.verts;
            float unitsPerPixel = 1 / text.pixelsPerUnit;
            //Last 4 verts are always a new line...
            int vertCount = verts.Count;

            // We have no verts to process just return (case 1037923)
            if (vertCount <= 0)
            {
                toFill.Clear();
                return;
            }

            Vector2 roundingOffset = new Vector2(verts[0].position.x, verts[0].position.y) * unitsPerPixel;
            roundingOffset = text.PixelAdjustPoint(roundingOffset) - roundingOffset;
            // Drops every vertex added earlier, whether by Text or by earlier mesh effects, before
            // the regenerated quads are added.
            toFill.Clear();
            if (roundingOffset != Vector2.zero)
            {
                for (int i = 0; i < vertCount; ++i)
                {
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
        }

        static int GetBestFontSize(Text text, string str)
        {
            Vector2 extents = text.GetPixelAdjustedRect().size;
            var settings = text.GetGenerationSettings(new Vector2(extents.x, 0.0f));
            // Search for the point where the values change.
            int best = text.fontSize;
            if (settings.resizeTextForBestFit)
            {
                best = settings.resizeTextMaxSize;
            }

            settings.resizeTextForBestFit = false;
            settings.horizontalOverflow = HorizontalWrapMode.Overflow;
            TextGenerator cachedTextGeneratorForLayout = text.cachedTextGeneratorForLayout;
            float pixelsPerUnit = text.pixelsPerUnit;

            settings.fontSize = best;
            float preferredHeight2 = cachedTextGeneratorForLayout.GetPreferredHeight(str, settings) / pixelsPerUnit;
            if (extents.y < preferredHeight2)
            {
                int low = settings.resizeTextMinSize;
                // Capping low at best keeps the range from inverting. Example: fontSize 8 with
                // resizeTextMinSize 10 gives low = high = 8, the loop exits at once and 8 is kept.
                low = low > best ? best : low;
                int high = best;
                while (true)
                {
                    // Each step halves the gap, keeping low as a size that fits and high as one
                    // that is too tall, until the two are adjacent.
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
