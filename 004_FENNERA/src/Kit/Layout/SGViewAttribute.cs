/*
 * Pairs a view layout with one attribute. As the right side of a relation, it replaces every left
 * attribute.
 */
using UnityEngine;

namespace FENNERA.Kit.Layout
{
    public class SGViewAttribute
    {
        internal readonly LayoutAttribute attribute;
        internal readonly SGViewLayout viewLayout;

        internal SGViewAttribute(SGViewLayout viewLayout, LayoutAttribute attribute)
        {
            this.viewLayout = viewLayout;
            this.attribute = attribute;
        }
    }
}
