/*
 * Shows the potion choice for one department. PotionPanel lists every buff item, the saved potion
 * id is reselected as confirmed, and a lock flag is exposed to the panel through onIsLock.
 * Choosing a potion stores and saves the id if it changed, then locks; the reset action toggles
 * the lock.
 */
using UnityEngine;
using CommonCode;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;

namespace Season2
{
  [Path("Canvas_S2/PotionDeptInfoCanvas")]
  public class PotionDeptInfoCanvas : AComDeptInfoCanvas<PotionDeptInfoCanvas>
  {
    public PotionPanel potionPanel;

    private bool isLock;

    protected override void OnShowCanvas()
    {
      base.OnShowCanvas();

      var deptEntity = Season2Data.Data.groups[groupIndex].depts[deptIndex];
      var design = Season2Config.instance.GetDeptDesignByName(deptEntity.deptName);
      var pId = deptEntity.pId;
      // A saved potion id opens the canvas locked; without one it opens ready for choosing.
      if (pId.isNull())
      {
        isLock = false;
      }
      else
      {
        isLock = true;
      }

      potionPanel.onSelectItemEvent = OnSelectItem;
      potionPanel.onResetSelect = OnBtnReset;
      potionPanel.onIsLock = IsLock;
      potionPanel.ShowDeptDesign(design);

      //当前选中的属性
      if (potionPanel.idList.Contains(pId))
      {
        int index = potionPanel.idList.IndexOf(pId);
        potionPanel.Select(index, complete: true);
      }

    }

    private void Start()
    {
      potionPanel.onSelectItemEvent = OnSelectItem;
    }

    void OnSelectItem(PotionBar btt)
    {
      var deptEntity = Season2Data.Data.groups[groupIndex].depts[deptIndex];

      var pId = btt.id;
      // Saving is skipped when the same potion is chosen again, but locking still happens.
      if (deptEntity.pId != pId)
      {
        DeptDao.SetPotionId(groupIndex, deptIndex, pId);
        Season2Dao.Save(false);
      }
      SetLockState(true);
    }

    bool IsLock()
    {
      return isLock;
    }

    void OnBtnReset()
    {
      SetLockState(!isLock);
    }

    void SetLockState(bool value)
    {
      isLock = value;
      potionPanel.RefreshItemsLockState();
    }
  }
}
