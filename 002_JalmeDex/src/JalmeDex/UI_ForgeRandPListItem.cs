/*
 * A list row that shows one text in all its labels, swaps its normal and selected visuals, and
 * reports a click or a confirmation to its owner through callbacks.
 */
using System;
using CommonCode;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace JalmeDex
{
  public class UI_ForgeRandPListItem : MonoBehaviour , IPointerClickHandler
  {
    public Action<UI_ForgeRandPListItem> onSelect;
    public Action<UI_ForgeRandPListItem> onOkBttClick;
    public Text[] desTxts;
    public GameObject normalRoot;
    public GameObject selectRoot;

    /// <summary>
    /// Unity does not serialize this field, so the owning list sets it at runtime.
    /// </summary>
    [NonSerialized]
    public string pid;

    public void Init(string str)
    {
      foreach (var t in desTxts)
      { 
        t.text = str;
      }
    }

    public void Select(bool value)
    {
      normalRoot.SetActive(!value);
      selectRoot.SetActive(value);
    }
    
    void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
    {
      onSelect?.Invoke(this);
    }

    public void OkBttClick()
    {
      onOkBttClick?.Invoke(this);
    }
  }
}
