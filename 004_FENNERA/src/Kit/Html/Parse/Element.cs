/*
 * Parses an HTML fragment's style attributes and text into an element, then lays that text out
 * into line-sized DrwaElement entries. The constructor turns the style markup into a typed style
 * dictionary and normalises whitespace in the text. DrawHtml merges the default, caller and own
 * styles, measures the text with the resulting font, and splits it into pieces that fill the
 * current line and then new lines. Each piece registers an OnDraw callback that calls DrawText
 * with its own bounds. TextItem, LinkItem and LineItem are plain field holders.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using FENNERA.Extension;
using FENNERA.Kit;
using FENNERA.Kit.Cassowary.Extensions;
using FENNERA.Kit.render;
using UnityEngine;
using UnityEngine.Scripting;

namespace FENNERA.Kit.Html.Parse
{
    [Preserve]
    internal class LineItem
    { 
        public SGTextAligment aligment;
    }

    [Preserve]
    public class TextItem
    {
        public string text;

        public SGSize[] sizes;

        public Font font;

        public SGColor color;
    }

    [Preserve]
    public class LinkItem
    {
        public string url;

        public SGSize[] sizes;

        public Font font;

        public SGColor color;
    }

    [Preserve]
    public abstract class Element
    {
        public string content;

        public Dictionary<string, object> style;

        public virtual Dictionary<string, object> GetDefaultStyle()
        {
            return null;
        }

        /// <summary>
        /// Calls the virtual ParseStyle and ParseHtml before any subclass constructor body runs, so
        /// overrides must not rely on fields that a subclass sets in its constructor. A null html
        /// throws, because Regex.Replace rejects null input.
        /// </summary>
        [Preserve]
        public Element(string style, string html)
        {
            ParseStyle(style);
            ParseHtml(html);
        }

        public virtual bool IsEffective => true;

        protected virtual void ParseStyle(string style)
        {
            this.style = ExtractAllStyleKeyValues(style);
        }

        protected virtual void ParseHtml(string html)
        {
            this.content = html;
            // A run of CR/LF characters becomes one space, and &emsp; and &#32; become four spaces
            // and one space. The patterns do not overlap, so their order does not matter.
            Dictionary<string, string> itemDic = new Dictionary<string, string>()
            {
                { @"[\r\n]+", " "},
                { "&emsp;", "    "},
                { "&#32;", " "}
            };
            foreach (var item in itemDic)
            {
                content = Regex.Replace(content, item.Key, item.Value);
            }
        }

        /// <summary>
        /// The argument is markup containing tags, not a bare declaration list; null or empty input
        /// returns null. For example, &lt;span style="color: blue; text-align: center"&gt; yields
        /// SGColor.Blue for color and Center for text-align.
        /// </summary>
        public Dictionary<string, object> ExtractAllStyleKeyValues(string style)
        {
            if (string.IsNullOrEmpty(style))
            {
                return null;
            }
            // Group 1 is the tag name and group 2 is the attribute value, read up to the next
            // quote or >, so quoted and unquoted values both match.
            var ms = new Regex(@"<([a-zA-Z0-9]+)\b.*?style\s*=\s*[""']?([^""'>]+)[""']?.*?>", RegexOptions.IgnoreCase).Matches(style);
            Dictionary<string, string> dic = new Dictionary<string, string>();
            foreach (Match match in ms)
            {
                if (match.Success && match.Groups.Count >= 3)
                {
                    string content = match.Groups[2].Value;
                    dic.MergeDictionary(ParseStyleKeyValue(content));
                }
            }
            return ParseStyleAttribute(dic);
        }

        private Dictionary<string, string> ParseStyleKeyValue(string styleContent)
        {
            // Splits a declaration list such as "color: red; text-align: right" into name/value
            // pairs. Within one attribute the first occurrence of a name wins and later duplicates
            // are ignored.
            Regex regex = new Regex(@"(\w[\w-]*)\s*:\s*([^;]+)");
            var ms = regex.Matches(styleContent);
            Dictionary<string, string> dic = new Dictionary<string, string>();
            foreach (Match match in ms)
            {
                if (match.Success && match.Groups.Count >= 3)
                {
                    string key = match.Groups[1].Value.Trim();
                    string value = match.Groups[2].Value.Trim();
                    if (!dic.ContainsKey(key))
                    {
                        dic.Add(key, value);
                    }
                }
            }
            return dic;
        }

        private Dictionary<string, object> ParseStyleAttribute(Dictionary<string, string> styleDic)
        {
            Dictionary<string, Func<string, object>> keys = new Dictionary<string, Func<string, object>>()
            {
                {"color", value => ParseColorWithValue(value)},
                {"background-color", value => ParseColorWithValue(value)},
                {"font-size", value => ParseFontSize(value)},
                {"font-weight", value => ParseFontBlod(value)},
                {"text-align", value => ParseTextAligment(value)}
            };

            // Only the listed properties are kept, and any other name such as margin is dropped.
            // Each value is stored as the parsed object that GetFont and DrawText later cast back.
            Dictionary<string, object> res = new Dictionary<string, object>();
            foreach (var item in styleDic)
            {
                if (keys.ContainsKey(item.Key))
                {
                    res[item.Key] = keys[item.Key](item.Value);
                }
            }
            return res;
        }

        private SGColor ParseColorWithValue(string value)
        {
            Dictionary<string, SGColor> dic = new Dictionary<string, SGColor>()
            {
                { "white", SGColor.White },
                { "black", SGColor.Black },
                { "green", SGColor.Green },
                { "blue", SGColor.Blue },
                { "gray", SGColor.Gray },
                { "red", SGColor.Red },
                { "yellow", SGColor.Yellow },
            };
            // Matching is exact and case-sensitive, so any value outside the table, such as "Blue"
            // or a hex code, yields SGColor.Red.
            if (dic.TryGetValue(value, out var color))
            {
                return color;
            }
            return SGColor.Red;
        }

        /// <summary>
        /// Only the exact strings center and right are recognised; everything else, including null,
        /// maps to Left.
        /// </summary>
        private SGTextAligment ParseTextAligment(string value)
        {
            if (value == "center")
            {
                return SGTextAligment.Center;
            }
            if (value == "right")
            {
                return SGTextAligment.Right;
            }
            return SGTextAligment.Left;
        }

        private int ParseFontSize(string value)
        {
            return 40;
        }

        private bool ParseFontBlod(string value)
        {
            return false;
        }

        private SGFont GetFont(Dictionary<string, object> customStyle)
        {
            // Without a font-size entry the size is 35. The entries must be a boxed int and a
            // boxed bool, because these casts throw InvalidCastException for any other type.
            int size = (int)(customStyle.ContainsKey("font-size") ? customStyle["font-size"] : 35);
            bool blod = (bool)(customStyle.ContainsKey("font-weight") ? customStyle["font-weight"] : false);
            if (!blod)
            {
                return SGFont.System(size);
            }
            return SGFont.BoldSystem(size);
        }

        /// <summary>
        /// Hook called once for each laid-out piece, with the line it landed on and its bounds
        /// within that line. The base implementation does nothing.
        /// </summary>
        protected virtual void OnDrwaElement(DrwaElement element, SGRect rect, Dictionary<string, object> currenStyle)
        {
        }

        protected virtual void DrawText(SGGraphicAction action, SGRect bounds, DrwaElement element, SGRect rect, string text, Dictionary<string, object> currenStyle)
        {
            var font = GetFont(currenStyle);
            var color = (SGColor)(currenStyle.ContainsKey("color") ? currenStyle["color"] : (SGColor.Black));
            var aligment = (SGTextAligment)(currenStyle.ContainsKey("text-align") ? currenStyle["text-align"] : (SGTextAligment.Left));
            // Centres the piece vertically, e.g. a bounds height of 60 and a piece height of 40
            // give y = 10. Left keeps rect.X; Center adds half the free width (bounds width 600,
            // piece width 200, rect.X 0 gives x = 200); Right adds all of it (x = 400).
            float y = (bounds.Height - rect.Height) / 2;
            if (aligment == SGTextAligment.Left )
            {
                action.FillText(color, font, text, rect.X, y, rect.Width, rect.Height);
                return;
            }
            if (aligment == SGTextAligment.Center)
            {
                float x = (bounds.Width - rect.Width) / 2 + rect.X;
                action.FillText(color, font, text, x, y, rect.Width, rect.Height);
                return;
            }

            if (aligment == SGTextAligment.Right)
            {
                float x = bounds.Width - rect.Width + rect.X;
                action.FillText(color, font, text, x, y, rect.Width, rect.Height);
                return;
            }
        }

        /// <summary>
        /// drwaElements is a running list of lines shared across elements. Its last entry is the
        /// line still being filled, so consecutive elements continue on the same line.
        /// </summary>
        public virtual void DrawHtml(List<DrwaElement> drwaElements, float maxWidth, Dictionary<string, object> customStyle = null)
        {
            // The style starts from GetDefaultStyle, and then customStyle and this element's own
            // style are merged into it in that order.
            Dictionary<string, object> currenStyle = GetDefaultStyle() ?? new Dictionary<string, object>();
            pDic(customStyle);
            pDic(style);


            void pDic(Dictionary<string, object> otherStyle)
            {
                if (otherStyle != null)
                {
                    currenStyle.MergeDictionary(otherStyle);
                }
            }

            var font = GetFont(currenStyle);
            if (drwaElements.Count == 0)
            {
                drwaElements.Add(new DrwaElement());
            }
            string text = content;
            var charSizes = font.MeasureText(content);
            while (charSizes != null && charSizes.Length > 0)
            {
                DrwaElement lastItem = drwaElements.LastItem();
                // trimLineCount is 1 when the current line already holds content and 0 when it is
                // empty. The width offered is what remains of the line, e.g. maxWidth 600 with 200
                // used leaves 400.
                uint trimLineCount = (uint)(lastItem.frame.Width > 0 ? 1 : 0);
                float width = maxWidth - lastItem.frame.Width;
                var result = font.JudgWordContent(text, charSizes, width, 10000, 0, trimLineCount, trimLineCount == 0);
                var items = result.Item1;
                var leftItem = result.Item2;
                for (int i = 0; i < items.Count; i++)
                {
                    lastItem = drwaElements.LastItem();
                    var item = items[i];

                    // Bounds are relative to the line: x is the width already used, so pieces sit
                    // side by side. The line then grows by the piece's width and takes the tallest
                    // piece's height.
                    SGRect charCalculateBounds = new SGRect(lastItem.frame.Width, 0, item.size.Width, item.size.Height);
                    lastItem.frame.Width += item.size.Width;
                    lastItem.frame.Height = Mathf.Max(item.size.Height, lastItem.frame.Height);
                    lastItem.OnDraw += (action, bounds) => 
                    {
                        DrawText(action, bounds, lastItem, charCalculateBounds, item.text, currenStyle);
                    };
                    OnDrwaElement(lastItem, charCalculateBounds, style);

                    // A new line is opened after every piece except the last one of the final
                    // pass. That last line stays open so the next element can append to it.
                    if (i < items.Count - 1 || leftItem != null)
                    {
                        drwaElements.Add(new DrwaElement());
                    }
                }

                // Text the pass could not place is fed back with its already measured char sizes,
                // and an empty remainder ends the loop.
                if (leftItem != null && leftItem.text.Length > 0)
                {
                    text = leftItem.text;
                    charSizes = leftItem.charSizes;
                }
                else
                {
                    text = null;
                    charSizes = null;
                }
            }
        }
    }

    [Preserve]
    public class TextElement : Element
    {
        public override bool IsEffective => content.Length > 0;

        [Preserve]
        public TextElement(string style, string content) : base(style, content) { }
    }

    [Preserve]
    public class SpanElement : Element
    {
        [Preserve]
        public SpanElement(string style, string content) : base(style, content) { }
    }

    [Preserve]
    public class StrongElement : Element
    {
        [Preserve]
        public StrongElement(string style, string content) : base(style, content) { }
    }
}
