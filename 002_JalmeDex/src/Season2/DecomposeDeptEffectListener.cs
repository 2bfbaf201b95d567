/*
 * Supplies the backpack's break-score multiplier bonus from season 2 depts that match the
 * decompose dept design. Ui_Backpack queries GetBreakExpMulAdd, which returns one cached sum. That
 * sum is rebuilt only after dept, training, group or page events, or Refresh, mark it stale.
 */
using JalmeDex;
using UnityEngine;

namespace Season2
{
    public class DecomposeDeptEffectListener : AS2Lisenter<DecomposeDeptEffectListener>
    {
        private bool _needRefresh = true;

        private DecomposeDeptDesign _deptDesign;

        /// <summary>
        /// Fraction already scaled by 0.01; valid only while _needRefresh is false.
        /// </summary>
        private float _expMulAdd;

        public static void Init()
        {
            if (ban)
            {
                return;
            }
            _ = instance != null;
        }

        private DecomposeDeptDesign deptDesign
        {
            get
            {
                if (_deptDesign == null)
                {
                    _deptDesign = SingletonConfig<Season2Config>.instance.GetDeptDesign<DecomposeDeptDesign>();
                }
                return _deptDesign;
            }
        }

        protected override void Refresh()
        {
            _needRefresh = true;
        }

        protected override void OnAwake()
        {
            Ui_Backpack.onCalBreakScoreMulAddEvent += GetBreakExpMulAdd;
            // Only marks the cache stale; the sum itself is computed on the first query.
            _needRefresh = true;
            DeptDao.onMemberChangeEvent += delegate
            {
                OnDeptChange();
            };
            DeptDao.onTrainingMemberChangeEvent += delegate
            {
                OnDeptChange();
            };
            GroupDao.onGroupDeptChangeEvent += delegate
            {
                OnGoupDeptChange();
            };
            Season2Dao.onSwitchPageEvent += OnSwitchPage;
        }

        private void OnSwitchPage()
        {
            _needRefresh = true;
        }

        private void OnGoupDeptChange()
        {
            _needRefresh = true;
        }

        private void OnDeptChange()
        {
            _needRefresh = true;
        }

        private float GetBreakExpMulAdd()
        {
            if (Season2Data.ban)
            {
                return 0f;
            }
            if (_needRefresh)
            {
                _needRefresh = false;
                _expMulAdd = 0f;
                foreach (GroupEntity group in Season2Data.Data.groups)
                {
                    foreach (DeptEntity dept in group.depts)
                    {
                        // Every matching dept counts, whatever its pId or member count; the level
                        // is truncated before it indexes lvValues.
                        if (dept.deptName.Equals(deptDesign.name))
                        {
                            int lv = (int)deptDesign.CalExpLv(dept);
                            _expMulAdd += deptDesign.lvValues[lv];
                        }
                    }
                }
                // Example: two decompose depts whose levels map to 20 and 10 give 30, returned as
                // 0.3.
                _expMulAdd *= 0.01f;
            }
            return _expMulAdd;
        }
    }
}
