/*
 * Rewrites link markup before the text is measured or drawn, then hit-tests clicks against boxes
 * built from the generated glyph quads. GetOutputText turns each link into colored shown text and
 * records, for each link, the range of visible-character indices it covers. The layout sizes and
 * OnPopulateMesh all use this rewritten text. OnPopulateMesh maps each index range onto the
 * generator's vertices to build one rectangle per drawn line, and OnPointerClick tests the click
 * point against those rectangles. The link list is rebuilt by every GetOutputText call, so its
 * boxes exist only after OnPopulateMesh has run on the current list.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Text with links written as &lt;href=target&gt;shown text&lt;/href&gt;. The tags are dropped
    /// from what is drawn; a click inside a link's glyphs calls onHyperlinkClick(target, shown text).
    /// </summary>
    public class HyperlinkText : Text, IPointerClickHandler
    {
        /// <summary>
        /// One link: visible indices from startIndex up to but not including endIndex, the target
        /// in name, the shown text without rich-text tags in title, and its hit boxes in local
        /// units.
        /// </summary>
        class HrefInfo
        {
            public int startIndex;
            public int endIndex;
            public string name;
            public string title;
            public readonly List<Rect> boxes = new List<Rect>();
        }

        /// <summary>
        /// Group 1 is the target, which stops at the first '&gt;' or whitespace; group 2 is the
        /// shown text, matched lazily so two links on one line stay separate, and Singleline lets
        /// it span line breaks.
        /// </summary>
        static readonly Regex s_HrefRegex = new Regex(@"<href=([^>\n\s]+)>(.*?)</href>", RegexOptions.Singleline);
        /// <summary>
        /// Matches opening or closing tags of the listed rich-text kinds with an optional "=value",
        /// such as "&lt;color=#fff&gt;" or "&lt;/b&gt;"; these add no glyphs, so they are removed
        /// before counting.
        /// </summary>
        static readonly Regex s_TagRegex = new Regex(@"</?(b|i|color|size|material|quad)(=[^>]*)?>", RegexOptions.IgnoreCase);

        /// <summary>
        /// Written out as an RGB hex tag, so its alpha has no effect.
        /// </summary>
        public Color hrefColor = new Color(0.2f, 0.5f, 1f);
        /// <summary>
        /// Receives the target and the tag-free shown text; while it is null, clicks on links do
        /// nothing.
        /// </summary>
        public Action<string, string> onHyperlinkClick;

        readonly List<HrefInfo> m_HrefInfos = new List<HrefInfo>();

        public override float preferredWidth
        {
            // Measured on the rewritten text so the link markup adds no width; the division turns
            // generator pixels into units.
            get { return cachedTextGeneratorForLayout.GetPreferredWidth(GetOutputText(m_Text), GetGenerationSettings(Vector2.zero)) / pixelsPerUnit; }
        }

        public override float preferredHeight
        {
            get
            {
                // The width is fixed to the current rect width and the height is left at 0, so the
                // generator wraps at that width and reports the height it needs.
                var settings = GetGenerationSettings(new Vector2(rectTransform.rect.size.x, 0.0f));
                return cachedTextGeneratorForLayout.GetPreferredHeight(GetOutputText(m_Text), settings) / pixelsPerUnit;
            }
        }

        protected override void OnPopulateMesh(VertexHelper toFill)
        {
            // m_Text is swapped only for the base call, so the mesh is built from the rewritten
            // text while the stored text keeps its link markup.
            string orignText = m_Text;
            m_Text = GetOutputText(orignText);
            base.OnPopulateMesh(toFill);
            m_Text = orignText;

            // Each visible character is one quad of 4 vertices; a link gets one box per line it
            // spans.
            IList<UIVertex> verts = cachedTextGenerator.verts;
            // Vertex positions are in pixels; the boxes must be in the same units as the local
            // point computed in OnPointerClick.
            float unitsPerPixel = 1 / pixelsPerUnit;
            foreach (var hrefInfo in m_HrefInfos)
            {
                hrefInfo.boxes.Clear();
                for (int i = hrefInfo.startIndex; i < hrefInfo.endIndex; i++)
                {
                    // Visible index i owns vertices 4i to 4i+3; for example, index 5 owns vertices
                    // 20 to 23.
                    int vi = i * 4;
                    // Where the generator holds fewer quads than an index needs, for example when
                    // text is cut off, the rest of the link gets no box.
                    if (vi + 3 >= verts.Count)
                        break;
                    Rect quad = quadRect(verts, vi, unitsPerPixel);
                    int last = hrefInfo.boxes.Count - 1;
                    // A quad that starts left of the current box's left edge has wrapped to a new
                    // line, so it opens a new box; quads at x 100, 110, then 0 give two boxes.
                    if (last < 0 || quad.xMin < hrefInfo.boxes[last].xMin)
                    {
                        hrefInfo.boxes.Add(quad);
                    }
                    else
                    {
                        Rect box = hrefInfo.boxes[last];
                        // A quad on the same line grows the current box to the union of both.
                        hrefInfo.boxes[last] = Rect.MinMaxRect(Mathf.Min(box.xMin, quad.xMin), Mathf.Min(box.yMin, quad.yMin),
                            Mathf.Max(box.xMax, quad.xMax), Mathf.Max(box.yMax, quad.yMax));
                    }
                }
            }
        }

        /// <summary>
        /// Takes the min and max over all four corners, so the order of the vertices does not
        /// matter, and scales the result to units.
        /// </summary>
        static Rect quadRect(IList<UIVertex> verts, int vi, float unitsPerPixel)
        {
            Vector3 min = verts[vi].position, max = verts[vi].position;
            for (int k = 1; k < 4; k++)
            {
                min = Vector3.Min(min, verts[vi + k].position);
                max = Vector3.Max(max, verts[vi + k].position);
            }
            return Rect.MinMaxRect(min.x * unitsPerPixel, min.y * unitsPerPixel, max.x * unitsPerPixel, max.y * unitsPerPixel);
        }

        /// <summary>
        /// Replaces each link by its shown text in hrefColor and records which visible characters
        /// (rich-text tags and line breaks excluded) belong to it.
        /// </summary>
        string GetOutputText(string src)
        {
            // Cleared at the start so each call rebuilds the links from scratch; the layout
            // getters call this too.
            m_HrefInfos.Clear();
            if (string.IsNullOrEmpty(src))
                return src ?? "";
            var sb = new StringBuilder();
            // visible counts drawn characters so that it can index the generator's quads;
            // indexText is the position in src just after the last match.
            int visible = 0;
            int indexText = 0;
            foreach (Match match in s_HrefRegex.Matches(src))
            {
                string before = src.Substring(indexText, match.Index - indexText);
                sb.Append(before);
                // For "Hi <href=a>go</href>", the text before the link adds 3, so the link covers
                // indices 3 to 5.
                visible += visibleCount(before);

                string title = match.Groups[2].Value;
                var hrefInfo = new HrefInfo
                {
                    startIndex = visible,
                    name = match.Groups[1].Value,
                    title = s_TagRegex.Replace(title, ""),
                };
                visible += visibleCount(title);
                hrefInfo.endIndex = visible;
                m_HrefInfos.Add(hrefInfo);

                // The color tag is added after counting and draws no glyph under rich text, so it
                // does not shift the recorded indices.
                sb.Append("<color=#").Append(ColorUtility.ToHtmlStringRGB(hrefColor)).Append(">");
                sb.Append(title);
                sb.Append("</color>");
                indexText = match.Index + match.Length;
            }
            // The text after the last link is copied unchanged.
            sb.Append(src.Substring(indexText));
            return sb.ToString();
        }

        /// <summary>
        /// Counts the characters that get a quad: tags are removed when rich text is on, and '\n'
        /// is skipped; "&lt;b&gt;ab&lt;/b&gt;\nc" gives 3.
        /// </summary>
        int visibleCount(string str)
        {
            if (supportRichText)
                str = s_TagRegex.Replace(str, "");
            int count = 0;
            foreach (char c in str)
            {
                if (c != '\n')
                    count++;
            }
            return count;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            Vector2 lp;
            // Puts the click into the rect's local space through the press camera, the same space
            // as the boxes.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, eventData.position, eventData.pressEventCamera, out lp);
            // The first link whose box holds the point wins, and the return means one callback per
            // click.
            foreach (var hrefInfo in m_HrefInfos)
            {
                foreach (var box in hrefInfo.boxes)
                {
                    if (box.Contains(lp))
                    {
                        onHyperlinkClick?.Invoke(hrefInfo.name, hrefInfo.title);
                        return;
                    }
                }
            }
        }
    }
}
