/*
 * Renders one selectable affix row in a list. Two static fields, shared by every instance, track
 * which row is highlighted and which row has been confirmed. A click calls Select and raises
 * onSelectEvent. The confirm button (OnOKBtt) plays a sound and an effect, marks the row as
 * confirmed and raises onCompleteSelectEvent. HighLight switches between the normal,
 * confirmed-normal, ready and selected visuals and adds 40 units of extra height while
 * highlighted. It then resizes the RectTransform so the owning panel can read height for layout.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Season2
{
  public class AffixBar : MonoBehaviour, IPointerClickHandler
  {
    /// <summary>
    /// Shared by all rows, so only one row at a time can be highlighted or confirmed; ResetSelect
    /// clears both before a new list is built.
    /// </summary>
    private static AffixBar _nowSelectItem, _nowCompleteSelectItem;
    public static AffixBar nowSelectItem
    { get => _nowSelectItem; }
    public static AffixBar nowCompleteSelectItem
    {
      get => _nowCompleteSelectItem;
      set => _nowCompleteSelectItem = value;
    }

    public Action<AffixBar> onSelectEvent;
    public Action<AffixBar> onCompleteSelectEvent;
    public GameObject normal;
    public GameObject normalActive;
    public GameObject select;
    public GameObject readySelect;
    public Text label1;
    public Text label2;
    public Text label3;
    public Text label4;
    public Image[] images;

    [NonSerialized]
    public string affixId;

    private float _height;
    private float _addHeight;
    /// <summary>
    /// Full row height used for layout: the label's preferred height plus 40 while highlighted,
    /// e.g. a 60-high label gives 100.
    /// </summary>
    public float height => _height + _addHeight;

    public static void ResetSelect()
    {
      _nowSelectItem = null;
      _nowCompleteSelectItem = null;
    }
    public void Init(string str, Color activeColor)
    {
      label1.text = str;
      label2.text = str;
      label3.text = str;
      label4.text = str;

      foreach (var image in images)
      {
        image.color = activeColor;
      }

      // Redrawing the state here keeps a recycled row from showing the highlight it had in its
      // previous use; only the row stored as current selection comes back highlighted.
      if (_nowSelectItem != this)
      {
        HighLight(false);
      }
      else
      {
        HighLight(true);
      }
    }

    void RefreshSize()
    {
      var selfRect = transform as RectTransform;
      var label = label1;

      // The four labels hold the same text; the first one active in the hierarchy decides the
      // height, falling back to label4.
      if (label.gameObject.activeInHierarchy == false) label = label2;
      if (label.gameObject.activeInHierarchy == false) label = label3;
      if (label.gameObject.activeInHierarchy == false) label = label4;

      _height = label.preferredHeight;
      var sizeDelta = selfRect.sizeDelta;
      sizeDelta.y = _height;
      selfRect.sizeDelta = sizeDelta;
    }

    public void CompleteSelect()
    {
      // The confirmed marker moves before Select, so HighLight(true) on this row already picks the
      // select visual; the previous confirmed row is then redrawn unhighlighted.
      var old = _nowCompleteSelectItem;
      _nowCompleteSelectItem = this;

      Select(true);

      if (old != null)
      {
        old.HighLight(false);
      }
    }

    public void Select(bool value)
    {
      //取消之前选中
      if (_nowSelectItem != null && _nowSelectItem != this)
      {
        _nowSelectItem.HighLight(false);
      }

      _nowSelectItem = this;

      HighLight(value);
    }

    public void HighLight(bool value)
    {
      if (value) //当前选中
      {
        _addHeight = 40;

        normal.SetActive(false);

        //当前选择完成
        if (_nowCompleteSelectItem == this)
        {
          select.SetActive(true);
          readySelect.SetActive(false);
        }
        else
        {
          select.SetActive(false);
          readySelect.SetActive(true);
        }
      }
      else
      {
        _addHeight = 0;
        if (_nowCompleteSelectItem == this)
        {
          normal.SetActive(false);
          normalActive.SetActive(true);
        }
        else
        {

          normalActive.SetActive(false);
          normal.SetActive(true);
        }
        select.SetActive(false);
        readySelect.SetActive(false);
      }
      // Resizing comes after the state objects are switched, because which label is active decides
      // the preferred height.
      RefreshSize();
    }

    void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
    {
      Select(true);
      onSelectEvent?.Invoke(this);
    }

    private void OnDestroy()
    {
      transform.DOKill(false);
    }

    public void OnOKBtt()
    {
      JalmeDex.Ex.fmod_play("", "event:/ghost/dept_effect_confirmed");
      AMonoPool<RandPItemSelectEffectPool, CommonObjEffect>.instance.PlayEffectAtPos(select.transform.position, base.transform.root);

      // Same steps as CompleteSelect, with feedback first; the completion callback runs only after
      // the visuals are updated.
      var old = _nowCompleteSelectItem;
      _nowCompleteSelectItem = this;

      Select(true);

      if (old != null)
      {
        old.HighLight(false);
      }
      onCompleteSelectEvent?.Invoke(this);
    }
  }
}
