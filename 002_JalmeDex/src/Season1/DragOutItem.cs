/*
 * Turns a press-and-hold into a drag that is forwarded through callbacks. Pointer down starts a
 * timer of ItemMgr.DragTime in real seconds, and only after it expires is dragging set and the
 * begin callback fired. A release before the timer ends, or the EventSystem starting a drag first,
 * cancels the timer. The end is reported once, by OnPointerUp if the pointer never moved past the
 * drag threshold, or by OnEndDrag otherwise. Each completed drag clears IsCanDrag, so callers must
 * set it again before the next drag.
 */
using CommonCode;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Season1
{
    public class DragOutItem : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        private RectTransform m_rtSelf;
        /// <summary>
        /// Cleared after each completed drag; only outside code sets it back to true.
        /// </summary>
        private bool m_bCanDrag;
        private bool m_bDraging;
        /// <summary>
        /// Pending hold timer. While it is non-null, a new press starts no second timer.
        /// </summary>
        private Coroutine m_crtDragItem;

        private Action<PointerEventData> m_onBeginDragItem;
        private Action<PointerEventData> m_onDragItem;
        private Action m_onEndDragItem;

        public bool IsCanDrag
        {
            set
            {
                m_bCanDrag = value;
            }
            get
            {
                return m_bCanDrag;
            }
        }
        public Action<PointerEventData> OnBeginDragItem
        {
            set
            {
                m_onBeginDragItem = value;
            }
            get
            {
                return m_onBeginDragItem;
            }
        }
        public Action<PointerEventData> OnDragItem
        {
            set
            {
                m_onDragItem = value;
            }
            get
            {
                return m_onDragItem;
            }
        }
        public Action OnEndDragItem
        {
            set
            {
                m_onEndDragItem = value;
            }
            get
            {
                return m_onEndDragItem;
            }
        }

        private void Start()
        {
            m_rtSelf = transform.GetComponent<RectTransform>();
        }
        public void OnPointerDown(PointerEventData evtData)
        {
            if (!m_bCanDrag)
            {
                return;
            }
            if (m_crtDragItem != null)
            {
                return;
            }
            m_crtDragItem = StartCoroutine(DragItem(evtData));
        }

        /// <summary>
        /// Ends the drag here only while the timer handle is still held, which means the pointer
        /// never started an EventSystem drag. Otherwise OnBeginDrag has already cleared the handle
        /// and OnEndDrag reports the end.
        /// </summary>
        public void OnPointerUp(PointerEventData evtData)
        {
            // A release before the hold time ends stops the pending timer.
            if (!m_bCanDrag || !m_bDraging)
            {
                if (!m_bDraging && m_crtDragItem != null)
                {
                    StopCoroutine(m_crtDragItem);
                    m_crtDragItem = null;
                }
                return;
            }
            if (m_bCanDrag && m_crtDragItem != null)
            {
                m_bCanDrag = false;
                m_bDraging = false;

                if (m_onEndDragItem != null)
                {
                    m_onEndDragItem();
                }

                StopCoroutine(m_crtDragItem);
                m_crtDragItem = null;
            }
        }

        /// <summary>
        /// Moving past the drag threshold stops the timer. Before the hold time has elapsed, that
        /// means this press never starts a drag; after it, clearing the handle hands the end over
        /// to OnEndDrag.
        /// </summary>
        public void OnBeginDrag(PointerEventData evtData)
        {
            if (!m_bCanDrag)
            {
                return;
            }
            if (m_crtDragItem != null)
            {
                StopCoroutine(m_crtDragItem);
                m_crtDragItem = null;
            }
        }

        public void OnDrag(PointerEventData evtData)
        {
            if (!m_bCanDrag || !m_bDraging)
            {
                return;
            }
            if (m_onDragItem != null)
            {
                m_onDragItem(evtData);
            }
        }

        public void OnEndDrag(PointerEventData evtData)
        {
            if (!m_bCanDrag || !m_bDraging)
            {
                return;
            }
            m_bCanDrag = false;
            m_bDraging = false;

            if(m_onEndDragItem != null)
            {
                m_onEndDragItem();
            }
        }

        /// <summary>
        /// WaitForSecondsRealtime ignores Time.timeScale, so the hold still completes while the
        /// game time is scaled or paused.
        /// </summary>
        IEnumerator DragItem(PointerEventData evtData)
        {
            yield return new WaitForSecondsRealtime(SingletonUnity<ItemMgr>.Instance.DragTime);
            m_bDraging = true;

            if (m_onBeginDragItem != null)
            {
                m_onBeginDragItem(evtData);
            }
        }

        /// <summary>
        /// Tests whether the material's anchored point lies within this rect's width and height
        /// centred on its anchoredPosition, edges included. This matches the rect only with a
        /// centred pivot and both rects in the same parent space. For example, at x=100 with width
        /// 200, x from 0 to 200 passes.
        /// </summary>
        public bool IsMatInArea(RectTransform rtMat)
        {
            float fChompX = rtMat.anchoredPosition.x, fChompY = rtMat.anchoredPosition.y;
            float fPotXL = m_rtSelf.anchoredPosition.x - m_rtSelf.rect.width / 2;
            float fPotXR = m_rtSelf.anchoredPosition.x + m_rtSelf.rect.width / 2;
            float fPotYL = m_rtSelf.anchoredPosition.y - m_rtSelf.rect.height / 2;
            float fPotYR = m_rtSelf.anchoredPosition.y + m_rtSelf.rect.height / 2;
            bool bX = fChompX >= fPotXL && fChompX <= fPotXR;
            bool bY = fChompY >= fPotYL && fChompY <= fPotYR;

            return bX && bY;
        }
    }
}
