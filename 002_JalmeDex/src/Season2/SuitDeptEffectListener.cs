/*
 * Supplies the suit weight multiplier bonus for a suit id through the Data_SuitCfgs event.
 * Department, group, money and page events only mark the cached map stale. The next
 * GetWeightMulAdd call rebuilds the map by summing the level values of every staffed suit-study
 * department per pId, then returns the entry for the id scaled by 0.01.
 */
using System.Collections.Generic;
using CommonCode;
using JalmeDex;

namespace Season2
{
    public class SuitDeptEffectListener : AS2Lisenter<SuitDeptEffectListener>
    {
        
        
        /// <summary>
        /// Unlike the other listeners this has no _inited guard, so each call repeats the ban check
        /// and the instance read.
        /// </summary>
        public static void Init()
        {
            if (ban)
                return;
            if (instance != null)
            {
            }
        }

        
        SuitStudyDeptDesign _deptDesign;

        SuitStudyDeptDesign deptDesign
        {
            get
            {
                if(_deptDesign == null)
                    _deptDesign = Season2Config.instance.GetDeptDesign<SuitStudyDeptDesign>();
                return _deptDesign;
            }
        }
        Dictionary<string, float> _mulMap = new Dictionary<string, float>();
        

        bool _needRefresh = true;
        /// <summary>
        /// This clears the flag without rebuilding, so a rebuild waits until one of the handlers
        /// below sets it again.
        /// </summary>
        protected override void Refresh()
        {
            _needRefresh = false;
        }

        protected override void OnAwake()
        {
            Data_SuitCfgs.onCalSuitWeightMulAddEvent += GetWeightMulAdd;
            _needRefresh = true;
            DeptDao.onMemberChangeEvent += OnDeptChange;
            DeptDao.onTrainingMemberChangeEvent += OnDeptChange;
            GroupDao.onGroupDeptChangeEvent += OnGoupDeptChange;
            DeptDao.onSetSuitNameEvent += OnDeptChange;
            Season2Dao.onAddMoneyEvent += OnMoneyChange;
            Season2Dao.onSwitchPageEvent += OnSwitchPage;
        }
        void OnSwitchPage()
        {
            _needRefresh = true;
        }
        void OnMoneyChange()
        {
            _needRefresh = true;
        }
        void OnGoupDeptChange(int groupIndex)
        {
            _needRefresh = true;
        }
        void OnDeptChange(int groupIndex, int deptIndex)
        {
            _needRefresh = true;
        }

        float GetWeightMulAdd(string id)
        {
            // Both bans return 0 before the cache is touched, so the map keeps its old contents.
            if (Season2Data.ban)
                return 0;
            if (banEffect)
                return 0;
            if (_needRefresh)
            {
                _needRefresh = false;
                _mulMap.Clear();
                foreach (GroupEntity group in Season2Data.Data.groups)
                {
                    foreach (DeptEntity dept in group.depts)
                    {
                        if (dept.deptName.Equals(deptDesign.name) && dept.members.Count != 0)
                        {
                            float lv = deptDesign.CalExpLv(dept);
                            if (lv != 0 && dept.pId.isNotNull())
                            {
                                // The level is truncated to an index into lvValues.
                                int lvIndex = (int)lv;
                                float addMul = deptDesign.lvValues[lvIndex];
                                // Departments with the same pId add up: values 10 and 5 give 15,
                                // returned as 0.15.
                                if (_mulMap.ContainsKey(dept.pId))
                                {
                                    float mul = _mulMap[dept.pId];
                                    _mulMap[dept.pId] = (mul + addMul);
                                }

                                else
                                {
                                    _mulMap[dept.pId] = addMul;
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

            return 0;
        }
    }
}
