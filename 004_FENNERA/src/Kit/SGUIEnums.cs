/*
 * Enums for text wrapping and alignment, pop style, content mode, stack view layout and window
 * stacking order.
 */
namespace FENNERA.Kit
{
    public enum SGLineBreakMode
    {
        CharWrapping,
        WordWrapping,
        Clip,
        TruncateHead,
        TruncateMiddle,
        TruncateTail,
    }

    public enum SGPopViewControllerStyle
    {
        Default,
        Popup,
    }

    public enum SGTextAligment
    {
        Left,
        Center,
        Right,
    }

    public enum SGViewContentMode
    {
        /// <summary>
        /// ToFill is declared first, so it is 0 and is the default value of this enum.
        /// </summary>
        ToFill,
        AspectFit,
        AspectFill,
        Center,
        Top,
        Bottom,
        Left,
        Right,
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight,
    }

    public enum StatckViewAlignment
    {
        Fill,
        Top,
        Bottom,
        Center,
        Left,
        Right,
    }

    public enum StatckViewAxis
    {
        Horizontal,
        Vertical,
    }

    public enum StatckViewDistribution
    {
        Fill,
        FillEqual,
    }

    /// <summary>
    /// Display order of windows, higher values are shown on top.
    /// </summary>
    public enum WindowPriority
    {
        /// <summary>
        /// With higher values on top, LoadingWindow at 1000 covers an ad window at 300, which
        /// covers a toast at 200, while DebugWindow at 0 lies beneath all of them.
        /// </summary>
        DebugWindow = 0,
        DialogWindow = 100,
        ToastWindow = 200,
        AdWindow = 300,
        LoadingWindow = 1000,
    }
}
