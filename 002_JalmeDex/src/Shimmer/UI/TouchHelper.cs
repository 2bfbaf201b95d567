/*
 * Static entry point that attaches trigger components to objects and binds callbacks with their
 * user data. Each On* method reuses or adds the trigger through GetTrigger, wraps the callback
 * with CreateHandler and overwrites that slot, so only the last registration of each kind on an
 * object is kept. Configuration fields on one trigger are shared by all kinds it handles, and each
 * registration overwrites them. Other members poll the first touch from Input or switch
 * EventSystem input and raycast targets on and off.
 */
using System;
using DG.Tweening;
using UnityEngine;
using Object = UnityEngine.Object;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using Sirenix.OdinInspector;
using UnityEngine.UI;

namespace Shimmer.UI{
    /// <summary>
    /// 触摸工具接口集合
    /// </summary>
    public class TouchHelper
    {
        /// <summary>
        /// True only while a click handler runs through BaseTrigger.PointerEventHandlerWrap.
        /// </summary>
        public static bool IsTouching;
        /// <summary>
        /// For pointer callbacks, returning true lets the event pass on to the next raycast hit;
        /// returning false stops it there.
        /// </summary>
        public delegate bool PointerEventCallback(GameObject obj, PointerEventData eventData, object userData);
        public delegate bool BaseEventCallback(GameObject obj, BaseEventData eventData, object userData);
        public delegate bool EventCallback(GameObject obj, object eventData, object userData);
        public delegate bool LongPressCallback(GameObject obj, BaseEventData eventData, float pressTime, object userData);

        public enum TouchCode
        {
            Click,
            Down,
            Up,
            Drag,
            DragBegin,
            DragEnd,
        }

        /// <summary>
        /// Reads touch 0 only; with no touches, or with mouse input alone, it returns the zero
        /// vector.
        /// </summary>
        public static Vector2 TouchPos
        {// 跟随点击位置
            get
            {
                if (Input.touchCount == 0)
                {
                    return Vector3.zero;
                }

                return Input.touches[0].position;
            }
        }

        /// <summary>
        /// 鼠标点击/左键点击/手指点击
        /// </summary>
        /// <param name="go"></param>
        /// <param name="callback"></param>
        /// <param name="userData"></param>
        /// <param name="disComAct"></param>
        /// <param name="moveDelta"></param>
        /// <param name="multiTouch"></param>
        public static void OnClick(GameObject go, PointerEventCallback callback, object userData = null, bool disComAct = false, float moveDelta = 0, bool multiTouch = false)
        {
            // This overload logs and returns on null; the Component overload returns silently.
            if (go == null)
            {
                Debug.LogError("TouchUtil: OnClick GameObject is null!!");
                return;
            }
            var trigger = GetTrigger<ClickTrigger>(go);
            // Passing a null callback stores null, which clears any earlier Click. Later
            // PointerClickCb calls then return false.
            trigger.Click = CreateHandler(callback, userData);
            // These fields are shared with Up and Down on the same ClickTrigger. Example: a later
            // OnDown call with the default multiTouch false resets dealMultiTouch set here.
            trigger.moveDelta = moveDelta;
            trigger.dealMultiTouch = multiTouch;
            trigger.disComAct = disComAct;
            trigger.useData = userData;
        }

        /// <summary>
        /// 鼠标点击/左键点击/手指点击
        /// </summary>
        /// <param name="component"></param>
        /// <param name="callback"></param>
        /// <param name="userData"></param>
        /// <param name="disComAct"></param>
        /// <param name="moveDelta"></param>
        /// <param name="multiTouch"></param>
        public static void OnClick(Component component, PointerEventCallback callback, object userData = null, bool disComAct = false, float moveDelta = 0, bool multiTouch = false)
        {
            if (component == null)
            {
                return;
            }

            var trigger = GetTrigger<ClickTrigger>(component.gameObject);
            trigger.Click = CreateHandler(callback, userData);
            trigger.moveDelta = moveDelta;
            trigger.dealMultiTouch = multiTouch;
            trigger.disComAct = disComAct;
            trigger.useData = userData;
        }

        /// <summary>
        /// 鼠标点击/左键点击/手指点击
        /// 拖动一定距离取消点击
        /// </summary>
        /// <param name="component"></param>
        /// <param name="callback"></param>
        /// <param name="moveDelta"></param>
        public static void OnClickMoveDelta(Component component, PointerEventCallback callback, float moveDelta)
        {
            OnClick(component, callback, moveDelta: moveDelta);
        }

        public static void OnClickMoveDelta(GameObject go, PointerEventCallback callback, float moveDelta)
        {
            OnClick(go, callback, moveDelta: moveDelta);
        }
        /// <summary>
        /// 长按事件
        /// </summary>
        /// <param name="go"></param>
        /// <param name="callback"></param>
        /// <param name="userData"></param>
        /// <param name="disComAct"></param>
        /// <param name="multiTouch"></param>
        /// <param name="pressTime"></param>
        public static void OnLongPress(GameObject go, LongPressCallback callback, object userData, bool disComAct, bool multiTouch, float pressTime)
        {
            var trigger = GetTrigger<ClickTrigger>(go);
            trigger.LongPress = CreateHandler(callback, userData);
            trigger.dealMultiTouch = multiTouch;
            trigger.disComAct = disComAct;
            // A value of 0 becomes 1 s. A negative value passes through, and Grow then fires on
            // its first frame.
            trigger.SetLongPressTime(pressTime == 0 ? 1 : pressTime);
            trigger.useData = userData;
        }

        /// <summary>
        /// 长按定时回调事件
        /// </summary>
        /// <param name="go"></param>
        /// <param name="callback"></param>
        /// <param name="userData"></param>
        /// <param name="disComAct"></param>
        /// <param name="multiTouch"></param>
        /// <param name="pressTime">长按多久后响应回调</param>
        /// <param name="pressUpdateTime">回调内容间隔多久返回一次,0默认为0.02秒</param>
        public static ClickTrigger OnUpdateLongPress(GameObject go, EventCallback callback, float pressTime, float pressUpdateTime, object userData = null, bool disComAct = false, bool multiTouch = false)
        {
            var trigger = GetTrigger<ClickTrigger>(go);
            trigger.LongPressUpdate = CreateHandler(callback, userData);
            trigger.dealMultiTouch = multiTouch;
            trigger.disComAct = disComAct;
            trigger.SetLongPressTime(pressTime == 0 ? 1 : pressTime);
            // Example: passing 0 gives an update every 0.02 s once the long press has started.
            pressUpdateTime = pressUpdateTime <= 0 ? 0.02f : pressUpdateTime;
            trigger.longPressUpdateTime = pressUpdateTime;
            trigger.useData = userData;
            // Returned so the caller can set further fields, such as OnDisableAction, on the same
            // trigger.
            return trigger;
        }

        /// <summary>
        /// pointer-up
        /// </summary>
        /// <param name="go"></param>
        /// <param name="callback"></param>
        /// <param name="userData"></param>
        /// <param name="disComAct"></param>
        /// <param name="multiTouch"></param>
        public static void OnUp(GameObject go, PointerEventCallback callback, object userData = null, bool disComAct = false, bool multiTouch = false)
        {
            var trigger = GetTrigger<ClickTrigger>(go);
            trigger.Up = CreateHandler(callback, userData);
            trigger.dealMultiTouch = multiTouch;
            trigger.disComAct = disComAct;
            trigger.useData = userData;
        }

        /// <summary>
        /// 添加事件透传信号
        /// </summary>
        /// <param name="go"></param>
        /// <param name="types"></param>
        /// <typeparam name="T"></typeparam>
        public static void AddPassTrigger<T>(GameObject go, params Type[] types) where T : BaseTrigger
        {
            // T picks which trigger type gets the filter. The types only affect which raycast
            // entry that trigger forwards to.
            var trigger = GetTrigger<T>(go);
            trigger.AddPassType(types);
        }

        /// <summary>
        /// pointer-down
        /// </summary>
        /// <param name="go"></param>
        /// <param name="callback"></param>
        /// <param name="userData"></param>
        /// <param name="disComAct"></param>
        /// <param name="multiTouch"></param>
        public static void OnDown(GameObject go, PointerEventCallback callback, object userData = null, bool disComAct = false, bool multiTouch = false)
        {
            var trigger = GetTrigger<ClickTrigger>(go);
            trigger.Down = CreateHandler(callback, userData);
            trigger.dealMultiTouch = multiTouch;
            trigger.disComAct = disComAct;
            trigger.useData = userData;
        }
        public static void OnDown(Component comp, PointerEventCallback callback, object userData = null, bool disComAct = false, bool multiTouch = false)
        {
            // Throws on a null component, because the component is used directly to get its
            // object.
            OnDown(comp.gameObject, callback, userData, disComAct, multiTouch);
        }
        public static void OnBeginDrag(GameObject go, PointerEventCallback callback, object userData, bool multiTouch)
        {
            // Drag registrations take no disComAct and require the multiTouch flag.
            var trigger = GetTrigger<DragTrigger>(go);
            trigger.BeginDrag = CreateHandler(callback, userData);
            trigger.dealMultiTouch = multiTouch;
            trigger.useData = userData;
        }

        public static void OnDrag(GameObject go, PointerEventCallback callback, object userData, bool multiTouch)
        {
            var trigger = GetTrigger<DragTrigger>(go);
            trigger.Drag = CreateHandler(callback, userData);
            trigger.dealMultiTouch = multiTouch;
            trigger.useData = userData;
        }

        public static void OnEndDrag(GameObject go, PointerEventCallback callback, object userData, bool multiTouch)
        {
            var trigger = GetTrigger<DragTrigger>(go);
            trigger.EndDrag = CreateHandler(callback, userData);
            trigger.dealMultiTouch = multiTouch;
            trigger.useData = userData;
        }

        public static void OnEnter(GameObject go, PointerEventCallback callback, object userData)
        {
            // MoveTrigger calls this directly, with no forwarding.
            var trigger = GetTrigger<MoveTrigger>(go);
            trigger.Enter = CreateHandler(callback, userData);
            trigger.useData = userData;
        }
        public static void OnExit(GameObject go, PointerEventCallback callback, object userData)
        {
            var trigger = GetTrigger<MoveTrigger>(go);
            trigger.Exit = CreateHandler(callback, userData);
            trigger.useData = userData;
        }

        public static void OnMove(GameObject go, AxisEventHandler callback)
        {
            var trigger = GetTrigger<MoveTrigger>(go);
            // Stored as given, without a user-data wrapper.
            trigger.Move = callback;
        }

        public static void OnSelect(GameObject go, BaseEventCallback callback, object userData)
        {
            var trigger = GetTrigger<SelectTrigger>(go);
            trigger.Select = CreateHandler(callback, userData);
            trigger.useData = userData;
        }

        public static void OnUpdateSelected(GameObject go, BaseEventCallback callback, object userData)
        {
            var trigger = GetTrigger<SelectTrigger>(go);
            trigger.UpdateSelect = CreateHandler(callback, userData);
            trigger.useData = userData;
        }

        public static void SetClickDisable(GameObject gameObject, bool disable)
        {
            // Adds no component; when none exists this does nothing.
            var trigger = gameObject.GetComponent<ClickTrigger>();
            if (trigger != null)
            {
                trigger.SetDisable(disable);
            }
        }

        public static void SetDragDisable(GameObject gameObject, bool disable)
        {
            var trigger = gameObject.GetComponent<DragTrigger>();
            if (trigger != null)
            {
                trigger.SetDisable(disable);
            }
        }
        /// <summary>
        /// 设置所有事件
        /// </summary>
        /// <param name="gameObject"></param>
        /// <param name="disable"></param>
        public static void SetTriggerDisable(GameObject gameObject, bool disable)
        {
            // Only click and drag triggers are affected; MoveTrigger and SelectTrigger ignore the
            // flag.
            SetClickDisable(gameObject, disable);
            SetDragDisable(gameObject, disable);
        }

        public static void SetRaycastDisableUI(GameObject go, bool disable)
        {
            // This removes the object from UI raycasts entirely, so it also stops being an entry
            // in any forwarding list. SetClickDisable keeps it as a target.
            Graphic trigger = go.GetComponent<Graphic>();
            if (trigger)
            {
                trigger.raycastTarget = !disable;
            }
        }

        public static void SetRaycastDisable3D(GameObject go, bool disable)
        {
            Collider trigger = go.GetComponent<Collider>();
            if (trigger)
            {
                trigger.enabled = !disable;
            }
        }

        public static bool IsRaycastDisableUI(GameObject go)
        {
            Graphic trigger = go.GetComponent<Graphic>();
            // Returns false when the object has no Graphic.
            return trigger != null && trigger.raycastTarget == false;
        }

        public static bool IsRaycastDisable3D(GameObject go)
        {
            Collider trigger = go.GetComponent<Collider>();
            return trigger != null && trigger.enabled == false;
        }

        public static bool IsClickDisable(GameObject gameObject)
        {
            var trigger = gameObject.GetComponent<ClickTrigger>();
            return trigger != null && trigger.IsDisable();
        }

        public static bool IsDragDisable(GameObject gameObject)
        {
            var trigger = gameObject.GetComponent<DragTrigger>();
            return trigger != null && trigger.IsDisable();
        }

        public static bool IsTouchEnded()
        {
            if (Input.touchCount > 0)
            {
                // Like the other touch queries, this looks only at touch 0.
                return Input.GetTouch(0).phase == TouchPhase.Ended;
            }

            return false;
        }

        public static bool IsTouchPressed()
        {
            if (Input.touchCount > 0)
            {
                return Input.GetTouch(0).phase == TouchPhase.Stationary || Input.GetTouch(0).phase == TouchPhase.Moved;
            }

            return false;
        }

        public static bool IsTouchBegan()
        {
            if (Input.touchCount > 0)
            {
                return Input.GetTouch(0).phase == TouchPhase.Began;
            }

            return false;
        }

        public static bool IsTouchBeganOnUI()
        {
            if (!IsTouchBegan())
            {
                return false;
            }

            if (EventSystem.current == null)
            {
                return false;
            }
            // Uses touch 0's fingerId as the pointer id.
            return EventSystem.current.IsPointerOverGameObject(Input.GetTouch(0).fingerId);
        }

        public static bool IsTouchBeganIntoScene()
        {
            if (!IsTouchBegan())
            {
                return false;
            }

            // Both this and IsTouchBeganOnUI return false without an EventSystem, so they are not
            // always opposites.
            if (EventSystem.current == null)
            {
                return false;
            }
            return !EventSystem.current.IsPointerOverGameObject(Input.GetTouch(0).fingerId);
        }

        /// <summary>
        /// Remembers the EventSystem that was switched off, so enabling can restore that same
        /// instance as EventSystem.current.
        /// </summary>
        private static bool _isEventSystemDisable;
        private static EventSystem _currentEventSystem;
        /// <summary>
        /// 禁用EventSystem输入
        /// </summary>
        /// <param name="isDisable"></param>
        public static void DisableEventSystem(bool isDisable)
        {
            // Repeated calls with the same value are ignored. Because the flag starts false, an
            // enable call only acts after a disable call.
            if (isDisable == _isEventSystemDisable)
            {
                return;
            }
            _isEventSystemDisable = isDisable;
            if (_isEventSystemDisable == true)
            {
                _currentEventSystem = EventSystem.current;
                _currentEventSystem.enabled = false;
            }
            else
            {
                _currentEventSystem.enabled = true;
                EventSystem.current = _currentEventSystem;
            }
        }
        /// <summary>
        /// 获取一个组件，没有创建该组件
        /// </summary>
        /// <param name="gameObject"></param>
        /// <typeparam name="T">trigger type</typeparam>
        /// <returns></returns>
        private static T GetTrigger<T>(GameObject gameObject) where T : MonoBehaviour
        {
            // Reusing an existing component is what lets click, up, down and long-press
            // registrations share one trigger.
            var trigger = gameObject.GetComponent<T>();
            if (trigger == null)
            {
                trigger = gameObject.AddComponent<T>();
            }

            return trigger;
        }

        private static PointerEventHandler CreateHandler(PointerEventCallback callback, object userData)
        {
            // A null callback yields a null handler, which clears the slot it is assigned to.
            if (callback == null)
            {
                return null;
            }
            // The closure binds the userData passed to this call, so each handler keeps its own
            // data even though useData holds only the latest.
            return (go, data) => callback(go, data, userData);
        }

        private static BaseEventHandler CreateHandler(BaseEventCallback callback, object userData)
        {
            if (callback == null)
            {
                return null;
            }
            return (go, data) => callback(go, data, userData);
        }

        private static EventHandler CreateHandler(EventCallback callback, object userData)
        {
            if (callback == null)
            {
                return null;
            }
            return (go, data) => callback(go, data, userData);
        }

        private static LongPressHandler CreateHandler(LongPressCallback callback, object userData)
        {
            if (callback == null)
            {
                return null;
            }
            return (go, data, pressTime) => callback(go, data, pressTime, userData);
        }
        /// <summary>
        /// 处理双手拖动
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public static Vector2 GetTouchPosition(int index)
        {
            // Returns the position only on the frame that touch begins; at any other phase, or for
            // an index at or past touchCount, it returns zero. Example: index 1 with one touch
            // down gives zero.
            if (Input.touchCount > index)
            {
                var touch = Input.touches[index];
                if (touch.phase == TouchPhase.Began)
                {
                    return touch.position;
                }
            }

            return Vector2.zero;
        }
    }
}
