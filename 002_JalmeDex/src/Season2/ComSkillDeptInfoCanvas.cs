/*
 * Shows the skill choice for one department. It loads the department's skill design and level into
 * SkillBarPanel, reselects the saved skill as confirmed, and keeps a lock flag that the panel
 * queries through onIsLock. Choosing a skill stores its id, saves and locks; the reset action
 * toggles the lock.
 */
using UnityEngine;
using CommonCode;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using System.Linq;

namespace Season2
{
  [Path("Canvas_S2/ComSkillDeptInfoCanvas")]
  public class ComSkillDeptInfoCanvas : AComDeptInfoCanvas<ComSkillDeptInfoCanvas>
  {
    public SkillBarPanel skillBarPanel;

    private bool isLock;

    protected override void OnShowCanvas()
    {
      base.OnShowCanvas();

      var deptEntity = Season2Data.Data.groups[groupIndex].depts[deptIndex];
      var design = Season2Config.instance.GetDeptDesignByName(deptEntity.deptName) as ASkillsDeptDesign;
      var pId = deptEntity.pId;
      // A department with a saved skill id opens locked; one without a saved id opens ready for
      // choosing.
      if (pId.isNull())
      {
        isLock = false;
      }
      else
      {
        isLock = true;
      }

      skillBarPanel.onSelectItemEvent = OnSelectItem;
      skillBarPanel.onResetSelect = OnBtnReset;
      skillBarPanel.onIsLock = IsLock;
      skillBarPanel.ShowDeptDesign(design, (int)_deptLv);

      //当前选中的属性
      if (skillBarPanel.idList.Contains(pId))
      {
        int index = skillBarPanel.idList.IndexOf(pId);
        skillBarPanel.Select(index, complete: true);
      }

    }
    void OnSelectItem(SkillBar btt)
    {
      var deptEntity = Season2Data.Data.groups[groupIndex].depts[deptIndex];

      var sId = btt.id;
      // Storing and saving happen only when the id changes; locking happens either way.
      if (deptEntity.pId != sId)
      {
        DeptDao.SetSkillDeptSkillId(groupIndex, deptIndex, sId);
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
      skillBarPanel.RefreshItemsLockState();
    }
  }
}
