/*
 * Adds perk points from staffed talent departments through the Game_SaveLoad total perk point
 * event. GetPerkPointAdd keeps a cached total, rebuilt only after Refresh or a department, group,
 * money or page event has set _needRefresh. Each matching department with a nonzero level adds its
 * lvValues entry, truncated to an int.
 */
using CommonCode;
using JalmeDex;

namespace Season2
{
    public class TalentDeptEffectListener : AS2Lisenter<TalentDeptEffectListener>
    {
        
        private static bool _inited;
        bool _needRefresh = true;
        public static void Init()
        {
            if (_inited)
            {
                return;
            }
            _inited = true;
            if (ban)
                return;
            // After the ban check, reading the base class's instance property is the only effect;
            // _inited makes Init run once even when banned.
            if (instance == null)
            {
            }
        }
        
        TalentDeptDesign _deptDesign;
        int _addCount = 0;

        TalentDeptDesign deptDesign
        {
            get
            {
                if(_deptDesign == null)
                    _deptDesign = Season2Config.instance.GetDeptDesign<TalentDeptDesign>();
                return _deptDesign;
            }
        }
        protected override void Refresh()
        {
            _needRefresh = true;
        }

        protected override void OnAwake()
        {
            Game_SaveLoad.onCalTotalPerkPointAddEvent += GetPerkPointAdd;
            _needRefresh = true;
            DeptDao.onMemberChangeEvent += OnDeptChange;
            DeptDao.onTrainingMemberChangeEvent += OnDeptChange;
            GroupDao.onGroupDeptChangeEvent += OnGoupDeptChange;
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
        int GetPerkPointAdd()
        {
            // The bans return 0 without resetting _needRefresh, so a rebuild still waits for the
            // next unbanned call.
            if (Season2Data.ban)
                return 0;
            if (banEffect)
                return 0;
            if (_needRefresh)
            {
                _needRefresh = false;
                _addCount = 0;
                foreach (GroupEntity group in Season2Data.Data.groups)
                {
                    foreach (DeptEntity dept in group.depts)
                    {
                        if (dept.deptName.Equals(deptDesign.name) && dept.members.Count != 0)
                        {
                            float lv = deptDesign.CalExpLv(dept);
                            if (lv != 0)
                            {
                                int lvIndex = (int)lv;
                                // Both the level and the value are truncated: level 3.6 with
                                // lvValues[3] of 2.9 adds 2.
                                _addCount += (int)deptDesign.lvValues[lvIndex];
                            }
                        }
                    }
                }
            }

            return _addCount;
        }
    }
}
