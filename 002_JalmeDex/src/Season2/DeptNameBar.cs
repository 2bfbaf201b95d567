/*
 * Shows one department's name and level on three text labels, and makes exactly one of three label
 * roots visible: banned, inactive or active. The choice depends on the global money, the
 * department's member count and its computed level. Refresh stores the group and department
 * indices and redraws. Update polls the money every frame and redraws when it changes, so later
 * redraws reuse the indices Refresh stored; before the first Refresh they are zero. While the
 * warning object is active, Update also pulses its outline colour.
 */
using System;
using CommonCode;
using JalmeDex;
using Season2;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;

namespace Season2
{
    public class DeptNameBar : MonoBehaviour
    {
        public Text activeAlias;
        public Text inActiveAlias;
        public Text banAlias;
        public GameObject inActiveAliasRoot;
        public GameObject banAliasRoot;

        /// <summary>
        /// Length in seconds of one colour pulse of the warning outline.
        /// </summary>
        public float warningTime = 1f;
        public CustomOutline warning;
        public AnimationCurve warningCure;
        public Color warningColor1;
        public Color warningColor2;

        /// <summary>
        /// Assigned from outside. When this is an ATreeTimeBarDept, the banned state is skipped
        /// whatever the money.
        /// </summary>
        [NonSerialized]
        public AUITreeDept treeDept;
        
        private int _groupIndex;
        private int _deptIndex;

        /// <summary>
        /// Last money value seen. Update compares against it to detect a change without needing an
        /// event.
        /// </summary>
        private int _nowMoney;

        public void Refresh(int groupIndex, int deptIndex)
        {
            this._groupIndex = groupIndex;
            this._deptIndex = deptIndex;
            this.RefreshAliasShow();
        }

        /// <summary>
        /// Returns without touching the labels when a stored index is past the end of its list.
        /// </summary>
        private void RefreshAliasShow()
        {
            if (_groupIndex >= Season2Data.Data.groups.Count)
            {
                return;
            }

            GroupEntity groupEntity = Season2Data.Data.groups[_groupIndex];
            if (_deptIndex >= groupEntity.depts.Count)
            {
                return;
            }

            DeptEntity deptEntity = groupEntity.depts[_deptIndex];
            // The level comes back as a float and is shown as its integer part plus one, so 2.7
            // shows as Lv3 and 0.4 as Lv1.
            float deptLevel = SingletonConfig<Season2Config>.instance.GetDeptDesignByName(deptEntity.deptName)
                .CalExpLv(deptEntity);
            int iLv = (int) deptLevel;
            string str =  Season2Util.GetDeptNameLangeuage(deptEntity.deptName)+ ":Lv<size=50>" + (iLv + 1).ToString() + "</size>";
            this.inActiveAlias.text = str;
            this.activeAlias.text = str;
            this.banAlias.text = str;

            // Banned takes priority when money is at or below zero; otherwise inactive applies
            // when there are no members or the level is exactly zero; otherwise active.
            if (!(this.treeDept is ATreeTimeBarDept) && Season2Data.Data.money <= 0)
            {
                this.banAliasRoot.SetActive(true);
                this.activeAlias.gameObject.SetActive(false);
                this.inActiveAliasRoot.SetActive(false);
            }
            else
            {
                if (deptEntity.members.Count == 0 || deptLevel == 0)
                {
                    this.banAliasRoot.SetActive(false);
                    this.activeAlias.gameObject.SetActive(false);
                    this.inActiveAliasRoot.SetActive(true);
                    // The inactive state also clears the department's last calculation time
                    // through DeptDao.
                    DeptDao.SetLastCalTime(_groupIndex, _deptIndex, null);
                }
                else
                {
                    this.banAliasRoot.SetActive(false);
                    this.activeAlias.gameObject.SetActive(true);
                    this.inActiveAliasRoot.SetActive(false);
                }
            }
        }

        private void OnMoneyChange()
        {
            this.RefreshAliasShow();
        }

        private void OnEnable()
        {
            // Money changes that happen while the bar is disabled are absorbed here, so
            // re-enabling does not trigger a redraw on the next Update.
            _nowMoney = Season2Data.Data.money;
        }

        private void Update()
        {
            if (_nowMoney != Season2Data.Data.money)
            {
                _nowMoney = Season2Data.Data.money;
                this.OnMoneyChange();
            }
            
            if (warning.gameObject.activeSelf)
            {
                // Real time keeps the pulse running even when time scale is changed. For example,
                // with warningTime 1 at 3.25 seconds, t is 0.25 and the curve is evaluated at
                // 0.25.
                float t = Time.realtimeSinceStartup % warningTime;
                warning.effectColor=Color.Lerp(warningColor1,warningColor2,warningCure.Evaluate(t/warningTime));

            }

        }
    }
}
