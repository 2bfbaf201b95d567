/*
 * Declares UI event callback signatures. Each takes a GameObject first, then Unity event data of a
 * specific kind, or a plain object, or the data plus a press time, and returns a bool.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Shimmer.UI
{
    public delegate bool AxisEventHandler(GameObject obj, AxisEventData eventData);
    public delegate bool BaseEventHandler(GameObject obj, BaseEventData eventData);
    public delegate bool EventHandler(GameObject obj, object eventData);
    public delegate bool LongPressHandler(GameObject obj, BaseEventData eventData, float pressTime);
    public delegate bool PointerEventHandler(GameObject obj, PointerEventData eventData);
}
