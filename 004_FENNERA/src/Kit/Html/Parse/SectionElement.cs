/*
 * Splits a fragment of HTML into top-level child elements and draws them with merged styles.
 * ParseHtml finds every opening and closing tag by regex, orders them by position and walks them
 * with a stack. Only tags at depth zero produce children, built through CreateElement from the tag
 * table. Nested markup stays inside a child's content string, and text between top-level tags
 * becomes TextElement children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using FENNERA.Extension;
using FENNERA.Kit.Cassowary.Extensions;
using UnityEngine.Scripting;

namespace FENNERA.Kit.Html.Parse
{
    public abstract class SectionElement : Element
    {

        private List<Element> subElements;
        public readonly SGTextAligment aligment;
        /// <summary>
        /// Tag names treated as never having a closing tag, unless the very next tag found is their
        /// own closing tag.
        /// </summary>
        private static readonly HashSet<string> voidTags = new HashSet<string> { "area", "base", "br", "col", "embed", "hr", "img", "input", "link", "meta", "param", "source", "track", "wbr" };
        protected virtual Dictionary<string, Type> GetSubElementTypes()
        {
            var dict = new Dictionary<string, Type>();
            dict.Add("span", typeof(SpanElement));
            dict.Add("strong", typeof(StrongElement));
            dict.Add("a", typeof(AElement));
            dict.Add("br", typeof(Brlement));
            return dict;
        }
        [Preserve]
        public SectionElement(string style, string content) : base(style, content)
        {
        }
        /// <summary>
        /// Unknown or null names fall back to TextElement, and the type is built by reflection, so
        /// it needs a public (string, string) constructor. Elements that are not IsEffective come
        /// back as null, which every caller checks.
        /// </summary>
        protected virtual Element CreateElement(string name, string style, string content)
        {
            var types = GetSubElementTypes();
            var type = typeof(TextElement);
            if (name != null && types.ContainsKey(name))
            {
                type = types[name];
            }
            var element = (Element)Activator.CreateInstance(type, style, content);
            if (!element.IsEffective)
            {
                return null;
            }
            return element;
        }
        protected override void ParseStyle(string style)
        {
            base.ParseStyle(style);
        }
        protected override void ParseHtml(string html)
        {
            subElements = new List<Element>();
            var startRegex = new Regex(@"<([a-zA-Z0-9]+)\b[^>]*?>", RegexOptions.IgnoreCase);
            var startMatches = startRegex.Matches(html);
            var starts = new Match[startMatches.Count];
            startMatches.CopyTo(starts, 0);

            var endRegex = new Regex(@"</([a-zA-Z0-9]+)\s*>", RegexOptions.IgnoreCase);
            var endMatches = endRegex.Matches(html);
            var ends = new Match[endMatches.Count];
            endMatches.CopyTo(ends, 0);

            var starItems = starts.Select(match => new Item(match, false)).ToArray();
            var endItems = ends.Select(match => new Item(match, true)).ToArray();
            var items = starItems.Concat(endItems).ToArray();
            // Merged start and end items are arranged by their offset in html through the
            // comparison passed to Commpare.
            items = items.Commpare((x, y) => x.start - y.start);
            var startIndex = 0;
            var stack = new List<Item>();
            for (int i = 0; i < items.Length; i++)
            {
                var item = items[i];

                if (!item.isEnd)
                {
                    // A void or self-closing tag is never closed, so it is not pushed onto the
                    // stack.
                    var closedNext = i + 1 < items.Length && items[i + 1].isEnd && items[i + 1].name == item.name;
                    // A tag ending in "/>" is caught by looking two characters before its end: for
                    // <img src="a"/> the character at end - 2 is the slash.
                    if (!closedNext && (voidTags.Contains(item.name) || html[item.end - 2] == '/'))
                    {
                        // Inside an open top-level tag, the void tag is left in the parent's
                        // content text. At depth zero, the preceding text and the void tag become
                        // two children, with the tag's text as style and empty content.
                        if (stack.Count == 0)
                        {
                            if (item.start > startIndex)
                            {
                                var textElement = CreateElement(null, null, html[startIndex..item.start]);
                                if (textElement != null)
                                {
                                    subElements.Add(textElement);
                                }
                            }
                            var voidElement = CreateElement(item.name, html[item.start..item.end].ToString(), "");
                            if (voidElement != null)
                            {
                                subElements.Add(voidElement);
                            }
                            startIndex = item.end;
                        }
                        continue;
                    }
                    stack.Add(item);
                    // Only the outermost opening tag records its full tag text as the style and
                    // moves startIndex past it; deeper tags just raise the depth.
                    if (stack.Count == 1)
                    {
                        if (item.start > startIndex)
                        {
                            var parent = CreateElement(null, null, html[startIndex..item.start]);
                            if (parent != null)
                            {
                                subElements.Add(parent);
                            }
                        }
                        item.style = html[item.start..item.end].ToString();
                        startIndex = item.end;
                    }
                }
                else
                {

                    var i1 = stack.LastItem();
                    if (i1?.name == item.name)
                    {
                        stack.Pop();
                        // Back at depth zero, the text between the outer tags becomes the child's
                        // content. For "Hi <strong>you</strong>!", the children are a text element
                        // "Hi ", a StrongElement with content "you", and later "!".
                        if (stack.Count == 0)
                        {
                            var str = html[startIndex..item.start].ToString();
                            var element = CreateElement(i1.name, i1.style, str);
                            if (element != null)
                            {
                                subElements.Add(element);
                            }
                            startIndex = item.end;
                        }
                    }
                    else if (stack.Count == 0)
                    {
                        // A closing tag with nothing open flushes the pending text, then creates
                        // its element with null style and null content. A mismatched closing tag
                        // while something is open is ignored.
                        var parent = CreateElement(null, null, html[startIndex..item.start]);
                        if (parent != null)
                        {
                            subElements.Add(parent);
                        }
                        var lastElement = CreateElement(item.name, null, null);
                        if (lastElement != null)
                        {
                            subElements.Add(lastElement);
                        }
                        startIndex = item.end;
                    }
                }
            }
            // If a top-level tag was never closed, startIndex still sits just after it, so
            // everything from there, inner tags included, becomes plain text here.
            if (startIndex < html.Length)
            {
                var lastParent = CreateElement(null, null, html[startIndex..(html.Length)]);
                if (lastParent != null)
                {
                    subElements.Add(lastParent);
                }
            }
        }
        public override void DrawHtml(List<DrwaElement> drwaElements, float maxWidth, Dictionary<string, object> customStyle = null)
        {
            drwaElements.Add(new DrwaElement());
            // Styles are merged in order: this element's defaults, then the customStyle passed
            // down by the parent, then the element's own style. The result is what every child
            // receives.
            var styles = GetDefaultStyle() ?? new Dictionary<string, object>();
            styles?.MergeDictionary(customStyle);
            if (style != null)
            {
                styles.MergeDictionary(style);
            }
            foreach (var item in subElements)
            {
                item.DrawHtml(drwaElements, maxWidth, styles);
            }
        }
        private class Item
        {
            public string name;
            public string style;
            public int start;
            public int end;
            public bool isEnd;
            public Item(Match match, bool isEnd)
            {
                // Names are lowercased so tag table lookups ignore case; start and end are offsets
                // in html, with end just past the tag.
                this.name = match.Groups[1].Value.ToLower();
                this.start = match.Index;
                this.end = match.Index + match.Length;
                this.style = match.Groups[2].Value;
                this.isEnd = isEnd;
            }
        }
    }
}
