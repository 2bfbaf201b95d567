/*
 * Declares control event and control state enums, and a responder interface. The interface
 * receives touch begin, move and end, each with a point and a local point, and exposes a next
 * responder so responders can be linked one to another.
 */
namespace FENNERA.Kit.Event
{
    public enum SGControlEvent
    {
        TouchDown,
        TouchUpInside,
        TouchUpOutside,
        TouchCancel,
        TouchDrag,
        ValueChange,
    }

    public enum SGControlState
    {
        Normal,
        Highlighted,
        Selected,
    }

    public interface SGResponder
    {
        SGResponder NextResponder { get; }

        void TouchesBegan(SGPoint point, SGPoint localPoint);

        void TouchesMoved(SGPoint point, SGPoint localPoint);

        void TouchesEnded(SGPoint point, SGPoint localPoint);
    }
}
