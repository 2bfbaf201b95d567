/*
 * Adds a use-effect bonus for potion items from season 2 depts that match the potion dept design.
 * ItemProto queries GetEffectMulAdd with a potion id. The answer comes from a map of summed level
 * values per pId. The map is rebuilt on the first query after dept, group, potion-id, money or
 * page events, or Refresh, mark it stale.
 */
using System.Collections.Generic;
using CommonCode;
using JalmeDex;
using UnityEngine;

namespace Season2
{
    public class PotionEffectListener : AS2Lisenter<PotionEffectListener>
    {
        private static bool _inited;

        private bool _needRefresh = true;

        /// <summary>
        /// Summed lvValues per target potion id, in percent units; scaled by 0.01 only on lookup.
        /// </summary>
        private Dictionary<string, float> _mulMap = new Dictionary<string, float>();

        private PotionDeptDesign _deptDesign;

        public static void Init()
        {
            if (_inited)
            {
                return;
            }
            _inited = true;
            if (ban)
            {
                return;
            }
            _ = instance != null;
        }

        private PotionDeptDesign deptDesign
        {
            get
            {
                if (_deptDesign == null)
                {
                    _deptDesign = SingletonConfig<Season2Config>.instance.GetDeptDesign<PotionDeptDesign>();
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
            Season1.ItemProto.onUseItemBuffEffectMulAddEvent += GetEffectMulAdd;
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
            DeptDao.onSetPotionIdEvent += delegate
            {
                OnDeptChange();
            };
            Season2Dao.onAddMoneyEvent += delegate
            {
                OnMoneyChange();
            };
            Season2Dao.onSwitchPageEvent += OnSwitchPage;
        }

        private void OnSwitchPage()
        {
            _needRefresh = true;
        }

        private void OnMoneyChange()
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

        private float GetEffectMulAdd(string potionId)
        {
            if (Season2Data.ban)
            {
                return 0f;
            }
            // banEffect turns the bonus off without touching the cached map.
            if (banEffect)
            {
                return 0f;
            }
            if (_needRefresh)
            {
                _needRefresh = false;
                _mulMap.Clear();
                foreach (GroupEntity group in Season2Data.Data.groups)
                {
                    foreach (DeptEntity dept in group.depts)
                    {
                        // Unlike the arena and transaction listeners, depts with no members or a
                        // level of exactly 0 add nothing.
                        if (!dept.deptName.Equals(deptDesign.name) || dept.members.Count == 0)
                        {
                            continue;
                        }
                        float lvFloat = deptDesign.CalExpLv(dept);
                        if (lvFloat == 0)
                        {
                            continue;
                        }
                        int lv = (int)lvFloat;
                        float mul = deptDesign.lvValues[lv];
                        // Depts targeting the same potion add up: values 8 and 12 for "p1" give
                        // 20, returned as 0.2.
                        if (dept.pId.isNotNull())
                        {
                            float objMul = 0f;
                            if (_mulMap.ContainsKey(dept.pId))
                            {
                                objMul = _mulMap[dept.pId];
                            }
                            objMul += mul;
                            _mulMap[dept.pId] = objMul;
                        }
                    }
                }
            }
            float rt = 0;
            if (_mulMap.ContainsKey(potionId))
            {
                rt = _mulMap[potionId];
            }
            // Ids that no dept targets yield 0.
            return rt * 0.01f;
        }
    }
}
