/*
 * On the STClient_Native build only, makes mouse-wheel scrolling on a ScrollRect behave like a
 * drag. The first wheel event of a burst fires the EventTrigger's BeginDrag entries. Once 0.1 s of
 * real time passes with no wheel event, onScrollEnd and the EndDrag entries fire. While the wheel
 * is in use, movement is forced to Clamped so content cannot overshoot, and a real drag restores
 * the movement type saved at Start. On other builds every handler does nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(ScrollRect))]
public class PCScrollRectModify : MonoBehaviour,IScrollHandler, IEventSystemHandler, IBeginDragHandler
{
    private ScrollRect _scrollRect;
    private EventTrigger _trigger;
    private bool _isPc;

    private Coroutine scrollEndRoutine;
    /// <summary>
    /// Quiet period, in unscaled seconds, that ends a scroll burst; each new wheel event restarts
    /// it.
    /// </summary>
    private float scrollEndDelay = 0.1f; // 滚动结束延迟检测
    private bool isScrolling;

    public UnityEngine.Events.UnityEvent onScrollEnd;

    private UnityEngine.UI.ScrollRect.MovementType _cacheType;


     void Start()
	{
        // Decided once at Start. When this is false the other fields stay unset, which is why
        // every handler checks _isPc first.
        _isPc = Vals_Version.Inst._versionType._curVersion == versionType.STClient_Native;
        if (_isPc)
        {
			_scrollRect = GetComponent<ScrollRect>();
            _cacheType = _scrollRect.movementType;
            _trigger = GetComponent<EventTrigger>();
			_scrollRect.scrollSensitivity = 200;
            _scrollRect.movementType = ScrollRect.MovementType.Clamped;
        }
   
	}

    public void OnScroll(PointerEventData eventData)
    {
        if (_isPc)
        {
            if (!isScrolling) OnScrollBegin();

            isScrolling = true;
            
            // Restarting the coroutine debounces the wheel: events at 0, 0.05 and 0.12 s end the
            // burst at 0.22 s, with one BeginDrag and one EndDrag.
            if (scrollEndRoutine != null)
                StopCoroutine(scrollEndRoutine);
            scrollEndRoutine = StartCoroutine(CheckScrollEnd());

            if (_scrollRect != null)
            {//修复滑动的时候拖拽视图了
                _scrollRect.movementType = ScrollRect.MovementType.Clamped;

            }
        }

    }

    System.Collections.IEnumerator CheckScrollEnd()
    {
        // A realtime wait, so the end of the burst is still detected when Time.timeScale is 0.
        yield return new WaitForSecondsRealtime(scrollEndDelay);
        isScrolling = false;
        onScrollEnd?.Invoke();
        OnScrollEnd();
    }

    //假装PC端有手指特性
    void OnScrollEnd()
    {
        if(_trigger != null)
        {
            foreach (var entry in _trigger.triggers)
            {
                if (entry.eventID == EventTriggerType.EndDrag)
                {
                    // Listeners get a fresh PointerEventData for the current EventSystem, not the
                    // wheel event's data.
                    entry.callback?.Invoke(new PointerEventData(EventSystem.current));
                }
            }
        }

    }
    void OnScrollBegin()
    {
        if (_trigger != null)
        {
            foreach (var entry in _trigger.triggers)
            {
                if (entry.eventID == EventTriggerType.BeginDrag)
                {
                    entry.callback?.Invoke(new PointerEventData(EventSystem.current));
                }
            }
        }
    }
    public void OnBeginDrag(UnityEngine.EventSystems.PointerEventData eventData)
    {
        if (_isPc && _scrollRect != null)
        {
            // A real drag gets back the original movement type, such as Elastic, that the wheel
            // handling replaced with Clamped.
            _scrollRect.movementType = _cacheType;
        }
    }
}
