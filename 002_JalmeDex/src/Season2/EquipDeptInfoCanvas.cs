/*
 * Lets the player pick an equipment type for one department from five ReadyEquipTypeBtt buttons,
 * which are made once from a template and then reused. The canvas holds a tentative pick
 * (_curSelect) and a lock flag. A click moves the tentative pick only while unlocked, confirming
 * writes the type to the department and saves, and the reset action toggles the lock. After each
 * change every button is re-initialised and ResetPos tweens the active siblings into a stacked
 * column.
 */
using System.Collections.Generic;
using System.ComponentModel.Design;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Season2
{

  [Path("Canvas_S2/EquipDeptInfoCanvas")]
  public class EquipDeptInfoCanvas : AComDeptInfoCanvas<EquipDeptInfoCanvas>
  {
    public ReadyEquipTypeBtt item;
    public GameObject _hint; //装备类型提示文本
    List<ReadyEquipTypeBtt> _items = new List<ReadyEquipTypeBtt>();
    EquipType _curSelect = EquipType.Empty;
    bool _isLock = true;
    Color _color;


    /// <summary>
    /// Stops layout tweens left running when the canvas is hidden.
    /// </summary>
    private void OnDisable()
    {
      foreach (var tweener in tweenList)
      {
        tweener.Kill();
      }
      tweenList.Clear();
    }

    protected override void OnShowCanvas()
    {
      base.OnShowCanvas();

      item.gameObject.SetActive(false);
      var deptEntity = Season2Data.Data.groups[groupIndex].depts[deptIndex];
      // A department that already has a type opens locked, and the hint shows only while a choice
      // is open.
      _isLock = deptEntity.equipType != EquipType.Empty;
      _hint.SetActive(!_isLock);
      
      var design = Season2Config.instance.GetDeptDesignByName(deptEntity.deptName);
      _color = design.GetPanelTopBgColor();

      _curSelect = deptEntity.equipType;
      // The cast treats EquipType values 0 to 4 as the five choices, in that order.
      for (int i = 0; i < 5; i++)
      {
        if (_items.Count <= i)
        {
          var btt = GameObject.Instantiate(item, item.transform.parent);
          _items.Add(btt);
        }
        var eType = (EquipType)i;

        // Arguments: the tentative pick, the stored type (which gets the colour and the activating
        // text), the lock state and the design colour.
        _items[i].Init(eType, _curSelect == eType, deptEntity.equipType == eType, _isLock, _color);
        _items[i].onSelect = OnSelect;
        _items[i].onCompleteSelectEvent = OnSelectEquipType;
        _items[i].onResetSelect = OnResetSelect;
        _items[i].gameObject.SetActive(true);
      }

      ResetPos();
    }

    void OnSelectEquipType(EquipType eType)
    {
      var deptEntity = Season2Data.Data.groups[groupIndex].depts[deptIndex];
      // Writing and saving happen only on a real change; the buttons lock either way.
      if (deptEntity.equipType != eType)
      {
        DeptDao.SetEquipType(groupIndex, deptIndex, eType);
        _curSelect = eType;
        
        Season2Dao.Save(false);
      }

      _isLock = true;
      _hint.SetActive(!_isLock);


      for (int i = 0; i < 5; i++)
      {
        _items[i].Init((EquipType)i, _curSelect == (EquipType)i, deptEntity.equipType == (EquipType)i, _isLock, _color);
      }

      ResetPos();
    }

    void OnSelect(EquipType eType)
    {
      // While locked, clicks are ignored and the reset action has to unlock first.
      if (_isLock) return;
      var deptEntity = Season2Data.Data.groups[groupIndex].depts[deptIndex];

      _curSelect = eType;

      for (int i = 0; i < 5; i++)
      {
        _items[i].Init((EquipType)i, _curSelect == (EquipType)i, deptEntity.equipType == (EquipType)i, _isLock, _color);
      }
      ResetPos();
    }

    /// <summary>
    /// Toggling keeps _curSelect, so relocking without confirming still shows the tentative pick as
    /// selected.
    /// </summary>
    void OnResetSelect()
    {
      _isLock = !_isLock;
      var deptEntity = Season2Data.Data.groups[groupIndex].depts[deptIndex];

      for (int i = 0; i < 5; i++)
      {
        _items[i].Init((EquipType)i, _curSelect == (EquipType)i, deptEntity.equipType == (EquipType)i, _isLock, _color);
      }

      _hint.SetActive(!_isLock);

      ResetPos();
    }

    List<DG.Tweening.Tweener> tweenList = new List<DG.Tweening.Tweener>();

    /// <summary>
    /// An active first child sets the starting y; otherwise stacking starts at 0, or −20 when the
    /// hint is hidden. Each later active child moves to the running y, which then drops by that
    /// child's height, e.g. a start of −20 with heights of 60 gives −20, −80, −140.
    /// </summary>
    void ResetPos()
    {
      foreach (var tweener in tweenList)
      {
        tweener.Kill();
      }
      tweenList.Clear();

      var parent = item.transform.parent;
      float nowY = 0;

      if (_hint.activeSelf == false)
      {
        nowY -= 20;
      }

      for (int i = 0; i < parent.childCount; i++)
      {
        var child = parent.GetChild(i) as RectTransform;
        if (child.gameObject.activeSelf == false) continue;
        if (i == 0)
        {
          nowY = child.anchoredPosition.y;
        }
        else
        {
          var pos = child.anchoredPosition;
          float aboutY = pos.y;
          pos.y = nowY;

          if (nowY != aboutY)
          {
            // Only children whose y differs get a tween; SetUpdate(true) makes it ignore
            // Time.timeScale, so it still plays while the game is paused.
            tweenList.Add(child.DOAnchorPos(pos, 0.3f).SetUpdate(isIndependentUpdate: true));
          }
        }

        nowY -= child.sizeDelta.y;
      }

    }
  }
}
