/*
 * Computes an additive node-weight bonus for arena data from season 2 depts that match the arena
 * dept design. Data_Arena asks through onCalNodeWeightMulAddEvent, and GetWeightMulAdd answers
 * from a per-id map that is rebuilt only when a dirty flag is set. Dept, training, group,
 * arena-gift and page-switch events, as well as the base class's Refresh, only set that flag. The
 * rebuild therefore happens lazily on the next query, not when the event fires.
 */
using System.Collections.Generic;
using JalmeDex;
using UnityEngine;
using CommonCode;

namespace Season2
{
    public class ArenaDeptEffectListener : AS2Lisenter<ArenaDeptEffectListener>
    {
        private bool _needRefresh = true;

        private ArenaDeptDesign _deptDesign;

        /// <summary>
        /// Sum of lvValues per dept pId, in percent units; cleared and rebuilt whole on each
        /// refresh.
        /// </summary>
        private Dictionary<string, float> _mulMap = new Dictionary<string, float>();

        public static void Init()
        {
            if (ban)
            {
                return;
            }
            // Only the access to instance matters here; the comparison result is discarded.
            _ = instance != null;
        }

        private ArenaDeptDesign deptDesign
        {
            get
            {
                if (_deptDesign == null)
                {
                    _deptDesign = SingletonConfig<Season2Config>.instance.GetDeptDesign<ArenaDeptDesign>();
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
            // The handlers below only mark the map stale; the map is rebuilt on the next
            // GetWeightMulAdd call.
            Data_Arena.onCalNodeWeightMulAddEvent += GetWeightMulAdd;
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
            DeptDao.onSetArenaGiftIdEvent += delegate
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

        private float GetWeightMulAdd(string id)
        {
            if (Season2Data.ban)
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
                        if (dept.deptName.Equals(deptDesign.name))
                        {
                            // The fractional level from CalExpLv is truncated before it indexes
                            // lvValues; unlike the potion listener, no member-count or zero-level
                            // check is made.
                            int lv = (int)deptDesign.CalExpLv(dept);
                            float val = deptDesign.lvValues[lv];
                            // Depts with no pId add nothing to the map.
                            if (!dept.pId.isNull())
                            {
                                // Depts sharing a pId add up: values 10 and 5 for pId "n3" give
                                // 15, so GetWeightMulAdd("n3") returns 0.15.
                                if (_mulMap.ContainsKey(dept.pId))
                                {
                                    float old = _mulMap[dept.pId];
                                    _mulMap[dept.pId] = old + val;
                                }
                                else
                                {
                                    _mulMap[dept.pId] = val;
                                }
                            }
                        }
                    }
                }
            }
            if (_mulMap.ContainsKey(id))
            {
                return _mulMap[id] * 0.01f;
            }
            // Ids that no dept targets get no bonus.
            return 0f;
        }
    }
}
