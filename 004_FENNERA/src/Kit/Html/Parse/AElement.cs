/*
 * Models a link element whose target is pulled out of its opening-tag text and whose clicks are
 * routed to a listener. ParseStyle runs the base parsing and then stores the href. After base
 * drawing, OnDrwaElement attaches a click handler that rebuilds the text's hit rectangle for the
 * current text alignment. OnClickHandle reports href to the element's listener only when the click
 * falls inside that rectangle.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine.Scripting;

namespace FENNERA.Kit.Html.Parse
{
    [Preserve]
    public class AElement : Element
    {
        public string href;

        [Preserve]
        public AElement(string style, string content) : base(style, content)
        {

        }

        /// <summary>
        /// Links default to a fixed RGB colour, and no other default style keys are set here.
        /// </summary>
        public override Dictionary<string, object> GetDefaultStyle()
        {
            var dict = new Dictionary<string, object>();
            dict.Add("color", SGColor.RGB(242, 171, 59));
            return dict;
        }
        protected override void ParseStyle(string style)
        {
            base.ParseStyle(style);
            href = ExtractHrefValue(style);
        }
        /// <summary>
        /// Takes the first tag in the string that carries an href attribute and returns group 2,
        /// the value with surrounding quotes dropped: &lt;a href="page.html"&gt; gives page.html,
        /// and with no such tag the result is null.
        /// </summary>
        public string ExtractHrefValue(string style)
        {
            string pattern = @"<([a-zA-Z0-9]+)\b.*?href\s*=\s*[""']?([^""'>]+)[""']?.*?>";
            RegexOptions options = RegexOptions.IgnoreCase;
            Regex regex = new Regex(pattern, options);
            MatchCollection matches = regex.Matches(style);

            foreach (Match match in matches)
            {
                if (match.Success && match.Groups.Count >= 3)
                {
                    return match.Groups[2].Value;
                }
            }

            return null;
        }

        protected override void OnDrwaElement(DrwaElement element, SGRect rect, Dictionary<string, object> currenStyle)
        {
            base.OnDrwaElement(element, rect, currenStyle);
            // When present, text-align must hold an SGTextAligment; it defaults to Left, and an
            // alignment outside the three cases below gets no click handler.
            var aligmnet = (SGTextAligment)(currenStyle.ContainsKey("text-align") ? currenStyle["text-align"] : SGTextAligment.Left);
            switch (aligmnet)
            {
                case SGTextAligment.Left:
                    element.OnClick += (bounds, point) =>
                    {
                        // The hit rectangle always starts at y 0 and spans the full height of the
                        // clicked bounds, so only the horizontal position decides a hit.
                        var r = new SGRect(rect.X, 0, rect.Width, bounds.Height);
                        OnClickHandle(element, bounds, point, r);
                    };
                    break;
                case SGTextAligment.Center:

                    element.OnClick += (bounds, point) =>
                    {
                        // The run is shifted by half the unused width: with bounds 300 wide and a
                        // run 100 wide at X 0, x is 100, and the right case below gives 200.
                        var x = rect.X + (bounds.Width - rect.Width) / 2;
                        var r = new SGRect(x, 0, rect.Width, bounds.Height);
                        OnClickHandle(element, bounds, point, r);
                    };
                    break;
                case SGTextAligment.Right:
                    element.OnClick += (bounds, point) =>
                    {
                        var x = bounds.Width - rect.Width + rect.X;
                        var r = new SGRect(x, 0, rect.Width, bounds.Height);
                        OnClickHandle(element, bounds, point, r);
                    };
                    break;
                default:
                    break;
            }
        }
        protected void OnClickHandle(DrwaElement element, SGRect bouns, SGPoint point, SGRect rect)
        {
            if (rect.ContainPoint(point))
            {
                element.listener?.OnClickUrl(href);
            }
        }


    }
}
