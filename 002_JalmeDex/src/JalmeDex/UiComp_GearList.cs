/*
 * Lays out a horizontal row of cells cloned from a prototype inside a ScrollRect and bends them
 * like a wheel while the content scrolls. getCell creates or reuses cells and widens the content.
 * Each frame, Update places, tilts or hides every active cell from the content offset and picks
 * the selected index, which ui_onDragEnd snaps back to. The pitch is prototype width plus
 * _cellSpace, and slot i sits at content x = -pitch × i.
 */
using UnityEngine;
using CommonCode;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

namespace JalmeDex
{
  public class UiComp_GearList : MonoBehaviour
  {
    [SerializeField]
    private ScrollRect _scrollRect;

    [SerializeField]
    private RectTransform _cellProto;

    [SerializeField]
    private float _cellSpace;

    [SerializeField]
    private float _borderStart;

    [SerializeField]
    private float _borderEnd;

    [SerializeField]
    private float _borderOffset;

    [SerializeField]
    private float _borderRotAngle = 90f;

    [SerializeField]
    private AnimationCurve _restoreCurve;

    [SerializeField]
    private CommonCode.ValMinMax _cellRandRotZ; //自身旋转角色

    private float _borderLen; //边界长度
    /// <summary>
    /// These two lists are filled together, so index i in each refers to the same cell.
    /// </summary>
    private List<RectTransform> _cellRectList = new List<RectTransform>(16); //cell对象
    private List<Vector2> _cellPosList = new List<Vector2>(16); //cell初始位置
    private int _activeCellNum = 0; //可见cell数量

    private int _selectIndex = 0; //当前选中的cell索引

    private void Start() 
    {
      _cellProto.gameObject.to(false);
      _borderLen = _borderEnd - _borderStart;
      if (_cellRectList.Count > 0) 
      {
        reCalContentSize();
      }
    }

    public int rSelectIndex
    {
      get { return _selectIndex; }
      // Update overwrites this on its next frame from the content position.
      set { _selectIndex = value;}
    }

    public event Action evtIndexChange;
    public event Action evtEndChoose;

    public RectTransform getCell(int index)
    {
      if (index > (_cellRectList.Count - 1))
      {
        RectTransform newCell = Instantiate(_cellProto);
        newCell.gameObject.to(true);
        newCell.SetParent(_scrollRect.content);
        //设置初始间距
        Vector3 tmpPos = _cellProto.anchoredPosition3D;
        // With width 100 and _cellSpace 20, index 2 sits 240 right of the prototype.
        tmpPos.x += (_cellProto.sizeDelta.x + _cellSpace) * index;
        newCell.anchoredPosition3D = tmpPos;
        newCell.localScale = Vector3.one;
        newCell.localEulerAngles = new Vector3(0f, 0f, _cellRandRotZ.RandVal);
        _cellRectList.Add(newCell);
        _cellPosList.Add(tmpPos);
        RectTransform contentRect = _scrollRect.transform as RectTransform;
        // The width is the ScrollRect's own width plus one pitch per cell after the first, so the
        // scroll range reaches -pitch × (count - 1).
        Vector2 tmpContentSize = new Vector2(contentRect.sizeDelta.x, 0f);
        tmpContentSize.x += (_cellRectList.Count - 1) * (_cellProto.sizeDelta.x + _cellSpace);
        _scrollRect.content.sizeDelta = tmpContentSize;
      }
      // Cells reused after resetContentPos land here. The width follows the active count, and
      // Update shows the cell.
      if (index >= _activeCellNum)
      {
        _activeCellNum = index + 1;
        RectTransform contentRect = _scrollRect.transform as RectTransform;
        Vector2 tmpContentSize = new Vector2(contentRect.sizeDelta.x, 0f);
        tmpContentSize.x += (_activeCellNum - 1) * (_cellProto.sizeDelta.x + _cellSpace);
        _scrollRect.content.sizeDelta = tmpContentSize;   
      }
      return _cellRectList[index];
    }

    /// <summary>
    /// 重计算滚动区域size
    /// </summary>
    public void reCalContentSize()
    {
      RectTransform contentRect = _scrollRect.transform as RectTransform;
      Vector2 tmpContentSize = new Vector2(contentRect.sizeDelta.x, 0f);
      tmpContentSize.x += (_cellRectList.Count - 1) * (_cellProto.sizeDelta.x + _cellSpace);
      _scrollRect.content.sizeDelta = tmpContentSize;
    }

    /// <summary>
    /// 归位重置滚动区域和内部cell
    /// </summary>
    public void resetContentPos()
    {
      _scrollRect.StopMovement();
      _scrollRect.content.anchoredPosition = Vector2.zero;
      foreach(RectTransform rect in _cellRectList)
      {
        rect.gameObject.to(false);
      } 
      _activeCellNum = 0;
      _selectIndex = 0;
    }

    /// <summary>
    /// cell中心位置和滚动区域中心位置重合(受cell可视范围决定)
    /// </summary>
    /// <param name="id"></param>
    public void setContentPos(int id = 0)
    {
      _scrollRect.StopMovement();
      // Each slot is proto x + pitch × id, so this is -pitch × id, the same target that
      // ui_onDragEnd uses.
      _scrollRect.content.anchoredPosition = new Vector2(_cellProto.anchoredPosition.x - _cellPosList[id].x, 0f);
    }

    /// <summary>
    /// UiForm event
    /// </summary>
    public void ui_onDragStart()
    {
      StopAllCoroutines();
    }
    
    /// <summary>
    /// UiForm event
    /// </summary>
    public void ui_onDragEnd()
    {
      _scrollRect.StopMovement();
      float tmpSize = _cellProto.sizeDelta.x + _cellSpace;
      // Snaps from the current x to the slot of the index Update last chose, over 0.2 with
      // _restoreCurve.
      float tmpTarget = -_selectIndex * tmpSize;
      CommonCode.Ex.fromTo(_scrollRect.content.anchoredPosition.x, tmpTarget, (float val) =>
      {
        if (_scrollRect == null || _scrollRect.content == null) return;
        _scrollRect.content.anchoredPosition = new Vector2(val, 0f);
      }, 0.2f, _restoreCurve, null, 0f, null);
    }

    /// <summary>
    /// 内部cell位置和旋转角度处理
    /// </summary>
    void Update()
    {
      /// 计算cell位置和角度
      Vector2 curContentPos = _scrollRect.content.anchoredPosition;
      for(int i = 0; i < _activeCellNum; i++)
      {
        RectTransform rect = _cellRectList[i];
        Vector2 initPos = _cellPosList[i];
        Vector2 nextPos = initPos + curContentPos;
        // nextPos.x is the cell's offset from the prototype slot shifted by _borderOffset, and the
        // bands below measure it.
        nextPos.x -= (_cellProto.anchoredPosition.x + _borderOffset); //UiForm中心点为0.0
        float dis = Mathf.Abs(nextPos.x);
        if (dis < _borderStart) //中间区域
        {
          rect.gameObject.to(true);
          rect.anchoredPosition3D = initPos;
          Vector3 rotPos = rect.localEulerAngles;
          rotPos.y = 0f;
          rect.localEulerAngles = rotPos;
        }
        else if (dis < _borderEnd) //边界区域
        {
          float dis2 = dis - _borderStart;
          rect.gameObject.to(true);
          Vector2 tmpPos = nextPos;
          // Pulls the cell back by its overshoot. With _borderStart 200 and dis 300, a right-hand
          // cell moves 100 left of its slot, which pins it at the band edge.
          if (nextPos.x < 0f) { tmpPos.x = initPos.x + dis2; }
          else if (nextPos.x > 0f) { tmpPos.x = initPos.x - dis2; }
          rect.anchoredPosition3D = tmpPos;
          // The tilt grows linearly across the band. With _borderEnd 400, dis 300 gives rate 0.5,
          // so with the default 90 the cell turns -45 on the right and 45 on the left.
          float rateVal = (dis - _borderStart) / _borderLen;
          float rotAngle = nextPos.x > 0f ? -_borderRotAngle * rateVal : _borderRotAngle * rateVal;
          Vector3 rotPos = rect.localEulerAngles;
          rotPos.y = rotAngle;
          rect.localEulerAngles = rotPos;
        }
        else //超出节点，不可见
        {
          rect.gameObject.to(false);
        }
      }
      /// 计算当前选中的cell
      float tmpSize = _cellProto.sizeDelta.x + _cellSpace;
      // Rounds to the nearest pitch. With pitch 120, content x -170 gives (170 + 60) / 120 ≈ 1.9,
      // so index 1, and -190 gives index 2.
      int tmpIndex = (int)((-curContentPos.x + tmpSize * 0.5f) / tmpSize);
      // The clamp is against the active cell count, not against the cells created so far.
      tmpIndex = Mathf.Clamp(tmpIndex, 0, Mathf.Max(_activeCellNum - 1, 0));
      if (_selectIndex != tmpIndex)
      {
        _selectIndex = tmpIndex;
        evtIndexChange?.Invoke();
      }
    }
  }
}
