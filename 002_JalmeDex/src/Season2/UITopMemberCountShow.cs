/*
 * Shows the member count against a cap as "count/cap". Group creation or deletion, department
 * member changes and page switches only set a flag, and LateUpdate then does at most one recount
 * per frame. These handlers are attached in OnEnable and detached in OnDisable, so the count
 * follows changes only while the component is enabled.
 */
using UnityEngine;

namespace Season2
{
    public class UITopMemberCountShow : MonoBehaviour
    {
        public UnityEngine.UI.Text countTxt;
        public GameObject maxTip;
        private void OnEnable()
        {
            GroupDao.onDeleteGroupEvent += OnGroupChange;
            GroupDao.onCreateGroupEvent += OnGroupChange;
            DeptDao.onMemberChangeEvent += OnDeptMemberChange;//新增成员
            Season2Dao.onSwitchPageEvent += OnSwithPage;
            // Flagging on enable recounts on the first LateUpdate, since events missed while
            // disabled are not replayed.
            _needRefreh = true;
            
        }
        private void OnDisable()
        {
            GroupDao.onDeleteGroupEvent -= OnGroupChange;
            GroupDao.onCreateGroupEvent -= OnGroupChange;
            DeptDao.onMemberChangeEvent -= OnDeptMemberChange;
            Season2Dao.onSwitchPageEvent -= OnSwithPage;
        }

        bool _needRefreh;

        void OnSwithPage()
        {
            _needRefreh = true;
           
        }

        void OnGroupChange(int index)
        {
            _needRefreh = true;
        }
        void OnDeptMemberChange(int groupIndex,int deptIndex)
        {
            _needRefreh = true;
        }

        void RefreshShow()
        {
            int ghostCount = Season2Dao.GetAllMemberCount();
            int maxGhostCount = (int)SingletonConfig<Season2.Season2Config>.instance.data.maxPersonCount;
            int leadSum = 0;
            foreach (var item in Season2Data.Data.groups)
            {
                leadSum += (int)item.leader.property.lead;
            }

            // The cap is the smaller of the configured maximum and the summed lead of all group
            // leaders. For example, a maximum of 30 with leads 10 and 12 shows "n/22" and hides
            // maxTip, while a lead sum of 30 or more keeps 30 and shows maxTip.
            if (maxGhostCount > leadSum)
            {
                maxGhostCount = leadSum;
                maxTip.SetActive(false);
            }
            else
            {
                maxTip.SetActive(true);
            }
           

            countTxt.text = ghostCount.ToString() + "/" + maxGhostCount.ToString();

            try
            {
                // This runs after the text is set, and any exception from it is swallowed, so the
                // display is unaffected.
                JalmeDex.Game_SaveLoad.AddSeasonAchvProgress(Season.eActiveAchvType.S2GroupGhostCount, 0);
            }
            catch
            {

            }

        }

        private void LateUpdate()
        {
            if (_needRefreh)
            {
                _needRefreh = false;
                RefreshShow();
            }
        }
    }

}
