// Stand-in for Unity's UnityEngine.EventSystems handler interfaces and ExecuteEvents: calls the handlers on a GameObject's components.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IDropHandler : IEventSystemHandler { void OnDrop(PointerEventData eventData); }
    public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }
    public interface IUpdateSelectedHandler : IEventSystemHandler { void OnUpdateSelected(BaseEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
    /// <summary>
    /// Unity also declares IInitializePotentialDragHandler, ISubmitHandler and ICancelHandler, and
    /// this stub has none of them.
    /// </summary>
    public interface IMoveHandler : IEventSystemHandler { void OnMove(AxisEventData eventData); }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        static T ValidateEventData<T>(BaseEventData data) where T : class
        {
            if (data is T t) return t;
            throw new System.ArgumentException($"Invalid type: {data?.GetType()} passed to event expecting {typeof(T)}");
        }

        public static EventFunction<IPointerEnterHandler> pointerEnterHandler { get; } = (h, d) => h.OnPointerEnter(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IPointerExitHandler> pointerExitHandler { get; } = (h, d) => h.OnPointerExit(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } = (h, d) => h.OnPointerDown(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IPointerUpHandler> pointerUpHandler { get; } = (h, d) => h.OnPointerUp(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = (h, d) => h.OnPointerClick(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IBeginDragHandler> beginDragHandler { get; } = (h, d) => h.OnBeginDrag(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IDragHandler> dragHandler { get; } = (h, d) => h.OnDrag(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IEndDragHandler> endDragHandler { get; } = (h, d) => h.OnEndDrag(ValidateEventData<PointerEventData>(d));
        /// <summary>
        /// Unity's ExecuteEvents also offers scrollHandler, updateSelectedHandler, selectHandler,
        /// deselectHandler, moveHandler, submitHandler, cancelHandler and initializePotentialDrag,
        /// but this stub stops at dropHandler, so the other interfaces can only be reached through
        /// a hand-written EventFunction.
        /// </summary>
        public static EventFunction<IDropHandler> dropHandler { get; } = (h, d) => h.OnDrop(ValidateEventData<PointerEventData>(d));

        // The components of the object that take T and are active (a Behaviour must be enabled and in an active hierarchy).
        static List<T> Handlers<T>(GameObject target) where T : IEventSystemHandler
        {
            var list = new List<T>();
            if (target == null || !target.activeInHierarchy) return list;
            foreach (var c in target.GetComponents<Component>())
            {
                if (c is not T t) continue;
                if (c is Behaviour b && !b.isActiveAndEnabled) continue;
                list.Add(t);
            }
            return list;
        }

        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            var handlers = Handlers<T>(target);
            foreach (var h in handlers)
            {
                try { functor(h, eventData); }
                catch (System.Exception e) { Debug.LogException(e); }
            }
            return handlers.Count > 0;
        }

        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
        {
            for (var t = root != null ? root.transform : null; t != null; t = t.parent)
                if (Execute(t.gameObject, eventData, callbackFunction)) return t.gameObject;
            return null;
        }
    }
}
