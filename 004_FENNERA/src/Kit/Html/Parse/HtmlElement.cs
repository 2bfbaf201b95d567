/*
 * Provides the root parser for a whole HTML string and the block elements it knows. HtmlElement
 * hands its input to SectionElement as content with no style. It also widens the tag table so h1
 * to h4 and p become their own section elements, each parsing its content the same way. The
 * heading classes differ only in the default font size they report, with bold set through
 * font-weight.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Scripting;

namespace FENNERA.Kit.Html.Parse
{
    [Preserve]
    public class HtmlElement : SectionElement
    {
        private readonly Element[] elements;

        protected override Dictionary<string, Type> GetSubElementTypes()
        {
            // The base table is copied before adding, so the base lists stay unchanged; Add throws
            // if a key already exists, so these names must not appear in the base table.
            var types = new Dictionary<string, Type>(base.GetSubElementTypes());
            types.Add("h1", typeof(H1Element));
            types.Add("h2", typeof(H2Element));
            types.Add("h3", typeof(H3Element));
            types.Add("h4", typeof(H4Element));
            types.Add("p", typeof(PElement));
            return types;
        }

        [Preserve]
        public HtmlElement(string html): base(null, html)
        {
           
        }
    }

    [Preserve]
    public class H1Element : SectionElement
    {
        [Preserve]
        public H1Element(string style, string content) : base(style, content)
        {
        }

        public override Dictionary<string, object> GetDefaultStyle()
        {
            var styles = new Dictionary<string, object>();
            // Sizes fall by 5 per heading level, from 50 for h1 down to 35 for h4, and font-weight
            // is stored as a boolean true rather than a keyword.
            styles.Add("font-size", 50);
            styles.Add("font-weight", true);
            return styles;
        }
    }

    [Preserve]
    public class H2Element : SectionElement
    {
        [Preserve]
        public H2Element(string style, string content) : base(style, content)
        {
        }

        public override Dictionary<string, object> GetDefaultStyle()
        {
            var styles = new Dictionary<string, object>();
            styles.Add("font-size", 45);
            styles.Add("font-weight", true);
            return styles;
        }
    }

    [Preserve]
    public class H3Element : SectionElement
    {
        [Preserve]
        public H3Element(string style, string content) : base(style, content)
        {
        }

        public override Dictionary<string, object> GetDefaultStyle()
        {
            var styles = new Dictionary<string, object>();
            styles.Add("font-size", 40);
            styles.Add("font-weight", true);
            return styles;
        }
    }

    [Preserve]
    public class H4Element : SectionElement
    {
        [Preserve]
        public H4Element(string style, string content) : base(style, content)
        {
        }
        public override Dictionary<string, object> GetDefaultStyle()
        {
            var styles = new Dictionary<string, object>();
            styles.Add("font-size", 35);
            styles.Add("font-weight", true);
            return styles;
        }
    }

    /// <summary>
    /// Adds no default style, so paragraphs draw with whatever styles their parent passes down.
    /// </summary>
    [Preserve]
    public class PElement : SectionElement
    {
        [Preserve]
        public PElement(string style, string content) : base(style, content)
        {
        }
    }
}
