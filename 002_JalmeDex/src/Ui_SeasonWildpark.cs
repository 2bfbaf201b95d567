/*
 * Runs a vertical, snapping list of season wildpark items with a first-time guide. Start pads the
 * content so any item can sit at the viewport centre, picks the first open item, scrolls to it and
 * enlarges it, then queues the guide coroutine. Each OnEnable waits 0.2 s, then plays the queued
 * guide steps in order and waits out any guide in progress between them. ScrollDown and ScrollUp
 * work as a pair: ScrollDown sets a flag, stops the snap tween and shrinks the current item, and
 * ScrollUp rounds the offset to the nearest item, selects it and tweens the content there.
 */
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using CommonCode;
using DG.Tweening;
using JalmeDex;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Ex = JalmeDex.Ex;

public class Ui_SeasonWildpark : MonoBehaviour
{
    [SerializeField] private Ui_SeasonWildpark_Item[] _items;
    [SerializeField] private ScrollRect _scrollRect;
    [SerializeField] private RectTransform _content;

    private Ui_SeasonWildpark_Item _curItem;
    private bool isScrollDown = false;


    #region 引导
    /// <summary>
    /// The same enumerator objects are reused on every enable, so a step that has already run to
    /// its end does nothing on later runs.
    /// </summary>
    private List<IEnumerator> _guideList = new List<IEnumerator>();
    #endregion
    
    private void Start()
    {
        // Padding is set before Init so the offset computed from an item's index lines up with the
        // centred layout.
        RefreshContentSize();
        Init();
        AddCheckGuide();
    }

    private void OnEnable()
    {
        // Start runs after the first OnEnable, so the delay lets Start fill _guideList and choose
        // _curItem before the guide runs.
        Ex.delayCallAbs(0.2f, () =>
        {
            StartCoroutine(coCheckGuide());
        });
    }

    public void Init()
    {
        // The item is chosen only once; later calls keep the current choice.
        if (_curItem == null)
        {
            for (int i = 0; i < _items.Length; i++)
            {
                var item = _items[i];
                if (item.IsOpen())
                {
                    _curItem = item;
                    var contentHeight = _content.GetComponent<RectTransform>().sizeDelta.y;
                    var contentY = _content.anchoredPosition;
                    // An offset of i times the item height centres item i under the padding from
                    // RefreshContentSize. For example, with items 200 high and the third item
                    // open, y becomes 400.
                    contentY.y = i * _curItem.GetComponent<RectTransform>().sizeDelta.y;
                    _content.anchoredPosition = contentY;
                    SelectItem(_curItem);

                    return;
                }
            }
        }
    }

    private void RefreshContentSize()
    {
        float rH = _scrollRect.GetComponent<RectTransform>().rect.height;
        float itemH = _items[0].transform.GetComponent<RectTransform>().sizeDelta.y;
        // Half the viewport minus half an item: a 1000 high viewport with 200 high items gives 400
        // top and bottom, so the first and last items can be centred.
        float padding = rH / 2 - itemH / 2;
        var vlGroup = _content.GetComponent<VerticalLayoutGroup>();
        vlGroup.padding.top = (int)padding;
        vlGroup.padding.bottom = (int)padding;
    }

    public void ScrollDown()
    {
        // Marks a drag as begun, so ScrollUp snaps only after a matching ScrollDown.
        isScrollDown = true;
        (_scrollRect.content.transform as RectTransform).DOKill();
        
        // The enlarged item shrinks back to normal scale while the user drags.
        if (_curItem)
        {
            _curItem.transform.DOKill();
            _curItem.transform.DOScale(Vector3.one, 0.3f).SetUpdate(true);
        }
    }

    public void ScrollUp()
    {
        if (!isScrollDown)
        {
            return;
        }

        isScrollDown = false;
        // Stops inertia so the ScrollRect's own velocity does not fight the snap tween.
        _scrollRect.StopMovement();

        var contentY = _scrollRect.content.anchoredPosition;
        var height = (_content.GetChild(0).transform as RectTransform).sizeDelta.y;
        // Rounds offset divided by height to the nearest index: an offset of 450 with height 200
        // gives 2.25, so num is 2, and an offset of 500 gives 2.5, so num is 3.
        int num = (int)(contentY.y / height);
        if (contentY.y / height - num >= 0.5f)
        {
            num += 1;
        }

        // Clamped to the range of child indices.
        num = Ex.min(Ex.max(num, 0), _content.childCount - 1);

        var index = 0;
        // num is matched against active children only, so inactive items are skipped when finding
        // the item, while the tween still targets num times height.
        for (int i = 0; i < _content.childCount; i++)
        {
            var item = _content.GetChild(i).GetComponent<Ui_SeasonWildpark_Item>();
            if (item.gameObject.activeSelf == false)
                continue;

            if (index == num)
            {
                SelectItem(item);
                (_scrollRect.content.transform as RectTransform).DOAnchorPosY(num * height, 0.3f).SetUpdate(true)
                    .OnComplete(() => { _scrollRect.StopMovement(); });
                break;
            }
            else
            {
                index++;
            }
        }
    }

    public void SelectItem(Ui_SeasonWildpark_Item item)
    {
        _curItem = item;
        // SetUpdate(true) runs the 1.3x scale tween independently of Time.timeScale.
        _curItem.transform.DOScale(Vector3.one * 1.3f, 0.3f).SetUpdate(true);
    }

    #region 引导

    /// <summary>
    /// Runs each queued guide step by yielding its enumerator, then waits while Ui_Guide reports a
    /// guide in progress before starting the next step.
    /// </summary>
    private IEnumerator coCheckGuide()
    {
        foreach (var item in _guideList)
        {
            yield return item;
            while (Ui_Guide.isInGuide())
            {
                yield return null;
            }
        }
    }

    private void AddCheckGuide()
    {
        _guideList.Add(coGuideFirst());
    }

    private IEnumerator coGuideFirst()
    {
        // The guide is skipped if its key is already complete or no open item is current.
        if (Game_SaveLoad.isGuideComplete("_guide_sw_first1", false) ||
            _curItem == null ||
            _curItem.IsOpen() == false)
        {
            yield break;
        }

        bool isOk = false;
        var tips = "ui_guide_sw_first1";

        Ui_Guide.showGuide(new GuideInfos(tips)
        {
            opType = GuideOpType.NoOp,
            posType = GuidePos.RightCenter_Down,
            onOpSucc = (eventData) => { isOk = true; }
        });

        // Waits until the first tip reports success before showing the second.
        while (!isOk)
        {
            yield return null;
        }

        isOk = false;

        // The highlight area is centred on the current item's enter button and measures 150 by 80.
        var center = _curItem._enterBtn.position;
        var size = new Vector3(150, 80);

        tips = "ui_guide_sw_first2";
        Ui_Guide.showGuide(new GuideInfos(tips)
        {
            opType = GuideOpType.OpArea,
            posType = GuidePos.RightCenter_Down,
            opArea = new Vector3[]
            {
                center,
                size
            },
            onOpSucc = (eventData) =>
            {
                // Succeeding on the highlighted area enters the current item.
                _curItem.BtnEnter();
            }
        });

        while (!isOk)
        {
            yield return null;
        }
    }

    #endregion
}
