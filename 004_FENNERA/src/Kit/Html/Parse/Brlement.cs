/*
 * Line-break element: drawing first appends an empty DrwaElement to the output list, then lets the
 * base Element draw as usual.
 */
using System.Collections.Generic;
using FENNERA.Extension;

namespace FENNERA.Kit.Html.Parse
{
    public class Brlement : Element
    {
        public Brlement(string style, string content) : base(style, content)
        {
        }

        public override void DrawHtml(List<DrwaElement> drwaElements, float maxWidth, Dictionary<string, object>
            customStyle = null)
        {
            drwaElements.Add(new DrwaElement());
            base.DrawHtml(drwaElements, maxWidth, customStyle);
        }
    }
}
