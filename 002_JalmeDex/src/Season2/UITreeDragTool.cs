/*
 * Carries one UI object through a drag. BeginDrag records the object, moves its root under this
 * transform and keeps the offset from the pointer. Update then moves the root every frame so it
 * follows the mouse on a fixed depth plane. Drop targets read dragingObj and set hasDrop. EndDrag
 * fires onEndDragEvent, returns the root to its old parent unless restoreLocation was cleared, and
 * forgets the object. Pointer drags can also be passed on to a ScrollRect.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Season2
{
    public class UITreeDragTool : MonoBehaviour
    {
        private static UITreeDragTool _instance;

        public static UITreeDragTool instance
        {
            get
            {
                if (_instance == null)
                {
                    // Found in the scene on first use; it stays null if no such object exists.
                    _instance = FindObjectOfType<UITreeDragTool>();
                }

                return _instance;
            }
        }

        private                Object     _dragingObj;
        private                Transform  _dragRoot;
        private                float      _dragPlaneDis;
        private                bool       _draging;
        private                Canvas     _canvas;
        private                bool       _hasDrop;
        private                Transform  _oldParent;
        private                Vector3    _oldPos;
        private                Vector3    _offSet;

        public event Action onEndDragEvent;

        public ScrollRect ScrollRect;
        /// <summary>
        /// BeginDrag sets this to true. Clearing it before EndDrag leaves the root wherever it has
        /// been moved.
        /// </summary>
        public bool restoreLocation { get; set; }

        public Object dragingObj
        {
            get { return _dragingObj; }
            set { _dragingObj = value; }
        }
        
        public bool hasDrop
        {
            get { return _hasDrop; }
            set { _hasDrop = value; }
        }


        public void RestoreDragRootLocation()
        {
            // Returns the dragged root to its old parent and position without ending the drag.
            if (_dragingObj != null)
            {
                _dragRoot.SetParent(_oldParent);
                _dragRoot.localPosition = _oldPos;
            }
        }
        
        private bool _scrollBorder;

        public void BeginDrag(Object obj, Transform dragRoot, PointerEventData eventData, bool scrollBorder = false)
        {
            // Starting a drag hides the cavalier info panel if one exists and cancels the current
            // highlight selection.
            if (!AComCanvas<CavalierInfoCanvas>.IsNullInstance())
            {
                AComCanvas<CavalierInfoCanvas>.instance.Hide();
            }
            UIHighLightEffect.CancelNowSelected();
            restoreLocation = true;
            _scrollBorder = scrollBorder;
            _draging = true;
            _hasDrop = false;
            _dragingObj = obj;

            _dragRoot = dragRoot;
            _oldParent = _dragRoot.parent;
            _oldPos = _dragRoot.localPosition;

            _dragRoot.SetParent(transform);
            Vector3 localPos = _dragRoot.localPosition;
            // The drag plane depth is the canvas plane distance plus the root's local z scaled by
            // this transform's scale. For example, a plane distance of 100, z of 10 and scale 0.01
            // give 100.1.
            float   localZ   = transform.lossyScale.x * localPos.z;
            _dragPlaneDis = _canvas.planeDistance + localZ;
            Vector3 screenPos = Input.mousePosition;
            screenPos = eventData.pressPosition;
            screenPos.z = _dragPlaneDis;
            Vector3 wp = _canvas.worldCamera.ScreenToWorldPoint(screenPos);
            // The offset keeps the point where the press happened under the pointer, so the object
            // does not jump to center on the mouse.
            _offSet = _dragRoot.position - wp;
        }

        public void EndDrag()
        {
            // Subscribers run before the state is cleared, so they can still read dragingObj.
            if (onEndDragEvent != null)
            {
                onEndDragEvent();
            }

            _draging = false;
            if (_dragingObj != null && restoreLocation)
            {
                _dragRoot.SetParent(_oldParent);
                _dragRoot.localPosition = _oldPos;
            }

            _dragRoot = null;
            _dragingObj = null;
            _dragRoot = null;
        }
        
        private void OnDisable()
        {
            // Disabling the tool ends any drag; with no object held, the root is not moved.
            EndDrag();
        }

        private void Start()
        {
            // The canvas, with its plane distance and world camera, is read from the direct
            // parent. BeginDrag and Update rely on it.
            _canvas = transform.parent.GetComponent<Canvas>();
        }

        private void Update()
        {
            if (_draging && _dragingObj != null)
            {
                // 鼠标位置要换算成拖拽层
                Vector3 screenPosCopy = Input.mousePosition;
                // The mouse is projected at the same depth used in BeginDrag, so the root stays on
                // one plane while it follows the pointer.
                screenPosCopy.z = _dragPlaneDis;
                try
                {
                    Vector3 wp = _canvas.worldCamera.ScreenToWorldPoint(screenPosCopy);
                    Vector3 targetPos = wp + _offSet;
                    _dragRoot.position = targetPos;

                    if (_scrollBorder)
                    {
                        // Only drags started with scrollBorder ask the tree to scroll when the
                        // pointer nears its edge.
                        Season2UIDeptTree.instance.scroll.CheckBorderScroll(wp);
                    }
                }
                catch
                {
                }
            }
        }

        public void OnBeginDragScrollRect(PointerEventData evtData)
        {
            // These forwarders pass a pointer drag to the assigned ScrollRect so that the drag
            // scrolls the view.
            ScrollRect.OnBeginDrag(evtData);
        }

        public void OnDragScrollRect(PointerEventData evtData)
        {
            ScrollRect.OnDrag(evtData);
        }

        public void OnEndDragScrollRect(PointerEventData evtData)
        {
            ScrollRect.OnEndDrag(evtData);
        }
    }
}
