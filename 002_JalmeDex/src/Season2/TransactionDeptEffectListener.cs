/*
 * Adds a shop weight bonus for items chosen by season 2 depts that match the transaction dept
 * design. Data_Shop queries GetItemWeightMulAdd with an item name. The listener keeps one level
 * and one item id per matching dept, rebuilt lazily after dept, group, transaction-item or page
 * events, or Refresh. It then sums the design values for entries whose id equals the name.
 */
using System.Collections.Generic;
using JalmeDex;
using UnityEngine;
using CommonCode;

namespace Season2
{
    public class TransactionDeptEffectListener : AS2Lisenter<TransactionDeptEffectListener>
    {
        /// <summary>
        /// Parallel to _itemIds: index i of both lists describes the same dept.
        /// </summary>
        private List<int> _deptLvs = new List<int>();

        private List<string> _itemIds = new List<string>();

        private bool _needRefresh = true;

        private TransactionDeptDesign _deptDesign;

        public static void Init()
        {
            if (ban)
            {
                return;
            }
            _ = instance != null;
        }

        private TransactionDeptDesign deptDesign
        {
            get
            {
                if (_deptDesign == null)
                {
                    _deptDesign = SingletonConfig<Season2Config>.instance.GetDeptDesign<TransactionDeptDesign>();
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
            Data_Shop.onCalItemWeightMulEvent += GetItemWeightMulAdd;
            // _needRefresh starts true, so the first query builds the lists even though OnAwake
            // does not set it.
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
            DeptDao.onSetTransactionItemEvent += delegate
            {
                OnDeptChange();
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

        /// <summary>
        /// The design's values are percents, so the sum is scaled by 0.01 like the other bonuses.
        /// </summary>
        private float GetItemWeightMulAdd(string itemName)
        {
            if (Season2Data.ban)
            {
                return 0f;
            }
            if (_needRefresh)
            {
                _needRefresh = false;
                _deptLvs.Clear();
                _itemIds.Clear();
                foreach (GroupEntity group in Season2Data.Data.groups)
                {
                    foreach (DeptEntity dept in group.depts)
                    {
                        if (dept.deptName.Equals(deptDesign.name))
                        {
                            int lv = (int)deptDesign.CalExpLv(dept);
                            // Depts with no item id are left out of both lists.
                            if (dept.pId.isNotNull())
                            {
                                _deptLvs.Add(lv);
                                _itemIds.Add(dept.pId);
                            }
                        }
                    }
                }
            }
            float mulAdd = 0f;
            // Level values are looked up at query time, so two depts on "sword" at levels 1 and 2
            // give lvValues[1] + lvValues[2].
            for (int i = 0; i < _deptLvs.Count; i++)
            {
                if (_itemIds[i].Equals(itemName))
                {
                    int lv2 = _deptLvs[i];
                    mulAdd += deptDesign.lvValues[lv2];
                }
            }
            return mulAdd * 0.01f;
        }
    }
}
