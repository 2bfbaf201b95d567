/*
 * Fills the shared property panel with potion rows. OnBeforeInit collects the buff-type items from
 * the season 1 item data. Each row takes its id, name and description from that list by index,
 * with the department design's panel colour as its selected background. ShowDeptDesign stores the
 * design before the forced Init because the row colours read it.
 */
using System;
using CommonCode;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Season2
{
  public class PotionPanel : AComPropertyPanel<PotionBar>
  {
    List<Season1.ItemData> potionList;

    private ADeptDesign _design;

    protected override void OnBeforeInit()
    {
      var itemCfg = Vals_Season.Inst.getAllS1ItemData();
      potionList = new List<Season1.ItemData>();
      foreach (var item in itemCfg)
      {
        if (item.Type == Season1.eItemType_S1.Buff)
        {
          potionList.Add(item);
        }
      }
    }

    public void ShowDeptDesign(ADeptDesign design)
    {
      _design = design;
      Init(force: true);
    }

    protected override int GetTotalCount()
    {
      return potionList.Count;
    }

    protected override void GetItemInfoByIndex(int index, out string id, out string labelStr, out string desStr, out Color selectBgColor)
    {

      var data = potionList[index];
      id = data.ID;

      labelStr = data.Name.local();
      desStr = data.Desc.local();

      selectBgColor = _design.GetPanelTopBgColor();
    }
  }
}
