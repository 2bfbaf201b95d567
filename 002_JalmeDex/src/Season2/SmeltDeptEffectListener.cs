/*
 * Supplies the forge's smelt-experience multiplier bonus from season 2 depts that match the smelt
 * dept design. Ui_Forge queries GetSmeltExpMulAdd, which returns one cached sum. That sum is
 * rebuilt only after dept, training, group or page events, or Refresh, mark it stale.
 */
using JalmeDex;
using UnityEngine;

namespace Season2
{
    public class SmeltDeptEffectListener : AS2Lisenter<SmeltDeptEffectListener>
    {
        private bool _needRefresh = true;

        private SmeltDeptDesign _deptDesign;

        /// <summary>
        /// Fraction already scaled by 0.01, reused until the next invalidation.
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

        private SmeltDeptDesign deptDesign
        {
            get
            {
                if (_deptDesign == null)
                {
                    _deptDesign = SingletonConfig<Season2Config>.instance.GetDeptDesign<SmeltDeptDesign>();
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
            Ui_Forge.onCalSmeltExpAddMulEvent += GetSmeltExpMulAdd;
            // Only marks the cache stale; the first query computes the sum.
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

        private float GetSmeltExpMulAdd()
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
                // Example: levels mapping to 15 and 5 sum to 20, returned as 0.2.
                _expMulAdd *= 0.01f;
            }
            return _expMulAdd;
        }
    }
}
