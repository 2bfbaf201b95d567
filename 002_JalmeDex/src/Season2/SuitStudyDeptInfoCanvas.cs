/*
 * Lets the player pick a department's suit. On show, the suit list is built for the department
 * design and the stored pId is selected if it is listed. Otherwise the first suit is selected and
 * saved as the department's suit. Later picks write and save only when the id differs.
 */
using System;
using CommonCode;
using Season2;
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace Season2
{
    [Path("Canvas_S2/SuitStudyDeptInfoCanvas")]
    public class SuitStudyDeptInfoCanvas : AComDeptInfoCanvas<SuitStudyDeptInfoCanvas>
    {
        public SuitItemPanel suitPanel;

        protected override void OnShowCanvas()
        {
            base.OnShowCanvas();

            var deptEntity = Season2Data.Data.groups[this.groupIndex].depts[this.deptIndex];
            // The cast requires the department's design to be an ASkillsDeptDesign.
            ASkillsDeptDesign deptDesign = (ASkillsDeptDesign) SingletonConfig<Season2Config>.instance.GetDeptDesignByName(deptEntity.deptName);
            suitPanel.ShowDeptDesign(deptDesign);

            string sName = deptEntity.pId;
            if (suitPanel.idList.Contains(sName))
            {
                int ppIndex = suitPanel.idList.IndexOf(sName);
                suitPanel.Select(ppIndex, true);
            }
            else
            {
                // Indexing entry 0 requires the list to be non-empty.
                sName = suitPanel.idList[0];
                suitPanel.Select(0, true);
                DeptDao.SetSuitName(this.groupIndex, this.deptIndex, sName);
                Season2Dao.Save();
            }
        }

        private void Start()
        {
            suitPanel.onSelectItemEvent = this.OnSelectItem;
        }

        private void OnSelectItem(SuitItemBar btt)
        {
            var entity = Season2Data.Data.groups[this.groupIndex].depts[this.deptIndex];

            string pId = btt.id;
            if (entity.pId != pId )
            {
                DeptDao.SetSuitName(this.groupIndex, this.deptIndex, pId);
                Season2Dao.Save();
            }
        }
    }
}
