/*
 * Declares layout enums for list and grid items, item corners and snap stages, plus a struct that
 * pairs an item index with an offset.
 */
namespace SuperScrollView
{
    public enum GridFixedType
    {
        ColumnCountFixed,
        RowCountFixed,
    }

    public enum GridItemArrangeType
    {
        TopLeftToBottomRight,
        BottomLeftToTopRight,
        TopRightToBottomLeft,
        BottomRightToTopLeft,
    }

    public enum ItemCornerEnum
    {
        LeftBottom,
        LeftTop,
        RightTop,
        RightBottom,
    }

    /// <summary>
    /// A plain struct, so each copy is independent: changing a copy leaves the original unchanged.
    /// </summary>
    public struct ItemPosStruct
    {
        public int mItemIndex;
        public float mItemOffset;
    }

    public enum ListItemArrangeType
    {
        TopToBottom,
        BottomToTop,
        LeftToRight,
        RightToLeft,
    }

    public enum SnapStatus
    {
        NoTargetSet,
        TargetHasSet,
        SnapMoving,
        SnapMoveFinish,
    }
}
