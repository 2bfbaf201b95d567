/*
 * Internal enums naming the edge, size and centre attributes a layout rule can refer to, and its
 * relation.
 */
namespace FENNERA.Kit.Layout
{
    internal enum LayoutAttribute
    {
        Left,
        Right,
        Top,
        Bottom,
        Width,
        Height,
        CenterX,
        CenterY,
    }

    internal enum LayoutRelation
    {
        LessOrEq,
        Eq,
        GreaterOrEq,
    }
}
